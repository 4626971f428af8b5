using Zalvazo.Common.NodeTree;
using Zalvazo.CustomArgs;
using Zalvazo.ProfileEvents;
using SD = Zalvazo.Common.NodeTree.Schema.SD;

namespace Zalvazo.ProfileControl
{
    /// <summary>
    /// Edits of the current shift (ProfileParts.Instance.ShiftState). Every changed node is
    /// broadcast as a ControlDataChange, which marks it saved and the document dirty.
    /// </summary>
    public static class ProfileOperations
    {
        /// <summary>
        /// The control of the shift's assignments holding that role, or null.
        /// </summary>
        public static SD.ControlProgrammable GetControlAssignedToMouseAxis(SD.Shift shift, SD.PersistRole.EnumRoleType role)
        {
            if (shift == null)
                return null;

            return FindControlWithRole(shift.FindChild(SD.AssignmentList.StaticTag), role);
        }

        /// <summary>
        /// Gives the control with that hid the role, taking it from any other control first.
        /// </summary>
        public static void AssignMouse(uint hid, SD.PersistRole.EnumRoleType role)
        {
            SD.Shift shift = ProfileParts.Instance.ShiftState;
            SD.ControlProgrammable control = FindControl(shift, hid);
            if (control == null)
                return;

            SD.ControlProgrammable holder = GetControlAssignedToMouseAxis(shift, role);
            if (holder != null && holder != control)
                RestoreRole(holder);

            control.RoleType = role;
            if (role == SD.PersistRole.EnumRoleType.MouseX && control.FindChild(SD.MouseX.StaticTag) == null)
                SD.MouseX.CreateNode(control);
            if (role == SD.PersistRole.EnumRoleType.MouseY && control.FindChild(SD.MouseY.StaticTag) == null)
                SD.MouseY.CreateNode(control);

            EventsInstance.Events.ControlDataChange.Broadcast(new ControlDataChangeArgs(control));
        }

        /// <summary>
        /// Gives the control holding the role back the role its template in the control list has.
        /// </summary>
        public static void UnassignMouse(SD.PersistRole.EnumRoleType role)
        {
            SD.ControlProgrammable holder = GetControlAssignedToMouseAxis(ProfileParts.Instance.ShiftState, role);
            if (holder != null)
                RestoreRole(holder);
        }

        /// <summary>
        /// Writes the sensitivity into the MouseX or MouseY node of the control holding the role.
        /// </summary>
        public static void UpdateMouseSensitivityValue(SD.PersistRole.EnumRoleType role, uint value)
        {
            SD.ControlProgrammable holder = GetControlAssignedToMouseAxis(ProfileParts.Instance.ShiftState, role);
            if (holder == null)
                return;

            Base node;
            if (role == SD.PersistRole.EnumRoleType.MouseX)
            {
                SD.MouseX mouseX = holder.FindChild(SD.MouseX.StaticTag) as SD.MouseX ?? SD.MouseX.CreateNode(holder);
                mouseX.Sensitivity = value;
                node = mouseX;
            }
            else
            {
                SD.MouseY mouseY = holder.FindChild(SD.MouseY.StaticTag) as SD.MouseY ?? SD.MouseY.CreateNode(holder);
                mouseY.Sensitivity = value;
                node = mouseY;
            }

            EventsInstance.Events.ControlDataChange.Broadcast(new ControlDataChangeArgs(node));
        }

        /// <summary>
        /// The control with that hid among the shift's assignments, or null.
        /// </summary>
        internal static SD.ControlProgrammable FindControl(SD.Shift shift, uint hid)
        {
            Base assignments = shift == null ? null : shift.FindChild(SD.AssignmentList.StaticTag);
            return assignments == null ? null : SD.ControlProgrammable.FindProgrammableControl(hid, assignments);
        }

        static SD.ControlProgrammable FindControlWithRole(Base list, SD.PersistRole.EnumRoleType role)
        {
            if (list == null)
                return null;

            foreach (Base child in list)
            {
                SD.ControlProgrammable control = child as SD.ControlProgrammable;
                if (control == null || control.RoleType != role)
                    control = FindControlWithRole(child, role);
                if (control != null)
                    return control;
            }
            return null;
        }

        static void RestoreRole(SD.ControlProgrammable control)
        {
            SD.PersistRole.EnumRoleType role = SD.PersistRole.EnumRoleType.None;
            SD.Controller controller = ProfileParts.Instance.Controller;
            Base controlList = controller == null ? null : controller.FindChildRecursive(SD.ControlList.StaticTag);
            SD.ControlProgrammable template = controlList == null ? null : SD.ControlProgrammable.FindProgrammableControl(control.Hid, controlList);
            if (template != null && template.RoleType != SD.PersistRole.EnumRoleType.MouseX && template.RoleType != SD.PersistRole.EnumRoleType.MouseY)
                role = template.RoleType;

            control.RoleType = role;
            EventsInstance.Events.ControlDataChange.Broadcast(new ControlDataChangeArgs(control));
        }
    }
}
