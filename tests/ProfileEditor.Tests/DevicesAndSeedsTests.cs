using System;
using System.IO;
using System.Linq;
using Xunit;
using Zalvazo.Common.NodeTree.Schema.SD;
using Zalvazo.CustomArgs;
using Zalvazo.DeviceSeeds;
using Zalvazo.ProfileEvents;

namespace ProfileEditor.Tests
{
	/// <summary>
	/// The seeds, with devices plugged into a stand-in folder of each test's own.
	/// </summary>
	[Collection("Device stand-in")]
	public class DevicesAndSeedsTests : IDisposable
	{
		/// <summary>
		/// The balias the last test expects LoadSeeds to find among the shipped seeds.
		/// </summary>
		private static readonly Guid Lynx9Balias = new Guid("f95f4079-e5f0-437b-bf66-293801107919");

		/// <summary>
		/// A fresh name per test keeps device files left by another run from counting as plugged
		/// in.
		/// </summary>
		private readonly string m_folder = Path.Combine(Path.GetTempPath(), "zalvazo-devices-test-" + Guid.NewGuid());

		public DevicesAndSeedsTests()
		{
			Directory.CreateDirectory(m_folder);
			// The variable is process-wide and read on each folder access, so it must be set
			// before any seed or device call.
			Environment.SetEnvironmentVariable("ZALVAZO_DEVICES", m_folder);
		}

		public void Dispose()
		{
			// The recursive delete also removes the device files, which unplugs every device of
			// the test.
			Directory.Delete(m_folder, true);
		}

		private string PlugIn(string name, Guid balias)
		{
			string link = @"\\?\hid#" + name;
			// The link line makes the file count as a plugged-in device, and balias ties the
			// device to the seed whose Controller Guid matches.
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
			// Hid 589825 is 0x90001, the first button PlugIn lists.
			return "<Profile><ControllerList><Controller Guid=\"" + balias + "\" Group=\"Test\"><Member Name=\"Pad\" />"
				+ "<ControlList><ControlButton Hid=\"589825\" /></ControlList></Controller></ControllerList></Profile>";
		}

		[Fact]
		public void SetInitialSeedPicksTheSeedOfThePluggedInDeviceAndRaisesSeedChanged()
		{
			Guid other = Guid.NewGuid(), plugged = Guid.NewGuid();
			Seeds.Instance.InitializeAnEmptySeedList();
			Seeds.Instance.AddSeed(SeedXml(other));
			Seeds.Instance.AddSeed(SeedXml(plugged));
			// Only the second seed has a device, so picking by list order would fail the asserts
			// below.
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
				// Unregistering in finally keeps the handler out of later tests that share the
				// event hub.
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
			// AddTo puts a copy into the profile, not the seed's own controller.
			Assert.NotSame(seed.Controller, first);
			Assert.Equal(balias, first.Guid);
			// One ControllerList child after two calls shows the second call reused the first
			// controller.
			Assert.Equal(1, profile.FindChild(ControllerList.StaticTag).NChildren);
			Assert.NotNull(first.FindChild(ControlList.StaticTag));
		}

		[Fact]
		public void LoadSeedsFindsTheShippedLynx9SeedOnce()
		{
			Seeds.Instance.InitializeAnEmptySeedList();
			Seeds.Instance.LoadSeeds();
			// Loading twice makes the Single call below throw if the seed was added again.
			Seeds.Instance.LoadSeeds();

			Seed lynx9 = Seeds.Instance.Single(seed => seed.Guid == Lynx9Balias);
			ControlList controls = (ControlList)lynx9.Controller.FindChild(ControlList.StaticTag);
			foreach (uint stickAxis in new uint[] { 0x10030, 0x10031, 0x10032, 0x10035 })
				Assert.IsType<ControlAxis>(ControlProgrammable.FindProgrammableControl(stickAxis, controls));
		}
	}
}
