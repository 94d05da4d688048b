/*
 * Contract for a validation condition: TryExecute returns whether evaluation was possible and
 * outputs the test result in value.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

using static Obberio.Models.Validator;

namespace Obberio.Models.Conditions
{
    public interface ICondition
    {
        string ExecuteOn { get; set; }

        [JsonIgnore]
        IEnumerable<string> DependentIds { get; }

        bool TryExecute(IValueGetter valueGetter, string id, bool isRequirement, out bool value);
    }
}
