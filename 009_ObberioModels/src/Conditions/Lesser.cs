using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using static Obberio.Models.Validator;

namespace Obberio.Models.Conditions
{
    public class Lesser : ICondition
    {

        /// <summary>
        /// The value that the value of the executed field will be compared to.
        /// </summary>
        [JsonProperty(Order = 1)]
        public decimal? Value { get; set; }

        /// <summary>
        /// The field from which to copy the value that the value of the executed field will be compared to.
        /// </summary>
        [JsonProperty(Order = 2)]
        public string ValueFrom { get; set; }

        /// <summary>
        /// An element's id by which this condition is validated.
        /// </summary>
        /// <value>An HTML select element's ID</value>
        [JsonProperty(Order = 3)]
        public string ExecuteOn { get; set; }

        /// <summary>
        /// If true, the condition returns true also if operands are equal. If it is false, the condition returns false if the operands are equal.
        /// </summary>
        [JsonProperty(Order = 4, DefaultValueHandling = DefaultValueHandling.Include)]
        public bool? OrEqual { get; set; }

        [JsonIgnore]
        public IEnumerable<string> DependentIds
        {
            get
            {
                if (ExecuteOn != null)
                {
                    yield return ExecuteOn;
                }

                if (Value == null && ValueFrom != null)
                {
                    yield return ValueFrom;
                }
            }
        }

        public virtual bool TryExecute(IValueGetter valueGetter, string id, bool isRequirement, out bool value)
        {
            value = false;

            string userAnswer = string.IsNullOrEmpty(ExecuteOn) ? valueGetter.GetStringValueOf(id) : valueGetter.GetStringValueOf(ExecuteOn);

            // When the user has not input any value, the result of the test is Undetermined.
            if (userAnswer == Double.NaN.ToString(CultureInfo.InvariantCulture))
            {
                return false;
            }
            else
            {
                // test number
                bool userAnswerIsNumber = Decimal.TryParse(userAnswer, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal userAnswerNumber);

                // test time
                bool userAnswerIsTime = TimeSpan.TryParse(userAnswer, CultureInfo.InvariantCulture, out TimeSpan userAnswerTime);

                // test multi-photos (this syntax is used to catch the out variable)
                bool userAnswerIsMultiPhotos = false;
                if (!(userAnswerIsNumber || userAnswerIsTime))
                {
                    userAnswerIsMultiPhotos = this.IsMultiPhoto(userAnswer, out userAnswerNumber);
                }

                if (userAnswerIsNumber || userAnswerIsMultiPhotos)
                {
                    decimal vAsDecimal;
                    if (this.Value != null)
                    {
                        vAsDecimal = this.Value.Value;
                    }
                    else
                    {
                        string vueGetterAslValueFrom = valueGetter.GetStringValueOf(this.ValueFrom);
                        if (!decimal.TryParse(vueGetterAslValueFrom, NumberStyles.Number, CultureInfo.InvariantCulture, out vAsDecimal))
                        {
                            return false;
                        }
                    }

                    // for multiphoto, rounding down
                    vAsDecimal = userAnswerIsMultiPhotos ? Math.Floor(vAsDecimal) : vAsDecimal;

                    if (this.OrEqual != null)
                    {
                        value = OrEqual.Value ? userAnswerNumber <= vAsDecimal : userAnswerNumber < vAsDecimal;
                    }
                    else
                    {
                        value = isRequirement ? userAnswerNumber < vAsDecimal : userAnswerNumber <= vAsDecimal;
                    }
                    return true;
                }
                else if (userAnswerIsTime)
                {
                    TimeSpan vAsTimeSpan;
                    if (this.Value != null)
                    {
                        vAsTimeSpan = TimeSpan.FromSeconds((double)this.Value);
                    }
                    else
                    {
                        string vueGetterAslValueFrom = valueGetter.GetStringValueOf(this.ValueFrom);
                        if (!(TimeSpan.TryParse(vueGetterAslValueFrom, CultureInfo.InvariantCulture, out vAsTimeSpan)))
                        {
                            return false;
                        }
                    }

                    if (OrEqual != null)
                    {
                        value = OrEqual.Value ? userAnswerTime <= vAsTimeSpan : userAnswerTime < vAsTimeSpan;
                    }
                    else
                    {
                        value = isRequirement ? userAnswerTime < vAsTimeSpan : userAnswerTime <= vAsTimeSpan;
                    }
                    return true;
                }
                return false;
            }
        }

    }
}
