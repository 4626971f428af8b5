/*
 * Holds one ProfileEvent per application event, so editor pages, device code and commands can
 * publish and subscribe through a single object. Every event object is created with the instance
 * and never replaced, so listeners that register early stay attached for the instance's lifetime.
 * Some events, mostly the Command_ ones plus the seed, control data, device opened, view-by-id and
 * shift-state events, have a matching method that installs a first handler, which Broadcast calls
 * before any registered listener. Events without such a method can only have listeners.
 */
using System;
using Zalvazo.CustomArgs;
using Zalvazo.Devices;
using Zalvazo.Interfaces;

namespace Zalvazo.ProfileEvents
{
    public class ProfileEventsClass : IProfileEvents
    {
        /// <summary>
        /// The properties are get-only with initializers, so Register and Unregister always act on
        /// the same listener list for a given event.
        /// </summary>
        public ProfileEvent<SeedChangedArgs> SeedChanged { get; } = new ProfileEvent<SeedChangedArgs>();
        public ProfileEvent<NoArgs> LanguageChanged { get; } = new ProfileEvent<NoArgs>();
        public ProfileEvent<DeviceChangeEventArgs> HidDevicePluggedIn { get; } = new ProfileEvent<DeviceChangeEventArgs>();
        public ProfileEvent<DeviceChangeEventArgs> HidDeviceRemoved { get; } = new ProfileEvent<DeviceChangeEventArgs>();
        public ProfileEvent<ProfileRenamedEventArgs> ProfileRenamed { get; } = new ProfileEvent<ProfileRenamedEventArgs>();
        public ProfileEvent<DeviceChangedArgs> DeviceChanged { get; } = new ProfileEvent<DeviceChangedArgs>();
        /// <summary>
        /// The editor focus and closing events carry plain EventArgs, so listeners get no
        /// editor-specific data with them.
        /// </summary>
        public ProfileEvent<EventArgs> EditorClosing { get; } = new ProfileEvent<EventArgs>();
        public ProfileEvent<EventArgs> EditorGotFocus { get; } = new ProfileEvent<EventArgs>();
        public ProfileEvent<EventArgs> EditorLostFocus { get; } = new ProfileEvent<EventArgs>();
        public ProfileEvent<ToolStripVisibleArgs> ToolStripVisible { get; } = new ProfileEvent<ToolStripVisibleArgs>();
        public ProfileEvent<ControlDataChangeArgs> ControlDataChange { get; } = new ProfileEvent<ControlDataChangeArgs>();
        public ProfileEvent<NewProfileDataArgs> NewProfileData { get; } = new ProfileEvent<NewProfileDataArgs>();
        public ProfileEvent<Zalvazo.CustomArgs.ProfileButtonActivatedChanged> ProfileButtonActivatedChanged { get; } = new ProfileEvent<Zalvazo.CustomArgs.ProfileButtonActivatedChanged>();
        public ProfileEvent<Zalvazo.CustomArgs.ViewButtonActivatedChanged> ViewButtonActivatedChanged { get; } = new ProfileEvent<Zalvazo.CustomArgs.ViewButtonActivatedChanged>();
        public ProfileEvent<ControlSelectionChangeArgs> ControlSelectionChange { get; } = new ProfileEvent<ControlSelectionChangeArgs>();
        public ProfileEvent<HidControlEventArgs> ControlValueChanged { get; } = new ProfileEvent<HidControlEventArgs>();
        public ProfileEvent<HidDeviceOpenedArgs> HidDeviceOpened { get; } = new ProfileEvent<HidDeviceOpenedArgs>();
        public ProfileEvent<HidDeviceClosedArgs> HidDeviceClosed { get; } = new ProfileEvent<HidDeviceClosedArgs>();
        public ProfileEvent<GenericViewButtonEventArgs> GenericViewButton { get; } = new ProfileEvent<GenericViewButtonEventArgs>();
        public ProfileEvent<NoArgs> Command_NewProfile { get; } = new ProfileEvent<NoArgs>();
        public ProfileEvent<NoArgs> Command_OpenProfile { get; } = new ProfileEvent<NoArgs>();
        public ProfileEvent<NoArgs> Command_SaveProfile { get; } = new ProfileEvent<NoArgs>();
        public ProfileEvent<NoArgs> Command_SaveasProfile { get; } = new ProfileEvent<NoArgs>();
        public ProfileEvent<NoArgs> Command_TestProfile { get; } = new ProfileEvent<NoArgs>();
        public ProfileEvent<NoArgs> Command_PrintProfile { get; } = new ProfileEvent<NoArgs>();
        /// <summary>
        /// Programming.Apply broadcasts Command_ActivateProfile, so whatever first handler is
        /// installed for it runs before the other listeners react.
        /// </summary>
        public ProfileEvent<NoArgs> Command_ActivateProfile { get; } = new ProfileEvent<NoArgs>();
        public ProfileEvent<DeleteProfileEventArgs> Command_DeleteProfile { get; } = new ProfileEvent<DeleteProfileEventArgs>();
        public ProfileEvent<NoArgs> Command_ClearProfile { get; } = new ProfileEvent<NoArgs>();
        public ProfileEvent<NoArgs> Command_ViewPressed { get; } = new ProfileEvent<NoArgs>();
        public ProfileEvent<SetViewByIdArgs> SetViewById { get; } = new ProfileEvent<SetViewByIdArgs>();
        public ProfileEvent<ShiftStateAddedArgs> ShiftStateAdded { get; } = new ProfileEvent<ShiftStateAddedArgs>();
        public ProfileEvent<ShiftStateDeletedArgs> ShiftStateDeleted { get; } = new ProfileEvent<ShiftStateDeletedArgs>();

        /// <summary>
        /// This assigns rather than adds, so a second call replaces the earlier first handler, and
        /// passing null removes it so Broadcast goes straight to the listeners. Every method below
        /// does the same for its own event. FirstHandler is internal to ProfileEvent, so methods
        /// like these are the only way code in other assemblies can set it.
        /// </summary>
        public void SeedChangedFirstHandler(Handler<SeedChangedArgs> handler)
        {
            SeedChanged.FirstHandler = handler;
        }

        /// <summary>
        /// CommandEditor broadcasts ControlDataChange when it creates a command, so the first
        /// handler set here sees the new command before Programming's listener refreshes the list.
        /// </summary>
        public void ControlDataChangeFirstHandler(Handler<ControlDataChangeArgs> handler)
        {
            ControlDataChange.FirstHandler = handler;
        }

        public void HidDeviceOpenedFirstHandler(Handler<HidDeviceOpenedArgs> handler)
        {
            HidDeviceOpened.FirstHandler = handler;
        }

        public void Command_NewProfileFirstHandler(Handler<NoArgs> handler)
        {
            Command_NewProfile.FirstHandler = handler;
        }

        public void Command_OpenProfileFirstHandler(Handler<NoArgs> handler)
        {
            Command_OpenProfile.FirstHandler = handler;
        }

        public void Command_SaveProfileFirstHandler(Handler<NoArgs> handler)
        {
            Command_SaveProfile.FirstHandler = handler;
        }

        public void Command_SaveasProfileFirstHandler(Handler<NoArgs> handler)
        {
            Command_SaveasProfile.FirstHandler = handler;
        }

        public void Command_TestProfileFirstHandler(Handler<NoArgs> handler)
        {
            Command_TestProfile.FirstHandler = handler;
        }

        public void Command_PrintProfileFirstHandler(Handler<NoArgs> handler)
        {
            Command_PrintProfile.FirstHandler = handler;
        }

        public void Command_ActivateProfileFirstHandler(Handler<NoArgs> handler)
        {
            Command_ActivateProfile.FirstHandler = handler;
        }

        /// <summary>
        /// This is the only command event with arguments, and its first handler receives the same
        /// DeleteProfileEventArgs object that the listeners get afterwards.
        /// </summary>
        public void Command_DeleteProfileFirstHandler(Handler<DeleteProfileEventArgs> handler)
        {
            Command_DeleteProfile.FirstHandler = handler;
        }

        public void Command_ClearProfileFirstHandler(Handler<NoArgs> handler)
        {
            Command_ClearProfile.FirstHandler = handler;
        }

        public void Command_ViewPressedFirstHandler(Handler<NoArgs> handler)
        {
            Command_ViewPressed.FirstHandler = handler;
        }

        public void SetViewByIdFirstHandler(Handler<SetViewByIdArgs> handler)
        {
            SetViewById.FirstHandler = handler;
        }

        public void ShiftStateAddedFirstHandler(Handler<ShiftStateAddedArgs> handler)
        {
            ShiftStateAdded.FirstHandler = handler;
        }

        public void ShiftStateDeletedFirstHandler(Handler<ShiftStateDeletedArgs> handler)
        {
            ShiftStateDeleted.FirstHandler = handler;
        }
    }
}
