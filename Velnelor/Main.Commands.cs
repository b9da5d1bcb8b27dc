/*
 * Moves the shared Parameters.Config structure between the form's controls, the connected device
 * and configuration files, and draws live readings over the system picture. StructToControls fills
 * the controls from Config. The save handlers call ControlsToStruct first, so edits reach Config
 * only through that call. Loading a file replaces Config and then refreshes the controls. Both
 * StructToControls and the paint handler show, hide or place parts by the connected firmware
 * version and the view mode, so changes to those tests must be kept in step.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using System.Drawing;

namespace Velnelor
{
    public partial class Main : XtraForm
    {
        /// <summary>
        /// Copies each shown setting from Parameters.Config into its control and reads nothing
        /// back, so it must run after Config changes for the form to show it. Groups tied to newer
        /// firmware are hidden on older devices, and their controls keep whatever values they held
        /// before.
        /// </summary>
        private void StructToControls()
        {
            spinEdit3.Value = Parameters.Config.DateTime.TimeZone;
            toggleSwitch1.IsOn = Convert.ToBoolean(Parameters.Config.DateTime.AutoDayLightSaving);

            comboBoxEdit3.SelectedIndex = Parameters.Config.OutputSelect.Output1;
            comboBoxEdit4.SelectedIndex = Parameters.Config.OutputSelect.Output2;

            comboBoxEdit1.SelectedIndex = Parameters.Config.Modbus.Baudrate;
            comboBoxEdit2.SelectedIndex = Parameters.Config.Modbus.Parity;
            spinEdit1.Value = Parameters.Config.Modbus.Stopbit;
            spinEdit2.Value = Parameters.Config.Modbus.SlaveID;



            // Temperature sensor enables exist only from firmware 1.2; anything older hides the
            // whole group.
            if (Device.System.Information.Firmware >= new Version(1, 2))
            {
                groupControl24.Visible = true;
                toggleSwitch10.IsOn = Convert.ToBoolean(Parameters.Config.TemperatuurSensoren.T1_Actief);
                toggleSwitch11.IsOn = Convert.ToBoolean(Parameters.Config.TemperatuurSensoren.T2_Actief);
                toggleSwitch12.IsOn = Convert.ToBoolean(Parameters.Config.TemperatuurSensoren.T3_Actief);
                toggleSwitch13.IsOn = Convert.ToBoolean(Parameters.Config.TemperatuurSensoren.T4_Actief);
                toggleSwitch14.IsOn = Convert.ToBoolean(Parameters.Config.TemperatuurSensoren.T5_Actief);
            }
            else
            {
                groupControl24.Visible = false;
            }

            if (Device.System.Information.Firmware >= new Version(1, 2))
            {
                groupControl23.Visible = true;
                toggleSwitch15.IsOn = Convert.ToBoolean(Parameters.Config.Image_View_Mode);
                // View mode 1 picks the mirrored picture; pictureEdit1_Paint uses the same test to
                // place its labels, so the two must change together.
                if(Parameters.Config.Image_View_Mode == 1)
                {
                    pictureEdit1.Image = Properties.Resources.Image4_Left;
                }
                else
                {
                    pictureEdit1.Image = Properties.Resources.Image4;
                }
            }
            else
            {
                pictureEdit1.Image = Properties.Resources.Image4;
                groupControl23.Visible = false;
            }

            // The radio index is the CO2/RV mode itself; the paint handler reads the same value,
            // showing a CO2 reading for 1 and an RV reading for 2.
            radioGroup1.SelectedIndex = Parameters.Config.CO2_RV.Mode;
            spinEdit7.Value = Parameters.Config.CO2_RV.Co2_MaxPPM;
            spinEdit8.Value = Parameters.Config.CO2_RV.Co2_Set;
            spinEdit9.Value = Parameters.Config.CO2_RV.Co2_P;
            spinEdit10.Value = Parameters.Config.CO2_RV.Co2_I;

            spinEdit13.Value = Parameters.Config.CO2_RV.RV_Set;
            spinEdit12.Value = Parameters.Config.CO2_RV.RV_P;
            spinEdit11.Value = Parameters.Config.CO2_RV.RV_I;

            spinEdit64.Value = Parameters.Config.CO2_RV.Extern_min;
            spinEdit63.Value = Parameters.Config.CO2_RV.Extern_max;


            toggleSwitch7.IsOn = Convert.ToBoolean(Parameters.Config.Schedule.Mode);
            // One schedule editor per program slot; Config.ScheduleProg needs at least KP.Length
            // entries or the indexing throws.
            for (int i = 0; i < KP.Length; i++)
            {
                KP[i].Actief = Convert.ToBoolean(Parameters.Config.ScheduleProg[i].Mode);
                KP[i].Dagen = Parameters.Config.ScheduleProg[i].Days;
                KP[i].Start_Hour = Parameters.Config.ScheduleProg[i].Start_Hours;
                KP[i].Start_Minute = Parameters.Config.ScheduleProg[i].Start_Minute;
                KP[i].Stop_Hour = Parameters.Config.ScheduleProg[i].Stop_Hours;
                KP[i].Stop_Minute = Parameters.Config.ScheduleProg[i].Stop_Minute;
                KP[i].Ventilation_AV = Parameters.Config.ScheduleProg[i].Ventilation_AV;
                KP[i].Ventilation_TV = Parameters.Config.ScheduleProg[i].Ventilation_TV;
            }


            toggleSwitch2.IsOn = Convert.ToBoolean(Parameters.Config.Externe_Brand.Mode);
            comboBoxEdit5.SelectedIndex = Parameters.Config.Externe_Brand.InputSelect;
            spinEdit14.Value = Parameters.Config.Externe_Brand.Ventilation_AV;
            spinEdit15.Value = Parameters.Config.Externe_Brand.Ventilation_TV;
            spinEdit16.Value = Parameters.Config.Externe_Brand.Bypass;
            spinEdit17.Value = Parameters.Config.Interne_Brand.T2_Trigger;
            spinEdit18.Value = Parameters.Config.Interne_Brand.T4_Trigger;



            toggleSwitch3.IsOn = Convert.ToBoolean(Parameters.Config.Douche.Mode);
            comboBoxEdit6.SelectedIndex = Parameters.Config.Douche.InputSelect;
            // The shower ventilation rates come from top-level Config fields, not from the Douche
            // group that holds its mode and input.
            spinEdit19.Value = Parameters.Config.Douche_Ventilation_AV;
            spinEdit58.Value = Parameters.Config.Douche_Ventilation_TV;
            spinEdit20.Value = Parameters.Config.Douche.Nadraaien;

            toggleSwitch4.IsOn = Convert.ToBoolean(Parameters.Config.Openhaard.Mode);
            comboBoxEdit7.SelectedIndex = Parameters.Config.Openhaard.InputSelect;
            spinEdit22.Value = Parameters.Config.Openhaard.Ventilation_AV;
            spinEdit21.Value = Parameters.Config.Openhaard.Ventilation_TV;

            toggleSwitch5.IsOn = Convert.ToBoolean(Parameters.Config.Afzuigkap.Mode);
            comboBoxEdit8.SelectedIndex = Parameters.Config.Afzuigkap.InputSelect;
            spinEdit24.Value = Parameters.Config.Afzuigkap.Ventilation_AV;
            spinEdit23.Value = Parameters.Config.Afzuigkap.Ventilation_TV;



            // The list is offset by five from the stored mode: a stored -5 selects index 0, a
            // stored 0 index 5, and a stored 5 index 10.
            comboBoxEdit9.SelectedIndex = Parameters.Config.Compensatie.ZomerMode + 5;
            comboBoxEdit10.SelectedIndex = Parameters.Config.Compensatie.WinterMode + 5;
            spinEdit32.Value = Convert.ToDecimal(Parameters.Config.Compensatie.ZomerStart);
            spinEdit33.Value = Convert.ToDecimal(Parameters.Config.Compensatie.ZomerStop);
            spinEdit35.Value = Convert.ToDecimal(Parameters.Config.Compensatie.WinterStart);
            spinEdit34.Value = Convert.ToDecimal(Parameters.Config.Compensatie.WinterStop);

            comboBoxEdit11.SelectedIndex = Parameters.Config.Ijsbeveiliging.Mode;
            spinEdit44.Value = Convert.ToDecimal(Parameters.Config.Ijsbeveiliging.Start);
            spinEdit45.Value = Convert.ToDecimal(Parameters.Config.Ijsbeveiliging.Stop);

            radioGroup2.SelectedIndex = Parameters.Config.Verwarmer.Mode;
            spinEdit37.Value = Parameters.Config.Verwarmer.Voor_P;
            spinEdit36.Value = Parameters.Config.Verwarmer.Voor_I;
            spinEdit40.Value = Convert.ToDecimal(Parameters.Config.Verwarmer.Voor_Setpoint);
            spinEdit39.Value = Parameters.Config.Verwarmer.Na_P;
            spinEdit38.Value = Parameters.Config.Verwarmer.Na_I;
            spinEdit67.Value = Parameters.Config.Verwarmer.Nadraaien;

            toggleSwitch6.IsOn = Convert.ToBoolean(Parameters.Config.EWT.Mode);
            spinEdit25.Value = Convert.ToDecimal(Parameters.Config.EWT.Min);
            spinEdit26.Value = Convert.ToDecimal(Parameters.Config.EWT.Max);



            spinEdit41.Value = Convert.ToDecimal(Parameters.Config.Temperatuur.SetPoint);
            spinEdit43.Value = Parameters.Config.Bypass.P;
            spinEdit42.Value = Parameters.Config.Bypass.I;



            // Water battery settings need firmware 1.1, one step below the 1.2 gate used for
            // sensors and view mode.
            if (Device.System.Information.Firmware >= new Version(1, 1))
            {
                groupControl22.Visible = true;
                toggleSwitch9.IsOn = Convert.ToBoolean(Parameters.Config.Waterbattery.Mode);
                spinEdit28.Value = Convert.ToDecimal(Parameters.Config.Waterbattery.Start);
                spinEdit29.Value = Convert.ToDecimal(Parameters.Config.Waterbattery.Vorst_Protection);
                spinEdit30.Value = Convert.ToDecimal(Parameters.Config.Waterbattery.Vorst_Alarm);
                spinEdit31.Value = Convert.ToDecimal(Parameters.Config.Waterbattery.Vorst_P);
            }
            else
            {
                groupControl22.Visible = false;
            }

            spinEdit46.Value = Parameters.Config.Ventilatie.Basis_AV;
            spinEdit59.Value = Parameters.Config.Ventilatie.Basis_TV;
            spinEdit47.Value = Parameters.Config.Ventilatie.AV_Delay;
            spinEdit48.Value = Parameters.Config.Ventilatie.TV_Delay;
            spinEdit49.Value = Convert.ToDecimal(Parameters.Config.Ventilatie.Min_AV);
            spinEdit50.Value = Convert.ToDecimal(Parameters.Config.Ventilatie.Max_AV);
            spinEdit65.Value = Convert.ToDecimal(Parameters.Config.Ventilatie2.Min_TV);
            spinEdit66.Value = Convert.ToDecimal(Parameters.Config.Ventilatie2.Max_TV);


            


            spinEdit27.Value = Parameters.Config.Filter.Days;

            spinEdit4.Value = Parameters.Config.P123_AV.Stand_1;
            spinEdit5.Value = Parameters.Config.P123_AV.Stand_2;
            spinEdit6.Value = Parameters.Config.P123_AV.Stand_3;

            spinEdit60.Value = Parameters.Config.P123_TV.Stand_1;
            spinEdit61.Value = Parameters.Config.P123_TV.Stand_2;
            spinEdit62.Value = Parameters.Config.P123_TV.Stand_3;



            toggleSwitch8.IsOn = Convert.ToBoolean(Parameters.Config.Vrijekoeling.Mode);
            spinEdit57.Value = Convert.ToDecimal(Parameters.Config.Vrijekoeling.TStart);
            spinEdit56.Value = Convert.ToDecimal(Parameters.Config.Vrijekoeling.TStop);
            spinEdit55.Value = Convert.ToDecimal(Parameters.Config.Vrijekoeling.TMin);

            spinEdit54.Value = Parameters.Config.Vrijekoeling.Start_Hours;
            spinEdit53.Value = Parameters.Config.Vrijekoeling.Start_Minute;
            spinEdit52.Value = Parameters.Config.Vrijekoeling.Stop_Hours;
            spinEdit51.Value = Parameters.Config.Vrijekoeling.Stop_Minute;
        }
        /// <summary>
        /// Saves the form's settings on the device in three steps: controls into Config, Config
        /// written to the device, then the device told to store it. An exception in any step shows
        /// a single save error.
        /// </summary>
        private void simpleButton1_Click(object sender, EventArgs e)
        {
            try
            {
                ControlsToStruct();
                Parameters.USBParametersConfig.Write(Parameters.Config);
                Parameters.USBParametersConfig.Save();
            }
            catch
            {
                XtraMessageBox.Show(resources.GetString("Main_Save_Error"), "", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Runs on both the success and the error path, reading the controls into Config once
            // more.
            ControlsToStruct();
        }
        /// <summary>
        /// Runs a write/read exchange on Endpoints[2] with the argument 5. Only a failure is
        /// reported, with the filter-reset error; nothing on the form changes on success.
        /// </summary>
        private void simpleButton4_Click(object sender, EventArgs e)
        {
            try
            {
                Device.Endpoints[2].CompleteWriteReadProcess(5);
            }
            catch
            {
                XtraMessageBox.Show(resources.GetString("Main_Reset_Filter_Error"), "Reset mislukt", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Draws live readings over the picture. In the mirrored view, T1 and T2 sit at x 225, and
        /// T3, T4 and the two air flows sit at x 450. In the normal view the two columns swap. Rows
        /// 10 and 25 form the top pair and 290 and 305 the bottom pair.
        /// </summary>
        private void pictureEdit1_Paint(object sender, PaintEventArgs e)
        {
            // Nothing is drawn over the picture while no device is connected.
            if (!Device.IsConnected) return;
            bool Small;

            if (Device.System.Information.Firmware >= new Version(1, 2))
            {
                if (Parameters.Config.Image_View_Mode == 1)
                {
                    Small = true;
                }
                else
                {
                    Small = false;
                }
            }
            else
            {
                Small = false;
            }



            Font drawFont = new Font("Tahoma", 10, FontStyle.Bold);
            SolidBrush drawBrush = new SolidBrush(Color.Black);
            Point point;

            if(Small == true)
            {
                point = new Point(225, 290);
            }else
            {
                point = new Point(450, 290);
            }
            
            // A sensor whose Present flag is not 1 shows "--" instead of a number; readings print
            // with one decimal, e.g. 21.47 as 21.5.
            if (Parameters.State.Hardware.T1_Present == 1)
            {
                e.Graphics.DrawString(String.Format("T1: {0:0.0}", Parameters.State.Hardware.T1), drawFont, drawBrush, point);
            }
            else
            {
                e.Graphics.DrawString(String.Format("T1: --"), drawFont, drawBrush, point);
            }

            if (Small == true)
            {
                point = new Point(225, 10);
            }
            else
            {
                point = new Point(450, 10);
            }

            if (Parameters.State.Hardware.T2_Present == 1)
            {
                e.Graphics.DrawString(String.Format("T2: {0:0.0}", Parameters.State.Hardware.T2), drawFont, drawBrush, point);
            }
            else
            {
                e.Graphics.DrawString(String.Format("T2: --"), drawFont, drawBrush, point);
            }

            if (Small == true)
            {
                point = new Point(450, 290);
            }
            else
            {
                point = new Point(225, 290);
            }

            if (Parameters.State.Hardware.T3_Present == 1)
            {
                e.Graphics.DrawString(String.Format("T3: {0:0.0}", Parameters.State.Hardware.T3), drawFont, drawBrush, point);
            }
            else
            {
                e.Graphics.DrawString(String.Format("T3: --"), drawFont, drawBrush, point);
            }

            if (Small == true)
            {
                point = new Point(450, 10);
            }
            else
            {
                point = new Point(225, 10);
            }

            if (Parameters.State.Hardware.T4_Present == 1)
            {
                e.Graphics.DrawString(String.Format("T4: {0:0.0}", Parameters.State.Hardware.T4), drawFont, drawBrush, point);
            }
            else
            {
                e.Graphics.DrawString(String.Format("T4: --"), drawFont, drawBrush, point);
            }
            //Toevoer
            if (Small == true)
            {
                point = new Point(450, 25);
            }
            else
            {
                point = new Point(225, 25);
            }
            // The resource strings serve as format patterns, with the flow value passed as the
            // first argument.
            e.Graphics.DrawString(String.Format(resources.GetString("Main_TV"), Parameters.State.Ventilatie.TV), drawFont, drawBrush, point);
            //Afvoer
            if (Small == true)
            {
                point = new Point(450, 305);
            }
            else
            {
                point = new Point(225, 305);
            }
            e.Graphics.DrawString(String.Format(resources.GetString("Main_AV"), Parameters.State.Ventilatie.AV), drawFont, drawBrush, point);
            //Co2
            point = new Point(10, 150);

            // Any mode other than 1 or 2 leaves this spot empty.
            if (Parameters.Config.CO2_RV.Mode == 1)
            {

                e.Graphics.DrawString(String.Format(resources.GetString("Main_Co2"), Parameters.State.CO2_RV.CO2_Value), drawFont, drawBrush, point);

            }
            else if (Parameters.Config.CO2_RV.Mode == 2)
            {
                e.Graphics.DrawString(String.Format(resources.GetString("Main_Rv"), Parameters.State.CO2_RV.RV_Value), drawFont, drawBrush, point);
            }


            point = new Point(325, 165);
            e.Graphics.DrawString(String.Format(resources.GetString("Main_Bypass"), Parameters.State.Hardware.Bypass), drawFont, drawBrush, point);


            point = new Point(490, 150);
            // Alarm code 0 draws nothing; any positive code is shown.
            if (Parameters.State.Alarm > 0) e.Graphics.DrawString(String.Format(resources.GetString("Main_Alarmcode"), Parameters.State.Alarm), drawFont, drawBrush, point);


            point = new Point(490, 170);
            // The heater value appears only for heater mode 1 or above. The EWT text below appears
            // only when EWT is enabled, as active or inactive.
            if (Parameters.Config.Verwarmer.Mode >= 1) e.Graphics.DrawString(String.Format(resources.GetString("Main_Verwarmer"), Parameters.State.Verwarmer.Verwarmer), drawFont, drawBrush, point);

            point = new Point(10, 170);
            if (Parameters.Config.EWT.Mode == 1)
            {
                if (Parameters.State.EWT.Actief == 1)
                {
                    e.Graphics.DrawString(resources.GetString("Main_EWT_Actief"), drawFont, drawBrush, point);
                }
                else
                {
                    e.Graphics.DrawString(resources.GetString("Main_EWT_Inactief"), drawFont, drawBrush, point);
                }
            }
            // The font and brush are created on every paint, so they are released here.
            drawFont.Dispose();
            drawBrush.Dispose();
        }
        /// <summary>
        /// Closing the form runs the same removal handler as a device disconnect, for the current
        /// device.
        /// </summary>
        private void Main_FormClosing(object sender, FormClosingEventArgs e)
        {
            Device_Removal(Device);
        }
        /// <summary>
        /// Opens the alarm window modally; this form waits until it closes.
        /// </summary>
        private void simpleButton5_Click(object sender, EventArgs e)
        {
            Alarm Form = new Alarm();
            Form.ShowDialog();
        }
        /// <summary>
        /// Detaches the arrival and removal handlers and runs removal handling before the update
        /// dialog opens. Device events raised while the update runs are therefore not handled by
        /// this form.
        /// </summary>
        private void simpleButton2_Click(object sender, EventArgs e)
        {
            Device.Arrival -= new GallaRel.BE_Event.ArrivalHandler(Device_Arrival);
            Device.Removal -= new GallaRel.BE_Event.RemovalHandler(Device_Removal);
            Device_Removal(Device);

            UpdateSelector UpdateForm = new UpdateSelector();
            UpdateForm.Device = Device;
            UpdateForm.ShowDialog();

            // The handlers are reattached afterwards. Any arrival during the dialog went
            // unhandled, so a device connected now is handled here as a fresh arrival.
            Device.Arrival += new GallaRel.BE_Event.ArrivalHandler(Device_Arrival);
            Device.Removal += new GallaRel.BE_Event.RemovalHandler(Device_Removal);
            if (Device.IsConnected)
            {
                Device_Arrival(Device, Device.System.Information);
            }

        }
        private void simpleButton6_Click(object sender, EventArgs e)
        {
            try
            {
                // Sends the PC clock in UTC; the time zone and daylight-saving settings are
                // separate Config values.
                Device.System.SetDateTimeUTC(DateTime.UtcNow);
                XtraMessageBox.Show(resources.GetString("Main_Save_Date_OK"), "", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch
            {
                XtraMessageBox.Show(resources.GetString("Main_Save_Date_Error"),"", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Exports the form's settings to a .llc file.
        /// </summary>
        private void simpleButton8_Click(object sender, EventArgs e)
        {
            SaveFileDialog SaveFormFileDialog = new SaveFileDialog();
            SaveFormFileDialog.Filter = "Velnelor configuration (*.llc)|*.llc";
            try
            {
                // ControlsToStruct runs only after the user confirms, so cancelling leaves Config
                // untouched. Errors from the dialog, the conversion or the write all show the save
                // error.
                if (SaveFormFileDialog.ShowDialog() == DialogResult.OK)
                {
                    ControlsToStruct();
                    Fileparameters.Save(SaveFormFileDialog.FileName, Parameters.Config);
                }
            }
            catch
            {
                XtraMessageBox.Show(resources.GetString("Main_Save_Error"), "", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Imports a settings file into Config and the controls; this handler writes nothing to the
        /// device.
        /// </summary>
        private void simpleButton7_Click(object sender, EventArgs e)
        {
            OpenFileDialog OpenFormFileDialog = new OpenFileDialog();
            OpenFormFileDialog.Filter = "Velnelor configuration (*.llc)|*.llc";
            OpenFormFileDialog.Multiselect = false;
            try
            {
                if (OpenFormFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // Load assigns Config only after its length, CRC and version checks pass, so a
                    // rejected file leaves Config and the controls as they were.
                    Fileparameters.Load(OpenFormFileDialog.FileName, ref Parameters.Config);
                    StructToControls();
                }
            }
            catch(Exception Error)
            {
                // Shows the exception's own text, so Load's file size, CRC and version messages
                // reach the user as written.
                XtraMessageBox.Show(Error.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
