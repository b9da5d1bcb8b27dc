// Stand-in for the Velnelor-vi unit itself: a simulated unit behind the stand-in pipes that answers the protocol
// GallaRel speaks on endpoint 2, from what it was sent and what it holds. Settings, from the environment:
// STANDIN_FIRMWARE (major.minor, default 1.7), STANDIN_MODE (bootloader: start in the bootloader),
// STANDIN_STATE (a file with the status record's bytes), STANDIN_FLASH (the file that holds the saved configuration).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace MadWizard.WinUSBNet
{
    internal static class StandInUnit
    {
        internal static readonly object Lock = new object();
        internal static readonly Queue<byte[]> Replies = new Queue<byte[]>();
        internal static readonly List<USBNotifier> Notifiers = new List<USBNotifier>();
        internal static bool Attached = true;
        /// <summary>
        /// Counts the times the unit came onto the bus; a handle from an earlier time no longer works.
        /// </summary>
        internal static int Generation;

        private const uint HardwareVersion = 100;
        private const uint BootloaderVersion = 100;
        private const int Alarm = 132;
        private const int FilterHours = 140;

        private static byte Mode;
        private static uint Firmware;
        private static TimeSpan ClockOffset;
        private static readonly byte[] State = new byte[148];
        private static DateTime StateFileTime;
        private static readonly byte[] Config = new byte[368];
        private static readonly byte[] Flash = new byte[368];
        private static uint LinesReceived;
        private static bool LineError;

        private static readonly string StateFile = Environment.GetEnvironmentVariable("STANDIN_STATE");
        private static readonly string FlashFile = Environment.GetEnvironmentVariable("STANDIN_FLASH");

        static StandInUnit()
        {
            if (FlashFile != null && File.Exists(FlashFile))
            {
                byte[] Saved = File.ReadAllBytes(FlashFile);
                Array.Copy(Saved, Flash, Math.Min(Saved.Length, Flash.Length));
            }
            Boot(Environment.GetEnvironmentVariable("STANDIN_MODE") == "bootloader" ? (byte)2 : (byte)1);
        }

        /// <summary>
        /// Starts the unit in a mode (1 firmware, 2 bootloader) with its saved configuration.
        /// </summary>
        private static void Boot(byte NewMode)
        {
            string[] Version = (Environment.GetEnvironmentVariable("STANDIN_FIRMWARE") ?? "1.7").Split('.');
            Firmware = uint.Parse(Version[0]) * 100 + uint.Parse(Version[1]);
            Mode = NewMode;
            Array.Copy(Flash, Config, Config.Length);
            Replies.Clear();
            Generation++;
            Attached = true;
        }

        /// <summary>
        /// Takes what the host wrote to pipe 0x02, one 64-byte packet at a time.
        /// </summary>
        internal static void Receive(byte[] Buffer)
        {
            for (int P = 0; P < Buffer.Length; P += 64)
            {
                byte[] Packet = new byte[64];
                Array.Copy(Buffer, P, Packet, 0, Math.Min(64, Buffer.Length - P));
                byte[] Reply = Answer(Packet);
                if (Reply != null)
                {
                    Replies.Enqueue(Reply);
                }
            }
        }

        private static byte[] Answer(byte[] R)
        {
            byte[] A = new byte[64];
            A[0] = R[0];
            int Count = R[1];
            int Offset = BitConverter.ToUInt16(R, 2);

            if (R[0] == 0xFF)
            {
                A[1] = Mode;
                Put(A, 6, HardwareVersion);
                Put(A, 10, BootloaderVersion);
                Put(A, 14, Firmware);
                return A;
            }
            if (R[0] == 0xFE)
            {
                Reboot(R[1]);
                return null;
            }
            if (R[0] == 0xFD)
            {
                if (R[1] == 1)
                {
                    DateTime Set = new DateTime((int)Get(R, 30), (int)Get(R, 26), (int)Get(R, 14), (int)Get(R, 10), (int)Get(R, 6), (int)Get(R, 2));
                    ClockOffset = Set - DateTime.UtcNow;
                }
                DateTime Clock = DateTime.UtcNow + ClockOffset;
                uint[] Fields = { (uint)Clock.Second, (uint)Clock.Minute, (uint)Clock.Hour, (uint)Clock.Day, (uint)Clock.DayOfWeek, (uint)Clock.DayOfYear, (uint)Clock.Month, (uint)Clock.Year };
                for (int I = 0; I < Fields.Length; I++)
                {
                    Put(A, 2 + I * 4, Fields[I]);
                }
                return A;
            }

            if (Mode == 1)
            {
                switch (R[0])
                {
                    case 1:
                        Array.Copy(ReadState(), Offset, A, 1, Count);
                        return A;
                    case 2:
                        Array.Copy(Config, Offset, A, 1, Count);
                        return A;
                    case 3:
                        Array.Copy(R, 4, Config, Offset, Count);
                        return R;
                    case 4:
                        Array.Copy(Config, Flash, Flash.Length);
                        if (FlashFile != null)
                        {
                            File.WriteAllBytes(FlashFile, Flash);
                        }
                        return R;
                    case 5:
                        ReadState();
                        Array.Copy(new byte[4], 0, State, FilterHours, 4);
                        State[Alarm] &= 0xEF;
                        return R;
                }
                return null;
            }

            switch (R[0])
            {
                case 0xFA:
                    LinesReceived = 0;
                    LineError = false;
                    return null;
                case 0xFB:
                    foreach (int Slot in new int[] { 1, 22, 43 })
                    {
                        if (R[Slot] == 0xFF)
                        {
                            continue;
                        }
                        // A HEX record's bytes, its checksum included, add up to zero.
                        byte Sum = 0;
                        for (int I = Slot; I < Slot + R[Slot] + 5; I++)
                        {
                            Sum += R[I];
                        }
                        LineError |= Sum != 0;
                        LinesReceived++;
                    }
                    return null;
                case 0xFC:
                    uint Total = Get(R, 1);
                    A[1] = (byte)(LineError ? 2 : (LinesReceived >= Total ? 0 : 1));
                    Put(A, 2, LinesReceived);
                    Put(A, 6, Total);
                    return A;
            }
            return null;
        }

        /// <summary>
        /// The status record: taken anew from STANDIN_STATE whenever that file changes, with the unit's own clock
        /// and time zone in bytes 0-9.
        /// </summary>
        private static byte[] ReadState()
        {
            if (StateFile != null && File.Exists(StateFile) && File.GetLastWriteTimeUtc(StateFile) != StateFileTime)
            {
                StateFileTime = File.GetLastWriteTimeUtc(StateFile);
                byte[] Read = File.ReadAllBytes(StateFile);
                Array.Copy(Read, State, Math.Min(Read.Length, State.Length));
            }
            DateTime Clock = DateTime.UtcNow + ClockOffset;
            State[0] = (byte)Clock.Hour;
            State[1] = (byte)Clock.Minute;
            State[2] = (byte)Clock.Second;
            State[3] = (byte)Clock.Day;
            State[4] = (byte)Clock.DayOfWeek;
            State[5] = (byte)Clock.Month;
            Array.Copy(BitConverter.GetBytes((ushort)Clock.Year), 0, State, 6, 2);
            State[8] = Config[4];
            return State;
        }

        /// <summary>
        /// The unit drops off the bus and comes back in the asked mode.
        /// </summary>
        private static void Reboot(byte NewMode)
        {
            Attached = false;
            Replies.Clear();
            new Thread(delegate ()
            {
                Raise(false);
                Thread.Sleep(300);
                lock (Lock)
                {
                    Boot(NewMode);
                }
                Raise(true);
            }) { IsBackground = true }.Start();
        }

        private static void Raise(bool Arrived)
        {
            lock (Lock)
            {
                foreach (USBNotifier Notifier in Notifiers)
                {
                    Notifier.Raise(Arrived);
                }
            }
        }

        private static void Put(byte[] Buffer, int Offset, uint Value)
        {
            Array.Copy(BitConverter.GetBytes(Value), 0, Buffer, Offset, 4);
        }

        private static uint Get(byte[] Buffer, int Offset)
        {
            return BitConverter.ToUInt32(Buffer, Offset);
        }
    }
}
