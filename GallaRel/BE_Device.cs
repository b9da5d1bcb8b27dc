using System;
using System.Windows.Forms;
using MadWizard.WinUSBNet;

namespace GallaRel
{
    /// <summary>
    /// GallaRel base class
    /// </summary>
    public class BE_Device
    {
        /// <summary>
        /// System Functions and data
        /// </summary>
        public BE_System System;

        /// <summary>
        /// Update Module
        /// </summary>
        public BE_Update Update;

        /// <summary>
        /// Reference to the WinUSBNet device object
        /// </summary>
        internal USBDevice Device;
        /// <summary>
        /// Refrence to the WinUSBNet notifier object
        /// </summary>
        internal USBNotifier Notifier;

        /// <summary>
        /// Raised after a connected device disappears, on the thread the notifier uses.
        /// </summary>
        public event BE_Event.RemovalHandler Removal;
        /// <summary>
        /// Raised after a device is found and its information has been read successfully.
        /// </summary>
        public event BE_Event.ArrivalHandler Arrival;

        /// <summary>
        /// Device GUID
        /// </summary>
        public Guid GUID { get; private set; }

        /// <summary>
        /// The USB device endpoints
        /// </summary>
        public BE_Endpoint[] Endpoints = new BE_Endpoint[16];

        /// <summary>
        /// Timer for delayed connection to the USB device
        /// </summary>
        private Timer TM_FirstConnectionDelay;
        /// <summary>
        /// Control required for eventhandler delegation (By Invoke) 
        /// </summary>
        private Control NotifierControl;

        /// <summary>
        /// New instance of the GallaRel device
        /// </summary>
        /// <param name="control">The control to be used by the WinUSBNet device notifier</param>
        /// <param name="GuidString">The GUID of the USB device</param>
        /// <param name="FirstConnectionDelay">Delay in ms after timer is enabled (30 to 100 ms)</param>
        public BE_Device(Control control, string GuidString, int FirstConnectionDelay)
        {
            // The Windows Forms Timer rejects an interval of zero or less.
            if (FirstConnectionDelay <= 0)
            {
                throw new ArgumentOutOfRangeException("FirstConnectionDelay");
            }

            // Configure WinUSB Notifier
            this.NotifierControl = control;
            // Guid.Parse throws on a malformed string before any module is built.
            this.GUID = Guid.Parse(GuidString);

            // Construct new System module
            this.System = new BE_System();
            this.System.Device = this;

            // Construct new update module
            this.Update = new BE_Update();
            this.Update.Device = this;
            
            // Create endpoint objects
            for (int I = 0; I < Endpoints.Length; I++)
            {
                // All 16 slots are filled so that any endpoint index can be used without a null
                // check.
                Endpoints[I] = new BE_Endpoint();
                Endpoints[I].Number = I;
                Endpoints[I].Device = this;
            }

            // The notifier needs a window handle, which is why a Control has to be passed in.
            Notifier = new USBNotifier(NotifierControl, GUID);

            TM_FirstConnectionDelay = new Timer();
            TM_FirstConnectionDelay.Tick += TM_FirstConnectionDelay_Tick;
            TM_FirstConnectionDelay.Interval = FirstConnectionDelay;
            // The first connection is delayed until the message loop runs, so callers can
            // subscribe to Arrival after the constructor returns.
            TM_FirstConnectionDelay.Enabled = true;
        }

        /// <summary>
        /// First connection due to timer enable
        /// </summary>
        private void TM_FirstConnectionDelay_Tick(object sender, EventArgs e)
        {
            // Disabled first so that the tick fires only once.
            TM_FirstConnectionDelay.Enabled = false;

            // Assign eventhandlers for existing device
            Notifier.Arrival += new USBEventHandler(Notifier_Arrival);
            Notifier.Removal += new USBEventHandler(Notifier_Removal);

            // Picks up a device that was already plugged in before the notifier was hooked up.
            Device = USBDevice.GetSingleDevice(GUID);
            if (Device != null)
            {
                Initialization();
            }
        }

        /// <summary>
        /// Status of the USB device connection
        /// </summary>
        public bool IsConnected
        {
            get 
            {
                // A connection means only that a handle is held; it does not mean the information
                // was read.
                if (Device != null)
                {
                    return (true);
                }
                else
                {
                    return (false);
                }
            }
        }

        /// <summary>
        /// USB device removal event
        /// </summary>
        private void Notifier_Removal(object sender, USBEvent e)
        {
            // Guards against removal notifications for other devices or repeated ones after
            // disposal.
            if (Device != null)
            {
                Device.Dispose();
                // Cleared so that IsConnected turns false, which the polling loops in BE_Update
                // rely on.
                Device = null;

                // Information is a struct, so this changes the stored copy held by System.
                System.Information.Connected = false;

                if (Removal != null)
                {
                    Removal(this); 
                }
            }
        }

        /// <summary>
        /// USB device arrival event
        /// </summary>
        private void Notifier_Arrival(object sender, USBEvent e)
        {
            // A device already open is released before it is replaced.
            if (Device != null) Device.Dispose();
            Device = USBDevice.GetSingleDevice(((USBNotifier)sender).Guid);
            if (Device != null)
            {
                Initialization();
            }
        }

        /// <summary>
        /// USB device initialization process
        /// </summary>
        private void Initialization()
        {
            // An exception here escapes into the notifier or timer callback, and Arrival is not
            // raised.
            System.GetInformation();

            if (Arrival != null)
            {
                Arrival(this, System.Information); 
            }
        }
    }
}
