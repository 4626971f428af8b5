/*
 * Builds in-memory profiles for one controller and checks three things: how Pr0filePrinter lays
 * them out on pages, whether the printer picked in the settings dialog reaches its PrintDocument,
 * and what ProfileHelper reads back. MakeProfile and AddControls build the node tree, and
 * MakeCommand makes sure there is only one Command per name across all shifts. The printing tests
 * swap the printer's hidden PrintDocument controller for PageRecorder, so each page is drawn into
 * a bitmap. They then count pixels of the brush colours they set to infer the layout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using WelraVex;
using Xunit;
using Zalvazo.Common.NodeTree;
using Zalvazo.Common.NodeTree.Schema.SD;
using Zalvazo.File;

namespace ProfileEditor.Tests
{
	public class PrintingTests
	{
		/// <summary>
		/// Every profile here is built for this controller GUID, and the printer and helper are
		/// asked to match it. Passing any other GUID finds no controller.
		/// </summary>
		static readonly Guid Balias = new Guid("5a1e0000-0000-4000-8000-000000000001");
		/// <summary>
		/// The HID of the Shift control. Every shift after the first is selected by a ButtonHid
		/// with this value, and IsShiftButton must recognise it.
		/// </summary>
		const uint ShiftHid = 2;

		/// <summary>
		/// A profile for the Balias controller: one control of each kind (the mouse axes inside a group
		/// node), extra buttons, and shifts 2.. selected by the shift button and falling back to shift 1.
		/// </summary>
		static Profile MakeProfile(string name, int shiftCount, int extraButtons)
		{
			// A root with no parent. Each node below attaches itself to the parent passed to its
			// constructor.
			Profile profile = new Profile(null) { Name = name };
			CommandList commands = new CommandList(profile);
			Controller controller = new Controller(new ControllerList(profile)) { Guid = Balias, Group = "Zalvazo" };
			new Member(controller) { Name = "Pad A" };
			new Member(controller) { Name = "Pad B" };
			// The controller's list holds templates only. With commands null, no bands and no
			// Directional node are added, but the MouseX, MouseY and Mouse nodes are still
			// created.
			AddControls(new ControlList(controller), extraButtons, null);

			ShiftList shifts = new ShiftList(controller);
			// The first shift's GUID is every shift's Fallback, so shift 1 falls back to itself
			// and every other shift falls back to shift 1.
			Guid first = Guid.NewGuid();
			for (int i = 0; i < shiftCount; i++)
			{
				Shift shift = new Shift(shifts) { Name = "Shift " + (i + 1), Guid = i == 0 ? first : Guid.NewGuid(), Fallback = first };
				if (i > 0)
				{
					// Only shifts 2 and up get a selection set and a shift command. Shift 1 has
					// neither.
					new ButtonHid(new ButtonCombo(new SelectionSet(shift))) { Value = ShiftHid };
					// For i = 1 this names the command "Mode 2", which is what GetShiftCommandName
					// reports for the second shift.
					new ShiftCommand(shift) { Command = MakeCommand(commands, "Mode " + (i + 1)) };
				}
				// Each shift repeats the whole control set with bands and commands. Because
				// MakeCommand looks commands up by name, "Launch" is one Command shared by every
				// shift.
				AddControls(new AssignmentList(shift), extraButtons, commands);
			}
			new NotSavedNode(shifts);
			return profile;
		}

		/// <summary>
		/// The controls, as templates (commands null) or as one shift's assignments.
		/// </summary>
		static void AddControls(Base list, int extraButtons, CommandList commands)
		{
			// Templates get Guid.Empty and never create Command nodes.
			Func<string, Guid> command = text => commands == null ? Guid.Empty : MakeCommand(commands, text);
			// For templates this adds nothing, so their Bands nodes stay empty.
			Action<Base, uint, string> band = (parent, value, text) => { if (commands != null) new Band(parent) { Value = value, Command = command(text) }; };

			ControlButton trigger = new ControlButton(list) { Name = "Trigger", Hid = 1, RoleType = PersistRole.EnumRoleType.CommandList };
			band(new Bands(trigger), 1, "Launch");
			new ControlButton(list) { Name = "Shift", Hid = ShiftHid };
			ControlAxis throttle = new ControlAxis(list) { Name = "Throttle", Hid = 3, RoleType = PersistRole.EnumRoleType.Banded };
			Bands throttleBands = new Bands(throttle);
			band(throttleBands, 40, "Slow");
			band(throttleBands, 100, "Fast");
			ControlAxis rudder = new ControlAxis(list) { Name = "Rudder", Hid = 4, RoleType = PersistRole.EnumRoleType.ProgrammableAbsolute };
			if (commands != null)
			{
				new Directional(rudder) { Sensitivity = 7, Up = command("Climb"), Down = command("Dive") };
			}
			// Stick is a group node: its two axes are its children, not the list's, yet
			// ProfileHelper still lists "Stick X" and "Stick Y" among the controls.
			NodeControl stick = new NodeControl(list) { Name = "Stick" };
			new MouseX(new ControlAxis(stick) { Name = "Stick X", Hid = 5, RoleType = PersistRole.EnumRoleType.MouseX }) { Sensitivity = 10 };
			new MouseY(new ControlAxis(stick) { Name = "Stick Y", Hid = 6, RoleType = PersistRole.EnumRoleType.MouseY }) { Sensitivity = 20 };
			foreach (uint way in new uint[] { 4, 8 })
			{
				// Hid = 6 + way / 4 gives 7 for the 4-way hat and 8 for the 8-way hat.
				Bands hatBands = new Bands(new ControlHat(list) { Name = "Hat " + way, Hid = 6 + way / 4, Way = way, RoleType = PersistRole.EnumRoleType.Banded });
				// Both hats get nine bands, values 0 to 8, including the 4-way one.
				for (uint value = 0; value < 9; value++)
				{
					band(hatBands, value, "Look " + way + "-" + value);
				}
			}
			new Mouse(new ControlHat(list) { Name = "Mouse Hat", Hid = 9, Way = 8, RoleType = PersistRole.EnumRoleType.Mouse }) { XSensitivity = 5, YSensitivity = 25 };
			// Extra buttons take HIDs from 101 upward, clear of the fixed controls 1 to 9.
			for (uint i = 1; i <= extraButtons; i++)
			{
				ControlButton button = new ControlButton(list) { Name = "Button " + i, Hid = 100 + i, RoleType = PersistRole.EnumRoleType.CommandList };
				band(new Bands(button), 1, "Key " + i);
			}
		}

		static Guid MakeCommand(CommandList commands, string name)
		{
			// A lookup by name comes first, so a second call with "Slow" returns the same Guid.
			// Only a miss adds a Command with a fresh Guid.
			Command existing = commands.OfType<Command>().FirstOrDefault(c => c.Name == name);
			return existing != null ? existing.Guid : new Command(commands) { Name = name, Guid = Guid.NewGuid() }.Guid;
		}

		/// <summary>
		/// Keeps every printed page as a bitmap of the page's size (Mono's PageBounds ignore Landscape,
		/// so the size comes from the margin bounds).
		/// </summary>
		class PageRecorder : PrintController
		{
			/// <summary>
			/// One bitmap per page, in print order. Tests read the count and the pixels after Print
			/// returns.
			/// </summary>
			public readonly List<Bitmap> Pages = new List<Bitmap>();

			public override Graphics OnStartPage(PrintDocument document, PrintPageEventArgs e)
			{
				// Recording stops at 100 pages, so pagination that never ends fails with this
				// exception instead of looping.
				if (Pages.Count == 100)
					throw new InvalidOperationException("The paging does not end.");
				// Right edge plus left margin is the page width when the margins are equal. For
				// example, Left 100 and width 900 give Right 1000, and 1000 + 100 = 1100.
				Bitmap page = new Bitmap(e.MarginBounds.Right + e.MarginBounds.Left, e.MarginBounds.Bottom + e.MarginBounds.Top);
				Pages.Add(page);
				Graphics g = Graphics.FromImage(page);
				// Starting white means only what the printer draws shows up in CountPixels.
				g.Clear(Color.White);
				return g;
			}

			public override void OnEndPage(PrintDocument document, PrintPageEventArgs e)
			{
				// Only the Graphics from OnStartPage is disposed; the bitmap stays in Pages.
				e.Graphics.Dispose();
			}
		}

		/// <summary>
		/// Reads the private m_document field by reflection. If the field cannot be found, GetField
		/// returns null and the GetValue call throws.
		/// </summary>
		static PrintDocument Document(Pr0filePrinter printer)
		{
			// The printer keeps its PrintDocument to itself.
			return (PrintDocument)typeof(Pr0filePrinter).GetField("m_document", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(printer);
		}

		/// <summary>
		/// Scans every pixel, row by row, with GetPixel and counts those that satisfy match.
		/// </summary>
		static int CountPixels(Bitmap page, Func<Color, bool> match)
		{
			int count = 0;
			for (int y = 0; y < page.Height; y++)
			{
				for (int x = 0; x < page.Width; x++)
				{
					if (match(page.GetPixel(x, y)))
						count++;
				}
			}
			return count;
		}

		[Fact]
		public void PrintsAProfileByPathAcrossThenDownThePages()
		{
			// A unique temp name per run. The profile is printed by path, so it goes through Save
			// and the printer's own loading.
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pr0");
			// 8 shifts and 30 extra buttons make the grid too wide and too tall for a single page.
			Assert.True(new SDFile { Root = MakeProfile("Printed", 8, 30) }.Save(path));
			PageRecorder recorder = new PageRecorder();

			using (Pr0filePrinter printer = new Pr0filePrinter())
			{
				// The recorder stands in for the print queue.
				Document(printer).PrintController = recorder;
				// These colours let the header and control name areas be counted on the bitmaps.
				printer.Artist.HeaderBackgroundBrush = new SolidBrush(Color.Lime);
				printer.Artist.ControlNameBrush = new SolidBrush(Color.Red);

				Assert.True(printer.SetProfileData(path, Balias));
				Assert.True(printer.Print(null));
			}
			File.Delete(path);

			// Shift headers per page (lime) tell how many shifts a page holds. 8 shifts do not fit across a
			// landscape page nor 38 controls down it: the column groups repeat for each band of rows.
			int[] headers = recorder.Pages.Select(p => CountPixels(p, c => c.ToArgb() == Color.Lime.ToArgb())).ToArray();
			// groups is where the first page's header count next appears, taken as the number of
			// pages across. For example, counts 5,3,5,3 give 2. If the count never recurs, IndexOf
			// returns -1 and the next assertion fails.
			int groups = Array.IndexOf(headers, headers[0], 1);
			Assert.True(groups >= 2 && headers.Length % groups == 0 && headers.Length > groups, string.Join(",", headers));
			// Each page must match the page one band of rows earlier, which holds when a whole
			// band of rows is printed across before paging down.
			for (int i = groups; i < headers.Length; i++)
			{
				Assert.Equal(headers[i - groups], headers[i]);
			}
			// Every page has assigned cells (red control names).
			Assert.All(recorder.Pages, p => Assert.True(CountPixels(p, c => c.R > 200 && c.G < 80 && c.B < 80) > 0));
		}

		[Fact]
		public void ARowTallerThanThePageIsPrintedOnceAndThePagingEnds()
		{
			Profile profile = MakeProfile("Tall", 1, 0);
			ProfileHelper helper = new ProfileHelper();
			Assert.True(helper.SetData(profile, Balias));
			// The throttle is HID 3. Its one Bands node gets 100 more bands, making its row taller
			// than a page.
			Bands throttle = helper.GetAssignment(helper.Shift(0), 3).OfType<Bands>().Single();
			for (uint value = 1; value <= 100; value++)
			{
				new Band(throttle) { Value = value };
			}
			PageRecorder recorder = new PageRecorder();

			using (Pr0filePrinter printer = new Pr0filePrinter())
			{
				Document(printer).PrintController = recorder;
				Assert.True(printer.SetProfileData(profile, Balias));
				Assert.True(printer.Print(null));
			}
			// The rows before the throttle, the throttle alone, the rows after it.
			Assert.Equal(3, recorder.Pages.Count);
		}

		[Fact]
		public void ThePrinterPickedInTheSettingsDialogIsTheOnePrintedTo()
		{
			using (Pr0filePrinter printer = new Pr0filePrinter())
			using (Timer timer = new Timer { Interval = 200 })
			{
				Assert.True(printer.SetProfileData(MakeProfile("Picked", 1, 0), Balias));
				// The Tick handler runs on this thread only while a message loop pumps, such as
				// the one of the dialog that PrinterSettings shows. It then clicks the newest open
				// form's accept button.
				timer.Tick += (sender, e) =>
				{
					Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault();
					if (dialog != null)
					{
						// Stopping before the click means the click happens once, even if Tick
						// would fire again meanwhile.
						timer.Stop();
						((Button)dialog.AcceptButton).PerformClick();
					}
				};
				timer.Start();
				Assert.True(printer.PrinterSettings(null));

				PrintDocument document = Document(printer);
				// The document's printer settings must be the same object as its default page
				// settings' ones, so the picked printer is the one printed to.
				Assert.Same(document.DefaultPageSettings.PrinterSettings, document.PrinterSettings);
			}
		}

		[Fact]
		public void NoMatchingControllerSetsNoDataAndPrintsNothing()
		{
			using (Pr0filePrinter printer = new Pr0filePrinter())
			{
				// A random GUID matches no controller in the profile.
				Assert.False(printer.SetProfileData(MakeProfile("Other", 1, 0), Guid.NewGuid()));
				Assert.False(printer.Print(null));
			}
		}

		[Fact]
		public void ProfileHelperReadsTheControllerShiftsAndCommands()
		{
			// 3 shifts and one extra button give the ten controls expected below.
			Profile profile = MakeProfile("Helper", 3, 1);
			ProfileHelper helper = new ProfileHelper();

			Assert.True(helper.SetData(profile, Balias));
			Assert.Equal("Helper", helper.ProfileName);
			Assert.Equal("Zalvazo (Pad A, Pad B)", helper.DeviceName);
			Assert.Equal(3, helper.NumberOfShifts);
			Assert.Equal(new[] { "Trigger", "Shift", "Throttle", "Rudder", "Stick X", "Stick Y", "Hat 4", "Hat 8", "Mouse Hat", "Button 1" },
				Enumerable.Range(0, helper.NumberOfControls).Select(i => helper.Control(i).Name));
			Assert.True(helper.IsShiftButton(ShiftHid));

			Shift second = helper.Shift(1);
			Assert.Equal("Mode 2", helper.GetShiftCommandName(second));
			Assert.Equal("Shift 1", ProfileHelper.GetFallbackName(second));

			// HID 6 is Stick Y, nested under the Stick group, yet GetAssignment returns the axis
			// itself.
			Assert.IsType<ControlAxis>(helper.GetAssignment(second, 6));
			NodeControl throttle = helper.GetAssignment(second, 3);
			// GetBand finds a band by value. Value 100 is the throttle's second band, which runs
			// "Fast".
			Assert.Equal("Fast", helper.GetCommandName(ProfileHelper.GetBand(throttle, 100).Command));
		}
	}
}
