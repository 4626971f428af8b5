/*
 * Unit tests for lower-level pieces the editor uses: the event class's ordering of a first handler
 * before registered listeners and its removal of a listener by an equal delegate,
 * Reflection.GrabInterface finding a type by interface name in an assembly file, the
 * startup-profile helpers of Registry, and the byte-order and CRC helpers. Each test builds its
 * own objects, except the registry test, which calls static methods with random aliases.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Xunit;
using Zalvazo;
using Zalvazo.CustomArgs;
using Zalvazo.Helpers;
using Zalvazo.Interfaces;
using Zalvazo.ProfileEvents;

namespace ProfileEditor.Tests
{
    public class EventsAndHelpersTests
    {
        /// <summary>
        /// Each handler appends its name here, so the assert checks both which handlers ran and in
        /// what order; xUnit creates a new instance per test, so the list starts empty.
        /// </summary>
        private readonly List<string> m_calls = new List<string>();

        private void First(NoArgs args) { m_calls.Add("first"); }
        private void Listener(NoArgs args) { m_calls.Add("listener"); }
        private void Removed(NoArgs args) { m_calls.Add("removed"); }

        [Fact]
        public void FirstHandlerRunsBeforeListenersAndUnregisteredListenerIsNotCalled()
        {
            ProfileEventsClass events = new ProfileEventsClass();
            events.Command_NewProfile.Register(Listener);
            events.Command_NewProfile.Register(Removed);
            // Registered after both listeners, yet expected to run first.
            events.Command_NewProfileFirstHandler(First);
            // A new delegate instance, as the plug-in passes, must still match.
            events.Command_NewProfile.Unregister(new Handler<NoArgs>(Removed));

            events.Command_NewProfile.Broadcast(new NoArgs());

            Assert.Equal(new[] { "first", "listener" }, m_calls);
        }

        /// <summary>
        /// Gives GrabInterface an implementation to find in this test assembly; its method is empty
        /// because only the lookup is tested.
        /// </summary>
        public class SeedInstaller : IControllerDllContainsSeed
        {
            public void InstallSeed()
            {
            }
        }

        [Fact]
        public void GrabInterfaceFindsTheImplementingTypeOrReturnsNull()
        {
            object found = Reflection.GrabInterface(typeof(SeedInstaller).Assembly.Location, "IControllerDllContainsSeed");
            Assert.IsAssignableFrom<IControllerDllContainsSeed>(found);

            // The editor's assembly is expected to hold no such type, so the lookup gives null.
            Assert.Null(Reflection.GrabInterface(typeof(Pr0fileEditorForms.Localize).Assembly.Location, "IControllerDllContainsSeed"));
        }

        [Fact]
        public void StartupProfileFollowsSetAndRemove()
        {
            Guid alias = Guid.NewGuid();
            Guid otherAlias = Guid.NewGuid();
            // The alias is put into the path so that runs do not share a file name.
            string file = "/profiles/test-" + alias + ".pr0";
            string profile = string.Empty;

            Registry.SetStartupProfile(alias, file);
            // Two aliases get the same file, so that removal by file can be shown to clear both.
            Registry.SetStartupProfile(otherAlias, file);
            Assert.True(Registry.GetStartupProfile(alias, ref profile));
            Assert.Equal(file, profile);

            // Every alias naming the file loses it.
            Registry.RemoveStartupProfile(file);
            Assert.False(Registry.GetStartupProfile(alias, ref profile));
            Assert.False(Registry.GetStartupProfile(otherAlias, ref profile));
        }

        [Fact]
        public void DeviceBytesAreHighByteFirstAndCrcIsXmodem()
        {
            // false selects high byte first: 0x1234 becomes 0x12, 0x34.
            Assert.Equal(new byte[] { 0x12, 0x34 }, GeneralHelpers.ToByteArray(0x1234, false));
            byte[] report = new byte[3];
            // This overload writes into an existing array at an offset, here index 1, and leaves
            // index 0 untouched.
            GeneralHelpers.ToByteArray(0x1234, false, report, 1);
            Assert.Equal(new byte[] { 0, 0x12, 0x34 }, report);
            Assert.Equal(0x1234, GeneralHelpers.ToUShort(report, 1, false));

            Crc16 crc = new Crc16(0x1021, 0, false, false, 0);
            Assert.Equal(0x31C3, crc.Compute(Encoding.ASCII.GetBytes("123456789"), 0, 9));
        }
    }
}
