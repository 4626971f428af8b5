// Stand-in for the pads, their driver and Windows' HID access: no real device is touched.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zalvazo.Exceptions;

namespace Zalvazo.Devices
{
	/// <summary>
	/// One opened device. Feature reports are kept in its file by report id (feature.XX=hex bytes):
	/// SetFeature stores the report, GetFeature returns the stored one.
	/// </summary>
	public class HidDevice : IDisposable
	{
		/// <summary>
		/// Windows' HID interface class.
		/// </summary>
		public static readonly Guid InterfaceGuid = new Guid("4d1e55b2-f16f-11cf-88cb-001111000030");

		private const int ErrorDeviceNotConnected = 0x48f;

		private readonly string m_file;
		private readonly string m_linkName;
		private readonly ushort m_vid;
		private readonly ushort m_pid;
		private readonly HidCapabilities m_capabilities = new HidCapabilities(104);

		/// <summary>
		/// Throws DeviceException when no such device is plugged in.
		/// </summary>
		public HidDevice(string linkName)
		{
			m_file = DeviceFolder.FindFile(linkName);
			if (m_file == null)
				throw new DeviceException("No such device: " + linkName);

			Dictionary<string, string> values = DeviceFolder.Read(m_file) ?? new Dictionary<string, string>();
			m_linkName = linkName;
			m_vid = (ushort)DeviceFolder.Number(Value(values, "vid"));
			m_pid = (ushort)DeviceFolder.Number(Value(values, "pid"));
		}

		internal string File
		{
			get { return m_file; }
		}

		public string LinkName
		{
			get { return m_linkName; }
		}

		public ushort Vid
		{
			get { return m_vid; }
		}

		public ushort Pid
		{
			get { return m_pid; }
		}

		public HidCapabilities Capabilities
		{
			get { return m_capabilities; }
		}

		public int LastError { get; private set; }

		/// <summary>
		/// report[0] is the report id. Returns 0, or the error when the device is unplugged.
		/// </summary>
		public int SetFeature(byte[] report)
		{
			try
			{
				DeviceFolder.Write(m_file, FeatureKey(report[0]), String.Join(" ", report.Select(b => b.ToString("x2")).ToArray()));
				LastError = 0;
			}
			catch (DeviceException)
			{
				LastError = ErrorDeviceNotConnected;
			}
			return LastError;
		}

		/// <summary>
		/// The stored report (its [0] is the id), or null when there is none or the device is unplugged.
		/// </summary>
		public byte[] GetFeature(byte reportId)
		{
			Dictionary<string, string> values = DeviceFolder.Read(m_file);
			LastError = values == null ? ErrorDeviceNotConnected : 0;
			string text = values == null ? null : Value(values, FeatureKey(reportId));
			if (text == null)
				return null;
			return text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(b => Byte.Parse(b, NumberStyles.HexNumber)).ToArray();
		}

		public void Dispose()
		{
		}

		internal static string Value(Dictionary<string, string> values, string key)
		{
			string value;
			return values.TryGetValue(key, out value) ? value : null;
		}

		private static string FeatureKey(byte reportId)
		{
			return "feature." + reportId.ToString("x2");
		}
	}

	public class HidCapabilities
	{
		private readonly int m_featureReportByteLength;

		internal HidCapabilities(int featureReportByteLength)
		{
			m_featureReportByteLength = featureReportByteLength;
		}

		public int FeatureReportByteLength
		{
			get { return m_featureReportByteLength; }
		}
	}
}
