/*
 * Behaves as State, except that ShouldValidateMissingTranslation always returns true.
 */
using Newtonsoft.Json;

namespace Obberio.Models.EditorElements
{
  public class OptionButton : State, IChoiceElement
  {
    public override bool ShouldValidateMissingTranslation => true;
  }
}
