/*
 * Main form logic for a USB-connected device: it picks the UI language, builds the grid of 20
 * schedule controls and tracks device arrival and removal. A connection enables the controls,
 * starts RO_Timer and sets ParametersRWRead. Each tick of RO_Timer polls the live state into
 * Parameters.State. While ParametersRWRead is set, the tick also loads the device configuration
 * into Parameters.Config once and shows it through StructToControls. ControlsToStruct copies the
 * edited controls back into Parameters.Config.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Resources;
using System.Globalization;
using System.Reflection;



using GallaRel;
using Velnelor.Properties;

namespace Velnelor
{
    public partial class Main : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// One control per schedule program. Index i shows Nummer i + 1 and maps to
        /// Parameters.Config.ScheduleProg[i] in ControlsToStruct.
        /// </summary>
        private KlokProgramma[] KP = new KlokProgramma[20];
        /// <summary>
        /// Strings from the "Velnelor.Language.Other" resources. GetString uses the thread's
        /// CurrentUICulture, so the texts follow the culture the constructor sets.
        /// </summary>
        private ResourceManager resources = new ResourceManager("Velnelor.Language.Other", Assembly.GetExecutingAssembly());
        public Main()
        {
            // On first run no language is stored yet, so one is taken from the first part of the
            // OS UI culture. For example "nl-BE" gives "nl", and an unsupported "fr-FR" falls back
            // to "en". Saving it means later starts skip this block.
            if (Settings.Default.Language == "")
            {
                Console.WriteLine(Thread.CurrentThread.CurrentUICulture.ToString());
                String[] split = Thread.CurrentThread.CurrentUICulture.ToString().Split('-');
                switch (split[0])
                {
                    case "en": Settings.Default.Language = "en"; break;
                    case "nl": Settings.Default.Language = "nl"; break;
                    case "de": Settings.Default.Language = "de"; break;
                    default: Settings.Default.Language = "en"; break;
                }
                
                Settings.Default.Save();
            }

            // Both cultures are set before InitializeComponent, so the designer code and every
            // later resource lookup run under the chosen language. An unknown stored value falls
            // back to English.
            switch (Settings.Default.Language)
            {
                case "en": Thread.CurrentThread.CurrentCulture = new CultureInfo("en"); Thread.CurrentThread.CurrentUICulture = new CultureInfo("en"); break;
                case "nl": Thread.CurrentThread.CurrentCulture = new CultureInfo("nl"); Thread.CurrentThread.CurrentUICulture = new CultureInfo("nl"); break;
                case "de": Thread.CurrentThread.CurrentCulture = new CultureInfo("de"); Thread.CurrentThread.CurrentUICulture = new CultureInfo("de"); break;
                default: Thread.CurrentThread.CurrentCulture = new CultureInfo("en"); Thread.CurrentThread.CurrentUICulture = new CultureInfo("en"); break;
            }
            
            InitializeComponent();
            // The value is assigned before the handler is attached, so this first assignment
            // cannot raise the restart prompt.
            imageComboBoxEdit1.EditValue = Settings.Default.Language;
            imageComboBoxEdit1.SelectedIndexChanged += imageComboBoxEdit1_SelectedIndexChanged;
            Device = new BE_Device(this, "{e38f89fb-911d-4821-9f22-e76a460aa477}", 1000);
            Device.Arrival += Device_Arrival;
            Device.Removal += Device_Removal;
            // Called by hand so the form starts in the disconnected state (buttons and tabs off,
            // timer stopped) until Arrival fires.
            Device_Removal(Device);

            // Maak de nodige klokprogramma's aan
            int index = 0;
            xtraScrollableControl1.Controls.Clear();
            for (int y = 0; y < 7; y++)
            {
                for (int x = 0; x < 3; x++)
                {
                    KP[index] = new KlokProgramma();
                    KP[index].Nummer = index + 1;
                    KP[index].Location = new System.Drawing.Point(x * 201 + 10, y * 210 + 3);
                    xtraScrollableControl1.Controls.Add(this.KP[index]);
                    index++;
                    if (index >= KP.Length) break;
                }
            }
        }

        void imageComboBoxEdit1_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            DevExpress.XtraEditors.ImageComboBoxEdit iv = (DevExpress.XtraEditors.ImageComboBoxEdit)sender;
            if (Settings.Default.Language != iv.EditValue.ToString())
            {
                if (DevExpress.XtraEditors.XtraMessageBox.Show(resources.GetString("Main_Restart_Taal"), "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    Settings.Default.Language = iv.EditValue.ToString();
                    Settings.Default.Save();
                    do { } while (Settings.Default.IsSynchronized == false);
                    Application.Exit();
                }
                // After a Yes this also runs, because Application.Exit returns. Since the setting
                // already equals the new value, it changes nothing.
                iv.EditValue = Settings.Default.Language;
            }
        }

        /// <summary>
        /// In bootloader mode only simpleButton2 stays usable and the title shows the bootloader
        /// version. In normal mode all controls are enabled, polling starts, and ParametersRWRead
        /// asks the next tick to load the configuration.
        /// </summary>
        void Device_Arrival(object sender, BE_SystemType.Information Information)
        {
            if (Information.Mode == BE_SystemType.RunningMode.Bootloader)
            {
                Text = String.Format(resources.GetString("Main_Verbonden_bootloader"), Information.Bootloader.Major, Information.Bootloader.Minor);
                simpleButton1.Enabled = false;
                simpleButton2.Enabled = true;
                simpleButton3.Enabled = false;
                simpleButton4.Enabled = false;
                simpleButton5.Enabled = false;
                simpleButton7.Enabled = false;
                simpleButton8.Enabled = false;
                xtraTabControl1.Enabled = false;
            }
            else
            {
                Text = String.Format(resources.GetString("Main_Verbonden"), Information.Firmware.Major, Information.Firmware.Minor);
                xtraTabControl1.Enabled = true;
                simpleButton1.Enabled = true;
                simpleButton2.Enabled = true;
                simpleButton3.Enabled = true;
                simpleButton4.Enabled = true;
                simpleButton5.Enabled = true;
                simpleButton7.Enabled = true;
                simpleButton8.Enabled = true;
                RO_Timer.Enabled = true;
                ParametersRWRead = true;
            }

            // Runs in both modes, so Parameters is bound to endpoint 2 of the device before any
            // timer tick reads through it.
            Parameters.Init(Device.Endpoints[2]);
        }

        /// <summary>
        /// Also called once from the constructor with the device as sender. Stopping RO_Timer here
        /// ends the polling until the next Arrival.
        /// </summary>
        void Device_Removal(object sender)
        {
            simpleButton1.Enabled = false;
            simpleButton2.Enabled = false;
            simpleButton3.Enabled = false;
            simpleButton4.Enabled = false;
            simpleButton5.Enabled = false;
            simpleButton7.Enabled = false;
            simpleButton8.Enabled = false;
            xtraTabControl1.Enabled = false;
            Text = resources.GetString("Main_NietVerbonden");
            RO_Timer.Enabled = false;
            pictureEdit1.Refresh();
        }

        /// <summary>
        /// Shows the diagnostic dialog modally. DiagActief is true only while ShowDialog has not
        /// returned, and during that time RO_Timer_Tick refreshes it with Diag.RenewData. The first
        /// RenewData fills the dialog before it is shown.
        /// </summary>
        private void simpleButton3_Click(object sender, EventArgs e)
        {

            Diag = new Diagnostic();
            Diag.Device = this.Device;
            Diag.RenewData();
            DiagActief = true;
            Diag.ShowDialog();
            DiagActief = false;
            Diag.Dispose();
        }

        /// <summary>
        /// A tick while disconnected does nothing. Otherwise the live state is read on every tick,
        /// and the configuration only while ParametersRWRead is set.
        /// </summary>
        private void RO_Timer_Tick(object sender, EventArgs e)
        {
            if (!Device.IsConnected)
            {

                return;
            }
      
            // EERSTE DATA AANVRAGEN
            try
            {
                // If Read throws, the rest of this block is skipped. The next tick simply tries
                // again.
                Parameters.State = Parameters.USBParametersState.Read();
               

                pictureEdit1.Refresh();
                // Day, month and hour are shown without padding, while minute and second always
                // have two digits. For example, minute 7 prints as "07".
                labelControl127.Text = "" + Parameters.State.DateTime.Day + "-" + Parameters.State.DateTime.Month + "-" + Parameters.State.DateTime.Year + " " + Parameters.State.DateTime.Hour + ":" +
                    Parameters.State.DateTime.Minute.ToString("00") + ":" + Parameters.State.DateTime.Second.ToString("00");
                if (DiagActief) Diag.RenewData();
            }
            catch
            {
               
            }
          
            // ParametersRWRead is cleared only after both the read and StructToControls succeed.
            // If either throws, the flag stays true and the next tick repeats the load.
            if (!ParametersRWRead) return;
            try
            {
                Parameters.Config = Parameters.USBParametersConfig.Read();
                ParametersRWRead = false;
                StructToControls();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies every editor on the form into Parameters.Config; it does not send anything to the
        /// device. Convert.ToByte turns toggle states into 1 or 0. It rounds numeric values and
        /// throws OverflowException outside 0–255, and ToSByte does the same outside -128–127. So
        /// any out-of-range editor stops the copy part way through.
        /// </summary>
        private void ControlsToStruct()
        {
            Parameters.Config.DateTime.TimeZone = Convert.ToSByte(spinEdit3.Value);
            Parameters.Config.DateTime.AutoDayLightSaving = Convert.ToByte(toggleSwitch1.IsOn);
            Parameters.Config.OutputSelect.Output1 = Convert.ToByte(comboBoxEdit3.SelectedIndex);
            Parameters.Config.OutputSelect.Output2 = Convert.ToByte(comboBoxEdit4.SelectedIndex);
            Parameters.Config.Modbus.Baudrate = Convert.ToByte(comboBoxEdit1.SelectedIndex);
            Parameters.Config.Modbus.Parity = Convert.ToByte(comboBoxEdit2.SelectedIndex);
            Parameters.Config.Modbus.Stopbit = Convert.ToByte(spinEdit1.Value);
            Parameters.Config.Modbus.SlaveID = Convert.ToByte(spinEdit2.Value);

            Parameters.Config.TemperatuurSensoren.T1_Actief = Convert.ToByte(toggleSwitch10.IsOn);
            Parameters.Config.TemperatuurSensoren.T2_Actief = Convert.ToByte(toggleSwitch11.IsOn);
            Parameters.Config.TemperatuurSensoren.T3_Actief = Convert.ToByte(toggleSwitch12.IsOn);
            Parameters.Config.TemperatuurSensoren.T4_Actief = Convert.ToByte(toggleSwitch13.IsOn);
            Parameters.Config.TemperatuurSensoren.T5_Actief = Convert.ToByte(toggleSwitch14.IsOn);

            Parameters.Config.Image_View_Mode = Convert.ToByte(toggleSwitch15.IsOn);
            // The left-hand picture is chosen only for firmware 1.2 or newer with Image_View_Mode
            // 1. For example, firmware 1.1 always shows Image4, whatever the toggle says. This
            // also updates the picture on screen while copying.
            if (Device.System.Information.Firmware >= new Version(1, 2))
            {
                if (Parameters.Config.Image_View_Mode == 1)
                    pictureEdit1.Image = global::Velnelor.Properties.Resources.Image4_Left;
                else
                    pictureEdit1.Image = global::Velnelor.Properties.Resources.Image4;
            }
            else
            {
                pictureEdit1.Image = global::Velnelor.Properties.Resources.Image4;
            }

            Parameters.Config.CO2_RV.Mode = Convert.ToByte(radioGroup1.SelectedIndex);
            Parameters.Config.CO2_RV.Co2_MaxPPM = Convert.ToUInt16(spinEdit7.Value);
            Parameters.Config.CO2_RV.Co2_Set = Convert.ToUInt16(spinEdit8.Value);
            Parameters.Config.CO2_RV.Co2_P = Convert.ToByte(spinEdit9.Value);
            Parameters.Config.CO2_RV.Co2_I = Convert.ToByte(spinEdit10.Value);
            Parameters.Config.CO2_RV.RV_Set = Convert.ToByte(spinEdit13.Value);
            Parameters.Config.CO2_RV.RV_P = Convert.ToByte(spinEdit12.Value);
            Parameters.Config.CO2_RV.RV_I = Convert.ToByte(spinEdit11.Value);

            Parameters.Config.CO2_RV.Extern_min = Convert.ToByte(spinEdit64.Value);
            Parameters.Config.CO2_RV.Extern_max = Convert.ToByte(spinEdit63.Value);

            Parameters.Config.Schedule.Mode = Convert.ToByte(toggleSwitch7.IsOn);
          
            // ScheduleProg must hold at least KP.Length (20) entries, or this loop throws
            // IndexOutOfRangeException.
            for (int i = 0; i < KP.Length; i++)
            {
                Parameters.Config.ScheduleProg[i].Mode = Convert.ToByte(KP[i].Actief);
                Parameters.Config.ScheduleProg[i].Days = KP[i].Dagen;
                Parameters.Config.ScheduleProg[i].Start_Hours = KP[i].Start_Hour;
                Parameters.Config.ScheduleProg[i].Start_Minute = KP[i].Start_Minute;
                Parameters.Config.ScheduleProg[i].Stop_Hours = KP[i].Stop_Hour;
                Parameters.Config.ScheduleProg[i].Stop_Minute = KP[i].Stop_Minute;
                Parameters.Config.ScheduleProg[i].Ventilation_AV = KP[i].Ventilation_AV;
                Parameters.Config.ScheduleProg[i].Ventilation_TV = KP[i].Ventilation_TV;
            }
            Parameters.Config.Externe_Brand.Mode = Convert.ToByte(toggleSwitch2.IsOn);
            Parameters.Config.Externe_Brand.InputSelect = Convert.ToByte(comboBoxEdit5.SelectedIndex);
            Parameters.Config.Externe_Brand.Ventilation_AV = Convert.ToByte(spinEdit14.Value);
            Parameters.Config.Externe_Brand.Ventilation_TV = Convert.ToByte(spinEdit15.Value);
            Parameters.Config.Externe_Brand.Bypass = Convert.ToByte(spinEdit16.Value);

            Parameters.Config.Interne_Brand.T2_Trigger = Convert.ToByte(spinEdit17.Value);
            Parameters.Config.Interne_Brand.T4_Trigger = Convert.ToByte(spinEdit18.Value);

            Parameters.Config.Douche.Mode = Convert.ToByte(toggleSwitch3.IsOn);
            Parameters.Config.Douche.InputSelect = Convert.ToByte(comboBoxEdit6.SelectedIndex);
            Parameters.Config.Douche_Ventilation_AV = Convert.ToByte(spinEdit19.Value);
            Parameters.Config.Douche_Ventilation_TV = Convert.ToByte(spinEdit58.Value);
            Parameters.Config.Douche.Nadraaien = Convert.ToByte(spinEdit20.Value);

            Parameters.Config.Openhaard.Mode = Convert.ToByte(toggleSwitch4.IsOn);
            Parameters.Config.Openhaard.InputSelect = Convert.ToByte(comboBoxEdit7.SelectedIndex);
            Parameters.Config.Openhaard.Ventilation_AV = Convert.ToByte(spinEdit22.Value);
            Parameters.Config.Openhaard.Ventilation_TV = Convert.ToByte(spinEdit21.Value);

            Parameters.Config.Afzuigkap.Mode = Convert.ToByte(toggleSwitch5.IsOn);
            Parameters.Config.Afzuigkap.InputSelect = Convert.ToByte(comboBoxEdit8.SelectedIndex);
            Parameters.Config.Afzuigkap.Ventilation_AV = Convert.ToByte(spinEdit24.Value);
            Parameters.Config.Afzuigkap.Ventilation_TV = Convert.ToByte(spinEdit23.Value);

            // The combo index is shifted so that index 5 stores 0. Index 0 stores -5 and index 10
            // stores +5.
            Parameters.Config.Compensatie.ZomerMode = Convert.ToSByte(comboBoxEdit9.SelectedIndex - 5);
            Parameters.Config.Compensatie.WinterMode = Convert.ToSByte(comboBoxEdit10.SelectedIndex - 5);


            Parameters.Config.Compensatie.ZomerStart = Convert.ToSingle(spinEdit32.Value);
            Parameters.Config.Compensatie.ZomerStop = Convert.ToSingle(spinEdit33.Value);

            Parameters.Config.Compensatie.WinterStart = Convert.ToSingle(spinEdit35.Value);
            Parameters.Config.Compensatie.WinterStop = Convert.ToSingle(spinEdit34.Value);

            Parameters.Config.Ijsbeveiliging.Mode = Convert.ToByte(comboBoxEdit11.SelectedIndex);
            Parameters.Config.Ijsbeveiliging.Start = Convert.ToSingle(spinEdit44.Value);
            Parameters.Config.Ijsbeveiliging.Stop = Convert.ToSingle(spinEdit45.Value);

            Parameters.Config.Verwarmer.Mode = Convert.ToByte(radioGroup2.SelectedIndex);
            Parameters.Config.Verwarmer.Voor_P = Convert.ToByte(spinEdit37.Value);
            Parameters.Config.Verwarmer.Voor_I = Convert.ToByte(spinEdit36.Value);
            Parameters.Config.Verwarmer.Voor_Setpoint = Convert.ToSingle(spinEdit40.Value);
            Parameters.Config.Verwarmer.Na_P = Convert.ToByte(spinEdit39.Value);
            Parameters.Config.Verwarmer.Na_I = Convert.ToByte(spinEdit38.Value);
            Parameters.Config.Verwarmer.Nadraaien = Convert.ToByte(spinEdit67.Value);

            Parameters.Config.EWT.Mode = Convert.ToByte(toggleSwitch6.IsOn);
            Parameters.Config.EWT.Min = Convert.ToSingle(spinEdit25.Value);
            Parameters.Config.EWT.Max = Convert.ToSingle(spinEdit26.Value);

            Parameters.Config.Temperatuur.SetPoint = Convert.ToSingle(spinEdit41.Value);

            Parameters.Config.Bypass.P = Convert.ToByte(spinEdit43.Value);
            Parameters.Config.Bypass.I = Convert.ToByte(spinEdit42.Value);
            Parameters.Config.Waterbattery.Mode = Convert.ToByte(toggleSwitch9.IsOn);
            Parameters.Config.Waterbattery.Start = Convert.ToByte(spinEdit28.Value);
            Parameters.Config.Waterbattery.Vorst_Protection = Convert.ToByte(spinEdit29.Value);
            Parameters.Config.Waterbattery.Vorst_Alarm = Convert.ToByte(spinEdit30.Value);
            Parameters.Config.Waterbattery.Vorst_P = Convert.ToByte(spinEdit31.Value);
            Parameters.Config.Ventilatie.Basis_AV = Convert.ToByte(spinEdit46.Value);
            Parameters.Config.Ventilatie.Basis_TV = Convert.ToByte(spinEdit59.Value);
            Parameters.Config.Ventilatie.AV_Delay = Convert.ToByte(spinEdit47.Value);
            Parameters.Config.Ventilatie.TV_Delay = Convert.ToByte(spinEdit48.Value);
            Parameters.Config.Ventilatie.Min_AV = Convert.ToSingle(spinEdit49.Value);
            Parameters.Config.Ventilatie.Max_AV = Convert.ToSingle(spinEdit50.Value);

            Parameters.Config.Ventilatie2.Min_TV = Convert.ToSingle(spinEdit65.Value);
            Parameters.Config.Ventilatie2.Max_TV = Convert.ToSingle(spinEdit66.Value);
            Parameters.Config.Filter.Days = Convert.ToUInt32(spinEdit27.Value);

            Parameters.Config.P123_AV.Stand_1 = Convert.ToByte(spinEdit4.Value);
            Parameters.Config.P123_AV.Stand_2 = Convert.ToByte(spinEdit5.Value);
            Parameters.Config.P123_AV.Stand_3 = Convert.ToByte(spinEdit6.Value);

            Parameters.Config.P123_TV.Stand_1 = Convert.ToByte(spinEdit60.Value);
            Parameters.Config.P123_TV.Stand_2 = Convert.ToByte(spinEdit61.Value);
            Parameters.Config.P123_TV.Stand_3 = Convert.ToByte(spinEdit62.Value);

            Parameters.Config.Vrijekoeling.Mode = Convert.ToByte(toggleSwitch8.IsOn);
            Parameters.Config.Vrijekoeling.TStart = Convert.ToSingle(spinEdit57.Value);
            Parameters.Config.Vrijekoeling.TStop = Convert.ToSingle(spinEdit56.Value);
            Parameters.Config.Vrijekoeling.TMin = Convert.ToSingle(spinEdit55.Value);
            Parameters.Config.Vrijekoeling.Start_Hours = Convert.ToByte(spinEdit54.Value);
            Parameters.Config.Vrijekoeling.Start_Minute = Convert.ToByte(spinEdit53.Value);
            Parameters.Config.Vrijekoeling.Stop_Hours = Convert.ToByte(spinEdit52.Value);
            Parameters.Config.Vrijekoeling.Stop_Minute = Convert.ToByte(spinEdit51.Value);
        }

    }
}
