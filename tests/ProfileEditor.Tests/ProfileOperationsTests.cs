/*
 * Tests the static ProfileOperations mouse-role calls, which act on the profile and controller
 * held by the ProfileParts singleton, and the byte table of AxisResponseCurve. The constructor
 * builds three Banded template axes and one shift whose assignments carry only HIDs, then makes
 * them current. Assignment finds a shift's control by HID. Tests that check notifications register
 * Changed on ControlDataChange around the calls, which collects each event's Data in order.
 */
using System.Collections.Generic;
using Xunit;
using Zalvazo.Common.NodeTree;
using Zalvazo.Common.NodeTree.Schema.SD;
using Zalvazo.CustomArgs;
using Zalvazo.ProfileControl;
using Zalvazo.ProfileEvents;
using Zalvazo.WPF_ControlLib;

namespace ProfileEditor.Tests
{
    /// <summary>
    /// The mouse role on the sticks (ProfileOperations) and the axis response table.
    /// </summary>
    public class ProfileOperationsTests
    {
        private const uint LeftX = 0x00010030;
        private const uint LeftY = 0x00010031;
        private const uint RightX = 0x00010032;

        /// <summary>
        /// Data of each ControlDataChange event, in the order raised.
        /// </summary>
        private readonly List<object> m_changes = new List<object>();
        private readonly Shift m_shift;

        /// <summary>
        /// A controller whose control list has the stick axes in the Banded role, and one saved
        /// shift with their assignments (no role yet), made the current one.
        /// </summary>
        public ProfileOperationsTests()
        {
            Profile profile = new Profile(null);
            Controller controller = new Controller(ControllerList.CreateNode(profile));
            ControlList controls = ControlList.CreateNode(controller);
            m_shift = Shift.CreateNode(ShiftList.CreateNode(controller));
            AssignmentList assignments = AssignmentList.CreateNode(m_shift);
            foreach (uint hid in new uint[] { LeftX, LeftY, RightX })
            {
                ControlAxis template = new ControlAxis(controls);
                template.Hid = hid;
                template.RoleType = PersistRole.EnumRoleType.Banded;
                // Assignments get only a HID, so they start with no role node.
                new ControlAxis(assignments).Hid = hid;
            }

            // ProfileOperations works on whatever ProfileParts holds, so these are overwritten for
            // each test.
            ProfileParts.Instance.Profile = profile;
            ProfileParts.Instance.Controller = controller;
        }

        private void Changed(ControlDataChangeArgs args)
        {
            m_changes.Add(args.Data);
        }

        private ControlProgrammable Assignment(uint hid)
        {
            return ControlProgrammable.FindProgrammableControl(hid, m_shift);
        }

        [Fact]
        public void AssignMouseMovesTheRoleAndGivesTheOldHolderItsTemplateRole()
        {
            EventsInstance.Events.ControlDataChange.Register(Changed);
            try
            {
                ProfileOperations.AssignMouse(LeftX, PersistRole.EnumRoleType.MouseX);
                // The role holder is looked up per shift.
                Assert.Same(Assignment(LeftX), ProfileOperations.GetControlAssignedToMouseAxis(m_shift, PersistRole.EnumRoleType.MouseX));
                Assert.NotNull(Assignment(LeftX).FindChild(MouseX.StaticTag));

                ProfileOperations.AssignMouse(RightX, PersistRole.EnumRoleType.MouseX);
                Assert.Same(Assignment(RightX), ProfileOperations.GetControlAssignedToMouseAxis(m_shift, PersistRole.EnumRoleType.MouseX));
                // Moving MouseX to RightX gives LeftX back its template's Banded role.
                Assert.Equal(PersistRole.EnumRoleType.Banded, Assignment(LeftX).RoleType);
                // Three events in order: LeftX gaining the role, LeftX losing it, then RightX
                // gaining it.
                Assert.Equal(new object[] { Assignment(LeftX), Assignment(LeftX), Assignment(RightX) }, m_changes);
            }
            finally
            {
                EventsInstance.Events.ControlDataChange.Unregister(Changed);
            }
        }

        [Fact]
        public void UnassignMouseClearsOnlyThatRole()
        {
            ProfileOperations.AssignMouse(LeftX, PersistRole.EnumRoleType.MouseX);
            ProfileOperations.AssignMouse(LeftY, PersistRole.EnumRoleType.MouseY);

            // Only MouseX is removed; LeftY keeps MouseY.
            ProfileOperations.UnassignMouse(PersistRole.EnumRoleType.MouseX);

            Assert.Null(ProfileOperations.GetControlAssignedToMouseAxis(m_shift, PersistRole.EnumRoleType.MouseX));
            Assert.Same(Assignment(LeftY), ProfileOperations.GetControlAssignedToMouseAxis(m_shift, PersistRole.EnumRoleType.MouseY));
        }

        [Fact]
        public void SensitivityIsWrittenIntoTheMouseNodeOfTheRoleHolder()
        {
            ProfileOperations.AssignMouse(RightX, PersistRole.EnumRoleType.MouseX);
            EventsInstance.Events.ControlDataChange.Register(Changed);
            try
            {
                // The value 22 goes into the MouseX node under RightX, the current holder.
                ProfileOperations.UpdateMouseSensitivityValue(PersistRole.EnumRoleType.MouseX, 22);
                ProfileOperations.UpdateMouseSensitivityValue(PersistRole.EnumRoleType.MouseY, 7);
            }
            finally
            {
                EventsInstance.Events.ControlDataChange.Unregister(Changed);
            }

            MouseX mouseX = (MouseX)Assignment(RightX).FindChild(MouseX.StaticTag);
            Assert.Equal(22u, mouseX.Sensitivity);
            // No control holds MouseY, so nothing is written for it.
            Assert.Equal(new object[] { mouseX }, m_changes);
        }

        [Fact]
        public void ResponseTableFollowsDeadBandSaturationAndCurvature()
        {
            // Dead band 0.25; saturation at input 0.75, with the output capped at 0.5.
            AxisResponseCurve curve = new AxisResponseCurve() { DeadBand = 0.25, SaturationX = 0.75, SaturationY = 0.5 };
            // A resolution of 8 gives 256 entries, as the length check requires.
            byte[] linear = curve.GetResponseCurveData(8);

            Assert.Equal(256, linear.Length);
            Assert.Equal(0, linear[60]);       // inside the dead band
            Assert.Equal(64, linear[128]);     // half way between dead band and saturation: half of 0.5
            Assert.Equal(128, linear[200]);    // saturated: 0.5 of 255, rounded
            Assert.Equal(128, linear[255]);

            curve.Curvature = 0.5;
            // Positive curvature lifts the midpoint above the linear 64, and negative curvature
            // lowers it below.
            Assert.True(curve.GetResponseCurveData(8)[128] > 64);
            curve.Curvature = -0.5;
            Assert.True(curve.GetResponseCurveData(8)[128] < 64);
        }
    }
}
