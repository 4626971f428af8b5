/*
 * Talks to the controller over HID feature reports through one shared instance. Setting Device
 * stops the battery thread and input reader and closes any open data device. For a non-null value
 * it scans HID devices for one with matching vendor and product ids, probes it with a save
 * request, reads firmware and charge state, and restarts the thread and reader. Curve data goes
 * out as one data-store write per axis plus a paged upload of the active preset's table. The
 * reader hands each page's reply report to the waiting SetFeatureWithRead. Battery level and
 * charging changes raise events on whichever thread detected them.
 */
using System;
using Zalvazo.Devices;
using Zalvazo.Devices.FeatureIds;
using System.Threading;
using Zalvazo.Helpers;
using System.Runtime.CompilerServices;
using Pr0fileEditorForms;

namespace LYNX9
{
  public class Lynx9Interface
  {
      /// <summary>
      /// Battery level is polled every 10 s; that wait also serves as the exit check for the poll
      /// thread.
      /// </summary>
      const int BATTERY_UPDATE_INTERVAL_MILLISECONDS = 10000;
      /// <summary>
      /// How long SetFeatureWithRead waits for a reply input report.
      /// </summary>
      const int RECIEVE_TIMEOUT = 4 * 1000; // 4 second timeout

      /// <summary>
      /// Bytes before the stored curve data in a data-store reply; GetDataStore strips them.
      /// </summary>
      const int AXIS_RESPONSE_HID_HEADER_SIZE = 5;
      /// <summary>
      /// Serialized size of one CurveValues; each data store holds four of them in a row.
      /// </summary>
      const int CURVE_VALUES_BYTE_SIZE = 9;

      /// <summary>
      /// First byte of every curve request; upload replies must echo it.
      /// </summary>
      const byte CURVE_DATA_FEATURE_ID = 0x0b;
      const byte CMD_CONFIGURE_AXIS_SETTING = 0x01;
      const byte CMD_REQUEST_AXIS_SETTINGS = 0x02;
      const byte CMD_UPDATE_AXIS_RESPONSE_TABLE_COMPLETED = 0x04;
      const byte CMD_UPDATE_AXIS_RESPONSE_TABLE = 0x05;
      
      /// <summary>
      /// Values of the second byte of an input report that mark it as a reboot or charging notice
      /// rather than a reply. The charging value is also the feature id read by GetChargingStatus.
      /// </summary>
      const byte REBOOT_REQUEST = 0xfe;
      const byte BATTERY_CHARGE_FEATURE_ID = 0xfd;

      static Lynx9Interface instance;

      #region Public Methods

      public Lynx9Interface()
      {

      }      

      #endregion
      #region Events

      /// <summary>
      /// Subscribe for the device battery update events
      /// </summary>
      public event EventHandler BatteryUpdate
      {
          // Synchronized locks this instance, so handlers added and removed from different threads
          // are not lost.
          [MethodImpl(MethodImplOptions.Synchronized)]
          add
          {
              m_batteryUpdateEvent += value;
          }

          [MethodImpl(MethodImplOptions.Synchronized)]
          remove
          {
              m_batteryUpdateEvent -= value;
          }
      }

      /// <summary>
      /// Subscribe for the device battery charge indication update events
      /// </summary>
      public event EventHandler BatteryChargeIndicationUpdate
      {
          [MethodImpl(MethodImplOptions.Synchronized)]
          add
          {
              m_batteryChargeUpdateEvent += value;
          }

          [MethodImpl(MethodImplOptions.Synchronized)]
          remove
          {
              m_batteryChargeUpdateEvent -= value;
          }
      }

      #endregion
      #region Public Properties     
 
      /// <summary>
      /// Get the singleton instance
      /// </summary>
      public static Lynx9Interface Instance
      {
          get
          {               
              if (instance == null)
              {
                  instance = new Lynx9Interface();
              }

              return instance;
          }
      }

      /// <summary>
      /// Get the firmware version of the device
      /// </summary>
      public ushort FirmwareVersion
      {
          get
          {
              return m_firmwareVersion;
          }
      }

      /// <summary>
      /// Set the HID device to work off.
      /// </summary>
      public HidDevice Device
      {
          // Order matters: the poll thread and reader are stopped before the old device is closed,
          // so neither touches a closed handle. A null value only closes the current device. For a
          // non-null value only its Vid and Pid are used. The first enumerated device that matches
          // both and has a nonzero feature report length becomes the data device. If its save
          // probe fails, it is closed and the search stops with no data device. Exceptions inside
          // the loop are ignored and the scan moves on.
          set
          {
              // stop the readers from accessing the device
              StopBatteryLevelRequests();
              StopHidReader();
              // Clears the flag that makes GetCurveData refuse after an invalid read, so a new
              // device gets a fresh attempt.
              m_errorGettingData = false;
              m_firmwareVersion = 0;

              // set the new data device
              if (value == null)
              {
                  // remove the reference to the data device and close it
                  if (DataDevice != null)
                  {                      
                      DataDevice.Dispose();
                      m_dataDevice = null;
                  }
              }
              else
              {
                  // close the previous data device before opening the new one
                  if (DataDevice != null)
                  {
                      DataDevice.Dispose();
                      m_dataDevice = null;
                  }

                  // Enumeration is by the HID interface guid, so every HID device present is
                  // opened and checked.
                  DeviceList dl = new DeviceList(HidDevice.InterfaceGuid);
                  
                  dl.EnumerateExistingDevices();

                  foreach (Device d in dl.Devices)
                  {
                      try
                      {
                          HidDevice hidDevice = new HidDevice(d.LinkName);

                          // match on the device vid and pid
                          if ((hidDevice.Vid == value.Vid) && (hidDevice.Pid == value.Pid) && (hidDevice.Capabilities.FeatureReportByteLength > 0))
                          {
                              m_dataDevice = hidDevice;
                              
                              // A failed save request counts as a disconnect, and the handle is
                              // closed rather than used.
                              if (IsDeviceDisconnected() == false)
                              {
                                  // Firmware is read before the threads start. The charge state is
                                  // read once here, and after that the reader's charge notices
                                  // keep it current.
                                  GetFirmwareVersion();
                                  StartBatteryLevelRequests();
                                  StartHidReader();
                                  GetChargingStatus();                                   
                              }
                              else
                              {
                                  hidDevice.Dispose();
                                  m_dataDevice = null;
                              }
                              
                              break;
                          }
                          else
                          {
                              // Non-matching handles are closed right away.
                              hidDevice.Dispose();
                          }
                      }
                      catch { }
                  }
              }
          }
      }

      /// <summary>
      /// Get the data device
      /// </summary>
      public HidDevice DataDevice
      {
          get
          {
              return m_dataDevice;
          }
      }

      /// <summary>
      /// Get the current device battery level (0%-100%)
      /// </summary>
      public int BatteryLevel
      {
          get
          {
              return m_batteryLevel;
          }
          // Raises BatteryUpdate only on a real change, on the calling thread. That is either the
          // poll thread or the thread setting Device, through the reset to 0 in
          // StopBatteryLevelRequests.
          private set
          {
              if (m_batteryLevel == value)
              {
                  return; // no change
              }

              m_batteryLevel = value;

              // raise the event; the copy keeps an unsubscribe on another thread from nulling it
              EventHandler handler = m_batteryUpdateEvent;
              if (handler != null)
              {
                  // Subscribers get null args and read BatteryLevel themselves.
                  handler(this, null);
              }
          }
      }

      /// <summary>
      /// Is the battery charging
      /// </summary>
      public bool IsBatteryCharging
      {
          get
          {
              return m_batteryCharging;
          }
          private set
          {
              if (m_batteryCharging == value)
              {
                  return; // no change                
              }

              m_batteryCharging = value;
              
              // raise the event; the copy keeps an unsubscribe on another thread from nulling it
              EventHandler handler = m_batteryChargeUpdateEvent;
              if (handler != null)
              {
                  handler(this, null);
              }
          }
      }      

      #endregion
      #region Public Methods

      /// <summary>
      /// Send the save feature data to the device
      /// </summary>
      public int SendSetFeature(byte[] data)
      {
          // Returns -1 when there is no device; otherwise it returns the device's own result,
          // which every caller here treats as success only when it is 0.
          if (m_dataDevice == null)
          {
              return -1;
          }

          return m_dataDevice.SetFeature(data);
      }

      /// <summary>
      /// Send the save request to the device
      /// </summary>
      public bool SendSave()
      {
          // IsDeviceDisconnected also sends this request as a presence probe.
          byte[] data = new byte[] { 0x01, 0x01 };
          int result = SendSetFeature(data);

          return result == 0;
      }

      /// <summary>
      /// Set the curve data of the values in an axis
      /// </summary>
      /// <param name="axisId1">Axis id to set</param>
      /// <param name="axisId2">Corresponding axis id to set</param>
      /// <param name="axisSetting">The axis setting which contains curve data</param>
      /// <param name="group">Values to set</param>
      public bool SetCurveData(uint axisId1, uint axisId2, AxisSetting axisSetting, AxisValues.ValueGroup group)
      {           
          // Writes the full store of both axes, then uploads only the selected preset's tables. A
          // failing step returns false at once, so an earlier axis may already be written when a
          // later step fails.
          if (m_dataDevice == null)
          {
              return false;
          }                    

          CurveValues fpsCurve1;
          CurveValues fpsCurve2;
          CurveValues racingCurve1;
          CurveValues racingCurve2;
          CurveValues arcadeCurve1;
          CurveValues arcadeCurve2;
          CurveValues customCurve1;
          CurveValues customCurve2;

          // Axis ids keep their low 16 bits and are offset by 0x0900 to form the device usage; for
          // example, axis id 0x30 becomes 0x0930. The ushort addition wraps for ids above 0xF6FF.
          ushort usageOffset = 0x0900;
          ushort id1 = (ushort)(axisId1 & 0xffff);
          ushort id2 = (ushort)(axisId2 & 0xffff);

          id1 += usageOffset;
          id2 += usageOffset;

          axisSetting.Fps.ExportValues(out fpsCurve1, out fpsCurve2, group);
          axisSetting.Racing.ExportValues(out racingCurve1, out racingCurve2, group);
          axisSetting.Arcade.ExportValues(out arcadeCurve1, out arcadeCurve2, group);
          axisSetting.Custom.ExportValues(out customCurve1, out customCurve2, group);

          // 4 × 9 + 1 + 1 = 38 bytes per axis: curves at offsets 0, 9, 18 and 27, the preset at 36
          // and the saved flag at 37.
          int dataLength = (CURVE_VALUES_BYTE_SIZE * 4) + 1 + 1; // 4 curves + selected preset + data saved flag
          byte[] axis1data = new byte[dataLength];
          byte[] axis2data = new byte[dataLength];          
          int offset = 0;

          fpsCurve1.Serialize(axis1data, offset);
          fpsCurve2.Serialize(axis2data, offset);
          offset += CURVE_VALUES_BYTE_SIZE;

          racingCurve1.Serialize(axis1data, offset);
          racingCurve2.Serialize(axis2data, offset);
          offset += CURVE_VALUES_BYTE_SIZE;

          arcadeCurve1.Serialize(axis1data, offset);
          arcadeCurve2.Serialize(axis2data, offset);
          offset += CURVE_VALUES_BYTE_SIZE;

          customCurve1.Serialize(axis1data, offset);
          customCurve2.Serialize(axis2data, offset);
          offset += CURVE_VALUES_BYTE_SIZE;

          axis1data[offset] = (byte)axisSetting.SelectedPreset;
          axis2data[offset] = (byte)axisSetting.SelectedPreset;
          offset += 1;

          // A 1 here marks the store as saved; GetCurveData resets the setting to defaults when it
          // reads 0.
          axis1data[offset] = 1;
          axis2data[offset] = 1;

          if (SetDataStore(id1, axis1data) == false)
          {
              return false;
          }

          if (SetDataStore(id2, axis2data) == false)
          {
              return false;
          }

          // Starts with the FPS pair, so a preset value outside the four cases still uploads the
          // FPS curves.
          CurveValues applyCurve1 = fpsCurve1;
          CurveValues applyCurve2 = fpsCurve2;

          switch (axisSetting.SelectedPreset)
          {
              case AxisSetting.Preset.Fps:
                  applyCurve1 = fpsCurve1;
                  applyCurve2 = fpsCurve2;

                  break;

              case AxisSetting.Preset.Racing:
                  applyCurve1 = racingCurve1;
                  applyCurve2 = racingCurve2;

                  break;

              case AxisSetting.Preset.Arcade:
                  applyCurve1 = arcadeCurve1;
                  applyCurve2 = arcadeCurve2;

                  break;

              case AxisSetting.Preset.Custom:
                  applyCurve1 = customCurve1;
                  applyCurve2 = customCurve2;

                  break;
          }
          
          if (UploadCurveData(id1, applyCurve1) == false)
          {
              return false;
          }

          if (UploadCurveData(id2, applyCurve2) == false)
          {
              return false;
          }

          return true;
      }

      /// <summary>
      /// Get the data store of the curve values from an axis and sets that axis with the retreived values
      /// </summary>
      /// <param name="axisId1">first axis id to get</param>
      /// <param name="axisId2">second axis id to get</param>
      /// <param name="axisSetting">the axis setting to fill</param>
      /// <param name="group">the values to fill</param>
      public bool GetCurveData(uint axisId1, uint axisId2, AxisSetting axisSetting, AxisValues.ValueGroup group)
      {
          // Returns false without a message if there is no device, an earlier read failed, or
          // either store could not be fetched. An invalid curve shows a message naming the preset
          // and axis and sets the failure flag. That flag blocks later reads until Device is set
          // again.
          if (m_dataDevice == null)
          {
              return false;
          }

          if (m_errorGettingData == true)
          {
              return false;
          }

          // These names appear only in the error text; triggers get their own labels.
          string valuesName1 = "X";
          string valuesName2 = "Y";

          if (group == AxisValues.ValueGroup.Triggers)
          {
              valuesName1 = "Left trigger";
              valuesName2 = "Right trigger";
          }

          Action<string> invalidValuesErrorMessage = (string msg) =>
            {
                m_errorGettingData = true;
                ShowErrorMessageBox(string.Format(Localize.InvalidValuesErrorMessage, msg));
            };

          CurveValues fpsCurve1 = new CurveValues();
          CurveValues fpsCurve2 = new CurveValues();
          CurveValues racingCurve1 = new CurveValues();
          CurveValues racingCurve2 = new CurveValues();
          CurveValues arcadeCurve1 = new CurveValues();
          CurveValues arcadeCurve2 = new CurveValues();
          CurveValues customCurve1 = new CurveValues();
          CurveValues customCurve2 = new CurveValues();


          ushort usageOffset = 0x0900;
          ushort id1 = (ushort)(axisId1 & 0xffff);
          ushort id2 = (ushort)(axisId2 & 0xffff);
          
          id1 += usageOffset;
          id2 += usageOffset;

          // Both stores are requested before either is checked; each failed fetch has already
          // shown its own message.
          byte[] axis1data = GetDataStore(id1);
          byte[] axis2data = GetDataStore(id2);
          if (axis1data == null || axis2data == null)
              return false;

          int offset = 0;

          if (fpsCurve1.Deserialize(axis1data, offset) == false)
          {
              invalidValuesErrorMessage("FPS " + valuesName1);
              return false;
          }

          if (fpsCurve2.Deserialize(axis2data, offset) == false)
          {
              invalidValuesErrorMessage("FPS " + valuesName2);
              return false;
          }

          offset += CURVE_VALUES_BYTE_SIZE;

          if (racingCurve1.Deserialize(axis1data, offset) == false)
          {
              invalidValuesErrorMessage("Racing " + valuesName1);
              return false;
          }

          if (racingCurve2.Deserialize(axis2data, offset) == false)
          {
              invalidValuesErrorMessage("Racing " + valuesName2);
              return false;
          }

          offset += CURVE_VALUES_BYTE_SIZE;

          if (arcadeCurve1.Deserialize(axis1data, offset) == false)
          {
              invalidValuesErrorMessage("Arcade " + valuesName1);
              return false;
          }

          if (arcadeCurve2.Deserialize(axis2data, offset) == false)
          {
              invalidValuesErrorMessage("Arcade " + valuesName2);
              return false;
          }

          offset += CURVE_VALUES_BYTE_SIZE;

          if (customCurve1.Deserialize(axis1data, offset) == false)
          {
              invalidValuesErrorMessage("Custom " + valuesName1);
              return false;
          }

          if (customCurve2.Deserialize(axis2data, offset) == false)
          {
              invalidValuesErrorMessage("Custom " + valuesName2);
              return false;
          }

          offset += CURVE_VALUES_BYTE_SIZE;

          // Each preset gets a new AxisValues object that replaces the setting's existing one.
          AxisValues values = new AxisValues();

          values.ImportValues(fpsCurve1, fpsCurve2, group);
          axisSetting.Fps = values;

          values = new AxisValues();
          values.ImportValues(racingCurve1, racingCurve2, group);
          axisSetting.Racing = values;

          values = new AxisValues();
          values.ImportValues(arcadeCurve1, arcadeCurve2, group);
          axisSetting.Arcade = values;

          values = new AxisValues();
          values.ImportValues(customCurve1, customCurve2, group);
          axisSetting.Custom = values;

          // Only the first axis's store supplies the preset (byte 36) and the saved flag (byte
          // 37). The loaded preset is set to match the selected one.
          axisSetting.SelectedPreset = (AxisSetting.Preset)axis1data[offset++];
          axisSetting.LoadedPreset = axisSetting.SelectedPreset;

          // check if there is data to save, if there isn't then reset to defaults and apply
          if (axis1data[offset] == 0)
          {
              axisSetting.ResetToDefaults();
              axisSetting.Apply();
          }

          return true;
      }

      /// <summary>
      /// Get the sleep timer of the device
      /// </summary>
      /// <param name="value">The sleep timer value</param>
      public bool GetSleepTimeout(out ushort value)
      {
          // The value is the 16-bit number at byte 1 of the power-timer feature. It stays 0 and
          // the result false when there is no device or no data.
          bool result = false;

          value = 0;

          if (m_dataDevice != null)
          {
              byte[] data = m_dataDevice.GetFeature(FeatureId.PowerTimer);

              if (data != null)
              {
                  value = GeneralHelpers.ToUShort(data, 1, false);
                  result = true;
              }
          }

          return result;
      }

      /// <summary>
      /// Set the sleep timer value of the device
      /// </summary>
      /// <param name="value">The sleep timer value</param>
      public bool SetSleepTimeout(ushort value)
      {
          bool result = false;

          if (m_dataDevice != null)
          {
              // Three-byte report: the feature id, then the value written at offset 1 with the
              // same byte-order flag that GetSleepTimeout reads with.
              byte[] data = { FeatureId.PowerTimer, 0x00, 0x00 };

              GeneralHelpers.ToByteArray(value, false, data, 1);
              result = (m_dataDevice.SetFeature(data) == 0);
          }

          return result;
      }

      #endregion
      #region Private Methods

      /// <summary>
      /// Check if the device is disconnected
      /// </summary>
      private bool IsDeviceDisconnected()
      {
          // Any nonzero send result, including the -1 for no device, counts as disconnected.
          return !SendSave();
      }

      /// <summary>
      /// Set the data store on the device
      /// </summary>
      /// <param name="axisId">The axis id</param>
      /// <param name="data">The data buffer</param>
      private bool SetDataStore(ushort axisId, byte[] data)
      {
          // The buffer is sized to the device's full feature report: byte 0 is the feature id,
          // byte 1 the command, bytes 2–3 the axis usage and bytes 4 onward the data. With a
          // 38-byte store, the report must be at least 42 bytes or Array.Copy throws.
          byte[] hidMessageBuffer = new byte[Lynx9Interface.Instance.DataDevice.Capabilities.FeatureReportByteLength];
          byte[] axisIdBytes = GeneralHelpers.ToByteArray(axisId, false);

          hidMessageBuffer[0] = CURVE_DATA_FEATURE_ID;
          hidMessageBuffer[1] = CMD_CONFIGURE_AXIS_SETTING;
          Array.Copy(axisIdBytes, 0, hidMessageBuffer, 2, 2);
          Array.Copy(data, 0, hidMessageBuffer, 4, data.Length);

          int result = SendSetFeature(hidMessageBuffer);

          if (result != 0)
          {
              ShowErrorMessageBox("Cannnot set data for axis: 0x" + axisId.ToString("x") + " : Error no 0x" + m_dataDevice.LastError.ToString("x"));
          }

          return (result == 0);
      }

      /// <summary>
      /// Set and read a feature on the device 
      /// </summary>
      /// <param name="data">The data to send over</param>
      /// <returns>The received data</returns>
      private byte[] SetFeatureWithRead(byte[] data)
      {
          // The lock keeps one request in flight so that one reply cannot be taken for another's.
          // The reply and the event are cleared before sending, so a stale reply is not returned.
          // A failed send shows a message and returns null.
          lock (m_readLock)
          {
              m_receivedData = null;
              m_dataRecieved.Reset();

              int setFeatureResult = SendSetFeature(data);

              if (setFeatureResult == 0)
              {
                  // Any input report but a charging or reboot report ends this wait, which is why
                  // UploadCurveData checks the echoed header. After 4 s with no report,
                  // m_receivedData stays null.
                  m_dataRecieved.WaitOne(RECIEVE_TIMEOUT);
              }
              else
              {
                  ShowErrorMessageBox("Cannnot set feature 0x" + data[0].ToString("x") + " : Error no 0x" + m_dataDevice.LastError.ToString("x"));
              }
          }

          return m_receivedData;
      }

      /// <summary>
      /// Get the data store of the device with the axis id values
      /// </summary>
      /// <param name="axisId">The axis id</param>
      /// <returns>The received curve values</returns>
      private byte[] GetDataStore(ushort axisId)
      {
          // Returns the reply payload after the 5-byte header; for example, a 64-byte report gives
          // a 59-byte store. On no reply it shows a message and returns null.
          byte[] dataStore = null;

          byte[] hidMessageBuffer = new byte[Lynx9Interface.Instance.DataDevice.Capabilities.FeatureReportByteLength];
          byte[] axisIdBytes = GeneralHelpers.ToByteArray(axisId, false);

          hidMessageBuffer[0] = CURVE_DATA_FEATURE_ID;
          hidMessageBuffer[1] = CMD_REQUEST_AXIS_SETTINGS;          
          Array.Copy(axisIdBytes, 0, hidMessageBuffer, 2, 2);

          byte[] data = SetFeatureWithRead(hidMessageBuffer);

          if (data != null)
          {
              int count = data.Length - AXIS_RESPONSE_HID_HEADER_SIZE;
              dataStore = new byte[count];
              Array.Copy(data, AXIS_RESPONSE_HID_HEADER_SIZE, dataStore, 0, count);
              
          }
          else
          {
              ShowErrorMessageBox("Cannnot get data for axis: 0x" + axisId.ToString("x") + " : Error no 0x" + m_dataDevice.LastError.ToString("x"));
          }

          return dataStore;
      }      

      /// <summary>
      /// Upload curve data to the device
      /// </summary>
      /// <param name="values">The curve values</param>
      private bool UploadCurveData(ushort axisId, CurveValues values)
      {
          // Sends the table in 104-byte pages. Bytes 0–5 hold the feature id, command, usage MSB
          // and LSB, a page MSB fixed at 0 and the page LSB. Up to 96 payload bytes go at 6–101,
          // and the CRC of bytes 0–101 at 102–103, MSB first. For example, 200 bytes of table data
          // give ceil(200/96) = 3 pages carrying 96, 96 and 8 bytes, the last one zero-padded.
          // Each page must be acked before the next is sent.
          int curveValuesSize = 8;
          int axisPayloadLength = 96;
          int crcMessageLength = 102;
          ushort sentChecksum;
          byte[] data = values.GetResponseCurveData(curveValuesSize);
          byte[] buffer = new byte[104];
          
          buffer[0] = CURVE_DATA_FEATURE_ID;
          buffer[1] = CMD_UPDATE_AXIS_RESPONSE_TABLE;
          buffer[2] = (byte)((axisId >> 8) & 0xff);
          buffer[3] = (byte)((axisId >> 0) & 0xff);

          int pageCount = (int)Math.Ceiling((double)data.Length / axisPayloadLength);          

          for (int i = 0; i < pageCount; i++)
          {
              buffer[4] = 0x00;
              buffer[5] = (byte)i;                            

              int offset = i * axisPayloadLength;
              int size = (data.Length - offset) > axisPayloadLength ? axisPayloadLength : (data.Length - offset);

              Array.Clear(buffer, 6, axisPayloadLength); // clear the buffer from 6 up
              Array.Copy(data, offset, buffer, 6, size);

              int crcOffset = crcMessageLength;

              // The CRC covers the whole header and payload, bytes 0 to 101.
              sentChecksum = crc.Compute(buffer, 0, crcOffset);

              buffer[crcOffset] = (byte)((sentChecksum >> 8) & 0xff);
              buffer[crcOffset + 1] = (byte)((sentChecksum >> 0) & 0xff);

              byte[] hidBuffer = SetFeatureWithRead(buffer);

              if (hidBuffer == null)
              {
                  return false;
              }

              // hid messages are back shifted by one byte
              Array.Copy(hidBuffer, 1, hidBuffer, 0, hidBuffer.Length - 1);

              // After the shift, bytes 0–5 must echo the page header just sent; any mismatch means
              // the report was not this page's reply.
              if (hidBuffer[0] != CURVE_DATA_FEATURE_ID)
              {
                  ShowErrorMessageBox("UploadCurveData() Invalid ID in HID message");
                  return false;
              }

              if (hidBuffer[1] != CMD_UPDATE_AXIS_RESPONSE_TABLE)
              {
                  ShowErrorMessageBox("UploadCurveData() Invalid command in HID message");
                  return false;
              }

              if (hidBuffer[2] != (byte)((axisId >> 8) & 0xff))
              {
                  ShowErrorMessageBox("UploadCurveData() Invalid usage MSB in HID message");
                  return false;
              }

              if (hidBuffer[3] != (byte)((axisId >> 0) & 0xff))
              {
                  ShowErrorMessageBox("UploadCurveData() Invalid usage LSB in HID message");
                  return false;
              }

              // page
              if (hidBuffer[4] != 0x00)
              {
                  ShowErrorMessageBox("UploadCurveData() Invalid page MSB in HID message");
                  return false;
              }

              if (hidBuffer[5] != i)
              {
                  ShowErrorMessageBox("UploadCurveData() Invalid page LSB in HID message");
                  return false;
              }              

              // Byte 6 is 0 for an ack, or 1 for a nak with the device's CRC in bytes 7–8, MSB
              // first; any other value fails the upload.
              int ackNak = hidBuffer[6];

              // ack or nak
              switch (ackNak)
              {
                  case 0:
                      // ack
                      break;

                  case 1:
                      // nak
                      ushort responsechecksum = (ushort)((hidBuffer[7] << 8) | hidBuffer[8]);
                      ShowErrorMessageBox("UploadCurveData() " + string.Format("Axis update has been NAK-ed, sent CRC is {0:X4}, response CRC is {1:X4}", sentChecksum, responsechecksum));
                      return false;

                  default:
                      ShowErrorMessageBox("UploadCurveData() Invalid response in HID message");
                      return false;
              }
          }

          // The completion message goes out only after every page is acked. Its send result is
          // checked, but no reply is awaited.
          byte[] messageBuffer = new byte[4];

          messageBuffer[0] = CURVE_DATA_FEATURE_ID;
          messageBuffer[1] = CMD_UPDATE_AXIS_RESPONSE_TABLE_COMPLETED;
          messageBuffer[2] = (byte)((axisId >> 8) & 0xff);
          messageBuffer[3] = (byte)((axisId >> 0) & 0xff);

          int setFeatureResult = SendSetFeature(messageBuffer);

          if (setFeatureResult != 0)
          {
              ShowErrorMessageBox("UploadCurveData() Failed to send the 'Axis response table updated' message. Error id: " + setFeatureResult);
              return false;
          }

          return true;
      }

      /// <summary>
      /// Get the firmware version from the device
      /// </summary>
      private void GetFirmwareVersion()
      {
          if (m_dataDevice == null)
          {
              return;
          }

          // Reset first so that a failed read leaves 0. The version is the 16-bit value at byte 1
          // of the version feature.
          m_firmwareVersion = 0x00;

          try
          {
              byte[] data = m_dataDevice.GetFeature(FeatureId.VersionNumber);
              m_firmwareVersion = GeneralHelpers.ToUShort(data, 1, false);
          }
          catch { }
      }

      /// <summary>
      /// Start the battery requests from the device
      /// </summary>
      private void StartBatteryLevelRequests()
      {
          if (m_dataDevice == null)
          {
              return;
          }

          // A new thread is made on every start, so StopBatteryLevelRequests must have ended the
          // previous one; the Device setter does that first.
          m_batteryLevelRequestThread = new Thread(Thread_BatteryLevelRequests);                    
          m_batteryLevelRequestThread.Start();
      }

      /// <summary>
      /// Stop the battery requests from the device
      /// </summary>
      private void StopBatteryLevelRequests()
      {
          // The level drops to 0 first, raising BatteryUpdate if it changed, even when no thread
          // is running.
          BatteryLevel = 0;

          if (m_batteryLevelRequestThread == null)
          {
              return;
          }

          if (m_batteryLevelRequestThread.IsAlive == false)
          {
              return;
          }

          // The thread is signalled and joined, so it no longer reads the device once this returns.
          m_exitBatteryLevelRequests.Set();
          m_batteryLevelRequestThread.Join();
      }

      void StartHidReader()
      {
          if (m_dataDevice == null)
          {
              return;
          }

          // Any existing reader is stopped before a new one is built from the same link name.
          StopHidReader();

          m_hidReader = new HidDeviceReader(m_dataDevice.LinkName);
          m_hidReader.HidDataReceived += Event_HidReader_HidDataReceived;
          m_hidReader.StartReadThread();
      }

      void StopHidReader()
      {
          if (m_hidReader == null)
          {
              return;
          }

          m_hidReader.StopReadThread();
          m_hidReader.Close();
          m_hidReader.Dispose();
      }

      void ShowErrorMessageBox(string text)
      {
          ShowMessageBox(text);
      }

      void ShowMessageBox(string text)
      {
          // Shows a modal box titled with the localized Apply text and with Cancel hidden. If the
          // branded box cannot be shown, the exception message goes to a standard message box
          // instead.
          try
          {
              Zalvazo.Branding.Mainstream.MessageBox failureMessageBox = new Zalvazo.Branding.Mainstream.MessageBox();

              failureMessageBox.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
              failureMessageBox.Title = Localize.Apply.ToUpper();
              failureMessageBox.Text = text;
              failureMessageBox.CancelVisibility = System.Windows.Visibility.Collapsed;
              failureMessageBox.ShowDialog();
          }
          catch (Exception e)
          {
              System.Windows.MessageBox.Show(e.Message);
          }
      }

      void PadNeedsReboot()
      {
          // Clears the settings view's device before asking the user to reboot. The reader
          // callback routes this call through MakeThreadSafe.
          Settings.Instance.Device = null;
          ShowMessageBox(Localize.LYNX9_RebootMessage);
      }

      void GetChargingStatus()
      {
          if (m_dataDevice == null)
          {
              return;
          }

          try
          {
              // Byte 1 of the charge feature: 0 means not charging and anything else means
              // charging. A null or short read throws, the catch swallows it, and the state stays
              // unchanged.
              byte[] data = m_dataDevice.GetFeature(BATTERY_CHARGE_FEATURE_ID);

              if (data[1] == 0)
              {
                  IsBatteryCharging = false;
              }
              else
              {
                  IsBatteryCharging = true;
              }
          }
          catch { }
      }

      #endregion
      #region Threads
       void Thread_BatteryLevelRequests()
      {
          // set the thread to background, so the application closes properly when the thread's still working
          Thread.CurrentThread.IsBackground = true;

          byte[] data = null;

          do
          {
              // Polls once immediately, then every 10 s until the exit event is set. Only replies
              // of at least 2 bytes update the level, which is taken from byte 1.
              data = m_dataDevice.GetFeature(FeatureId.BatteryLevel);

              if (data != null)
              {
                  if (data.Length >= 2)
                  {
                      BatteryLevel = data[1];
                  }
              }
          } while (m_exitBatteryLevelRequests.WaitOne(BATTERY_UPDATE_INTERVAL_MILLISECONDS) == false);

          // Resetting on exit lets the next poll thread wait normally instead of ending at once.
          m_exitBatteryLevelRequests.Reset();
      }
      #endregion
      #region Event Callbacks

      void Event_HidReader_HidDataReceived(object sender, HidDataEventArgs e)
      {
          // Byte 1 selects the report kind. A reboot notice asks for a reboot only when byte 2 is
          // 1, and a charge notice sets charging only when byte 2 is 1; both return without
          // touching the pending reply. A null report falls through, ends any pending wait, and
          // that wait returns null.
          if (e.Data != null)
          {
              switch (e.Data[1])
              {
                  case REBOOT_REQUEST:
                      // reboot request
                      if (e.Data[2] == 1)
                      {
                          m_threadHelper.MakeThreadSafe(new Threading.ThreadSafeDelegateNoArgs(PadNeedsReboot));
                      }

                      return;

                  case BATTERY_CHARGE_FEATURE_ID:
                      // charging indicator
                      if (e.Data[2] == 1)
                      {
                          IsBatteryCharging = true;
                      }
                      else
                      {
                          IsBatteryCharging = false;
                      }

                      return;
              }
          }

          // Every other input report is stored as the reply to the pending SetFeatureWithRead;
          // reboot and charging reports are not replies and leave the wait running.
          m_receivedData = e.Data;
          m_dataRecieved.Set();
      }

      #endregion

      int m_batteryLevel;
      bool m_batteryCharging;

      EventHandler m_batteryUpdateEvent;
      EventHandler m_batteryChargeUpdateEvent;
      
      Thread m_batteryLevelRequestThread;
      
      /// <summary>
      /// Open device used by every request, or null when there is none; only the Device setter
      /// replaces it.
      /// </summary>
      HidDevice m_dataDevice;
      HidDeviceReader m_hidReader;
      ushort m_firmwareVersion;

      /// <summary>
      /// Signalled by the reader when a reply arrives and reset by each SetFeatureWithRead.
      /// </summary>
      ManualResetEvent m_dataRecieved = new ManualResetEvent(false);
      /// <summary>
      /// Set to end the poll thread, and reset by that thread as it exits.
      /// </summary>
      ManualResetEvent m_exitBatteryLevelRequests = new ManualResetEvent(false);

      /// <summary>
      /// Latest reply, written by the reader and returned by the waiting request.
      /// </summary>
      byte[] m_receivedData;
      object m_readLock = new object();

      /// <summary>
      /// Checksum for each upload page; on a nak, the device returns its own value for comparison.
      /// </summary>
      Zalvazo.Crc16 crc = new Zalvazo.Crc16(0x1021, 0x0000, false, false, 0x0000);
      Threading m_threadHelper = new Threading();

      /// <summary>
      /// Set after an invalid curve read; it blocks further GetCurveData calls until Device is set
      /// again.
      /// </summary>
      bool m_errorGettingData;
  }
}
