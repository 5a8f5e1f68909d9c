namespace CalraTo.DeviceManagement.Models
{
    /// <summary>
    /// Data sent to the API when registering the device
    /// </summary>
    public class DeviceData
    {
        /// <summary>
        /// Unique ID of the device worldwide
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Readable name of the device
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Type of the device, kept as an integer like Device.DeviceType.
        /// </summary>
        public int DeviceType { get; set; }
    }
}
