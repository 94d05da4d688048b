namespace Obberio.Models
{
    /// <summary>
    ///Serialized in XML as StructureDeviceType
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// Starts at 1, so a default 0 matches no device.
        /// </summary>
        Ipad = 1,
        Windows = 2,
        WebApp = 3
    }
}
