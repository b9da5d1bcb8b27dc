/*
 * Flashes new firmware to the device on a background thread. Program stores the file bytes, sets
 * the busy flag and starts MainThread, which splits the text into lines, checks them with
 * BE_UpdateHex.Verify, reboots the device into its bootloader when needed and waits for it to
 * reconnect, erases, then streams the records in 512-byte packets and polls the programming status
 * after each. At the end it reboots into firmware and waits for the reconnect. StatusChanged and
 * FinishChanged are raised on the worker thread, and Abort and Busy share the TMainThreadRun flag
 * with it.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Threading;

namespace GallaRel
{
    /// <summary>
    /// GallaRel Software Update
    /// </summary>
    public class BE_Update
    {
        public BE_Device Device { get; internal set; }

        public event BE_UpdateEvent.StatusEventHandler StatusChanged;
        /// <summary>
        /// A NullReferenceException thrown from a handler is swallowed; any other exception escapes
        /// onto the update thread.
        /// </summary>
        private void StatusEvent(int Percent)
        {
            StatusEventArgs E = new StatusEventArgs(Percent);

            if (StatusChanged != null)
            {
                try
                {
                    StatusChanged(E);
                }
                catch (NullReferenceException)
                {
                }
            }
        }

        public event BE_UpdateEvent.FinishEventHandler FinishChanged;
        private void FinishEvent(BE_UpdateType.ProgramError DE)
        {
            // Busy turns false before FinishChanged is raised, so handlers already see the update
            // as finished; the method ends by aborting the current thread, and every caller is
            // MainThread.
            TMainThreadRun = false;
            FinishEventArgs E = new FinishEventArgs(DE);

            if (FinishChanged != null)
            {
                try
                {
                    FinishChanged(E);
                }
                catch (NullReferenceException)
                {
                }
            }

            Thread.CurrentThread.Abort();
        }
        
        /// <summary>
        /// True from Program until the update finishes, as FinishChanged is raised.
        /// </summary>
        private bool TMainThreadRun = false;
        /// <summary>
        /// File bytes handed to Program; MainThread decodes them as ASCII.
        /// </summary>
        private byte[] _SoftwareData;

        /// <summary>
        /// Begin programming the device
        /// </summary>
        /// <param name="Hexd">HEX-file converted to Byte[] array</param>
        public void Program(byte[] Hexd)
        {
            _SoftwareData = Hexd;

            // Set before the thread starts, so Busy is true as soon as Program returns.
            TMainThreadRun = true;

            Thread MainThread = new Thread(new ThreadStart(this.MainThread));
            MainThread.Start();
        }

        /// <summary>
        /// Abort software update
        /// </summary>
        public void Abort()
        {
            // Only clears the flag; the worker checks it once before contacting the device and
            // after each programmed packet, so a packet in progress and its status query finish
            // first.
            TMainThreadRun = false;
        }

        /// <summary>
        /// Update busy (true = busy) (false = not busy)
        /// </summary>
        public bool Busy
        {
            get
            {
                return (TMainThreadRun);
            }
        }

        /// <summary>
        /// Update operations
        /// </summary>
        private void MainThread()
        {
            UInt32 ML, L;
            BE_UpdateType.HexProgramStatus HPS = BE_UpdateType.HexProgramStatus.Succes;

            int ReadPos = 0;

            Thread.CurrentThread.Name = "Firmware Update";

            StatusEvent(0);

            Console.WriteLine("File Length: " + _SoftwareData.Length.ToString());
            string HEX = Encoding.ASCII.GetString(_SoftwareData);

            // The element after a final newline is empty and dropped.
            string[] Lines = HEX.Split('\n');
            if (Lines[Lines.Length - 1].Length == 0) Array.Resize(ref Lines, Lines.Length - 1);

            // Remove CR
            for (int I = 0; I < Lines.Length; I++)
            {
                // Removes the trailing CR of CRLF line ends.
                Lines[I] = Lines[I].TrimEnd('\r');
            }

            // Lines that fail verification end the update with FileError before anything is sent
            // to the device.
            if (!BE_UpdateHex.Verify(Lines))
            {
                FinishEvent(BE_UpdateType.ProgramError.FileError);
                return;
            }

            // An Abort during decoding and verification takes effect here, before the device is
            // contacted.
            if (!TMainThreadRun)
            {
                FinishEvent(BE_UpdateType.ProgramError.Abort);
                return;
            }

            if (!Device.IsConnected)
            {
                FinishEvent(BE_UpdateType.ProgramError.NoDevice);
                return;
            }

            // Mode comes from the last GetInformation snapshot. In firmware mode the device is
            // rebooted into its bootloader and this thread polls IsConnected every millisecond,
            // allowing 10 minutes for the disconnect and 2 for the reconnect, both driven by
            // BE_Device's notifier handlers clearing and then setting its Device. A device already
            // in bootloader mode skips this.
            if (Device.System.Information.Mode == BE_SystemType.RunningMode.Firmware)
            {
                Device.System.Reboot(BE_SystemType.RunningMode.Bootloader);

                DateTime EndTime = DateTime.Now.AddMinutes(10);
                while (Device.IsConnected)
                {
                    Thread.Sleep(1);
                    if (DateTime.Now > EndTime)
                    {
                        FinishEvent(BE_UpdateType.ProgramError.Unknown);
                        return;
                    }
                }
                Console.WriteLine("Systeem Disconnected");

                EndTime = DateTime.Now.AddMinutes(2);
                while (!Device.IsConnected)
                {
                    Thread.Sleep(1);
                    if (DateTime.Now > EndTime)
                    {
                        FinishEvent(BE_UpdateType.ProgramError.Unknown);
                        return;
                    }
                }
                Console.WriteLine("Systeem Connected");
            }

            // Endpoint 2 is held from here through the erase and every packet, and each exit path
            // below closes it before FinishEvent; other users of the shared endpoint mutex wait
            // until then.
            Device.Endpoints[2].Open();
            DateTime TimeStart = DateTime.Now;
            try
            {
                // EraseFirmware only writes, so a failure here means the write itself threw.
                EraseFirmware();
            }
            catch
            {
                Device.Endpoints[2].Close();
                Console.WriteLine("Erase Error");
                FinishEvent(BE_UpdateType.ProgramError.Unknown);
                return;
            }
            Console.WriteLine("Erase Complete");

            Thread.Sleep(1000);

            try
            {
                // First status query with 0 lines sent; anything other than BusyOk or Succes stops
                // with ProgrammeerError.
                GetProgramStatus(ReadPos, Lines.Length, out L, out ML, out HPS);
            }
            catch
            {
                Device.Endpoints[2].Close();
                Console.WriteLine("GetProgramStatus Error");
                FinishEvent(BE_UpdateType.ProgramError.Unknown);
                return;
            }
            if ((HPS != BE_UpdateType.HexProgramStatus.BusyOk) && (HPS != BE_UpdateType.HexProgramStatus.Succes))
            {
                Device.Endpoints[2].Close();
                FinishEvent(BE_UpdateType.ProgramError.ProgrammeerError);
                return;
            }

            ReadPos = 0;
            while (ReadPos < Lines.Length)
            {
                // Each 512-byte packet is eight 64-byte blocks; every block starts with 0xFB and
                // has three 21-byte record slots at offsets 1, 22 and 43, so one packet carries up
                // to 24 lines, each copied to the start of its slot.
                byte[] BW = new byte[512];

                for (int P = 0; P < BW.Length; P += 64)
                {
                    // EP0 Programming read..
                    BW[P] = 0xFB;

                    if (ReadPos < Lines.Length)
                    {
                        byte[] Record = BE_UpdateHex.StringToBytes(Lines[ReadPos]);
                        System.Array.Copy(Record, 0, BW, P + 1, Record.Length);
                        ReadPos++;
                    }
                    else
                    {
                        BW[P + 1] = 0xFF;
                    }

                    if (ReadPos < Lines.Length)
                    {
                        byte[] Record = BE_UpdateHex.StringToBytes(Lines[ReadPos]);
                        System.Array.Copy(Record, 0, BW, P + 22, Record.Length);
                        ReadPos++;
                    }
                    else
                    {
                        BW[P + 22] = 0xFF;
                    }

                    if (ReadPos < Lines.Length)
                    {
                        byte[] Record = BE_UpdateHex.StringToBytes(Lines[ReadPos]);
                        System.Array.Copy(Record, 0, BW, P + 43, Record.Length);
                        ReadPos++;
                    }
                    else
                    {
                        BW[P + 43] = 0xFF;
                    }
                }

                try
                {
                    Device.Endpoints[2].Write(BW);
                }
                catch
                {
                    Device.Endpoints[2].Close();
                    Console.WriteLine("Program Error");
                    FinishEvent(BE_UpdateType.ProgramError.Unknown);
                    return;
                }

                try
                {
                    // ReadPos now counts every line packed so far, including this packet's.
                    GetProgramStatus(ReadPos, Lines.Length, out L, out ML, out HPS);
                }
                catch
                {
                    Device.Endpoints[2].Close();
                    Console.WriteLine("GetProgramStatus Error");
                    FinishEvent(BE_UpdateType.ProgramError.Unknown);
                    return;
                }
                if ((HPS != BE_UpdateType.HexProgramStatus.BusyOk) &&
                    (HPS != BE_UpdateType.HexProgramStatus.Succes))
                {
                    Device.Endpoints[2].Close();
                    FinishEvent(BE_UpdateType.ProgramError.ProgrammeerError);
                    return;
                }

                // Integer percentage of lines sent: with 30 lines the first packet reports 24 *
                // 100 / 30 = 80.
                StatusEvent((ReadPos * 100) / Lines.Length);

                // Abort is seen only here, after the packet has been written and its status
                // checked.
                if (!TMainThreadRun)
                {
                    Device.Endpoints[2].Close();
                    FinishEvent(BE_UpdateType.ProgramError.Abort);
                    return;
                }
            }
            StatusEvent(100);

            try
            {
                GetProgramStatus(ReadPos, Lines.Length, out L, out ML, out HPS);
            }
            catch
            {
                Device.Endpoints[2].Close();
                Console.WriteLine("GetProgramStatus Error");
                FinishEvent(BE_UpdateType.ProgramError.Unknown);
                return;
            }
            // After the last packet only Succes is accepted; BusyOk now ends with
            // ProgrammeerError.
            if (HPS != BE_UpdateType.HexProgramStatus.Succes)
            {
                Device.Endpoints[2].Close();
                FinishEvent(BE_UpdateType.ProgramError.ProgrammeerError);
                return;
            }

            // Released before Reboot, which opens endpoint 2 itself.
            Device.Endpoints[2].Close();
            Console.WriteLine("ProgramTime :" + (DateTime.Now - TimeStart).ToString());

            Device.System.Reboot(BE_SystemType.RunningMode.Firmware);

            // After the firmware reboot the disconnect and the reconnect each get 10 seconds,
            // again polled every millisecond.
            DateTime EndTime2 = DateTime.Now.AddMilliseconds(10000);
            while (Device.IsConnected)
            {
                Thread.Sleep(1);
                if (DateTime.Now > EndTime2)
                {
                    FinishEvent(BE_UpdateType.ProgramError.Unknown);
                    return;
                }
            }
            Console.WriteLine("Systeem Disconnected");

            EndTime2 = DateTime.Now.AddMilliseconds(10000);
            while (!Device.IsConnected)
            {
                Thread.Sleep(1);
                if (DateTime.Now > EndTime2)
                {
                    FinishEvent(BE_UpdateType.ProgramError.Unknown);
                    return;
                }
            }
            Console.WriteLine("Systeem Connected");

            FinishEvent(BE_UpdateType.ProgramError.Ok);
        }

        /// <summary>
        /// Command to let the system erase factory flash
        /// </summary>
        private void EraseFirmware()
        {
            // Single-byte command; no reply is read.
            byte[] BW = new byte[1];

            BW[0] = 0xFA;

            Device.Endpoints[2].Write(BW);
        }

        /// <summary>
        /// Retrieves the programming status of the system
        /// </summary>
        private void GetProgramStatus(int LinesSent, int MaxLines, out UInt32 Line, out UInt32 LineMax, out BE_UpdateType.HexProgramStatus ProgramStatus)
        {
            // 9-byte request: command 0xFC, the total line count as a 32-bit value at byte 1 and
            // the lines sent at byte 5, both in BitConverter's machine byte order.
            byte[] BW = new byte[9];

            BW[0] = 0xFC;

            UInt32 _Count;
            byte[] _Buffer;

            _Count = (UInt32)MaxLines;
            _Buffer = BitConverter.GetBytes(_Count);
            System.Array.Copy(_Buffer, 0, BW, 1, 4);

            _Count = (UInt32)LinesSent;
            _Buffer = BitConverter.GetBytes(_Count);
            System.Array.Copy(_Buffer, 0, BW, 5, 4);

            Device.Endpoints[2].Write(BW);

            byte[] BR = Device.Endpoints[2].Read();

            if (BW[0] != BR[0])
            {
                throw new BE_RecieveException();
            }

            // The reply holds the status at byte 1 and two 32-bit counts at bytes 2 and 6;
            // Enum.Parse of the numeric string accepts any byte value.
            ProgramStatus = (BE_UpdateType.HexProgramStatus)Enum.Parse(typeof(BE_UpdateType.HexProgramStatus), BR[1].ToString());
            Line = BitConverter.ToUInt32(BR, 2);
            LineMax = BitConverter.ToUInt32(BR, 6);
        }
    }
}
