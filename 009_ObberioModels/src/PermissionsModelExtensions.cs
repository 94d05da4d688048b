/*
 * Builds a permissions model for a custom role, keyed by the role's Id, by calling
 * SetAllPermissionsTo with the role and true.
 */
using Newtonsoft.Json;
using Peak.Tools;
using Peak.Tools.Serialization;

namespace Obberio.Models
{
  public static class PermissionsModelExtensions
  {
    public static PermissionsModel ToPermissionsModel(this CustomRole customRole)
    {
      var pm = new PermissionsModel(customRole.Id);
      return pm.SetAllPermissionsTo(customRole, true);
    }
  }
}
