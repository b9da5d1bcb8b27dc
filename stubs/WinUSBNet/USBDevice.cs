// Stand-in for MadWizard.WinUSBNet: the members GallaRel calls, talking to the simulated unit in StandInUnit.cs
// instead of Windows' WinUSB driver.
using System;
using System.IO;
using System.Windows.Forms;

namespace MadWizard.WinUSBNet
{
    public delegate void USBEventHandler(object sender, USBEvent e);

    public class USBEvent : EventArgs
    {
    }

    /// <summary>
    /// An open handle on the unit; it stops working once the unit has dropped off the bus.
    /// </summary>
    public class USBDevice : IDisposable
    {
        public USBPipeCollection Pipes { get; private set; }

        private USBDevice(int Generation)
        {
            Pipes = new USBPipeCollection(Generation);
        }

        /// <summary>
        /// Returns null while the unit is not on the bus.
        /// </summary>
        public static USBDevice GetSingleDevice(Guid Guid)
        {
            lock (StandInUnit.Lock)
            {
                return StandInUnit.Attached ? new USBDevice(StandInUnit.Generation) : null;
            }
        }

        /// <summary>
        /// Dispose does nothing in this stub, whereas WinUSBNet's USBDevice releases the handles it
        /// opened on the device.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class USBPipeCollection
    {
        private readonly int Generation;

        internal USBPipeCollection(int Generation)
        {
            this.Generation = Generation;
        }

        public USBPipe this[byte Address]
        {
            // The address is ignored here, so every address gives a fresh pipe tied to this
            // generation; WinUSBNet's collection holds only the endpoints the device actually
            // reports.
            get { return new USBPipe(Generation); }
        }
    }

    public class USBPipe
    {
        private readonly int Generation;

        internal USBPipe(int Generation)
        {
            this.Generation = Generation;
        }

        public void Write(byte[] Buffer)
        {
            lock (StandInUnit.Lock)
            {
                CheckPresent();
                StandInUnit.Receive(Buffer);
            }
        }

        public int Read(byte[] Buffer)
        {
            lock (StandInUnit.Lock)
            {
                CheckPresent();
                if (StandInUnit.Replies.Count == 0)
                {
                    throw new IOException("The unit sent no reply");
                }
                byte[] Reply = StandInUnit.Replies.Dequeue();
                int Length = Math.Min(Buffer.Length, Reply.Length);
                Array.Copy(Reply, Buffer, Length);
                return Length;
            }
        }

        private void CheckPresent()
        {
            if (!StandInUnit.Attached || StandInUnit.Generation != Generation)
            {
                throw new IOException("The unit is not connected");
            }
        }
    }

    /// <summary>
    /// Raises Arrival and Removal on the thread of the control it was given.
    /// </summary>
    public class USBNotifier
    {
        private readonly Control Control;

        public Guid Guid { get; private set; }

        public event USBEventHandler Arrival;
        public event USBEventHandler Removal;

        public USBNotifier(Control Control, Guid Guid)
        {
            this.Control = Control;
            this.Guid = Guid;
            lock (StandInUnit.Lock)
            {
                StandInUnit.Notifiers.Add(this);
            }
        }

        internal void Raise(bool Arrived)
        {
            if (Control.IsDisposed || !Control.IsHandleCreated)
            {
                return;
            }
            Control.BeginInvoke(new MethodInvoker(delegate
            {
                USBEventHandler Handler = Arrived ? Arrival : Removal;
                if (Handler != null)
                {
                    Handler(this, new USBEvent());
                }
            }));
        }
    }
}
