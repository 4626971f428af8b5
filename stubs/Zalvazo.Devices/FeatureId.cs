// Stand-in for the pads, their driver and Windows' HID access: no real device is touched.
namespace Zalvazo.Devices.FeatureIds
{
	/// <summary>
	/// Feature report ids. They differ from the ids the plug-in writes itself (0x01 save, 0x0b
	/// curve, 0xfd charge, 0xfe reboot).
	/// </summary>
	public static class FeatureId
	{
		public const byte VersionNumber = 0x02;
		public const byte BatteryLevel = 0x03;
		public const byte PowerTimer = 0x04;
	}
}
