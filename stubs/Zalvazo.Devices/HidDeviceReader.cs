// Stand-in for the pads, their driver and Windows' HID access: no real device is touched.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Zalvazo.Exceptions;

namespace Zalvazo.Devices
{
	/// <summary>
	/// Reads the device's input: lines appended to "&lt;device file&gt;.input". A line "hid value"
	/// (numbers decimal or 0x hex) changes that control; a line "report b0 b1 ..." (hex bytes) is
	/// a raw input report for HidDataReceived. The read thread polls the file. Control changes go
	/// to the callback on the thread that created the reader (when it has a synchronization
	/// context); raw reports are raised on the read thread.
	/// </summary>
	public class HidDeviceReader : IDisposable
	{
		private const int PollMilliseconds = 20;
		private const int AxisMax = 255;

		private readonly string m_linkName;
		private readonly string m_inputFile;
		private readonly EventHandler<HidControlEventArgs> m_callback;
		private readonly SynchronizationContext m_context;
		private readonly Dictionary<uint, HidControl> m_buttons = new Dictionary<uint, HidControl>();
		private readonly Dictionary<uint, HidControl> m_values = new Dictionary<uint, HidControl>();
		private readonly List<uint> m_latched = new List<uint>();
		private Thread m_thread;
		private volatile bool m_stop;
		private long m_position;

		public event EventHandler<HidDataEventArgs> HidDataReceived;

		public HidDeviceReader(string linkName) : this(linkName, null)
		{
		}

		/// <summary>
		/// Throws DeviceException when no such device is plugged in.
		/// </summary>
		public HidDeviceReader(string linkName, EventHandler<HidControlEventArgs> callback)
		{
			string file = DeviceFolder.FindFile(linkName);
			Dictionary<string, string> values = file == null ? null : DeviceFolder.Read(file);
			if (values == null)
				throw new DeviceException("No such device: " + linkName);

			m_linkName = linkName;
			m_inputFile = file + ".input";
			m_callback = callback;
			m_context = SynchronizationContext.Current;
			foreach (uint hid in DeviceFolder.Numbers(HidDevice.Value(values, "buttons")))
				m_buttons[hid] = new HidControl(hid, 0, 1, this);
			foreach (uint hid in DeviceFolder.Numbers(HidDevice.Value(values, "axes")))
				m_values[hid] = new HidControl(hid, (AxisMax + 1) / 2, AxisMax, this);
		}

		/// <summary>
		/// Still readable after Dispose.
		/// </summary>
		public string LinkName
		{
			get { return m_linkName; }
		}

		public Dictionary<uint, HidControl> ControlButtons
		{
			get { return m_buttons; }
		}

		public Dictionary<uint, HidControl> ControlValues
		{
			get { return m_values; }
		}

		/// <summary>
		/// The stand-in's input has no jitter to filter.
		/// </summary>
		public bool AntiJitterActivated { get; set; }

		/// <summary>
		/// A latched button toggles on each press, and its releases are not reported.
		/// </summary>
		public void SetButtonLatchedState(uint hid, bool latched)
		{
			lock (m_latched)
			{
				m_latched.Remove(hid);
				if (latched)
					m_latched.Add(hid);
			}
		}

		/// <summary>
		/// Only lines appended from now on are read.
		/// </summary>
		public void StartReadThread()
		{
			StopReadThread();
			m_position = System.IO.File.Exists(m_inputFile) ? new FileInfo(m_inputFile).Length : 0;
			m_stop = false;
			m_thread = new Thread(ReadLoop);
			m_thread.IsBackground = true;
			m_thread.Start();
		}

		public void StopReadThread()
		{
			m_stop = true;
			if (m_thread != null && m_thread != Thread.CurrentThread)
				m_thread.Join();
			m_thread = null;
		}

		public void Close()
		{
			StopReadThread();
		}

		public void Dispose()
		{
			StopReadThread();
		}

		private void ReadLoop()
		{
			while (!m_stop)
			{
				Thread.Sleep(PollMilliseconds);
				foreach (string line in NewLines())
				{
					try
					{
						Handle(line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
					}
					catch (Exception e) when (e is FormatException || e is OverflowException)
					{
						// a mistyped line is skipped
					}
				}
			}
		}

		/// <summary>
		/// The complete lines appended since the last call.
		/// </summary>
		private string[] NewLines()
		{
			try
			{
				using (FileStream stream = new FileStream(m_inputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
				{
					// A file made anew is read from its start.
					if (stream.Length < m_position)
						m_position = 0;
					stream.Position = m_position;
					byte[] bytes = new byte[stream.Length - m_position];
					int count = stream.Read(bytes, 0, bytes.Length);
					if (count == 0)
						return new string[0];
					int end = Array.LastIndexOf(bytes, (byte)'\n', count - 1) + 1;
					m_position += end;
					return Encoding.UTF8.GetString(bytes, 0, end).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
				}
			}
			catch (IOException)
			{
				return new string[0];
			}
		}

		private void Handle(string[] parts)
		{
			if (parts.Length > 1 && parts[0] == "report")
			{
				EventHandler<HidDataEventArgs> handler = HidDataReceived;
				if (handler != null)
					handler(this, new HidDataEventArgs(parts.Skip(1).Select(b => Byte.Parse(b, NumberStyles.HexNumber)).ToArray()));
				return;
			}
			if (parts.Length != 2)
				return;

			uint hid = DeviceFolder.Number(parts[0]);
			int value = (int)DeviceFolder.Number(parts[1]);
			HidControl control;
			if (!m_buttons.TryGetValue(hid, out control) && !m_values.TryGetValue(hid, out control))
				return;

			lock (m_latched)
			{
				if (m_latched.Contains(hid))
				{
					if (value == 0)
						return;
					value = control.Value == 0 ? 1 : 0;
				}
			}
			control.Value = value;

			if (m_callback == null)
				return;
			HidControlEventArgs args = new HidControlEventArgs(hid, value, control);
			if (m_context == null)
				m_callback(control, args);
			else
				m_context.Post(delegate { m_callback(control, args); }, null);
		}
	}

	/// <summary>
	/// One control of a device and its current value.
	/// </summary>
	public class HidControl
	{
		private readonly uint m_hid;
		private readonly int m_max;
		private readonly HidDeviceReader m_parentHidReader;

		internal HidControl(uint hid, int value, int max, HidDeviceReader parentHidReader)
		{
			m_hid = hid;
			Value = value;
			m_max = max;
			m_parentHidReader = parentHidReader;
		}

		public uint Hid
		{
			get { return m_hid; }
		}

		public int Value { get; internal set; }

		public int Max
		{
			get { return m_max; }
		}

		public HidDeviceReader ParentHidReader
		{
			get { return m_parentHidReader; }
		}
	}

	public class HidControlEventArgs : EventArgs
	{
		private readonly uint m_id;
		private readonly int m_value;
		private readonly HidControl m_sender;

		public HidControlEventArgs(uint id, int value, HidControl sender)
		{
			m_id = id;
			m_value = value;
			m_sender = sender;
		}

		public uint Id
		{
			get { return m_id; }
		}

		public int Value
		{
			get { return m_value; }
		}

		public HidControl Sender
		{
			get { return m_sender; }
		}
	}

	/// <summary>
	/// A raw input report: [0] report id, then its payload.
	/// </summary>
	public class HidDataEventArgs : EventArgs
	{
		private readonly byte[] m_data;

		internal HidDataEventArgs(byte[] data)
		{
			m_data = data;
		}

		public byte[] Data
		{
			get { return m_data; }
		}
	}
}
