using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GallaRel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests share one stand-in unit; its status record comes from the file named by STANDIN_STATE.
    /// </summary>
    [CollectionDefinition("Unit")]
    public class UnitCollection : ICollectionFixture<Unit.StateFile>
    {
    }

    static class Unit
    {
        public const string Guid = "{e38f89fb-911d-4821-9f22-e76a460aa477}";
        static int Writes;
        public static readonly string StatePath = Path.Combine(Path.GetTempPath(), "velnelor-tests-state.bin");

        public class StateFile
        {
            public StateFile()
            {
                WriteState(0, 0);
                Environment.SetEnvironmentVariable("STANDIN_STATE", StatePath);
            }
        }

        /// <summary>
        /// A status record with T1 21.5 present, digital input 2 closed, and the given alarm word and filter hours.
        /// </summary>
        public static void WriteState(uint Alarm, uint FilterHours)
        {
            byte[] State = new byte[148];
            BitConverter.GetBytes(21.5f).CopyTo(State, 12);
            State[32] = 1;
            State[45] = 1;
            BitConverter.GetBytes(Alarm).CopyTo(State, 132);
            BitConverter.GetBytes(FilterHours).CopyTo(State, 140);
            File.WriteAllBytes(StatePath, State);
            // The unit takes the file in again when its time changes.
            File.SetLastWriteTimeUtc(StatePath, new DateTime(2000, 1, 1).AddSeconds(++Writes));
        }

        public static void Pump(Func<bool> Done, int Milliseconds = 15000)
        {
            DateTime End = DateTime.Now.AddMilliseconds(Milliseconds);
            while (!Done())
            {
                if (DateTime.Now > End) throw new TimeoutException();
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        public static BE_Device Connect(out BE_SystemType.Information Information)
        {
            Form Window = new Form();
            IntPtr Handle = Window.Handle;
            BE_Device Device = new BE_Device(Window, Guid, 30);
            bool Arrived = false;
            BE_SystemType.Information Info = new BE_SystemType.Information();
            Device.Arrival += (s, I) => { Info = I; Arrived = true; };
            Pump(() => Arrived);
            Information = Info;
            return Device;
        }

        public static BE_Device Connect()
        {
            BE_SystemType.Information Information;
            return Connect(out Information);
        }

        /// <summary>
        /// Reboots the unit into a mode and waits until the device is back in it.
        /// </summary>
        public static void Reboot(BE_Device Device, BE_SystemType.RunningMode Mode)
        {
            Device.System.Reboot(Mode);
            Pump(() => !Device.IsConnected);
            Pump(() => Device.IsConnected && Device.System.Information.Mode == Mode);
        }

        /// <summary>
        /// One Intel HEX record with its checksum, ending in CR LF.
        /// </summary>
        public static string Record(byte Type, ushort Address, params byte[] Data)
        {
            byte[] Bytes = new byte[Data.Length + 4];
            Bytes[0] = (byte)Data.Length;
            Bytes[1] = (byte)(Address >> 8);
            Bytes[2] = (byte)Address;
            Bytes[3] = Type;
            Data.CopyTo(Bytes, 4);
            byte Sum = 0;
            StringBuilder Line = new StringBuilder(":");
            foreach (byte B in Bytes) { Sum += B; Line.Append(B.ToString("X2")); }
            return Line.Append(((byte)-Sum).ToString("X2")).Append("\r\n").ToString();
        }

        /// <summary>
        /// A small firmware image (35 lines) whose version word (major*100+minor) lies 4096 bytes past its first data record.
        /// </summary>
        public static byte[] Hex(int Version)
        {
            string Text = Record(4, 0, 0, 0) + Record(0, 0, 1, 2, 3, 4, 5, 6, 7, 8);
            for (ushort A = 0x10; A < 0x200; A += 0x10) Text += Record(0, A, 9, 9, 9, 9);
            Text += Record(0, 0x1000, (byte)Version, (byte)(Version >> 8), 0, 0) + Record(1, 0);
            return Encoding.ASCII.GetBytes(Text);
        }
    }
}
