/*
 * Declares one ProfileEvent per notification or command, each typed by its argument class.
 * Publishers and subscribers both reach a channel through the same get-only property, so neither
 * needs a reference to the other. The implementer creates and owns the event objects.
 */
using System;
using Zalvazo.CustomArgs;
using Zalvazo.Devices;
using Zalvazo.ProfileEvents;

namespace Zalvazo.Interfaces
{
    /// <summary>
    /// The event hub shared by the program, the editor and the controller DLLs.
    /// </summary>
    public interface IProfileEvents
    {
        ProfileEvent<SeedChangedArgs> SeedChanged { get; }
        ProfileEvent<NoArgs> LanguageChanged { get; }
        /// <summary>
        /// Plug-in and removal share DeviceChangeEventArgs, while opening and closing a device each
        /// carry their own argument type.
        /// </summary>
        ProfileEvent<DeviceChangeEventArgs> HidDevicePluggedIn { get; }
        ProfileEvent<DeviceChangeEventArgs> HidDeviceRemoved { get; }
        ProfileEvent<ProfileRenamedEventArgs> ProfileRenamed { get; }
        ProfileEvent<DeviceChangedArgs> DeviceChanged { get; }
        ProfileEvent<EventArgs> EditorClosing { get; }
        ProfileEvent<EventArgs> EditorGotFocus { get; }
        ProfileEvent<EventArgs> EditorLostFocus { get; }
        ProfileEvent<ToolStripVisibleArgs> ToolStripVisible { get; }
        /// <summary>
        /// ProfileOperations broadcasts this after it changes a node of the current shift, passing
        /// the changed control or mouse node.
        /// </summary>
        ProfileEvent<ControlDataChangeArgs> ControlDataChange { get; }
        ProfileEvent<NewProfileDataArgs> NewProfileData { get; }
        ProfileEvent<Zalvazo.CustomArgs.ProfileButtonActivatedChanged> ProfileButtonActivatedChanged { get; }
        ProfileEvent<Zalvazo.CustomArgs.ViewButtonActivatedChanged> ViewButtonActivatedChanged { get; }
        ProfileEvent<ControlSelectionChangeArgs> ControlSelectionChange { get; }
        ProfileEvent<HidControlEventArgs> ControlValueChanged { get; }
        ProfileEvent<HidDeviceOpenedArgs> HidDeviceOpened { get; }
        ProfileEvent<HidDeviceClosedArgs> HidDeviceClosed { get; }
        ProfileEvent<GenericViewButtonEventArgs> GenericViewButton { get; }
        /// <summary>
        /// Every Command_ channel carries NoArgs except Command_DeleteProfile, which has its own
        /// argument type.
        /// </summary>
        ProfileEvent<NoArgs> Command_NewProfile { get; }
        ProfileEvent<NoArgs> Command_OpenProfile { get; }
        ProfileEvent<NoArgs> Command_SaveProfile { get; }
        ProfileEvent<NoArgs> Command_SaveasProfile { get; }
        ProfileEvent<NoArgs> Command_TestProfile { get; }
        ProfileEvent<NoArgs> Command_PrintProfile { get; }
        ProfileEvent<NoArgs> Command_ActivateProfile { get; }
        ProfileEvent<DeleteProfileEventArgs> Command_DeleteProfile { get; }
        ProfileEvent<NoArgs> Command_ClearProfile { get; }
        ProfileEvent<NoArgs> Command_ViewPressed { get; }
        ProfileEvent<SetViewByIdArgs> SetViewById { get; }
        ProfileEvent<ShiftStateAddedArgs> ShiftStateAdded { get; }
        ProfileEvent<ShiftStateDeletedArgs> ShiftStateDeleted { get; }
    }
}
