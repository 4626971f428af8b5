/*
 * Tests the LYNX9 plug-in's Lynx9Interface singleton against an HidDevice backed by files in a
 * per-test temporary folder named by ZALVAZO_DEVICES. PlugIn writes a device file, sets feature
 * reports including the battery level, assigns the device and waits until the battery thread has
 * read that level; Dispose clears the device and deletes the folder. The tests cover
 * round-tripping AxisValues through serialized CurveValues, reading back the sleep timeout and the
 * firmware version, the battery thread ending when the device is removed or replaced, and the
 * non-public GetDataStore passing over an unrelated input report while it waits for its reply.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using LYNX9;
using Xunit;
using Zalvazo.Devices;
using Zalvazo.Devices.FeatureIds;

namespace ProfileEditor.Tests
{
    /// <summary>
    /// The LYNX9 plug-in's device rules (no WPF). The pad is a stand-in device in a folder of its
    /// own; the collection keeps tests that set ZALVAZO_DEVICES from running at the same time.
    /// </summary>
    [Collection("Device stand-in")]
    public class Lynx9Tests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance; xUnit constructs the class for each test, so every test gets an
        /// empty folder.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "zalvazo-devices-lynx9-" + Guid.NewGuid());

        public Lynx9Tests()
        {
            Directory.CreateDirectory(m_folder);
            Environment.SetEnvironmentVariable("ZALVAZO_DEVICES", m_folder);
        }

        public void Dispose()
        {
            // The singleton outlives the test, so its device is cleared before the folder holding
            // the device file is deleted.
            Lynx9Interface.Instance.Device = null;
            Directory.Delete(m_folder, true);
        }

        /// <summary>
        /// Plugs in a pad with these feature reports and its battery at 57%, hands it to
        /// Lynx9Interface and waits for the battery thread's first read.
        /// </summary>
        private void PlugIn(params byte[][] features)
        {
            // Key=value lines, where link matches the name given to HidDevice on the next line.
            File.WriteAllText(Path.Combine(m_folder, "lynx9.device"), "link=lynx9\nvid=0x0738\npid=0x5267\n");
            HidDevice pad = new HidDevice("lynx9");
            // The first byte of each feature array is its report id; this battery report carries
            // 57.
            pad.SetFeature(new byte[] { FeatureId.BatteryLevel, 57 });
            foreach (byte[] feature in features)
            {
                pad.SetFeature(feature);
            }
            Lynx9Interface.Instance.Device = pad;
            // SpinUntil gives false after 5000 ms, which fails the test if the battery thread
            // never reports 57.
            Assert.True(SpinWait.SpinUntil(() => Lynx9Interface.Instance.BatteryLevel == 57, 5000));
        }

        [Theory]
        [InlineData(AxisValues.ValueGroup.Sticks, AxisValues.Response.Twitch, 0.07)]
        [InlineData(AxisValues.ValueGroup.Sticks, AxisValues.Response.Twitch, 0.08)]
        [InlineData(AxisValues.ValueGroup.Triggers, AxisValues.Response.Precision, 0.25)]
        public void AxisValuesSurviveExportSerializeDeserializeImport(AxisValues.ValueGroup group, AxisValues.Response mode, double deadband2)
        {
            AxisValues values = new AxisValues { Sensitivity1 = 0.75, Sensitivity2 = 0.5, Deadband1 = 0.125, Deadband2 = deadband2, ResponseMode = mode };
            CurveValues curve1, curve2;
            // Export splits the values into two curves for the group; each curve is serialized and
            // read back from offset 0 before import.
            values.ExportValues(out curve1, out curve2, group);

            CurveValues read1 = new CurveValues(), read2 = new CurveValues();
            Assert.True(read1.Deserialize(curve1.Serialize(), 0));
            Assert.True(read2.Deserialize(curve2.Serialize(), 0));
            AxisValues imported = new AxisValues();
            imported.ImportValues(read1, read2, group);

            // Uses == rather than Assert.Equal, so the check is whatever AxisValues' equality
            // operator defines.
            Assert.True(imported == values);
        }

        [Fact]
        public void SleepTimeoutWrittenIsReadBack()
        {
            PlugIn();
            ushort value;

            // 1800 written through the set call must come back unchanged from the get call on the
            // same device.
            Assert.True(Lynx9Interface.Instance.SetSleepTimeout(1800));
            Assert.True(Lynx9Interface.Instance.GetSleepTimeout(out value));
            Assert.Equal(1800, value);
        }

        [Fact]
        public void FirmwareVersionAndBatteryLevelComeFromTheirFeatureReports()
        {
            // Version report: the id, then two bytes high first, so 0x01, 0x23 reads as 0x0123.
            PlugIn(new byte[] { FeatureId.VersionNumber, 0x01, 0x23 });

            // PlugIn has seen the battery level of its report arrive.
            Assert.Equal(0x0123, Lynx9Interface.Instance.FirmwareVersion);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TakingThePadAwayOrSwappingItEndsTheBatteryThread(bool swap)
        {
            // A subscriber that takes a while holds the battery thread inside its first read.
            int testThread = Thread.CurrentThread.ManagedThreadId;
            Thread batteryThread = null;
            EventHandler slowSubscriber = delegate
            {
                // Only the first call on a thread other than the test's is taken as the battery
                // thread and delayed; later calls pass straight through.
                if (Thread.CurrentThread.ManagedThreadId != testThread && batteryThread == null)
                {
                    batteryThread = Thread.CurrentThread;
                    Thread.Sleep(500);
                }
            };
            Lynx9Interface.Instance.BatteryUpdate += slowSubscriber;
            try
            {
                PlugIn();
                // true assigns a second device on the same link and false removes the device;
                // either way the old thread must have stopped when the setter returns, since
                // IsAlive is checked right after.
                Lynx9Interface.Instance.Device = swap ? new HidDevice("lynx9") : null;

                Assert.False(batteryThread.IsAlive);
            }
            finally
            {
                Lynx9Interface.Instance.BatteryUpdate -= slowSubscriber;
            }
        }

        [Fact]
        public void ChargingReportWhileWaitingIsNotTakenAsTheAxisDataReply()
        {
            PlugIn();
            // Lines appended here become input reports read from the pad.
            string input = Path.Combine(m_folder, "lynx9.device.input");
            Thread pad = new Thread(() =>
            {
                // once the request is out: a charging report, then the reply (5-byte header, data)
                HidDevice device = new HidDevice("lynx9");
                // Waits up to 5 seconds until a feature report with id 0x0b has been set on the
                // device.
                SpinWait.SpinUntil(() => device.GetFeature(0x0b) != null, 5000);
                // This first report is not the reply and must be passed over; the reply follows
                // 300 ms later.
                File.AppendAllText(input, "report 00 fd 01 00 00 00 00 00\n");
                Thread.Sleep(300);
                // The header's 09 30 matches the 0x0930 requested below, and the bytes after the
                // 5-byte header, 11 22 33, are the data the call must return.
                File.AppendAllText(input, "report 00 0b 02 09 30 11 22 33\n");
            });
            pad.Start();

            // GetDataStore is non-public, so it is reached by reflection; Invoke blocks until the
            // reply arrives, and only then is the writer thread joined.
            MethodInfo getDataStore = typeof(Lynx9Interface).GetMethod("GetDataStore", BindingFlags.NonPublic | BindingFlags.Instance);
            byte[] data = (byte[])getDataStore.Invoke(Lynx9Interface.Instance, new object[] { (ushort)0x0930 });
            pad.Join();

            Assert.Equal(new byte[] { 0x11, 0x22, 0x33 }, data);
        }
    }
}
