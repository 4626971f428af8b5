/*
 * Lets the user turn the left or right stick into the mouse and keeps that choice in step with the
 * loaded profile. Profile events reach UpdateControlData, which switches a stick between its four
 * command sections (w_1 to w_4 on the left, w_6 to w_9 on the right) and a single mouse section
 * with a sensitivity slider (w_11 or w_12). The checkboxes, the delete adorners on the mouse
 * sections and the sliders write back through ProfileOperations.
 * m_ignoreMouseSensivityUpdatesFromProfile stops the slider's own profile writes from being echoed
 * back into the slider. The constructor attaches the checkbox and slider handlers, Initialize
 * subscribes to profile events, and Uninitialize drops those subscriptions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Zalvazo.Branding.Mainstream;
using Zalvazo.CustomArgs;
using Zalvazo.Interfaces;
using Zalvazo.ProfileControl;
using Zalvazo.ProfileEvents;
using SaiNode = Zalvazo.Common.NodeTree;

namespace LYNX9
{
    /// <summary>
    /// The second LYNX programming page
    /// </summary>
    public partial class ProgrammingPage2 : UserControl
    {
        /// <summary>
        /// HID ids of the stick axes, matched against ControlProgrammable.Hid and passed to
        /// AssignMouse.
        /// </summary>
        const uint LEFT_STICK_X_ID = 0x00010030;  // LEFT X Axis
        const uint LEFT_STICK_Y_ID = 0x00010031;  // LEFT Y Axis
        const uint RIGHT_STICK_X_ID = 0x00010032;  // RIGHT X Axis
        const uint RIGHT_STICK_Y_ID = 0x00010035;  // RIGHT Y Axis

        /// <summary>
        /// True only while Event_Sensivity_ValueChanged is writing to the profile; profile
        /// notifications raised during those writes leave the slider alone.
        /// </summary>
        private bool m_ignoreMouseSensivityUpdatesFromProfile;

        public ProgrammingPage2()
        {
            InitializeComponent();
            AddCheckBoxEvents();
            AddSensivitySliderEvents();
        }

        public void Initialize()
        {
            // Subscribes to profile events and to the delete adorners of both mouse sections, then
            // shows the default stick layout until profile data arrives.
            EventsInstance.Events.ControlDataChange.Register(new Handler<ControlDataChangeArgs>(Event_ControlDataChange));
            EventsInstance.Events.NewProfileData.Register(new Handler<NewProfileDataArgs>(Event_NewProfileData));
            w_12.Receiver.DeleteMeAdornerClicked += new EventHandler<EventArgs>(Event_Stick_DeleteMeAdornerClicked);
            w_11.Receiver.DeleteMeAdornerClicked += new EventHandler<EventArgs>(Event_Stick_DeleteMeAdornerClicked);
            ResetUi();
        }

        public void Uninitialize()
        {
            EventsInstance.Events.ControlDataChange.Unregister(new Handler<ControlDataChangeArgs>(Event_ControlDataChange));
            EventsInstance.Events.NewProfileData.Unregister(new Handler<NewProfileDataArgs>(Event_NewProfileData));
        }

        public void ApplyLocalizationStrings()
        {
            w_leftStickSensivity.Title = Pr0fileEditorForms.Localize.Sensitivity.ToUpper();
            w_rightStickSensivity.Title = Pr0fileEditorForms.Localize.Sensitivity.ToUpper();

            w_useLeftStickAsMouse.Content = Pr0fileEditorForms.Localize.UseLeftStickAsMouse.ToUpper();
            w_useRightStickAsMouse.Content = Pr0fileEditorForms.Localize.UseRightStickAsMouse.ToUpper();
        }

        private void AddSensivitySliderEvents()
        {
            w_leftStickSensivity.ValueChanged += new RoutedEventHandler(Event_Sensivity_ValueChanged);
            w_rightStickSensivity.ValueChanged += new RoutedEventHandler(Event_Sensivity_ValueChanged);
        }

        private void RemoveSensivitySliderEvents()
        {
            w_leftStickSensivity.ValueChanged -= new RoutedEventHandler(Event_Sensivity_ValueChanged);
            w_rightStickSensivity.ValueChanged -= new RoutedEventHandler(Event_Sensivity_ValueChanged);
        }

        private void AddCheckBoxEvents()
        {
            w_useLeftStickAsMouse.Checked += new RoutedEventHandler(Event_UseLeftStickAsMouse_Checked);
            w_useRightStickAsMouse.Checked += new RoutedEventHandler(Event_UseRightStickAsMouse_Checked);
            w_useLeftStickAsMouse.Click += new RoutedEventHandler(Event_StickAsMouse_Click);
            w_useRightStickAsMouse.Click += new RoutedEventHandler(Event_StickAsMouse_Click);
        }

        private void RemoveCheckBoxEvents()
        {
            w_useLeftStickAsMouse.Checked -= new RoutedEventHandler(Event_UseLeftStickAsMouse_Checked);
            w_useRightStickAsMouse.Checked -= new RoutedEventHandler(Event_UseRightStickAsMouse_Checked);
            w_useLeftStickAsMouse.Click -= new RoutedEventHandler(Event_StickAsMouse_Click);
            w_useRightStickAsMouse.Click -= new RoutedEventHandler(Event_StickAsMouse_Click);
        }

        /// <summary>
        /// Sets the default layout: both sticks show their four command sections, the mouse
        /// sections and sliders are collapsed, and both boxes are unticked; w_5 and w_10 are not
        /// touched. Unticking in code raises Unchecked, which has no handler, and not Click, so the
        /// profile is left unchanged.
        /// </summary>
        private void ResetUi()
        {
            w_1.Visibility = Visibility.Visible;
            w_2.Visibility = Visibility.Visible;
            w_3.Visibility = Visibility.Visible;
            w_4.Visibility = Visibility.Visible;

            w_11.Visibility = Visibility.Collapsed;
            w_leftStickSensivity.Visibility = Visibility.Collapsed;
            w_useLeftStickAsMouse.IsChecked = false;

            w_6.Visibility = Visibility.Visible;
            w_7.Visibility = Visibility.Visible;
            w_8.Visibility = Visibility.Visible;
            w_9.Visibility = Visibility.Visible;

            w_12.Visibility = Visibility.Collapsed;
            w_rightStickSensivity.Visibility = Visibility.Collapsed;
            w_useRightStickAsMouse.IsChecked = false;
        }

        /// <summary>
        /// Shows the layout for one control. A left or right stick axis whose role is MouseX or
        /// MouseY switches that stick to the mouse layout, any other role on it restores the stick
        /// layout, and null or any other Hid is ignored. Only the stick that owns the control
        /// changes, and the other stick keeps its layout.
        /// </summary>
        private void UpdateControlData(SaiNode.Schema.SD.ControlProgrammable control)
        {
            if (control == null)
                return;

            switch (control.Hid)
            {
                case LEFT_STICK_X_ID:       // X hid on dev
                case LEFT_STICK_Y_ID:
                    #region LEFT_AXIS
                    if (control.RoleType == SaiNode.Schema.SD.PersistRole.EnumRoleType.MouseX || control.RoleType == SaiNode.Schema.SD.PersistRole.EnumRoleType.MouseY)
                    {
                        // IsChecked is a nullable bool, so !false ?? true and !null ?? true both
                        // give true: an unticked or undetermined box gets ticked, and only an
                        // already ticked box is left alone. Ticking raises Checked, which calls
                        // AssignMouse unless Event_NewProfileData has detached that handler.
                        if (!w_useLeftStickAsMouse.IsChecked ?? true)
                            w_useLeftStickAsMouse.IsChecked = true;

                        w_4.Visibility = Visibility.Collapsed;
                        w_3.Visibility = Visibility.Collapsed;
                        w_2.Visibility = Visibility.Collapsed;
                        w_1.Visibility = Visibility.Collapsed;

                        w_11.Visibility = Visibility.Visible;
                        w_leftStickSensivity.Visibility = Visibility.Visible;
                        w_11.Receiver.ShowAsMouseControl();
                        // The mouse section stops accepting drag-and-drop while it stands for the
                        // mouse.
                        w_11.Receiver.AllowDrop = false;

                        // Only the MouseX child supplies the slider's range and value. If that
                        // child is missing, the slider keeps its current settings, and while the
                        // slider itself is writing to the profile they are not reloaded.
                        SaiNode.Schema.SD.MouseX mouseX = control.FindChild(SaiNode.Schema.SD.MouseX.StaticTag) as SaiNode.Schema.SD.MouseX;
                        if (mouseX != null)
                        {
                            if (!m_ignoreMouseSensivityUpdatesFromProfile)
                            {
                                w_leftStickSensivity.Maximum = mouseX.Max;
                                w_leftStickSensivity.Minimum = mouseX.Min;
                                w_leftStickSensivity.Value = mouseX.Sensitivity;
                            }
                        }
                    }
                    else
                    {
                        w_1.Visibility = Visibility.Visible;
                        w_2.Visibility = Visibility.Visible;
                        w_3.Visibility = Visibility.Visible;
                        w_4.Visibility = Visibility.Visible;

                        w_11.Visibility = Visibility.Collapsed;
                        w_leftStickSensivity.Visibility = Visibility.Collapsed;
                        // Unticking raises only Unchecked, which has no handler, so returning to
                        // the stick layout does not unassign the mouse in the profile.
                        w_useLeftStickAsMouse.IsChecked = false;
                    }
                    #endregion
                    break;
                // Handled the same way as the left stick, using w_6 to w_9, w_12, the right slider
                // and the right checkbox.
                case RIGHT_STICK_X_ID:      // Y hid on dev
                case RIGHT_STICK_Y_ID:
                    #region RIGHT_AXIS
                    if (control.RoleType == SaiNode.Schema.SD.PersistRole.EnumRoleType.MouseX || control.RoleType == SaiNode.Schema.SD.PersistRole.EnumRoleType.MouseY)
                    {
                        if (!w_useRightStickAsMouse.IsChecked ?? true)
                            w_useRightStickAsMouse.IsChecked = true;

                        w_9.Visibility = Visibility.Collapsed;
                        w_8.Visibility = Visibility.Collapsed;
                        w_7.Visibility = Visibility.Collapsed;
                        w_6.Visibility = Visibility.Collapsed;

                        w_12.Visibility = Visibility.Visible;
                        w_rightStickSensivity.Visibility = Visibility.Visible;
                        w_12.Receiver.ShowAsMouseControl();
                        w_12.Receiver.AllowDrop = false;

                        SaiNode.Schema.SD.MouseX mouseX = control.FindChild(SaiNode.Schema.SD.MouseX.StaticTag) as SaiNode.Schema.SD.MouseX;
                        if (mouseX != null)
                        {
                            if (!m_ignoreMouseSensivityUpdatesFromProfile)
                            {
                                w_rightStickSensivity.Maximum = mouseX.Max;
                                w_rightStickSensivity.Minimum = mouseX.Min;
                                w_rightStickSensivity.Value = mouseX.Sensitivity;
                            }
                        }
                    }
                    else
                    {
                        w_6.Visibility = Visibility.Visible;
                        w_7.Visibility = Visibility.Visible;
                        w_8.Visibility = Visibility.Visible;
                        w_9.Visibility = Visibility.Visible;

                        w_12.Visibility = Visibility.Collapsed;
                        w_useRightStickAsMouse.IsChecked = false;
                        w_rightStickSensivity.Visibility = Visibility.Collapsed;
                    }
                    #endregion
                    break;
            }
        }

        /// <summary>
        /// Changes to mouse nodes are routed to their parent ControlProgrammable; if the parent is
        /// some other type it becomes null and is ignored, and these changes are dropped entirely
        /// while the slider is writing. A changed ControlProgrammable is always passed on, and any
        /// other data is not.
        /// </summary>
        private void Event_ControlDataChange(ControlDataChangeArgs args)
        {
            if (args.Data is SaiNode.Schema.SD.MouseX || args.Data is SaiNode.Schema.SD.MouseY || args.Data is SaiNode.Schema.SD.Mouse)
            {
                if (m_ignoreMouseSensivityUpdatesFromProfile)
                    return;

                SaiNode.Base node = args.Data as SaiNode.Base;
                UpdateControlData(node.Parent as SaiNode.Schema.SD.ControlProgrammable);
            }
            else if (args.Data is SaiNode.Schema.SD.ControlProgrammable)
                UpdateControlData(args.Data as SaiNode.Schema.SD.ControlProgrammable);
        }

        /// <summary>
        /// Rebuilds the page for newly loaded profile data. The checkbox handlers are detached
        /// first, so resetting and re-ticking the boxes only mirrors the profile and assigns or
        /// unassigns nothing. Only the control holding MouseX in the current shift state is looked
        /// up, so at most one stick ends up in the mouse layout.
        /// </summary>
        private void Event_NewProfileData(NewProfileDataArgs args)
        {
            RemoveCheckBoxEvents();
            ResetUi();
            UpdateControlData(ProfileOperations.GetControlAssignedToMouseAxis(ProfileParts.Instance.ShiftState, SaiNode.Schema.SD.PersistRole.EnumRoleType.MouseX));
            AddCheckBoxEvents();
        }

        /// <summary>
        /// Ticking a stick's box gives its X axis the MouseX role and its Y axis the MouseY role.
        /// </summary>
        private void Event_UseLeftStickAsMouse_Checked(object sender, RoutedEventArgs e)
        {
            ProfileOperations.AssignMouse(LEFT_STICK_X_ID, SaiNode.Schema.SD.PersistRole.EnumRoleType.MouseX);
            ProfileOperations.AssignMouse(LEFT_STICK_Y_ID, SaiNode.Schema.SD.PersistRole.EnumRoleType.MouseY);
        }

        private void Event_UseRightStickAsMouse_Checked(object sender, RoutedEventArgs e)
        {
            ProfileOperations.AssignMouse(RIGHT_STICK_X_ID, SaiNode.Schema.SD.PersistRole.EnumRoleType.MouseX);
            ProfileOperations.AssignMouse(RIGHT_STICK_Y_ID, SaiNode.Schema.SD.PersistRole.EnumRoleType.MouseY);
        }

        /// <summary>
        /// Click runs after the box has toggled. If the box is now ticked, the Checked handler has
        /// already assigned the mouse. If it is unticked, or null under ?? false, both mouse roles
        /// are unassigned, whichever stick holds them.
        /// </summary>
        private void Event_StickAsMouse_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (checkBox == null)
                return;

            if (checkBox.IsChecked ?? false)
                return;

            ProfileOperations.UnassignMouse(SaiNode.Schema.SD.PersistRole.EnumRoleType.MouseX);
            ProfileOperations.UnassignMouse(SaiNode.Schema.SD.PersistRole.EnumRoleType.MouseY);
        }

        /// <summary>
        /// Deleting the mouse assignment on w_11 or w_12 removes both mouse roles, the same as
        /// unticking a box.
        /// </summary>
        private void Event_Stick_DeleteMeAdornerClicked(object sender, EventArgs e)
        {
            ProfileOperations.UnassignMouse(SaiNode.Schema.SD.PersistRole.EnumRoleType.MouseX);
            ProfileOperations.UnassignMouse(SaiNode.Schema.SD.PersistRole.EnumRoleType.MouseY);
        }

        /// <summary>
        /// Writes the slider value to both mouse roles, so X and Y always share one sensitivity;
        /// the cast truncates, so 7.9 becomes 7. The flag is set around the two writes so that
        /// profile notifications raised during them do not reload the slider.
        /// </summary>
        private void Event_Sensivity_ValueChanged(object sender, RoutedEventArgs e)
        {
            Slider slider = sender as Slider;
            m_ignoreMouseSensivityUpdatesFromProfile = true;
            ProfileOperations.UpdateMouseSensitivityValue(SaiNode.Schema.SD.PersistRole.EnumRoleType.MouseX, (uint)slider.Value);
            ProfileOperations.UpdateMouseSensitivityValue(SaiNode.Schema.SD.PersistRole.EnumRoleType.MouseY, (uint)slider.Value);
            m_ignoreMouseSensivityUpdatesFromProfile = false;
        }
    }
}
