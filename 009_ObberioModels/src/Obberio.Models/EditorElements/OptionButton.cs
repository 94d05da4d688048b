using Newtonsoft.Json;
using Obberio.Models.Criteria.DTO;

namespace Obberio.Models.EditorElements
{
  public class OptionButton : State, IChoiceElement
  {
    public override bool ShouldValidateMissingTranslation => true;
  }
}
