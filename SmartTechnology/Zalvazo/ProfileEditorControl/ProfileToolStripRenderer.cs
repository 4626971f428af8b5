using System.Windows.Forms;

namespace Zalvazo.ProfileEditorControl
{
    /// <summary>
    /// Flat look for the editor's tool strip and the view drop-down: square edges, no border line.
    /// </summary>
    class ProfileToolStripRenderer : ToolStripProfessionalRenderer
    {
        public ProfileToolStripRenderer()
        {
            RoundedEdges = false;
        }

        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            // Drop-downs keep their border so the menu stays outlined.
            if (e.ToolStrip is ToolStripDropDown)
                base.OnRenderToolStripBorder(e);
        }
    }
}
