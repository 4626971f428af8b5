// Stand-in for the pads, their driver and Windows' HID access: no real device is touched.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Zalvazo.Devices
{
	/// <summary>
	/// The devices plugged in now: the device files of the stand-in folder. While listening, the
	/// folder is polled and arrivals and removals are raised on the thread that called StartListen.
	/// </summary>
	public class DeviceList
	{
		private const int PollMilliseconds = 250;

		private readonly object m_padlock = new object();
		private SynchronizationContext m_context;
		private Timer m_timer;
		private List<string> m_known = new List<string>();

		public event EventHandler<DeviceChangeEventArgs> OnDeviceAdded;
		public event EventHandler<DeviceChangeEventArgs> OnDeviceRemoved;

		/// <summary>
		/// Every stand-in device offers every interface, so the interface is not looked at.
		/// </summary>
		public DeviceList(Guid interfaceGuid)
		{
		}

		public List<Device> Devices
		{
			get { return LinkNames().Select(link => new Device(link)).ToList(); }
		}

		public void StartListen()
		{
			lock (m_padlock)
			{
				m_context = SynchronizationContext.Current;
				m_known = LinkNames();
				if (m_timer == null)
					m_timer = new Timer(Poll, null, PollMilliseconds, Timeout.Infinite);
			}
		}

		public void StopListen()
		{
			lock (m_padlock)
			{
				if (m_timer != null)
					m_timer.Dispose();
				m_timer = null;
			}
		}

		/// <summary>
		/// Raises OnDeviceAdded, on the calling thread, for every device present.
		/// </summary>
		public void EnumerateExistingDevices()
		{
			foreach (Device device in Devices)
				Raise(true, device);
		}

		private static List<string> LinkNames()
		{
			List<string> links = new List<string>();
			foreach (string file in DeviceFolder.DeviceFiles())
			{
				Dictionary<string, string> values = DeviceFolder.Read(file);
				// A file still being written may have no link yet; it counts once it has.
				if (values != null && values.ContainsKey("link"))
					links.Add(values["link"]);
			}
			return links;
		}

		private void Poll(object state)
		{
			lock (m_padlock)
			{
				if (m_timer == null)
					return;

				List<string> now = LinkNames();
				foreach (string link in m_known.Where(link => !now.Contains(link, StringComparer.OrdinalIgnoreCase)))
					Post(false, new Device(link));
				foreach (string link in now.Where(link => !m_known.Contains(link, StringComparer.OrdinalIgnoreCase)))
					Post(true, new Device(link));
				m_known = now;

				m_timer.Change(PollMilliseconds, Timeout.Infinite);
			}
		}

		private void Post(bool added, Device device)
		{
			if (m_context == null)
				Raise(added, device);
			else
				m_context.Post(delegate { Raise(added, device); }, null);
		}

		private void Raise(bool added, Device device)
		{
			EventHandler<DeviceChangeEventArgs> handler = added ? OnDeviceAdded : OnDeviceRemoved;
			if (handler != null)
				handler(this, new DeviceChangeEventArgs(device));
		}
	}

	public class Device
	{
		private readonly string m_linkName;

		internal Device(string linkName)
		{
			m_linkName = linkName;
		}

		public string LinkName
		{
			get { return m_linkName; }
		}
	}

	public class DeviceChangeEventArgs : EventArgs
	{
		private readonly Device m_device;

		internal DeviceChangeEventArgs(Device device)
		{
			m_device = device;
		}

		public Device Device
		{
			get { return m_device; }
		}
	}
}
