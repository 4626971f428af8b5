/*
 * Checks how ViewManager cycles, selects and remembers the views a device plug-in offers, and
 * which buttons ShiftStateManager counts as shift buttons. TestDevice supplies three TestView
 * panels whose Shown flag follows SetVisibleCore, so a test can read which views are visible.
 * NoViewsDevice returns null instead of views. Editor actions and event broadcasts go through the
 * shared EditorFixture's Run, and the fixture is reset before each test.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using SmartTechnology;
using Zalvazo.Common.NodeTree.Schema.SD;
using Zalvazo.CustomArgs;
using Zalvazo.DeviceSeeds;
using Zalvazo.Interfaces;
using Zalvazo.ProfileControl;
using Zalvazo.ProfileEvents;

namespace ProfileEditor.Tests
{
    [Collection("Editor")]
    public class ViewManagerTests
    {
        /// <summary>
        /// A plug-in's view panel that remembers whether it was last shown.
        /// </summary>
        class TestView : UserControl, IProfileView
        {
            public TestView(string id)
            {
                Id = id;
            }

            /// <summary>
            /// Set on every show or hide, so it reflects the last visibility change.
            /// </summary>
            public bool Shown { get; private set; }
            public Icon ViewIcon { get { return SystemIcons.Application; } }
            public string ViewName { get { return Id; } }
            public string Id { get; private set; }
            public void Close() { }
            public void InitData(Profile profile, Controller controller) { }

            protected override void SetVisibleCore(bool value)
            {
                Shown = value;
                base.SetVisibleCore(value);
            }
        }

        /// <summary>
        /// A plug-in offering the views a, b and c.
        /// </summary>
        class TestDevice : IProfileDevice
        {
            /// <summary>
            /// The fixed order a, b, c is the order the next-view command steps through.
            /// </summary>
            public readonly TestView[] TestViews = { new TestView("a"), new TestView("b"), new TestView("c") };

            public ReadOnlyCollection<IProfileView> Views(string skinId)
            {
                // The same three views are returned for any skin id.
                return new ReadOnlyCollection<IProfileView>(TestViews);
            }

            public IApplicationView ApplicationView(string skinId)
            {
                return null;
            }
        }

        /// <summary>
        /// A plug-in that gives no views.
        /// </summary>
        class NoViewsDevice : IProfileDevice
        {
            public ReadOnlyCollection<IProfileView> Views(string skinId)
            {
                // null rather than an empty collection; the view commands must not throw on it.
                return null;
            }

            public IApplicationView ApplicationView(string skinId)
            {
                return null;
            }
        }

        private readonly EditorFixture m_editor;

        public ViewManagerTests(EditorFixture editor)
        {
            m_editor = editor;
            // The fixture is shared by the Editor collection, so it is reset for each test.
            m_editor.Reset();
        }

        private TestDevice ShowViews()
        {
            TestDevice device = new TestDevice();
            // Shows the device's views on the editor's thread and makes the views panel visible.
            m_editor.Run(() =>
            {
                m_editor.Editor.ShowController(device, Guid.NewGuid());
                ViewManager.Instance.Manager.ViewsVisible = true;
            });
            return device;
        }

        private void SetView(string id)
        {
            m_editor.Run(() => EventsInstance.Events.SetViewById.Broadcast(new SetViewByIdArgs(id)));
        }

        private static string Shown(TestDevice device)
        {
            // Comma-joined ids of the views flagged shown, for example "c".
            return string.Join(",", device.TestViews.Where(view => view.Shown).Select(view => view.Id));
        }

        [Fact]
        public void NextViewWrapsRoundToTheFirst()
        {
            TestDevice device = ShowViews();
            // Starting from a, three next-view presses show b, then c, then wrap back to a.
            SetView("a");

            string shown = string.Empty;
            for (int i = 0; i < 3; i++)
            {
                m_editor.Run(() => EventsInstance.Events.Command_ViewPressed.Broadcast(new NoArgs()));
                shown += Shown(device);
            }

            Assert.Equal("bca", shown);
        }

        [Fact]
        public void SetViewByIdShowsThatViewAndAnUnknownIdKeepsTheCurrentOne()
        {
            TestDevice device = ShowViews();

            SetView("c");
            // An unknown id leaves c shown.
            SetView("no such view");

            Assert.Equal("c", Shown(device));
        }

        [Fact]
        public void NextViewAndSetViewByIdDoNothingWhenThePlugInGivesNoViews()
        {
            m_editor.Run(() => m_editor.Editor.ShowController(new NoViewsDevice(), Guid.NewGuid()));

            m_editor.Run(() => EventsInstance.Events.Command_ViewPressed.Broadcast(new NoArgs()));
            // Passes if neither the next-view press nor SetView throws.
            SetView("a");
        }

        [Fact]
        public void TheViewIsKeptPerSeedAndSavedInViewsStatus()
        {
            ShowViews();
            SetView("a");
            SetView("b");
            // The saved status records the last view, b, as index 1 under the current seed's GUID.
            m_editor.Run(() => ViewManager.Instance.Manager.SaveViewsStatus());

            string status = File.ReadAllText(Zalvazo.Folders.Profile + "\\ViewsStatus.xml");
            Assert.Contains("<Seed View=\"1\">" + Seeds.Instance.CurSeed.Guid + "</Seed>", status);
            // Showing views again with a new device brings back the saved view b.
            Assert.Equal("b", Shown(ShowViews()));
        }

        [Fact]
        public void ShiftButtonsAreTheButtonsOfTheShiftsSelectionCombos()
        {
            Controller controller = new Controller(null);
            // A bare controller with one shift, whose selection combo holds button 0x00090005.
            ButtonHid button = new ButtonHid(new ButtonCombo(new SelectionSet(new Shift(new ShiftList(controller)))));
            button.Value = 0x00090005;
            // The editor's controller is saved here and restored in finally. ShiftStateManager is
            // created while the bare controller is current.
            Controller editing = ProfileParts.Instance.Controller;
            ProfileParts.Instance.Controller = controller;
            try
            {
                ShiftStateManager shiftStateManager = new ShiftStateManager();

                Assert.True(shiftStateManager.IsShiftButton(0x00090005));
                // A button outside any selection combo is not a shift button.
                Assert.False(shiftStateManager.IsShiftButton(0x00090006));
            }
            finally
            {
                ProfileParts.Instance.Controller = editing;
            }
        }
    }
}
