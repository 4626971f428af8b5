/*
 * Lists the SD.Command children of the current profile's command list and lets the user drag the
 * selected command out as a copy. An optional panel below the list creates a command with a new
 * Guid and the typed name, then broadcasts ControlDataChange; Programming's listener for that
 * event calls Refresh to rebuild the list. The profile is read from ProfileParts.Instance on each
 * access, so the list only follows a profile change once Refresh runs again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pr0fileEditorForms;
using Zalvazo.Common.NodeTree;
using Zalvazo.CustomArgs;
using Zalvazo.ProfileControl;
using Zalvazo.ProfileEvents;
using SD = Zalvazo.Common.NodeTree.Schema.SD;

namespace Zalvazo.WPF_ControlLib
{
    /// <summary>
    /// The commands of the profile, to be dragged onto the command sections. The advanced editor
    /// also makes new commands.
    /// </summary>
    public class CommandEditor : UserControl
    {
        private readonly ListBox m_list = new ListBox();
        private readonly StackPanel m_newCommand = new StackPanel();
        private readonly TextBox m_newName = new TextBox();
        private readonly Button m_create = new Button();
        private Point m_dragStart;

        public CommandEditor()
        {
            m_list.DisplayMemberPath = "Name";
            // The press position is remembered so the mouse-move handler can measure the drag
            // distance from it.
            m_list.PreviewMouseLeftButtonDown += (sender, e) => m_dragStart = e.GetPosition(m_list);
            m_list.PreviewMouseMove += Event_List_PreviewMouseMove;

            m_create.Click += Event_Create_Click;
            m_newCommand.Visibility = Visibility.Collapsed;
            m_newCommand.Children.Add(m_newName);
            m_newCommand.Children.Add(m_create);

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(m_newCommand, Dock.Bottom);
            panel.Children.Add(m_newCommand);
            panel.Children.Add(m_list);
            Content = panel;

            m_create.Content = Localize.CreateNew;
        }

        public bool EnableAdvancedEditor
        {
            set { m_newCommand.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Lists the commands of the current profile's command list.
        /// </summary>
        internal void Refresh()
        {
            // A fresh list is built every time and replaces ItemsSource. A missing profile or
            // command list gives an empty list, and children of other types are skipped.
            List<SD.Command> commands = new List<SD.Command>();
            Base commandList = CommandList;
            if (commandList != null)
            {
                foreach (Base child in commandList)
                {
                    SD.Command command = child as SD.Command;
                    if (command != null)
                        commands.Add(command);
                }
            }
            m_list.ItemsSource = commands;
        }

        private static SD.CommandList CommandList
        {
            get
            {
                SD.Profile profile = ProfileParts.Instance.Profile;
                return profile == null ? null : profile.FindChild(SD.CommandList.StaticTag) as SD.CommandList;
            }
        }

        private void Event_List_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            SD.Command command = m_list.SelectedItem as SD.Command;
            // The handler uses the current selection, which the press has already set. With no
            // selection, or with the button released, it does nothing.
            if (e.LeftButton != MouseButtonState.Pressed || command == null)
                return;

            Vector moved = e.GetPosition(m_list) - m_dragStart;
            // The drag starts only once movement passes the system minimum on either axis, so a
            // plain click never starts one; the command object itself is the drag data.
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            DragDrop.DoDragDrop(m_list, command, DragDropEffects.Copy);
        }

        private void Event_Create_Click(object sender, RoutedEventArgs e)
        {
            SD.CommandList commandList = CommandList;
            // An empty name or a missing command list does nothing, and the typed text is left as
            // it is.
            if (commandList == null || string.IsNullOrEmpty(m_newName.Text))
                return;

            SD.Command command = SD.Command.CreateNode(commandList);
            command.Guid = Guid.NewGuid();
            command.Name = m_newName.Text;
            // The text is cleared before the broadcast, so listeners find the box already empty
            // and ready for the next name.
            m_newName.Text = string.Empty;
            EventsInstance.Events.ControlDataChange.Broadcast(new ControlDataChangeArgs(command));
        }
    }
}
