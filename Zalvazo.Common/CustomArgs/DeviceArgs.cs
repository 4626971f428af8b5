using System;
using Zalvazo.Devices;

namespace Zalvazo.CustomArgs
{
    /// <summary>
    /// The current device changed; Device is null when no device is connected.
    /// </summary>
    public class DeviceChangedArgs : EventArgs
    {
        public DeviceChangedArgs(TorontoDevice device)
        {
            Device = device;
        }

        public TorontoDevice Device { get; private set; }
    }

    public class HidDeviceOpenedArgs : EventArgs
    {
        public HidDeviceOpenedArgs(HidDeviceReader hidDevice)
        {
            HidDevice = hidDevice;
        }

        public HidDeviceReader HidDevice { get; private set; }
    }

    public class HidDeviceClosedArgs : EventArgs
    {
        public HidDeviceClosedArgs(string linkName)
        {
            LinkName = linkName;
        }

        public string LinkName { get; private set; }
    }
}
