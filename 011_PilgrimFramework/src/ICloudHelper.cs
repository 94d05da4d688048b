namespace PilgrimFramework
{
    /// <summary>
    /// Container-registered IICloudHelper; SqlOperator calls DisableICloud with each opened
    /// database path.
    /// </summary>
    internal class ICloudHelper : IICloudHelper
    {
        public void DisableICloud(string databasePath)
        {
        }
    }
}
