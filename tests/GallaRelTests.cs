/*
 * These xUnit tests drive GallaRel's BE_Device against a unit reached through Unit.Connect. They
 * cover arrival information, parameter records, the clock, version lookup in HEX data, and how
 * firmware updates end. Because the tests share one unit, those that change its configuration or
 * mode put it back before returning. Program waits for an update's finish event by pumping
 * messages, since the events come from the update thread.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using GallaRel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit never runs tests of one collection in parallel, which these need because they all work
    /// on the same unit.
    /// </summary>
    [Collection("Unit")]
    public class GallaRelTests
    {
        /// <summary>
        /// ByValArray with SizeConst 100 makes the record marshal as exactly 100 bytes, the size
        /// also passed to BE_Parameters, so Data must hold 100 elements.
        /// </summary>
        struct Record100
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
            public byte[] Data;
        }

        [Fact]
        public void ArrivalCarriesTheUnitsInformation()
        {
            // Before a unit arrives, an exchange fails with the no-device error itself.
            BE_Device Absent = new BE_Device(new Form(), "{00000000-0000-0000-0000-000000000001}", 30);
            // Both the raw endpoint exchange and the higher-level clock call must throw
            // BE_NoDeviceException itself before any unit has arrived.
            Assert.Throws<BE_NoDeviceException>(() => Absent.Endpoints[2].CompleteWriteReadProcess(0xFF));
            Assert.Throws<BE_NoDeviceException>(() => Absent.System.GetDateTimeUTC());

            BE_SystemType.Information Information;
            BE_Device Device = Unit.Connect(out Information);

            Assert.True(Device.IsConnected);
            Assert.True(Information.Connected);
            Assert.Equal(BE_SystemType.RunningMode.Firmware, Information.Mode);
            Assert.Equal(new Version(1, 7), Information.Firmware);
            Assert.Equal(new Version(1, 0), Information.Bootloader);
        }

        [Fact]
        public void ParametersSpanningSeveralBlocksAreWrittenSavedAndReadBack()
        {
            BE_Device Device = Unit.Connect();
            // The bytes I * 3 + 1 run 1, 4, 7 and wrap above 255, so I = 99 gives 298 mod 256 =
            // 42. This makes the pattern differ from an all-zero record.
            Record100 Written = new Record100 { Data = Enumerable.Range(0, 100).Select(I => (byte)(I * 3 + 1)).ToArray() };
            BE_Parameters<Record100> Module = new BE_Parameters<Record100>(Device.Endpoints[2], 2, 3, 4, 100);
            Record100 Before = Module.Read();

            Module.Write(Written);
            Module.Save();

            Assert.Equal(Written.Data, Module.Read().Data);
            // The other tests read this configuration as the program's.
            Module.Write(Before);
            Module.Save();
        }

        [Fact]
        public void ParametersWithoutWriteAddressRefuseWrite()
        {
            BE_Device Device = Unit.Connect();
            BE_Parameters<Record100> Module = new BE_Parameters<Record100>(Device.Endpoints[2], 2, 100);

            // Assert.Throws checks the exact type, so a subclass of Exception would fail here. The
            // message text must also match exactly as thrown.
            Exception Error = Assert.Throws<Exception>(() => Module.Write(new Record100 { Data = new byte[100] }));
            Assert.Equal("Unknow write address", Error.Message);
        }

        [Fact]
        public void LocalClockIsSetAndReadBackAsUtcAndLocal()
        {
            BE_Device Device = Unit.Connect();
            DateTime Set = new DateTime(2031, 2, 3, 4, 5, 6, DateTimeKind.Local);

            Device.System.SetDateTimeLocal(Set);

            // The two-second window allows for the clock running on between the set and the read.
            Assert.InRange(Device.System.GetDateTimeUTC(), Set.ToUniversalTime(), Set.ToUniversalTime().AddSeconds(2));
            Assert.InRange(Device.System.GetDateTimeLocal(), Set, Set.AddSeconds(2));
        }

        [Fact]
        public void VersionIsFoundAfterTheFirstDataRecordOrAtAnAddress()
        {
            Version V = null;
            // The number passed to Unit.Hex comes back as major = n / 100 and minor = n % 100, so
            // 203 gives 2.3.
            Assert.True(BE_Version.Get(ref V, Unit.Hex(203)));
            Assert.Equal(new Version(2, 3), V);

            V = null;
            Assert.True(BE_Version.Get(ref V, Unit.Hex(108), 0x1000));
            Assert.Equal(new Version(1, 8), V);
            // With the address 0x1230 no version is found in the same file, so Get returns false.
            Assert.False(BE_Version.Get(ref V, Unit.Hex(108), 0x1230));

            V = null;
            // The four bytes 205, 0, 0, 0 at address 0x1000, after a 32-byte record at 0, read as
            // 205, which gives 2.5.
            Assert.True(BE_Version.Get(ref V, Encoding.ASCII.GetBytes(Unit.Record(0, 0, new byte[32]) + Unit.Record(0, 0x1000, 205, 0, 0, 0))));
            Assert.Equal(new Version(2, 5), V);
        }

        static BE_UpdateType.ProgramError Program(BE_Device Device, byte[] Hex, Action<int> Status)
        {
            // A nullable result separates "not finished yet" from any real ProgramError. If no
            // finish event arrives within 60 seconds, Result.Value throws
            // InvalidOperationException.
            BE_UpdateType.ProgramError? Result = null;
            Device.Update.StatusChanged += E => Status(E.Percent);
            Device.Update.FinishChanged += E => Result = E.Error;
            Device.Update.Program(Hex);
            Unit.Pump(() => Result != null, 60000);
            return Result.Value;
        }

        [Fact]
        public void UpdateProgramsThroughTheBootloaderAndBack()
        {
            BE_Device Device = Unit.Connect();
            int Percent = -1;

            Assert.False(Device.Update.Busy);
            Assert.Equal(BE_UpdateType.ProgramError.Ok, Program(Device, Unit.Hex(107), P => Percent = P));
            // The last status reported has to reach exactly 100.
            Assert.Equal(100, Percent);
            Assert.False(Device.Update.Busy);
            // The test waits until the unit is connected again in firmware mode, so the next test
            // starts from there.
            Unit.Pump(() => Device.IsConnected && Device.System.Information.Mode == BE_SystemType.RunningMode.Firmware);
        }

        [Fact]
        public void AbortedUpdateStopsAfterTheBatchInProgress()
        {
            BE_Device Device = Unit.Connect();

            // Abort is requested at the first status above zero, and the update must then end with
            // Abort.
            Assert.Equal(BE_UpdateType.ProgramError.Abort, Program(Device, Unit.Hex(107), P => { if (P > 0) Device.Update.Abort(); }));
            // This brings the unit back to firmware mode for the tests that follow.
            Unit.Reboot(Device, BE_SystemType.RunningMode.Firmware);
        }

        [Fact]
        public void UpdateOfAHexFileWithAWrongChecksumOrLongRecordsEndsInFileError()
        {
            BE_Device Device = Unit.Connect();
            string Text = Encoding.ASCII.GetString(Unit.Hex(107));
            // One hex digit at index 20 is changed ('0' becomes '1', any other digit becomes '0'),
            // so that record's bytes no longer match its checksum.
            byte[] Broken = Encoding.ASCII.GetBytes(Text.Substring(0, 20) + (Text[20] == '0' ? '1' : '0') + Text.Substring(21));

            Assert.Equal(BE_UpdateType.ProgramError.FileError, Program(Device, Broken, P => { }));
            // A programming slot takes records of at most 16 data bytes.
            byte[] Long = Encoding.ASCII.GetBytes(Unit.Record(0, 0, new byte[32]) + Unit.Record(1, 0));
            Assert.Equal(BE_UpdateType.ProgramError.FileError, Program(Device, Long, P => { }));
            // After both refused files, the unit must still be running its firmware.
            Assert.Equal(BE_SystemType.RunningMode.Firmware, Device.System.Information.Mode);
        }
    }
}
