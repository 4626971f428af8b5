/*
 * A WPF border that lets a command be dropped onto one control of the device and shows which
 * command that control holds in the current shift. Hid picks the control, FindCommandBand finds or
 * makes band 1 of that control, a drop writes the command into it and the delete button clears it,
 * and each change is broadcast as ControlDataChange. Refresh rebuilds the label from the shared
 * ProfileParts state on Initialize and on every ControlDataChange or NewProfileData event.
 * Initialize and Uninitialize must be paired so that the handlers stay registered only while the
 * receiver is in use.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Pr0fileEditorForms;
using Zalvazo.Common.NodeTree;
using Zalvazo.CustomArgs;
using Zalvazo.ProfileEvents;
using SD = Zalvazo.Common.NodeTree.Schema.SD;

namespace Zalvazo.ProfileControl
{
    /// <summary>
    /// Drop target of a CommandSection. A dropped command (an SD.Command) is assigned to the
    /// section's control in the current shift: the control takes the CommandList role and the
    /// command goes into its band 1. It shows the assigned command's name.
    /// </summary>
    public class CommandReceiver : Border
    {
        private readonly TextBlock m_text = new TextBlock();
        private readonly Button m_delete = new Button();
        private bool m_showAsMouse;

        public CommandReceiver()
        {
            AllowDrop = true;
            BorderThickness = new Thickness(1);
            BorderBrush = Brushes.Gray;
            MinHeight = 24;

            // The right margin of 20 leaves room for the delete button, which sits over the text
            // in the same grid cell, aligned to the right.
            m_text.Margin = new Thickness(4, 2, 20, 2);
            m_text.VerticalAlignment = VerticalAlignment.Center;
            m_text.TextTrimming = TextTrimming.CharacterEllipsis;

            m_delete.Content = "x";
            m_delete.HorizontalAlignment = HorizontalAlignment.Right;
            m_delete.VerticalAlignment = VerticalAlignment.Center;
            m_delete.Margin = new Thickness(2);
            // Stays hidden until Refresh finds a command name to show or the mouse placeholder is
            // turned on.
            m_delete.Visibility = Visibility.Collapsed;
            m_delete.Click += Event_Delete_Click;

            Grid grid = new Grid();
            grid.Children.Add(m_text);
            grid.Children.Add(m_delete);
            Child = grid;
        }

        /// <summary>
        /// Raised when the delete mark is clicked.
        /// </summary>
        public event EventHandler<EventArgs> DeleteMeAdornerClicked;

        /// <summary>
        /// Every lookup goes through this value, so it must be set before Initialize.
        /// CommandSection sets it, with 0 when no control is given.
        /// </summary>
        internal uint Hid { get; set; }

        internal void Initialize()
        {
            // The shared event hub holds these handlers until Uninitialize removes them; the first
            // Refresh shows the current data before any event arrives.
            EventsInstance.Events.ControlDataChange.Register(Event_ControlDataChange);
            EventsInstance.Events.NewProfileData.Register(Event_NewProfileData);
            Refresh();
        }

        internal void Uninitialize()
        {
            EventsInstance.Events.ControlDataChange.Unregister(Event_ControlDataChange);
            EventsInstance.Events.NewProfileData.Unregister(Event_NewProfileData);
        }

        /// <summary>
        /// Shows the section as the mouse placeholder of a stick instead of a command.
        /// </summary>
        public void ShowAsMouseControl()
        {
            // Nothing in this class sets the flag back, so once it is turned on the receiver keeps
            // showing the placeholder.
            m_showAsMouse = true;
            Refresh();
        }

        /// <summary>
        /// Removes the command assigned to the control in the current shift.
        /// </summary>
        public void ClearAssignment()
        {
            SD.Band band = FindCommandBand(false);
            // With nothing assigned, no broadcast is sent, so listeners are not told of a change
            // that did not happen.
            if (band == null || band.Command == Guid.Empty)
                return;

            band.CommandNode = null;
            EventsInstance.Events.ControlDataChange.Broadcast(new ControlDataChangeArgs(band));
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            // Only drags that carry an SD.Command are taken; any other data is ignored.
            SD.Command command = e.Data.GetData(typeof(SD.Command)) as SD.Command;
            if (command == null)
                return;

            // The band can still be null here when the current shift has no control with this hid,
            // and then the drop does nothing.
            SD.Band band = FindCommandBand(true);
            if (band == null)
                return;

            band.CommandNode = command;
            EventsInstance.Events.ControlDataChange.Broadcast(new ControlDataChangeArgs(band));
        }

        /// <summary>
        /// Band 1 of the control in the current shift; with create, the control is given the
        /// CommandList role and the band is made if missing. Null when the shift has no such
        /// control.
        /// </summary>
        private SD.Band FindCommandBand(bool create)
        {
            SD.ControlProgrammable control = ProfileOperations.FindControl(ProfileParts.Instance.ShiftState, Hid);
            if (control == null)
                return null;

            SD.Bands bands = control.FindChild(SD.Bands.StaticTag) as SD.Bands;
            SD.Band band = null;
            if (bands != null)
            {
                // There is no break, so if several bands have Value 1, the last one is used.
                foreach (Base child in bands)
                {
                    SD.Band b = child as SD.Band;
                    if (b != null && b.Value == 1)
                        band = b;
                }
            }

            if (create)
            {
                // The role is set on every creating call, even when the band already exists, so a
                // drop always gives the control the CommandList role.
                control.RoleType = SD.PersistRole.EnumRoleType.CommandList;
                if (bands == null)
                    bands = SD.Bands.CreateNode(control);
                if (band == null)
                {
                    band = SD.Band.CreateNode(bands);
                    band.Value = 1;
                }
            }
            return band;
        }

        private void Refresh()
        {
            if (m_showAsMouse)
            {
                m_text.Text = Localize.Mouse;
                m_delete.Visibility = Visibility.Visible;
                return;
            }

            // For example, if band.Command equals the Guid of a command named Jump in the
            // profile's CommandList, the label shows Jump and the delete button. An empty Guid or
            // no match shows the not-assigned text with the button hidden.
            string name = null;
            SD.Band band = FindCommandBand(false);
            SD.Profile profile = ProfileParts.Instance.Profile;
            Base commands = profile == null ? null : profile.FindChild(SD.CommandList.StaticTag);
            if (band != null && band.Command != Guid.Empty && commands != null)
            {
                foreach (Base child in commands)
                {
                    SD.Command command = child as SD.Command;
                    if (command != null && command.Guid == band.Command)
                        name = command.Name;
                }
            }

            m_text.Text = name ?? Localize.NotAssigned;
            m_delete.Visibility = name == null ? Visibility.Collapsed : Visibility.Visible;
        }

        private void Event_Delete_Click(object sender, RoutedEventArgs e)
        {
            // In mouse mode no command is cleared, but the event is raised in both modes.
            if (m_showAsMouse == false)
                ClearAssignment();

            if (DeleteMeAdornerClicked != null)
                DeleteMeAdornerClicked(this, EventArgs.Empty);
        }

        /// <summary>
        /// The broadcast node is not checked, so a change to any control refreshes this receiver,
        /// not only a change to its own band.
        /// </summary>
        private void Event_ControlDataChange(ControlDataChangeArgs args)
        {
            Refresh();
        }

        private void Event_NewProfileData(NewProfileDataArgs args)
        {
            Refresh();
        }
    }
}
