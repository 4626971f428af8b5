/*
 * Clears the command assignment of the section that a clicked delete button carries in its Tag.
 */
using System.Windows.Controls;
using Zalvazo.ProfileControl;
using Zalvazo.CustomArgs;
using Zalvazo.Interfaces;
using Zalvazo.ProfileEvents;
using Zalvazo.Common.NodeTree;
using Zalvazo.Common.NodeTree.Schema.SD;
using System.Windows;

namespace LYNX9
{
    /// <summary>
    /// The Third Lynx Programming page
    /// </summary>
    public partial class ProgrammingPage3 : UserControl
    {
        #region Events
        void delete_Click(object sender, RoutedEventArgs e)
        {
            // A Tag that is not a CommandSection makes the click do nothing.
            CommandSection control = ((Button)sender).Tag as CommandSection;
            if (control == null)
                return;

            control.Receiver.ClearAssignment();
        }
        #endregion
    }
}
