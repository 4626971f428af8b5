// Stand-in for the pads, their driver and Windows' HID access: no real device is touched.
using System;

namespace Zalvazo.Exceptions
{
	/// <summary>
	/// Raised where the driver fails, such as a device that is not plugged in.
	/// </summary>
	public class DeviceException : Exception
	{
		public DeviceException(string message) : base(message)
		{
		}
	}
}
