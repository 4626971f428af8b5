using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Zalvazo.Common.NodeTree;
using Zalvazo.Common.NodeTree.Schema.SD;
using Zalvazo.CustomArgs;
using Zalvazo.Devices;
using Zalvazo.Exceptions;
using Zalvazo.File;
using Zalvazo.ProfileEvents;

namespace Zalvazo.DeviceSeeds
{
	/// <summary>
	/// The seeds (one per product) the editor knows, the current one, and the devices plugged in.
	/// A device belongs to the seed whose Guid is its balias.
	/// </summary>
	public class Seeds : IEnumerable<Seed>
	{
		private static readonly Seeds s_instance = new Seeds();

		private readonly List<Seed> m_seeds = new List<Seed>();
		private readonly DeviceList m_deviceList = new DeviceList(HidDevice.InterfaceGuid);
		private readonly string m_cmdLineLink = string.Empty;
		private int m_curIndex = -1;

		private Seeds()
		{
			// "-link <link name>" names the device to use.
			string[] args = Environment.GetCommandLineArgs();
			for (int i = 1; i + 1 < args.Length; i++)
			{
				if (args[i] == "-link")
					m_cmdLineLink = args[i + 1];
			}
		}

		public static Seeds Instance
		{
			get { return s_instance; }
		}

		public DeviceList DeviceList
		{
			get { return m_deviceList; }
		}

		public string CmdLineLink
		{
			get { return m_cmdLineLink; }
		}

		public int SeedCount
		{
			get { return m_seeds.Count; }
		}

		/// <summary>
		/// With more than one seed the user picks the product, so no device is needed.
		/// </summary>
		public bool ShowSeedList
		{
			get { return m_seeds.Count > 1; }
		}

		/// <summary>
		/// Null when no seed is chosen.
		/// </summary>
		public Seed CurSeed
		{
			get { return m_curIndex >= 0 && m_curIndex < m_seeds.Count ? m_seeds[m_curIndex] : null; }
		}

		/// <summary>
		/// Choosing a seed raises SeedChanged; an index that names no seed is ignored.
		/// </summary>
		public int CurIndex
		{
			set
			{
				if (value < 0 || value >= m_seeds.Count)
					return;
				m_curIndex = value;
				EventsInstance.Events.SeedChanged.Broadcast(new SeedChangedArgs(CurSeed));
			}
		}

		public Guid CurBalias
		{
			get { return CurSeed == null ? Guid.Empty : CurSeed.Guid; }
		}

		/// <summary>
		/// The alias of the current seed's plugged-in device, or Guid.Empty.
		/// </summary>
		public Guid CurAlias
		{
			get
			{
				Device device = PluggedInSeed;
				return device == null ? Guid.Empty : TorontoDevice.GetAlias(device.LinkName);
			}
		}

		/// <summary>
		/// The plugged-in device of the current seed, or null.
		/// </summary>
		public Device PluggedInSeed
		{
			get { return CurSeed == null ? null : FindPluggedInDeviceWithBalias(CurSeed.Guid); }
		}

		public bool CurSeedPluggedIn
		{
			get { return PluggedInSeed != null; }
		}

		/// <summary>
		/// Adds the seed files of the local and then the common seed folder. A seed whose Guid is
		/// known already is skipped, so calling it again changes nothing.
		/// </summary>
		public void LoadSeeds()
		{
			LoadSeeds(Folders.LocalSeed);
			LoadSeeds(Folders.CommonSeed);
		}

		/// <summary>
		/// Adds a seed given as seed file text.
		/// </summary>
		public void AddSeed(string xml)
		{
			SDFile file = new SDFile();
			if (file.Open(new StringReader(xml)))
				Add(file.Root);
		}

		public void InitializeAnEmptySeedList()
		{
			m_seeds.Clear();
			m_curIndex = -1;
		}

		/// <summary>
		/// Chooses the seed of the device named on the command line, else of the first plugged-in
		/// device with a seed, and raises SeedChanged. False when neither is found.
		/// </summary>
		public bool SetInitialSeed()
		{
			int index = -1;
			if (!string.IsNullOrEmpty(m_cmdLineLink))
			{
				try
				{
					TorontoDevice device = new TorontoDevice(m_cmdLineLink);
					index = m_seeds.FindIndex(seed => seed.Guid == device.Balias);
					device.Close();
				}
				catch (DeviceException)
				{
				}
			}
			if (index < 0)
				index = m_seeds.FindIndex(seed => FindPluggedInDeviceWithBalias(seed.Guid) != null);
			if (index < 0)
				return false;

			CurIndex = index;
			return true;
		}

		public Device FindPluggedInDeviceWithAlias(Guid alias)
		{
			return FindPluggedInDevice(device => device.Alias == alias);
		}

		public Device FindPluggedInDeviceWithBalias(Guid balias)
		{
			return FindPluggedInDevice(device => device.Balias == balias);
		}

		public Device FindDeviceWithLinkName(string linkName)
		{
			return m_deviceList.Devices.Find(device => string.Compare(device.LinkName, linkName, StringComparison.OrdinalIgnoreCase) == 0);
		}

		/// <summary>
		/// Marks the current seed's Controller in the profile to be saved, with the path to it,
		/// the seed's description of the device (Members, ControlList) and its first shift, so that
		/// a profile saved before any edit has a saved shift for later edits.
		/// </summary>
		public void EnsureControllerMarkedAsSave(Base root)
		{
			if (CurSeed == null)
				return;
			Base list = root.FindChild(ControllerList.StaticTag);
			if (list == null)
				return;

			foreach (Base node in list)
			{
				Controller controller = node as Controller;
				if (controller == null || controller.Guid != CurSeed.Guid)
					continue;

				controller.UpSaveFlag(true);
				foreach (Base child in controller)
				{
					if (child is Member || child is ControlList)
						SaveAll(child);
					else if (child is ShiftList)
					{
						Base shift = child.FindChild(Shift.StaticTag);
						if (shift != null)
							shift.UpSaveFlag(true);
					}
				}
			}
		}

		/// <summary>
		/// Every command that a saved assignment uses is saved in the profile's CommandList; one
		/// the list lacks is copied from the current seed's commands.
		/// </summary>
		public void EnsureAssignedSeedCommandsAreSavedToCommandList(Base root)
		{
			CommandList commands = root.FindChild(CommandList.StaticTag) as CommandList;
			if (commands == null)
				return;

			List<Guid> assigned = new List<Guid>();
			CollectAssignedCommands(root, assigned);
			foreach (Guid guid in assigned)
			{
				Base command = FindCommand(commands, guid);
				if (command == null && CurSeed != null)
				{
					Base seedCommand = FindCommand(CurSeed.Commands, guid);
					if (seedCommand != null)
						command = seedCommand.CloneEnsureSave(commands);
				}
				if (command != null)
					command.UpSaveFlag(true);
			}
		}

		public IEnumerator<Seed> GetEnumerator()
		{
			return m_seeds.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private void LoadSeeds(string folder)
		{
			if (!Directory.Exists(folder))
				return;
			foreach (string path in Directory.GetFiles(folder, "*.xml"))
			{
				SDFile file = new SDFile();
				if (file.Open(path))
					Add(file.Root);
			}
		}

		/// <summary>
		/// A root without a Controller, or with a known Guid, is skipped.
		/// </summary>
		private void Add(Base root)
		{
			Controller controller = root.FindChildRecursive(Controller.StaticTag) as Controller;
			if (controller == null || m_seeds.Exists(seed => seed.Guid == controller.Guid))
				return;
			m_seeds.Add(new Seed(root, controller));
		}

		private Device FindPluggedInDevice(Predicate<TorontoDevice> match)
		{
			foreach (Device device in m_deviceList.Devices)
			{
				try
				{
					TorontoDevice opened = new TorontoDevice(device.LinkName);
					opened.Close();
					if (match(opened))
						return device;
				}
				catch (DeviceException)
				{
					// unplugged meanwhile
				}
			}
			return null;
		}

		private static void SaveAll(Base node)
		{
			node.Save = true;
			foreach (Base child in node)
				SaveAll(child);
		}

		/// <summary>
		/// The commands used under saved nodes: what the file will hold.
		/// </summary>
		private static void CollectAssignedCommands(Base node, List<Guid> assigned)
		{
			foreach (Base child in node)
			{
				if (child.Save == false || child is CommandList)
					continue;

				Band band = child as Band;
				ShiftCommand shiftCommand = child as ShiftCommand;
				Directional directional = child as Directional;
				if (band != null)
					assigned.Add(band.Command);
				if (shiftCommand != null)
					assigned.Add(shiftCommand.Command);
				if (directional != null)
				{
					assigned.Add(directional.Up);
					assigned.Add(directional.Down);
				}
				CollectAssignedCommands(child, assigned);
			}
		}

		private static Base FindCommand(CommandList commands, Guid guid)
		{
			if (commands == null || guid == Guid.Empty)
				return null;
			foreach (Base node in commands)
			{
				Command command = node as Command;
				if (command != null && command.Guid == guid)
					return command;
			}
			return null;
		}
	}
}
