/*
 * Drives ProfileDoc through new, edit, save and reopen against one seed held in the Seeds
 * singleton. The constructor replaces the seed list with a controller holding a button, an axis
 * and a hat, plus one shift that falls back to itself. Dispose empties the list and deletes the
 * temp folder. DocFileOps.New creates documents and DocFileOps.Save writes them to the title path.
 * Doc.File.Open reads them back, and each test calls OnNewDoc after opening before it reads the
 * shift list.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using TorvavoDoc;
using Zalvazo.Common.NodeTree;
using Zalvazo.Common.NodeTree.Schema.SD;
using Zalvazo.CustomArgs;
using Zalvazo.DeviceSeeds;
using Zalvazo.ProfileControl;
using Zalvazo.ProfileEvents;
using Zalvazo.ProfileEditorControl;

namespace ProfileEditor.Tests
{
	/// <summary>
	/// ProfileDoc driven the way MainForm drives it, over a seed with a button, an axis and a hat.
	/// </summary>
	[Collection("Device stand-in")]
	public class ProfileDocTests : IDisposable
	{
		/// <summary>
		/// Serves as the controller GUID and also as the seed shift's own GUID and fallback.
		/// </summary>
		private static readonly Guid Balias = Guid.NewGuid();
		private readonly string m_folder = Path.Combine(Path.GetTempPath(), "profiledoc-test-" + Guid.NewGuid());

		public ProfileDocTests()
		{
			Directory.CreateDirectory(m_folder);
			// Seeds is process-wide. Clearing and refilling it, then setting CurIndex to 0, makes
			// this seed the current one.
			Seeds.Instance.InitializeAnEmptySeedList();
			Seeds.Instance.AddSeed("<Profile><ControllerList><Controller Guid=\"" + Balias + "\" Group=\"Test\"><ControlList>"
				+ "<ControlButton Hid=\"589825\" RoleType=\"CommandList\" /><ControlAxis Hid=\"65584\" RoleType=\"MouseX\" />"
				+ "<ControlHat Hid=\"65593\" Way=\"8\" RoleType=\"Banded\" /></ControlList><ShiftList><Shift Guid=\"" + Balias + "\" Fallback=\"" + Balias
				+ "\" /></ShiftList></Controller></ControllerList></Profile>");
			Seeds.Instance.CurIndex = 0;
		}

		public void Dispose()
		{
			Seeds.Instance.InitializeAnEmptySeedList();
			Directory.Delete(m_folder, true);
		}

		private static ProfileDoc NewDoc()
		{
			ProfileDoc doc = new ProfileDoc();
			// DocFileOps.New builds the profile from the current seed.
			Assert.True(DocFileOps.New(doc));
			return doc;
		}

		[Fact]
		public void NewProfileGainsTheSeedsNodes()
		{
			ProfileDoc doc = NewDoc();

			Assert.Equal(Balias, doc.CurrentController.Guid);
			ControlList controls = doc.CurrentController.FindChild(ControlList.StaticTag) as ControlList;
			Assert.Equal(3, controls.NChildren);
			// The seed's shift ends up inside a NotSavedNode as a default shift with Save false. A
			// separate Shift sits directly under ShiftList.
			Shift defaultShift = doc.ShiftList.FindChild(NotSavedNode.StaticTag).FindChild(Shift.StaticTag) as Shift;
			Assert.True(defaultShift.Guid == defaultShift.Fallback && !defaultShift.Save);
			Shift shift = doc.ShiftList.FindChild(Shift.StaticTag) as Shift;
			// Controls are indexed 0 to 2 in seed order. Assignment 2 of the shift refers back to
			// the hat template.
			Assert.Equal(new[] { 0, 1, 2 }, controls.Controls.Select(c => c.Index));
			Assert.Same(controls.GetChild(2), shift.Controls[2].Template);
			Band[] bands = shift.Controls[2].FindChild(Bands.StaticTag).Cast<Band>().ToArray();
			// The banded 8-way hat gets bands with values 0 through 8.
			Assert.Equal(Enumerable.Range(0, 9).Select(v => (uint)v), bands.Select(b => b.Value));
			// The axis's MouseX role gives its assignment a MouseX child.
			Assert.NotNull(shift.Controls[1].FindChild(MouseX.StaticTag));
		}

		[Fact]
		public void DataChangeDirtiesAndSaveThenOpenKeepsTheChangeAndItsCommand()
		{
			ProfileDoc doc = NewDoc();
			Command command = new Command(doc.CurrentProfile.FindChild(CommandList.StaticTag));
			command.Guid = Guid.NewGuid();
			Band band = (Band)(doc.ShiftList.FindChild(Shift.StaticTag) as Shift).Controls[2].FindChild(Bands.StaticTag).GetChild(1);
			band.Command = command.Guid;
			// The band change is handed to the document the way the ControlDataChange event would
			// deliver it. IsDirty must then be true.
			doc.DataChangeHandler(new ControlDataChangeArgs(band));
			Assert.True(doc.IsDirty);

			string path = Path.Combine(m_folder, "Race.pr0");
			doc.Doc.Title.Path = path;
			Assert.True(DocFileOps.Save(doc));

			ProfileDoc reopened = new ProfileDoc();
			Assert.True(reopened.Doc.File.Open(path));
			// Saved with the change: the seed's control list and the command the band runs.
			Assert.NotNull(reopened.CurrentProfile.FindChildRecursive(ControlList.StaticTag));
			Assert.Equal(command.Guid, ((Command)reopened.CurrentProfile.FindChild(CommandList.StaticTag).GetChild(0)).Guid);
			// The name is read only after OnNewDoc. "Race" is the file name without its extension.
			reopened.OnNewDoc();
			Assert.Equal("Race", reopened.CurrentProfile.Name);
			Shift shift = reopened.ShiftList.FindChild(Shift.StaticTag) as Shift;
			Assert.Equal(command.Guid, ((Band)shift.Controls[2].FindChild(Bands.StaticTag).GetChild(1)).Command);
		}

		[Fact]
		public void SavedBeforeAnyEditThenOpenedKeepsALaterEdit()
		{
			string path = Path.Combine(m_folder, "Unedited.pr0");
			ProfileDoc doc = NewDoc();
			doc.Doc.Title.Path = path;
			Assert.True(DocFileOps.Save(doc));

			ProfileDoc reopened = new ProfileDoc();
			Assert.True(reopened.Doc.File.Open(path));
			reopened.OnNewDoc();
			// AssignMouse reports through the ControlDataChange event. The reopened document
			// listens only around the call, and the finally block unregisters it even if the call
			// throws.
			EventsInstance.Events.ControlDataChange.Register(reopened.DataChangeHandler);
			try
			{
				// 65584 is the seed axis's HID. Moving it from MouseX to MouseY is the edit that
				// must survive the second save.
				ProfileOperations.AssignMouse(65584, PersistRole.EnumRoleType.MouseY);
			}
			finally
			{
				EventsInstance.Events.ControlDataChange.Unregister(reopened.DataChangeHandler);
			}
			Assert.True(DocFileOps.Save(reopened));

			ProfileDoc edited = new ProfileDoc();
			Assert.True(edited.Doc.File.Open(path));
			edited.OnNewDoc();
			Shift shift = edited.ShiftList.FindChild(Shift.StaticTag) as Shift;
			Assert.Equal(PersistRole.EnumRoleType.MouseY, ((ControlProgrammable)shift.Controls[1]).RoleType);
		}

		[Fact]
		public void SaveDialogKeepsTheProfilesFilterForATitledPr0()
		{
			ProfileDoc doc = NewDoc();
			doc.Doc.Title.Path = Path.Combine(m_folder, "Race.pr0");
			using (SaveFileDialog sfd = new SaveFileDialog())
			{
				doc.BeforeShowFileSaveDialog(sfd);
				// The first filter is expected for a title ending in .pr0.
				Assert.Equal(1, sfd.FilterIndex);
			}
		}
	}
}
