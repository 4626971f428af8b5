using Zalvazo.Common.NodeTree;
using SD = Zalvazo.Common.NodeTree.Schema.SD;

namespace SmartTechnology
{
    /// <summary>
    /// Knows the shift buttons of the profile being edited: the buttons in the combos that select
    /// a shift (ShiftList/Shift/SelectionSet/ButtonCombo/ButtonHid). The shift list is read on
    /// each question, so added, deleted and edited shifts are always followed.
    /// </summary>
    class ShiftStateManager
    {
        public bool IsShiftButton(uint hid)
        {
            SD.Controller controller = Zalvazo.ProfileControl.ProfileParts.Instance.Controller;
            if (controller == null)
                return false;

            SD.ShiftList shiftList = controller.FindChildRecursive(SD.ShiftList.StaticTag) as SD.ShiftList;
            if (shiftList == null)
                return false;

            foreach (Base shift in shiftList)
            {
                if (!(shift is SD.Shift))
                    continue;
                foreach (Base selectionSet in shift)
                {
                    if (!(selectionSet is SD.SelectionSet))
                        continue;
                    foreach (Base combo in selectionSet)
                    {
                        if (!(combo is SD.ButtonCombo))
                            continue;
                        foreach (Base button in combo)
                        {
                            SD.ButtonHid buttonHid = button as SD.ButtonHid;
                            if (buttonHid != null && buttonHid.Value == hid)
                                return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
