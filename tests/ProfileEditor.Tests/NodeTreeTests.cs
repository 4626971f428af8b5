/*
 * Tests the node tree used for profiles: reparenting and sibling insertion, child lookup by tag
 * both direct and depth first, cloning with and without the Save flag, propagating Save toward the
 * root, fallback repair in shift lists, finding controls by Hid, and saving and reopening a
 * profile through SDFile. Most nodes are built with CreateNode or a constructor taking the parent,
 * which attaches them as they are created. Nodes placed under a NotSavedNode can be found in
 * searches but are left out when the profile is saved.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using Zalvazo.Common.NodeTree;
using Zalvazo.Common.NodeTree.Schema.SD;
using Zalvazo.File;

namespace ProfileEditor.Tests
{
	public class NodeTreeTests
	{
		[Fact]
		public void ReParentingAppendsAndDetaches()
		{
			ShiftList list = ShiftList.CreateNode(null);
			Shift a = Shift.CreateNode(list);
			Shift b = Shift.CreateNode(list);
			Shift c = Shift.CreateNode(list);

			// CreateNode with a parent appends to it, so the list starts as a, b, c; setting a's
			// Parent to the same list moves it to the end.
			a.Parent = list;
			Assert.Equal(new Base[] { b, c, a }, list.ToArray());
			// A null parent detaches b and leaves two children, and InsertBefore then puts b back
			// ahead of c.
			b.Parent = null;
			Assert.Equal(2, list.NChildren);
			b.InsertBefore(c);
			Assert.Equal(new Base[] { b, c, a }, list.ToArray());
			// Index 3 is past the three children and gives null rather than throwing.
			Assert.Null(list.GetChild(3));
		}

		[Fact]
		public void FindChildLooksAtChildrenAndFindChildRecursiveDepthFirst()
		{
			Controller controller = new Controller(null);
			ShiftList shifts = ShiftList.CreateNode(controller);
			// deep sits two levels down, under a NotSavedNode, and is still found first by the
			// depth-first search because the shift list comes before later.
			Shift deep = Shift.CreateNode(new NotSavedNode(shifts));
			Shift later = Shift.CreateNode(controller);

			// FindChild looks only at direct children, so it returns later, not deep.
			Assert.Same(later, controller.FindChild(Shift.StaticTag));
			Assert.Same(deep, controller.FindChildRecursive(Shift.StaticTag));
			Assert.Null(controller.FindChildRecursive(ControlList.StaticTag));
		}

		[Fact]
		public void ClonesSetSaveOnEveryCopy()
		{
			ControlAxis axis = new ControlAxis(null);
			axis.Hid = 0x30;
			axis.Save = false;
			Bands.CreateNode(axis);

			ControlList list = ControlList.CreateNode(null);
			// With a null parent, CloneEnsureSave gives a detached copy with Save set on it and
			// its child; CloneNoSave attaches its copy under list with Save cleared on both.
			ControlAxis saved = axis.CloneEnsureSave(null) as ControlAxis;
			Base notSaved = axis.CloneNoSave(list);

			Assert.Null(saved.Parent);
			Assert.Equal(0x30u, saved.Hid);
			Assert.True(saved.Save && saved.GetChild(0).Save);
			Assert.IsType<Bands>(saved.GetChild(0));
			Assert.Same(list, notSaved.Parent);
			Assert.False(notSaved.Save || notSaved.GetChild(0).Save);
		}

		[Fact]
		public void UpSaveFlagMarksThePathToTheRoot()
		{
			Profile profile = new Profile(null);
			// Every node on the path is cleared first so that the call must set each one; the
			// sibling under the same shift shows that only the path is touched.
			profile.Save = false;
			ShiftList list = ShiftList.CreateNode(profile);
			list.Save = false;
			Shift shift = Shift.CreateNode(list);
			shift.Save = false;
			Band band = Band.CreateNode(Bands.CreateNode(shift));
			band.Save = false;
			SelectionSet sibling = SelectionSet.CreateNode(shift);
			sibling.Save = false;

			Assert.True(band.UpSaveFlag(true));
			Assert.True(band.Save && band.Parent.Save && shift.Save && list.Save && profile.Save);
			Assert.False(sibling.Save);
		}

		[Fact]
		public void UpdateFallbacksSendsLostFallbacksToTheDefaultShift()
		{
			ShiftList list = ShiftList.CreateNode(null);
			Shift first = Shift.CreateNode(list);
			first.Guid = Guid.NewGuid();
			// first falls back to itself and second to first, both valid, while orphan names a
			// Guid that no shift has.
			first.Fallback = first.Guid;
			Shift second = Shift.CreateNode(list);
			second.Guid = Guid.NewGuid();
			second.Fallback = first.Guid;
			Shift orphan = Shift.CreateNode(list);
			orphan.Guid = Guid.NewGuid();
			orphan.Fallback = Guid.NewGuid();
			// The default shift hangs under a NotSavedNode in the list, and lost fallbacks are
			// redirected to its Guid.
			Shift defaultShift = Shift.CreateNode(new NotSavedNode(list));
			defaultShift.Guid = Guid.NewGuid();

			ShiftList.UpdateFallbacks(list);

			Assert.Equal(first.Guid, first.Fallback);
			Assert.Equal(first.Guid, second.Fallback);
			Assert.Equal(defaultShift.Guid, orphan.Fallback);
		}

		[Fact]
		public void FindProgrammableControlAndGetChildControlFindNestedControls()
		{
			ControlList controls = ControlList.CreateNode(null);
			NodeControl group = new NodeControl(controls);
			// The hat is nested inside a NodeControl group, so the search must look below the
			// list's direct children.
			ControlHat hat = new ControlHat(group);
			hat.Hid = 0x39;
			Shift shift = Shift.CreateNode(null);
			// The button sits in the shift's AssignmentList, where GetChildControl(0) finds it;
			// index 1 is past the only control.
			ControlButton button = new ControlButton(AssignmentList.CreateNode(shift));

			Assert.Same(hat, ControlProgrammable.FindProgrammableControl(0x39, controls));
			Assert.Null(ControlProgrammable.FindProgrammableControl(0x40, controls));
			Assert.Same(button, shift.GetChildControl(0));
			Assert.Null(shift.GetChildControl(1));
		}

		[Fact]
		public void ProfileSurvivesSaveThenOpenWithoutNotSavedNodes()
		{
			Profile profile = new Profile(null);
			profile.Name = "Race";
			profile.Version = 3;
			Controller controller = new Controller(ControllerList.CreateNode(profile));
			controller.Guid = Guid.NewGuid();
			ShiftList shifts = ShiftList.CreateNode(controller);
			Shift shift = Shift.CreateNode(shifts);
			ControlAxis axis = new ControlAxis(AssignmentList.CreateNode(shift));
			axis.Hid = 0x30;
			axis.RoleType = PersistRole.EnumRoleType.MouseX;
			MouseX mouse = MouseX.CreateNode(axis);
			mouse.Sensitivity = 21;
			// An unsaved band and a shift under a NotSavedNode are added so that the reopened file
			// can be checked for their absence: one shift, and Bands with no children.
			Band.CreateNode(Bands.CreateNode(axis)).Save = false;
			Shift.CreateNode(new NotSavedNode(shifts));
			// GetTempFileName creates an empty file, which Save overwrites and finally deletes.
			string path = Path.GetTempFileName();
			SDFile file = new SDFile();
			file.Root = profile;

			try
			{
				Assert.True(file.Save(path));
				SDFile reopened = new SDFile();
				Assert.True(reopened.Open(path));

				Profile root = Assert.IsType<Profile>(reopened.Root);
				Assert.Equal("Race", root.Name);
				Assert.Equal(3, root.Version);
				Controller c = root.FindChildRecursive(Controller.StaticTag) as Controller;
				Assert.Equal(controller.Guid, c.Guid);
				ShiftList s = c.FindChild(ShiftList.StaticTag) as ShiftList;
				Assert.Equal(1, s.NChildren);
				ControlAxis a = ((Shift)s.GetChild(0)).GetChildControl(0) as ControlAxis;
				Assert.Equal(0x30u, a.Hid);
				Assert.Equal(PersistRole.EnumRoleType.MouseX, a.RoleType);
				Assert.Equal(21u, ((MouseX)a.FindChild(MouseX.StaticTag)).Sensitivity);
				Assert.False(((Bands)a.FindChild(Bands.StaticTag)).HasChildren);
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void OpenFailsOnTextThatIsNoNodeTree()
		{
			SDFile file = new SDFile();
			// Well-formed XML with an unknown root and plain text both fail, and Root stays null.
			Assert.False(file.Open(new StringReader("<Unknown/>")));
			Assert.False(file.Open(new StringReader("not xml")));
			Assert.Null(file.Root);
		}
	}
}
