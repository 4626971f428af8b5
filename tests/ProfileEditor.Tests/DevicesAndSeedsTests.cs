using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using Zalvazo.Common.NodeTree.Schema.SD;
using Zalvazo.CustomArgs;
using Zalvazo.DeviceSeeds;
using Zalvazo.Devices;
using Zalvazo.Exceptions;
using Zalvazo.ProfileEvents;

namespace ProfileEditor.Tests
{
	/// <summary>
	/// The device stand-in and the seeds; every test plugs its devices into a folder of its own.
	/// </summary>
	[Collection("Device stand-in")]
	public class DevicesAndSeedsTests : IDisposable
	{
		private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
		private static readonly Guid Lynx9Balias = new Guid("f95f4079-e5f0-437b-bf66-293801107919");

		private readonly string m_folder = Path.Combine(Path.GetTempPath(), "zalvazo-devices-test-" + Guid.NewGuid());

		public DevicesAndSeedsTests()
		{
			Directory.CreateDirectory(m_folder);
			Environment.SetEnvironmentVariable("ZALVAZO_DEVICES", m_folder);
		}

		public void Dispose()
		{
			Directory.Delete(m_folder, true);
		}

		private string PlugIn(string name, Guid balias)
		{
			string link = @"\\?\hid#" + name;
			File.WriteAllText(DeviceFile(name), "# stand-in device\nlink=" + link + "\nalias=" + Guid.NewGuid() + "\nbalias=" + balias
				+ "\nvid=0x0738\npid=0x5267\ndriver=1.2.3.4\nbuttons=0x90001 0x90002\naxes=0x10030\n");
			return link;
		}

		private string DeviceFile(string name)
		{
			return Path.Combine(m_folder, name + ".device");
		}

		private static string SeedXml(Guid balias)
		{
			return "<Profile><ControllerList><Controller Guid=\"" + balias + "\" Group=\"Test\"><Member Name=\"Pad\" />"
				+ "<ControlList><ControlButton Hid=\"589825\" /></ControlList></Controller></ControllerList></Profile>";
		}

		[Fact]
		public void DeviceFileAppearingAndDisappearingRaisesAddedAndRemoved()
		{
			DeviceList list = new DeviceList(HidDevice.InterfaceGuid);
			string added = null, removed = null;
			ManualResetEvent addedEvent = new ManualResetEvent(false), removedEvent = new ManualResetEvent(false);
			list.OnDeviceAdded += (sender, e) => { added = e.Device.LinkName; addedEvent.Set(); };
			list.OnDeviceRemoved += (sender, e) => { removed = e.Device.LinkName; removedEvent.Set(); };
			list.StartListen();
			try
			{
				string link = PlugIn("pad", Lynx9Balias);
				Assert.True(addedEvent.WaitOne(Wait));
				Assert.Equal(link, added);

				File.Delete(DeviceFile("pad"));
				Assert.True(removedEvent.WaitOne(Wait));
				Assert.Equal(link, removed);
			}
			finally
			{
				list.StopListen();
			}
		}

		[Fact]
		public void ProfileAssignedToTheDeviceIsItsActiveProfileUntilCleared()
		{
			string link = PlugIn("pad", Lynx9Balias);
			TorontoDevice device = new TorontoDevice(link);

			device.Profile = @"C:\Profiles\race.pr0";
			Assert.Equal(@"C:\Profiles\race.pr0", TorontoDevice.GetActiveProfile(link));

			device.ClearProfile();
			Assert.Equal(string.Empty, TorontoDevice.GetActiveProfile(link));

			// Unplugged: the driver fails, as the editor expects.
			File.Delete(DeviceFile("pad"));
			Assert.Throws<DeviceException>(() => device.Profile = @"C:\Profiles\race.pr0");
			Assert.Throws<DeviceException>(() => new TorontoDevice(link));
		}

		[Fact]
		public void InputLineReachesTheReaderCallbackWithHidAndValue()
		{
			string link = PlugIn("pad", Lynx9Balias);
			HidControlEventArgs received = null;
			ManualResetEvent receivedEvent = new ManualResetEvent(false);
			using (HidDeviceReader reader = new HidDeviceReader(link, (sender, e) => { received = e; receivedEvent.Set(); }))
			{
				reader.StartReadThread();
				File.AppendAllText(DeviceFile("pad") + ".input", "0x90002 1\n");

				Assert.True(receivedEvent.WaitOne(Wait));
				Assert.Equal(0x90002u, received.Id);
				Assert.Equal(1, received.Value);
				Assert.Same(reader, received.Sender.ParentHidReader);
			}
		}

		[Fact]
		public void SetInitialSeedPicksTheSeedOfThePluggedInDeviceAndRaisesSeedChanged()
		{
			Guid other = Guid.NewGuid(), plugged = Guid.NewGuid();
			Seeds.Instance.InitializeAnEmptySeedList();
			Seeds.Instance.AddSeed(SeedXml(other));
			Seeds.Instance.AddSeed(SeedXml(plugged));
			PlugIn("pad", plugged);

			Seed changedTo = null;
			Handler<SeedChangedArgs> handler = args => changedTo = args.Seed;
			EventsInstance.Events.SeedChanged.Register(handler);
			try
			{
				Assert.True(Seeds.Instance.SetInitialSeed());
			}
			finally
			{
				EventsInstance.Events.SeedChanged.Unregister(handler);
			}

			Assert.Equal(plugged, Seeds.Instance.CurBalias);
			Assert.Same(Seeds.Instance.CurSeed, changedTo);
			Assert.True(Seeds.Instance.CurSeedPluggedIn);
		}

		[Fact]
		public void SeedAddToAddsTheSeedsControllerOnce()
		{
			Guid balias = Guid.NewGuid();
			Seeds.Instance.InitializeAnEmptySeedList();
			Seeds.Instance.AddSeed(SeedXml(balias));
			Seed seed = Seeds.Instance.Single();
			Profile profile = new Profile(null);

			Controller first = seed.AddTo(profile);
			Controller second = seed.AddTo(profile);

			Assert.Same(first, second);
			Assert.NotSame(seed.Controller, first);
			Assert.Equal(balias, first.Guid);
			Assert.Equal(1, profile.FindChild(ControllerList.StaticTag).NChildren);
			Assert.NotNull(first.FindChild(ControlList.StaticTag));
		}

		[Fact]
		public void LoadSeedsFindsTheShippedLynx9SeedOnce()
		{
			Seeds.Instance.InitializeAnEmptySeedList();
			Seeds.Instance.LoadSeeds();
			Seeds.Instance.LoadSeeds();

			Seed lynx9 = Seeds.Instance.Single(seed => seed.Guid == Lynx9Balias);
			ControlList controls = (ControlList)lynx9.Controller.FindChild(ControlList.StaticTag);
			Assert.Equal(32, controls.NChildren);
			foreach (uint stickAxis in new uint[] { 0x10030, 0x10031, 0x10032, 0x10035 })
				Assert.IsType<ControlAxis>(ControlProgrammable.FindProgrammableControl(stickAxis, controls));
		}
	}
}
