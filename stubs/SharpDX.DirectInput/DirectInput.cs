// Stands in for SharpDX.DirectInput's DirectInput and device enumeration: the only device is one
// driving wheel, present while the environment variable CODRIVER_WHEEL names an existing text file.
using System;
using System.Collections.Generic;
using System.IO;

namespace SharpDX.DirectInput
{
    /// <summary>
    /// Kind of device asked for
    /// </summary>
    public enum DeviceType
    {
        Driving
    }

    /// <summary>
    /// Which devices are listed
    /// </summary>
    public enum DeviceEnumerationFlags
    {
        AllDevices
    }

    /// <summary>
    /// A device found by GetDevices
    /// </summary>
    public class DeviceInstance
    {
        public Guid InstanceGuid;
    }

    /// <summary>
    /// Lists the devices
    /// </summary>
    public class DirectInput
    {
        /// <summary>
        /// Guid of the wheel, the same for the whole process
        /// </summary>
        internal static readonly Guid WheelGuid = Guid.NewGuid();

        /// <summary>
        /// The wheel's file, or null when there is no wheel
        /// </summary>
        internal static string WheelFile()
        {
            var file = Environment.GetEnvironmentVariable("CODRIVER_WHEEL");
            return !String.IsNullOrEmpty(file) && File.Exists(file) ? file : null;
        }

        /// <summary>
        /// The wheel when its file exists, else nothing
        /// </summary>
        public IList<DeviceInstance> GetDevices(DeviceType deviceType, DeviceEnumerationFlags enumerationFlags)
        {
            var devices = new List<DeviceInstance>();
            if (WheelFile() != null)
                devices.Add(new DeviceInstance { InstanceGuid = WheelGuid });
            return devices;
        }

        /// <summary>
        /// Nothing is held, so nothing is released
        /// </summary>
        public void Dispose()
        {
        }
    }
}
