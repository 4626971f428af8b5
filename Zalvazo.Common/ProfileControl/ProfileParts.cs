using SD = Zalvazo.Common.NodeTree.Schema.SD;

namespace Zalvazo.ProfileControl
{
    /// <summary>
    /// The profile and controller being edited, shared by the editor and the programming pages.
    /// </summary>
    public class ProfileParts
    {
        static readonly ProfileParts m_instance = new ProfileParts();

        public static ProfileParts Instance
        {
            get { return m_instance; }
        }

        public SD.Profile Profile { get; set; }

        public SD.Controller Controller { get; set; }

        /// <summary>
        /// The shift being programmed: the controller's first saved shift, or the default shift
        /// (under the NotSavedNode) when the profile has none. Null without a shift list.
        /// </summary>
        public SD.Shift ShiftState
        {
            get
            {
                if (Controller == null)
                    return null;

                SD.ShiftList shiftList = Controller.FindChild(SD.ShiftList.StaticTag) as SD.ShiftList;
                if (shiftList == null)
                    return null;

                SD.Shift shift = shiftList.FindChild(SD.Shift.StaticTag) as SD.Shift;
                if (shift == null)
                {
                    Zalvazo.Common.NodeTree.Base notSaved = shiftList.FindChild(Zalvazo.Common.NodeTree.NotSavedNode.StaticTag);
                    if (notSaved != null)
                        shift = notSaved.FindChild(SD.Shift.StaticTag) as SD.Shift;
                }
                return shift;
            }
        }
    }
}
