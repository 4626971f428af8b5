// Stand-in for the pads, their driver and Windows' HID access: no real device is touched.
using System;
using System.Collections.Generic;
using Zalvazo.Exceptions;

namespace Zalvazo.Devices
{
	/// <summary>
	/// A device opened through the driver: its ids, driver version and assigned profile (the
	/// profile entry of its file, empty for none).
	/// </summary>
	public class TorontoDevice : HidDevice
	{
		private readonly Guid m_alias;
		private readonly Guid m_balias;
		private readonly VersionInfo m_version;

		public TorontoDevice(string linkName) : base(linkName)
		{
			Dictionary<string, string> values = DeviceFolder.Read(File) ?? new Dictionary<string, string>();
			m_alias = DeviceFolder.ToGuid(Value(values, "alias"));
			m_balias = DeviceFolder.ToGuid(Value(values, "balias"));
			Version version;
			if (System.Version.TryParse(Value(values, "driver"), out version))
				m_version = new VersionInfo(version);
		}

		public Guid Alias
		{
			get { return m_alias; }
		}

		public Guid Balias
		{
			get { return m_balias; }
		}

		/// <summary>
		/// Null when the file names no driver version.
		/// </summary>
		public VersionInfo Version
		{
			get { return m_version; }
		}

		/// <summary>
		/// Throws DeviceException when the device is unplugged.
		/// </summary>
		public string Profile
		{
			get
			{
				Dictionary<string, string> values = DeviceFolder.Read(File);
				if (values == null)
					throw new DeviceException("Device not connected");
				return Value(values, "profile") ?? String.Empty;
			}
			set { DeviceFolder.Write(File, "profile", value); }
		}

		public void ClearProfile()
		{
			Profile = String.Empty;
		}

		/// <summary>
		/// The stand-in always reports raw; this only says whether the device is still there.
		/// </summary>
		public bool StartCplMode()
		{
			return DeviceFolder.Read(File) != null;
		}

		public bool StopCplMode()
		{
			return DeviceFolder.Read(File) != null;
		}

		public void Close()
		{
			Dispose();
		}

		/// <summary>
		/// Guid.Empty when no such device is known.
		/// </summary>
		public static Guid GetAlias(string linkName)
		{
			try
			{
				return new TorontoDevice(linkName).Alias;
			}
			catch (DeviceException)
			{
				return Guid.Empty;
			}
		}

		public static string GetActiveProfile(string linkName)
		{
			return new TorontoDevice(linkName).Profile;
		}

		public static VersionInfo GetDriverVersion(string linkName)
		{
			return new TorontoDevice(linkName).Version;
		}
	}

	public class VersionInfo
	{
		private readonly Version m_version;

		internal VersionInfo(Version version)
		{
			m_version = version;
		}

		/// <summary>
		/// "a.b.c.d".
		/// </summary>
		public override string ToString()
		{
			return m_version.ToString();
		}
	}
}
