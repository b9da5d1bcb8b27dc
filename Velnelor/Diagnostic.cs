/*
 * The diagnostics dialog shows fixed captions, loaded from resources into labelControl1, beside
 * live values. RenewData builds the values as text for labelControl2, one line for each caption.
 * It reads Device.System.Information and the static Parameters.State, so Device must be set before
 * the first call. Nothing refreshes on its own; a caller has to call RenewData again to show newer
 * readings.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using GallaRel;

namespace Velnelor
{
    /// <summary>
    /// Diagnostics window: the unit's information and the live readings of the status record,
    /// one caption line (labelControl1) beside one value line (labelControl2).
    /// </summary>
    public partial class Diagnostic
    {
        public BE_Device Device;
        private LabelControl labelControl1;
        /// <summary>
        /// labelControl2 gets no resource text; only RenewData writes it, and each call replaces
        /// all of its text.
        /// </summary>
        private LabelControl labelControl2;

        public Diagnostic()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Diagnostic));
            this.labelControl1 = new LabelControl();
            this.labelControl2 = new LabelControl();
            this.SuspendLayout();
            resources.ApplyResources(this.labelControl1, "labelControl1");
            this.labelControl1.Location = new Point(12, 12);
            this.labelControl2.Location = new Point(190, 12);
            resources.ApplyResources(this, "$this");
            this.ClientSize = new Size(340, 330);
            this.Controls.AddRange(new Control[] { this.labelControl1, this.labelControl2 });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Shows the values anew from Device.System.Information and Parameters.State.
        /// </summary>
        public void RenewData()
        {
            // GetString returns null for a key the resources lack, and AppendLine(null) adds just
            // a newline, so the lines still stay aligned with their captions.
            ResourceManager resources = new ResourceManager("Velnelor.Language.Other", Assembly.GetExecutingAssembly());
            BE_SystemType.Information Information = Device.System.Information;
            Parameters.TParametersState State = Parameters.State;
            // T and Present pair the five sensors by index, and the loop below walks both with
            // T.Length.
            float[] T = { State.Hardware.T1, State.Hardware.T2, State.Hardware.T3, State.Hardware.T4, State.Hardware.T5 };
            byte[] Present = { State.Hardware.T1_Present, State.Hardware.T2_Present, State.Hardware.T3_Present, State.Hardware.T4_Present, State.Hardware.T5_Present };

            StringBuilder Values = new StringBuilder();
            Values.AppendLine(Information.Mode.ToString());
            Values.AppendLine(Information.Hardware + "");
            Values.AppendLine(Information.Bootloader + "");
            Values.AppendLine(Information.Firmware + "");
            for (int I = 0; I < T.Length; I++)
            {
                // A reading is shown only when its Present flag is exactly 1. For example, T3 =
                // 21.46 with flag 1 gives "21.5 °C", while a flag of 0 or 2 gives "--".
                Values.AppendLine(Present[I] == 1 ? String.Format("{0:0.0} °C", T[I]) : "--");
            }
            Values.AppendLine(String.Format("{0:0.00}", State.Hardware.AnaloogIn1));
            // Any nonzero input selects the Diagnostic_Dicht text; only 0 selects Diagnostic_Open.
            Values.AppendLine(resources.GetString(State.Hardware.DigitaalIn1 != 0 ? "Diagnostic_Dicht" : "Diagnostic_Open"));
            Values.AppendLine(resources.GetString(State.Hardware.DigitaalIn2 != 0 ? "Diagnostic_Dicht" : "Diagnostic_Open"));
            Values.AppendLine(String.Format("{0:0.00}", State.Hardware.AnaloogOut1));
            Values.AppendLine(State.Hardware.DigitaalOut1.ToString());
            Values.AppendLine(State.Hardware.DigitaalOut2.ToString());
            Values.AppendLine(State.Hardware.AfvoerVentilator + " %");
            Values.AppendLine(State.Hardware.ToevoerVentilator + " %");
            Values.AppendLine(State.Hardware.AfvoerVentilatorRPM + " rpm");
            Values.AppendLine(State.Hardware.ToevoerVentilatorRPM + " rpm");
            Values.AppendLine(State.Hardware.Bypass.ToString());
            Values.AppendLine(State.Filter_Hours.ToString());
            // Append rather than AppendLine leaves no empty line at the end. The alarm word is
            // shown as eight hex digits, so 16 gives "0x00000010".
            Values.Append(String.Format("0x{0:X8}", State.Alarm));
            labelControl2.Text = Values.ToString();
        }
    }
}
