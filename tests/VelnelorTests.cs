/*
 * Exercises the Velnelor configuration tool against a connected unit through its forms, resources
 * and file format. Tests open the main window through Start, then reach private controls and
 * handlers by name with Get, Set, Call, Raise and Type from Tests.Program. The unit is driven and
 * waited on through the Unit helper, with calls such as Connect, WriteState, Reboot and Pump.
 * Parameters keeps the configuration and status in static fields that the window, the forms and
 * the tests all read and write. Tests that switch firmware or settings put them back in a finally
 * block or at the end of the test.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CRC;
using DevExpress.XtraEditors;
using DevExpress.XtraTab;
using GallaRel;
using Velnelor;
using Velnelor.Properties;
using Xunit;
using static Tests.Program;

namespace Tests
{
    /// <summary>
    /// Every test here shares one unit and the static Parameters records, so xUnit's collection
    /// keeps them from running in parallel.
    /// </summary>
    [Collection("Unit")]
    public class VelnelorTests
    {
        /// <summary>
        /// Holds the texts that are not on a form, such as window titles, alarm lines and
        /// diagnostic words; most expected strings are looked up here rather than written out.
        /// </summary>
        static readonly ResourceManager Other = new ResourceManager("Velnelor.Language.Other", typeof(Main).Assembly);
        /// <summary>
        /// One scratch path, reused by the save/load round trip and by LoadError, so each call
        /// overwrites the last file.
        /// </summary>
        static readonly string TempFile = Path.Combine(Path.GetTempPath(), "velnelor-tests.llc");

        [Fact]
        public void FirstStartTakesTheLanguageFromTheUICultureAndSavesIt()
        {
            // An empty Language setting marks a first start; the user's value is kept so the
            // finally block can restore it.
            string Saved = Settings.Default.Language;
            Settings.Default.Language = "";
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-AT");
            try
            {
                using (Main Window = new Main())
                {
                    // The window title and the button text are checked before Show, so the UI
                    // culture has already been applied by the time the constructor returns.
                    Assert.Equal("Nicht mit dem Gerät verbunden", Window.Text);
                    Assert.Equal("In Gerät schreiben", Get<SimpleButton>(Window, "simpleButton1").Text);
                    Window.Show();
                    // Waits until the title holds the unit's version, so the window has connected
                    // before it is disposed and the language is saved.
                    Unit.Pump(() => Window.Text.Contains("V1."));
                }
                // Reload reads the stored settings again, so the assert sees what was saved rather
                // than the value cached in memory.
                Settings.Default.Reload();
                // The specific culture de-AT is saved as its neutral language "de".
                Assert.Equal("de", Settings.Default.Language);
            }
            finally
            {
                Settings.Default.Language = Saved;
                Settings.Default.Save();
            }
        }

        [Fact]
        public void EnglishAndGermanReachMainAndOtherTexts()
        {
            ComponentResourceManager MainTexts = new ComponentResourceManager(typeof(Main));
            // The invariant lookup returns the neutral resources, which hold a different fallback
            // text from the "en" and "de" resources.
            Assert.Equal("Schrijf naar unit", MainTexts.GetString("simpleButton1.Text", CultureInfo.InvariantCulture));
            Assert.Equal("Write to unit", MainTexts.GetString("simpleButton1.Text", new CultureInfo("en")));
            Assert.Equal("In Gerät schreiben", MainTexts.GetString("simpleButton1.Text", new CultureInfo("de")));
            Assert.Equal("Not connected to the unit", Other.GetString("Main_NietVerbonden", new CultureInfo("en")));
            Assert.Equal("Nicht mit dem Gerät verbunden", Other.GetString("Main_NietVerbonden", new CultureInfo("de")));
        }

        [Fact]
        public void ConnectShowsVersionPictureAndTheUnitsConfiguration()
        {
            BE_Device Unit17 = Unit.Connect();
            // Writes straight to the unit through endpoint 2 without going through the window; 368
            // is the largest configuration size in the RecordSizes table.
            BE_Parameters<Parameters.TParametersConfig> Config = new BE_Parameters<Parameters.TParametersConfig>(Unit17.Endpoints[2], 2, 3, 4, 368);
            Parameters.TParametersConfig OnUnit = Config.Read();
            // Sets a time zone value that the window would not show by default, so the spin edit
            // proves it was read from the unit.
            OnUnit.DateTime.TimeZone = -3;
            Config.Write(OnUnit);

            using (Main Window = Start())
            {
                // Main_Verbonden is formatted with major 1 and minor 7, the firmware version the
                // connected unit reports.
                Assert.Equal(String.Format(Other.GetString("Main_Verbonden"), 1, 7), Window.Text);
                Assert.Equal(-3, Get<SpinEdit>(Window, "spinEdit3").Value);
                PictureEdit Picture = Get<PictureEdit>(Window, "pictureEdit1");
                Bitmap Drawn = new Bitmap(Picture.Width, Picture.Height);
                // The picture is rendered off screen so its pixels can be read without depending
                // on what is visible on the display.
                Picture.DrawToBitmap(Drawn, new Rectangle(Point.Empty, Picture.Size));
                // "T1: 21.5" is drawn in black at (450, 290).
                Assert.Contains(Enumerable.Range(450, 60).SelectMany(X => Enumerable.Range(290, 14).Select(Y => Drawn.GetPixel(X, Y))), C => C.R < 100);
                Assert.NotNull(Picture.Image);
            }
        }

        [Fact]
        public void OlderFirmwareHidesNewerGroupsAndReadsShorterRecords()
        {
            using (Main Window = Start())
            {
                BE_Device Device = Get<BE_Device>(Window, "Device");
                // The tab page is selected first because WinForms reports Visible as false for a
                // control whose parent page is not shown.
                Get<XtraTabControl>(Window, "xtraTabControl1").SelectedTab = Get<XtraTabPage>(Window, "xtraTabPage11");
                Assert.True(Get<GroupControl>(Window, "groupControl22").Visible);
                // With STANDIN_FIRMWARE set to "1.0", the unit comes back from the reboot
                // reporting V1.0.
                Environment.SetEnvironmentVariable("STANDIN_FIRMWARE", "1.0");
                try
                {
                    Unit.Reboot(Device, BE_SystemType.RunningMode.Firmware);
                    // Waits both for the new version in the title and for ParametersRWRead to
                    // clear, so the shorter records have been read before the group's visibility
                    // is checked.
                    Unit.Pump(() => Window.Text.Contains("V1.0") && !Get<bool>(Window, "ParametersRWRead"));
                    Assert.False(Get<GroupControl>(Window, "groupControl22").Visible);
                }
                finally
                {
                    // The variable is cleared before the second reboot, so the unit returns to its
                    // normal version for the tests that follow.
                    Environment.SetEnvironmentVariable("STANDIN_FIRMWARE", null);
                    Unit.Reboot(Device, BE_SystemType.RunningMode.Firmware);
                }
            }
        }

        [Theory]
        [InlineData(1, 0, 320, 144)]
        [InlineData(1, 1, 328, 144)]
        [InlineData(1, 3, 336, 148)]
        [InlineData(1, 5, 352, 148)]
        [InlineData(2, 0, 368, 148)]
        public void RecordSizesFollowTheFirmwareVersion(int Major, int Minor, int ConfigSize, int StateSize)
        {
            // A bare device is used only to carry the firmware version; Parameters.Init sizes both
            // records from that version.
            BE_Device Device = new BE_Device(new Form(), Unit.Guid, 1000);
            Device.System.Information.Firmware = new Version(Major, Minor);

            Parameters.Init(Device.Endpoints[2]);

            // Maximaal grows with the version: for example 1.0 gives 320/144, 1.1 gives 328, and
            // 1.3 gives 336/148.
            Assert.Equal(ConfigSize, Get<int>(Parameters.USBParametersConfig, "Maximaal"));
            Assert.Equal(StateSize, Get<int>(Parameters.USBParametersState, "Maximaal"));
        }

        [Fact]
        public void WrittenConfigurationIsSavedInTheUnit()
        {
            using (Main Window = Start())
            {
                Type(Get<SpinEdit>(Window, "spinEdit3"), "5");
                Type(Get<SpinEdit>(Window, "spinEdit2"), "7");
                // Calls the write button's handler directly, so the values are sent without any
                // click being simulated.
                Raise(Window, "simpleButton1_Click");

                // After a reboot the unit works from what it saved.
                Unit.Reboot(Get<BE_Device>(Window, "Device"), BE_SystemType.RunningMode.Firmware);
                // Both values are read back from the unit after the reboot, so they must have been
                // saved there and not only held in the window.
                Assert.Equal(5, Parameters.USBParametersConfig.Read().DateTime.TimeZone);
                Assert.Equal(7, Parameters.USBParametersConfig.Read().Modbus.SlaveID);
            }
        }

        [Fact]
        public void FilterAlarmResetClearsHoursAndAlarmBit()
        {
            // Sets alarm 0x15 (bits 0, 2 and 4) and 500 filter hours; the second argument is what
            // comes back as Filter_Hours.
            Unit.WriteState(0x15, 500);
            using (Main Window = Start())
            {
                Assert.Equal(500u, Parameters.State.Filter_Hours);
                Raise(Window, "simpleButton4_Click");
                // The reset only shows up in Parameters.State after the timer's next read of the
                // unit.
                Raise(Window, "RO_Timer_Tick");
                Assert.Equal(0u, Parameters.State.Filter_Hours);
                // 0x15 becomes 0x05, so the reset clears only bit 4 and leaves the other alarm
                // bits set.
                Assert.Equal(0x05u, Parameters.State.Alarm);
            }
        }

        [Fact]
        public void AlarmListShowsOneLineForEachOfBitsZeroToTen()
        {
            // 0x0C15 sets bits 0, 2, 4, 10 and 11; bit 11 yields no line, so the list stops at
            // Al10.
            Parameters.State.Alarm = 0x0C15;
            using (Alarm Form = new Alarm())
            {
                Form.Show();
                Assert.Equal(new[] { "Alarm_Al0", "Alarm_Al2", "Alarm_Al4", "Alarm_Al10" }.Select(Other.GetString),
                             Get<ListBoxControl>(Form, "listBoxControl1").Items.Cast<string>());
            }
        }

        [Fact]
        public void DiagnosticsAreRenewedOnEveryTick()
        {
            Unit.WriteState(0x20, 77);
            using (Main Window = Start())
            using (Diagnostic Diag = new Diagnostic())
            {
                Diag.Device = Get<BE_Device>(Window, "Device");
                Set(Window, "Diag", Diag);
                Set(Window, "DiagActief", true);
                Raise(Window, "RO_Timer_Tick");
                // The label holds one value per line, so the fields are checked by their position.
                string[] Values = Get<LabelControl>(Diag, "labelControl2").Text.Split('\n');
                // The first six lines are a heading followed by versions and readings; the
                // temperature is formatted in the current culture, as the form does.
                Assert.Equal(new[] { "Firmware", "1.0", "1.0", "1.7", String.Format("{0:0.0} °C", 21.5), "--" }, Values.Take(6));
                Assert.Equal(Other.GetString("Diagnostic_Open"), Values[10]);
                Assert.Equal(Other.GetString("Diagnostic_Dicht"), Values[11]);
                // Skip(20) compared with two items means the label has exactly 22 lines, the last
                // two being the filter hours and the alarm word as eight hex digits.
                Assert.Equal(new[] { "77", "0x00000020" }, Values.Skip(20));

                Unit.WriteState(0x40, 78);
                Raise(Window, "RO_Timer_Tick");
                // A second tick must replace the old values and not leave them in place, so the
                // text has to end with the new pair.
                Assert.EndsWith("78\n0x00000040", Get<LabelControl>(Diag, "labelControl2").Text);
            }
        }

        [Fact]
        public void AnalogValuesMapFpcaSidesToTheirSlots()
        {
            using (Diagnostic Diag = new Diagnostic())
            {
                // Each voltage equals its index, so the value returned names the slot that the
                // FPCA side maps to.
                Diag.Analog_Voltage = new float[] { 0, 1, 2, 3, 4, 5, 6, 7 };
                Assert.Equal(2, Diag.GetAnalogValue(Common_Values.FPCA_Type.FPCA2, Common_Values.FPCA_LowHigh.Low));
                Assert.Equal(7, Diag.GetAnalogValue(Common_Values.FPCA_Type.FPCA2, Common_Values.FPCA_LowHigh.High));
                Assert.Equal(5, Diag.GetAnalogValue(Common_Values.FPCA_Type.FPCA6, Common_Values.FPCA_LowHigh.High));
                // A result of 0 means FPCA3 High reads slot 0.
                Assert.Equal(0, Diag.GetAnalogValue(Common_Values.FPCA_Type.FPCA3, Common_Values.FPCA_LowHigh.High));
            }
        }

        [Fact]
        public void UpdateDialogProgramsTheChosenFile()
        {
            string Hex = Path.Combine(Path.GetTempPath(), "velnelor-tests.hex");
            // Unit.Hex(108) produces a file that the dialog reads as version 1.8.
            File.WriteAllBytes(Hex, Unit.Hex(108));
            using (Main Window = Start())
            using (UpdateSelector Update = new UpdateSelector())
            {
                Update.Device = Get<BE_Device>(Window, "Device");
                Update.Show();
                Update.OpenFile(Hex);
                Assert.Equal("1.8", Get<LabelControl>(Update, "labelControl2").Text);
                Raise(Update, "simpleButton2_Click");
                // Programming runs asynchronously; the dialog closing with OK marks the end, and a
                // long limit is passed because flashing is slow.
                Unit.Pump(() => Update.DialogResult == DialogResult.OK, 60000);
                Assert.Equal(100, Get<ProgressBar>(Update, "progressBar1").Value);
            }
        }

        [Fact]
        public void UnitClockIsShownFromTheStatusRecord()
        {
            using (Main Window = Start())
            {
                Get<BE_Device>(Window, "Device").System.SetDateTimeUTC(new DateTime(2030, 7, 8, 9, 5, 3));
                Raise(Window, "RO_Timer_Tick");
                // Day-month-year with no leading zeros; the last digit of the seconds is left open
                // because the clock keeps running between setting it and the timer tick.
                Assert.StartsWith("8-7-2030 9:05:0", Get<LabelControl>(Window, "labelControl127").Text);
            }
        }

        [Fact]
        public void ConfigurationWithClockProgramsIsSavedToAFileAndLoadedBack()
        {
            using (Main Window = Start())
            {
                // Index 7 is the eighth clock program, picked so that a program other than the
                // first is round-tripped.
                KlokProgramma Program8 = Get<KlokProgramma[]>(Window, "KP")[7];
                SpinEdit SetPoint = Get<SpinEdit>(Window, "spinEdit41");
                Program8.Actief = true;
                Program8.Dagen = 0x3E;
                Program8.Stop_Minute = 15;
                Program8.Ventilation_TV = 45;
                Type(Get<SpinEdit>(Program8, "spinEdit1"), "6");
                // 21.5 is typed in the current culture's format, because the spin edit parses it
                // that way.
                Type(SetPoint, (21.5).ToString());
                Call(Window, "ControlsToStruct");
                Fileparameters.Save(TempFile, Parameters.Config);

                // Changes made after saving must be overwritten by Load, which proves the values
                // come from the file.
                Program8.Dagen = 0;
                Call(Window, "ControlsToStruct");
                // Typed but not taken in: loading the file shows the file's value again.
                Type(SetPoint, "0");
                Fileparameters.Load(TempFile, ref Parameters.Config);
                Call(Window, "StructToControls");

                Assert.True(Program8.Actief);
                Assert.Equal(0x3E, Program8.Dagen);
                Assert.Equal(6, Program8.Start_Hour);
                Assert.Equal(15, Program8.Stop_Minute);
                Assert.Equal(45, Program8.Ventilation_TV);
                Assert.Equal(21.5m, SetPoint.Value);
            }
        }

        /// <summary>
        /// Writes the given bytes as the temp file, loads them into a fresh configuration, and
        /// returns the exception message, or null if loading worked.
        /// </summary>
        static string LoadError(byte[] File)
        {
            System.IO.File.WriteAllBytes(TempFile, File);
            Parameters.TParametersConfig Config = new Parameters.TParametersConfig();
            Exception Error = Record.Exception(() => Fileparameters.Load(TempFile, ref Config));
            return Error == null ? null : Error.Message;
        }

        [Fact]
        public void LoadRefusesWrongSizeWrongCrcAndNewerVersions()
        {
            // An all-zero configuration of 368 bytes, so the file contents depend only on what
            // Save adds.
            Parameters.TParametersConfig Config = Parameters.ByteArrayToStructure<Parameters.TParametersConfig>(new byte[368]);
            Fileparameters.Save(TempFile, Config);
            byte[] Good = File.ReadAllBytes(TempFile);
            byte[] Flipped = (byte[])Good.Clone();
            // Flips one bit in the covered data at offset 20, which changes the CRC without
            // changing the size or the version.
            Flipped[20] ^= 1;
            byte[] Newer = (byte[])Good.Clone();
            // The version field is at offset 8; 108 is one above the version this program writes.
            Newer[8] = 108;
            int Crc = 0;
            CRCModbus Modbus = new CRCModbus();
            // The CRC starts at 0 and runs over everything from offset 8 to the end, then is
            // stored at offset 4, so only the version check can reject Newer.
            foreach (byte B in Newer.Skip(8)) Crc = Modbus.CRCCheck(Crc, B);
            BitConverter.GetBytes(Crc).CopyTo(Newer, 4);

            // The file carries this program's version, whatever the configuration held.
            Assert.Equal(107u, BitConverter.ToUInt32(Good, 8));
            Assert.Null(LoadError(Good));
            // A single extra byte is enough to fail the size check, before the CRC is checked.
            Assert.Equal("file size error", LoadError(Good.Concat(new byte[1]).ToArray()));
            Assert.Equal("CRC error", LoadError(Flipped));
            Assert.Equal("File version error", LoadError(Newer));
        }

        [Fact]
        public void ModbusCrcGivesTheKnownCheckValue()
        {
            CRCModbus Crc = new CRCModbus();
            int Value = 0xFFFF;
            foreach (byte B in Encoding.ASCII.GetBytes("123456789")) Value = Crc.CRCCheck(Value, B);
            // Starting from 0xFFFF, the nine ASCII digits must give 0x4B37, the standard
            // CRC-16/MODBUS check value.
            Assert.Equal(0x4B37, Value);
        }

        [Fact]
        public void CompensationCombosOffsetMinusFiveToPlusFiveBothWays()
        {
            using (Main Window = Start())
            {
                ComboBoxEdit Summer = Get<ComboBoxEdit>(Window, "comboBoxEdit9");
                ComboBoxEdit Winter = Get<ComboBoxEdit>(Window, "comboBoxEdit10");
                Parameters.Config.Compensatie.ZomerMode = -5;
                Parameters.Config.Compensatie.WinterMode = 5;
                Call(Window, "StructToControls");
                // The combo has eleven entries from -5 to +5, with positive values written with a
                // plus sign.
                Assert.Equal("-5", Summer.Text);
                Assert.Equal("+5", Winter.Text);

                // Index 10 is +5 and index 0 is -5, so the two values are swapped compared with
                // the first half of the test.
                Summer.SelectedIndex = 10;
                Winter.SelectedIndex = 0;
                Call(Window, "ControlsToStruct");
                Assert.Equal(5, Parameters.Config.Compensatie.ZomerMode);
                Assert.Equal(-5, Parameters.Config.Compensatie.WinterMode);
            }
        }

        [Fact]
        public void RemovalDisablesEverythingAndTheBootloaderLeavesOnlyTheUpdate()
        {
            using (Main Window = Start())
            {
                BE_Device Device = Get<BE_Device>(Window, "Device");
                string[] Others = { "simpleButton1", "simpleButton3", "simpleButton4", "simpleButton5", "simpleButton7", "simpleButton8" };
                Device.System.Reboot(BE_SystemType.RunningMode.Bootloader);

                // Rebooting into the bootloader first drops the connection, and the window must
                // react to the removal before the unit comes back.
                Unit.Pump(() => !Device.IsConnected);
                Assert.Equal(Other.GetString("Main_NietVerbonden"), Window.Text);
                Assert.False(Get<System.Windows.Forms.Timer>(Window, "RO_Timer").Enabled);
                // While no unit is connected, even the update button is disabled.
                Assert.False(Get<SimpleButton>(Window, "simpleButton2").Enabled);

                Unit.Pump(() => Device.IsConnected);
                Assert.Equal(String.Format(Other.GetString("Main_Verbonden_bootloader"), 1, 0), Window.Text);
                Assert.True(Get<SimpleButton>(Window, "simpleButton2").Enabled);
                // In bootloader mode the update button is the only one enabled, and the tabs and
                // the read timer stay off.
                Assert.All(Others, B => Assert.False(Get<SimpleButton>(Window, B).Enabled));
                Assert.False(Get<XtraTabControl>(Window, "xtraTabControl1").Enabled);
                Assert.False(Get<System.Windows.Forms.Timer>(Window, "RO_Timer").Enabled);

                // Puts the unit back into firmware mode so later tests find it running normally.
                Unit.Reboot(Device, BE_SystemType.RunningMode.Firmware);
            }
        }
    }
}
