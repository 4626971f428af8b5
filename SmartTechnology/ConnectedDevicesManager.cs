/*
 * Relays add and remove notifications from the shared device list to the profile event
 * broadcasters. Start subscribes both handlers, then starts listening and enumerates existing
 * devices. Stop unsubscribes and stops listening. The nested Instance class holds one lazily
 * created manager.
 */
using System;
using Zalvazo.Devices;
using Zalvazo.ProfileEvents;
using Zalvazo.DeviceSeeds;


namespace SmartTechnology
{
  public class ConnectedDevicesManager
  {


    public void Start()
    {
      DeviceList list = Seeds.Instance.DeviceList;
      list.OnDeviceAdded += new EventHandler<DeviceChangeEventArgs>(this.Event_DeviceList_OnDeviceAdded);
      list.OnDeviceRemoved += new EventHandler<DeviceChangeEventArgs>(this.Event_DeviceList_OnDeviceRemoved);
      // Handlers are attached before these calls so that no notification raised during them is
      // missed.
      list.StartListen();
      list.EnumerateExistingDevices();
    }


    public void Stop()
    {
      DeviceList list = Seeds.Instance.DeviceList;
      // The new delegates compare equal to the ones Start added because they share the target and
      // method, so this detaches them.
      list.OnDeviceAdded -= new EventHandler<DeviceChangeEventArgs>(this.Event_DeviceList_OnDeviceAdded);
      list.OnDeviceRemoved -= new EventHandler<DeviceChangeEventArgs>(this.Event_DeviceList_OnDeviceRemoved);
      list.StopListen();
    }

    public class Instance
    {
      private static readonly object Padlock = new object();
      private static volatile ConnectedDevicesManager m_instance = null;

      public static ConnectedDevicesManager Manager
      {
        get
        {
          // The volatile field makes the unlocked check safe. The second check inside the lock
          // keeps two racing threads from both creating a manager.
          if (ConnectedDevicesManager.Instance.m_instance == null)
          {
            lock (ConnectedDevicesManager.Instance.Padlock)
            {
              if (m_instance == null)
                m_instance = new ConnectedDevicesManager();

            }
          }
          return m_instance;
        }
      }
    }


    private   void Event_DeviceList_OnDeviceRemoved( object sender, Zalvazo.Devices.DeviceChangeEventArgs e )
    {
      // Null arguments are dropped rather than broadcast.
      if( e == null )
        return;
      Zalvazo.ProfileEvents.EventsInstance.Events.HidDeviceRemoved.Broadcast( e );
    }

    private  void Event_DeviceList_OnDeviceAdded( object sender, Zalvazo.Devices.DeviceChangeEventArgs e )
    {
      if( e == null )
        return;

      Zalvazo.ProfileEvents.EventsInstance.Events.HidDevicePluggedIn.Broadcast( e );
    }
  }
}
