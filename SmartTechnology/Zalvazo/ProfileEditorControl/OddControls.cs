using System.Collections.Generic;
using Zalvazo.Devices;
using SD = Zalvazo.Common.NodeTree.Schema.SD;

namespace Zalvazo.ProfileEditorControl
{
    /// <summary>
    /// The translators for the current controller's controls that report in a form the editor
    /// does not use directly. No controller of this program has such controls, so the set built
    /// for a controller is empty and every report passes through unchanged.
    /// </summary>
    class OddControls
    {
        private List<IOddControl> m_oddControls = new List<IOddControl>();

        public bool IsOddControl(uint id)
        {
            return m_oddControls.Exists(odd => odd.Contains(id));
        }

        /// <summary>
        /// The control as translated by the first translator that knows the id; null when none does.
        /// </summary>
        public HidControl GetOddControl(HidControlEventArgs args)
        {
            IOddControl odd = m_oddControls.Find(o => o.Contains(args.Id));
            return odd == null ? null : odd.GetHidControl(args);
        }

        public void SetNewController(SD.Controller controller)
        {
            m_oddControls.Clear();
        }
    }
}
