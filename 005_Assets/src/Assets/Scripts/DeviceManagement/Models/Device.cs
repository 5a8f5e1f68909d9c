using System;

namespace CalraTo.DeviceManagement.Models
{
    /// <summary>
    /// Device
    /// </summary>
    public class Device
    {
        /// <summary>
        /// Device ID
        /// </summary>
        public int? ID { get; set; }

        /// <summary>
        /// Type of the device
        /// </summary>
        public int DeviceType { get; set; }

        /// <summary>
        /// ID of the device in the system
        /// </summary>
        public string OsSpecificIdDevice { get; set; }

        /// <summary>
        /// Id used for notifications
        /// </summary>
        public string NotificationToken { get; set; }

        /// <summary>
        /// Readable name for user
        /// </summary>
        public string Name { get; set; }
    }
}
