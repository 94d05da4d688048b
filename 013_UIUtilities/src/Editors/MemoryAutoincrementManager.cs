/*
 * Refuses every autoincrement request, returning null with a not-available-when-importing message.
 */
using UIUtilities.Properties;

namespace UIUtilities.Editors
{
    public class MemoryAutoincrementManager : IAutoincrementManager
    {
        public string Get(string keyName, out string errorMessage)
        {
            errorMessage = Resources.FeatureNotAvailableWhenImporting;
            return null;
        }
    }
}
