using System;

namespace Zalvazo.CustomArgs
{
    /// <summary>
    /// Enables or disables the Pr0file and Test buttons.
    /// </summary>
    public class ProfileButtonActivatedChanged : EventArgs
    {
        public ProfileButtonActivatedChanged(bool activated)
        {
            Activated = activated;
        }

        public bool Activated { get; private set; }
    }

    /// <summary>
    /// View switching is possible (more than one view).
    /// </summary>
    public class ViewButtonActivatedChanged : EventArgs
    {
        public ViewButtonActivatedChanged(bool activated)
        {
            Activated = activated;
        }

        public bool Activated { get; private set; }
    }

    public class SetViewByIdArgs : EventArgs
    {
        public SetViewByIdArgs(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }
    }

    /// <summary>
    /// Selects the control at Index in the editor.
    /// </summary>
    public class ControlSelectionChangeArgs : EventArgs
    {
        public ControlSelectionChangeArgs(int index)
        {
            Index = index;
        }

        public int Index { get; private set; }
    }

    public class ToolStripVisibleArgs : EventArgs
    {
        public ToolStripVisibleArgs(bool visible)
        {
            Visible = visible;
        }

        public bool Visible { get; private set; }
    }

    /// <summary>
    /// A view's generic command button was pressed; its Tag names the command.
    /// </summary>
    public class GenericViewButtonEventArgs : EventArgs
    {
        public GenericViewButtonEventArgs(System.Windows.Forms.Control button)
        {
            Button = button;
        }

        public System.Windows.Forms.Control Button { get; private set; }
    }
}
