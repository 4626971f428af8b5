// Stand-in for the pads, their driver and Windows' HID access: no real device is touched.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Zalvazo.Devices
{
	/// <summary>
	/// The stand-in's state: the folder named by the environment variable ZALVAZO_DEVICES
	/// (default &lt;temp&gt;/zalvazo-devices). Each "*.device" file in it is one plugged-in device,
	/// written as key=value lines (link, alias, balias, vid, pid, driver, buttons, axes, profile,
	/// feature.XX); lines starting with # are comments. Creating the file plugs the device in,
	/// deleting it unplugs it.
	/// </summary>
	internal static class DeviceFolder
	{
		private static readonly object Padlock = new object();

		internal static string Folder
		{
			get
			{
				string folder = Environment.GetEnvironmentVariable("ZALVAZO_DEVICES");
				return String.IsNullOrEmpty(folder) ? Path.Combine(Path.GetTempPath(), "zalvazo-devices") : folder;
			}
		}

		internal static string[] DeviceFiles()
		{
			string folder = Folder;
			return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.device") : new string[0];
		}

		/// <summary>
		/// The file of the plugged-in device with that link name, or null.
		/// </summary>
		internal static string FindFile(string linkName)
		{
			foreach (string file in DeviceFiles())
			{
				Dictionary<string, string> values = Read(file);
				if (values != null && values.ContainsKey("link") && String.Compare(values["link"], linkName, StringComparison.OrdinalIgnoreCase) == 0)
					return file;
			}
			return null;
		}

		/// <summary>
		/// The device file's entries, or null when the device is unplugged.
		/// </summary>
		internal static Dictionary<string, string> Read(string file)
		{
			string[] lines;
			lock (Padlock)
			{
				try
				{
					lines = File.ReadAllLines(file);
				}
				catch (IOException)
				{
					return null;
				}
			}

			Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string line in lines)
			{
				int equals = line.IndexOf('=');
				if (equals > 0 && !line.StartsWith("#"))
					values[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
			}
			return values;
		}

		/// <summary>
		/// Replaces the entry's line, or appends one. Throws DeviceException when the device is unplugged.
		/// </summary>
		internal static void Write(string file, string key, string value)
		{
			lock (Padlock)
			{
				List<string> lines;
				try
				{
					lines = new List<string>(File.ReadAllLines(file));
				}
				catch (IOException)
				{
					throw new Zalvazo.Exceptions.DeviceException("Device not connected");
				}

				int index = lines.FindIndex(line => line.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase));
				if (index < 0)
					lines.Add(key + "=" + value);
				else
					lines[index] = key + "=" + value;
				File.WriteAllLines(file, lines.ToArray());
			}
		}

		/// <summary>
		/// Decimal, or hexadecimal with a 0x prefix; 0 when missing.
		/// </summary>
		internal static uint Number(string text)
		{
			if (String.IsNullOrEmpty(text))
				return 0;
			if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
				return UInt32.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			return UInt32.Parse(text, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Space separated numbers.
		/// </summary>
		internal static List<uint> Numbers(string text)
		{
			List<uint> numbers = new List<uint>();
			foreach (string part in (text ?? String.Empty).Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
				numbers.Add(Number(part));
			return numbers;
		}

		internal static Guid ToGuid(string text)
		{
			Guid guid;
			return Guid.TryParse(text, out guid) ? guid : Guid.Empty;
		}
	}
}
