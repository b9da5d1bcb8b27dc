/*
 * Declares the fields of two DevExpress XtraForm classes and includes one lookup method. Main
 * holds its designer controls: tab pages, group boxes, spin edits, combo boxes, toggle switches,
 * labels, buttons, a timer and an image collection. Alongside them it keeps four state fields: a
 * BE_Device, two flags and a Diagnostic reference. Its Dispose override releases the components
 * container before handing off to the base form. Diagnostic keeps live channel readings in public
 * arrays and scalars, and GetAnalogValue maps an FPCA type and a low/high choice onto a fixed slot
 * of Analog_Voltage.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraTab;
using GallaRel;

namespace Velnelor {
    public partial class Main : DevExpress.XtraEditors.XtraForm {
        /// <summary>
        /// Container that Dispose releases; it is only touched when it is non-null, so a form that
        /// never created one still disposes cleanly.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// Tab control and its pages; the page numbering skips some values (no 3, 8 or 10), so the
        /// numbers are not positions.
        /// </summary>
        private XtraTabControl xtraTabControl1;
        private XtraTabPage xtraTabPage1;
        private XtraTabPage xtraTabPage2;
        private XtraTabPage xtraTabPage4;
        private XtraTabPage xtraTabPage5;
        private XtraTabPage xtraTabPage6;
        private XtraTabPage xtraTabPage7;
        private XtraTabPage xtraTabPage9;
        private PictureEdit pictureEdit1;
        private SimpleButton simpleButton1;
        private SimpleButton simpleButton2;
        private GroupControl groupControl3;
        private GroupControl groupControl2;
        private LabelControl labelControl4;
        private SpinEdit spinEdit2;
        private LabelControl labelControl3;
        private SpinEdit spinEdit1;
        private LabelControl labelControl2;
        private ComboBoxEdit comboBoxEdit2;
        private ComboBoxEdit comboBoxEdit1;
        private LabelControl labelControl1;
        private GroupControl groupControl1;
        private SpinEdit spinEdit3;
        private LabelControl labelControl5;
        private ToggleSwitch toggleSwitch1;
        private LabelControl labelControl6;
        private LabelControl labelControl8;
        private ComboBoxEdit comboBoxEdit4;
        private LabelControl labelControl7;
        private ComboBoxEdit comboBoxEdit3;
        private RadioGroup radioGroup1;
        private GroupControl groupControl5;
        private GroupControl groupControl4;
        private LabelControl labelControl18;
        private SpinEdit spinEdit8;
        private LabelControl labelControl17;
        private LabelControl labelControl16;
        private SpinEdit spinEdit7;
        private LabelControl labelControl15;
        private LabelControl labelControl23;
        private SpinEdit spinEdit13;
        private LabelControl labelControl24;
        private LabelControl labelControl28;
        private LabelControl labelControl25;
        private LabelControl labelControl27;
        private SpinEdit spinEdit11;
        private SpinEdit spinEdit12;
        private LabelControl labelControl26;
        private LabelControl labelControl22;
        private LabelControl labelControl21;
        private LabelControl labelControl20;
        private SpinEdit spinEdit10;
        private LabelControl labelControl19;
        private SpinEdit spinEdit9;
        private GroupControl groupControl7;
        private GroupControl groupControl6;
        private LabelControl labelControl35;
        private SpinEdit spinEdit16;
        private LabelControl labelControl34;
        private SpinEdit spinEdit15;
        private LabelControl labelControl33;
        private SpinEdit spinEdit14;
        private LabelControl labelControl32;
        private LabelControl labelControl31;
        private LabelControl labelControl30;
        private ComboBoxEdit comboBoxEdit5;
        private ToggleSwitch toggleSwitch2;
        private LabelControl labelControl29;
        private SpinEdit spinEdit17;
        private LabelControl labelControl37;
        private LabelControl labelControl36;
        private LabelControl labelControl39;
        private SpinEdit spinEdit18;
        private LabelControl labelControl40;
        private LabelControl labelControl38;
        private GroupControl groupControl10;
        private LabelControl labelControl55;
        private LabelControl labelControl45;
        private LabelControl labelControl56;
        private ToggleSwitch toggleSwitch5;
        private SpinEdit spinEdit23;
        private ComboBoxEdit comboBoxEdit8;
        private LabelControl labelControl57;
        private LabelControl labelControl46;
        private LabelControl labelControl58;
        private SpinEdit spinEdit24;
        private GroupControl groupControl9;
        private LabelControl labelControl51;
        private LabelControl labelControl43;
        private LabelControl labelControl52;
        private ToggleSwitch toggleSwitch4;
        private SpinEdit spinEdit21;
        private LabelControl labelControl44;
        private LabelControl labelControl53;
        private ComboBoxEdit comboBoxEdit7;
        private LabelControl labelControl54;
        private SpinEdit spinEdit22;
        private GroupControl groupControl8;
        private LabelControl labelControl49;
        private LabelControl labelControl50;
        private SpinEdit spinEdit20;
        private LabelControl labelControl48;
        private LabelControl labelControl47;
        private LabelControl labelControl42;
        private SpinEdit spinEdit19;
        private ToggleSwitch toggleSwitch3;
        private ComboBoxEdit comboBoxEdit6;
        private LabelControl labelControl41;
        private XtraTabPage xtraTabPage11;
        private PanelControl panelControl1;
        private PanelControl panelControl2;
        private SimpleButton simpleButton3;
        private GroupControl groupControl13;
        private GroupControl groupControl12;
        private GroupControl groupControl11;
        private ComboBoxEdit comboBoxEdit10;
        private ComboBoxEdit comboBoxEdit9;
        private GroupControl groupControl14;
        private LabelControl labelControl88;
        private SpinEdit spinEdit40;
        private LabelControl labelControl89;
        private LabelControl labelControl84;
        private LabelControl labelControl85;
        private SpinEdit spinEdit38;
        private LabelControl labelControl86;
        private LabelControl labelControl87;
        private SpinEdit spinEdit39;
        private LabelControl labelControl80;
        private LabelControl labelControl81;
        private RadioGroup radioGroup2;
        private SpinEdit spinEdit36;
        private LabelControl labelControl82;
        private LabelControl labelControl83;
        private SpinEdit spinEdit37;
        private LabelControl labelControl90;
        private SpinEdit spinEdit41;
        private LabelControl labelControl91;
        private LabelControl labelControl92;
        private SpinEdit spinEdit42;
        private LabelControl labelControl93;
        private SpinEdit spinEdit43;
        private LabelControl labelControl95;
        private LabelControl labelControl94;
        private LabelControl labelControl76;
        private SpinEdit spinEdit34;
        private LabelControl labelControl77;
        private LabelControl labelControl78;
        private SpinEdit spinEdit35;
        private LabelControl labelControl79;
        private LabelControl labelControl74;
        private SpinEdit spinEdit33;
        private LabelControl labelControl75;
        private LabelControl labelControl72;
        private SpinEdit spinEdit32;
        private LabelControl labelControl73;
        private LabelControl labelControl71;
        private LabelControl labelControl70;
        private LabelControl labelControl108;
        private LabelControl labelControl109;
        private SpinEdit spinEdit50;
        private LabelControl labelControl106;
        private LabelControl labelControl107;
        private SpinEdit spinEdit49;
        private LabelControl labelControl104;
        private LabelControl labelControl105;
        private SpinEdit spinEdit48;
        private LabelControl labelControl102;
        private LabelControl labelControl103;
        private SpinEdit spinEdit47;
        private LabelControl labelControl100;
        private LabelControl labelControl101;
        private SpinEdit spinEdit46;
        /// <summary>
        /// Scrollable host, so content larger than the visible area stays reachable by scrolling.
        /// </summary>
        private XtraScrollableControl xtraScrollableControl1;
        private PanelControl panelControl3;
        private ToggleSwitch toggleSwitch7;
        private GroupControl groupControl15;
        private GroupControl groupControl18;
        private LabelControl labelControl110;
        private SpinEdit spinEdit51;
        private SpinEdit spinEdit52;
        private LabelControl labelControl111;
        private LabelControl labelControl112;
        private SpinEdit spinEdit53;
        private SpinEdit spinEdit54;
        private LabelControl labelControl113;
        private LabelControl labelControl114;
        private SpinEdit spinEdit55;
        private LabelControl labelControl115;
        private LabelControl labelControl116;
        private SpinEdit spinEdit56;
        private LabelControl labelControl117;
        private LabelControl labelControl118;
        private SpinEdit spinEdit57;
        private LabelControl labelControl119;
        private ToggleSwitch toggleSwitch8;
        private LabelControl labelControl120;
        private GroupControl groupControl17;
        private SpinEdit spinEdit4;
        private LabelControl labelControl9;
        private LabelControl labelControl14;
        private LabelControl labelControl10;
        private LabelControl labelControl13;
        private SpinEdit spinEdit5;
        private LabelControl labelControl12;
        private LabelControl labelControl11;
        private SpinEdit spinEdit6;
        private GroupControl groupControl16;
        private GroupControl groupControl20;
        private SpinEdit spinEdit25;
        private LabelControl labelControl59;
        private LabelControl labelControl60;
        private GroupControl groupControl19;
        private SpinEdit spinEdit44;
        private LabelControl labelControl99;
        private LabelControl labelControl98;
        private LabelControl labelControl97;
        private LabelControl labelControl96;
        private SpinEdit spinEdit45;
        private ToggleSwitch toggleSwitch6;
        private SpinEdit spinEdit26;
        private LabelControl labelControl61;
        private LabelControl labelControl62;
        private GroupControl groupControl21;
        private SpinEdit spinEdit27;
        private LabelControl labelControl63;
        /// <summary>
        /// With System.Windows.Forms imported and neither System.Timers nor System.Threading, Timer
        /// resolves to System.Windows.Forms.Timer, so its Tick handler runs on the UI thread and
        /// may touch these controls directly.
        /// </summary>
        private Timer RO_Timer;
        private SimpleButton simpleButton4;
        private SimpleButton simpleButton5;
        private LabelControl labelControl65;
        private LabelControl labelControl64;
        private SimpleButton simpleButton6;
        private GroupControl groupControl22;
        private LabelControl labelControl123;
        private SpinEdit spinEdit31;
        private LabelControl labelControl124;
        private LabelControl labelControl121;
        private SpinEdit spinEdit30;
        private LabelControl labelControl122;
        private LabelControl labelControl68;
        private SpinEdit spinEdit29;
        private LabelControl labelControl69;
        private LabelControl labelControl67;
        private SpinEdit spinEdit28;
        private LabelControl labelControl66;
        private ToggleSwitch toggleSwitch9;
        private LabelControl labelControl125;
        /// <summary>
        /// Image combo box; ImageCollection IMG16 sits next to it as a separate component field.
        /// </summary>
        private ImageComboBoxEdit imageComboBoxEdit1;
        private ImageCollection IMG16;
        private LabelControl labelControl126;
        private LabelControl labelControl127;
        private GroupControl groupControl24;
        private LabelControl labelControl132;
        private LabelControl labelControl131;
        private LabelControl labelControl130;
        private LabelControl labelControl129;
        private LabelControl labelControl128;
        private ToggleSwitch toggleSwitch14;
        private ToggleSwitch toggleSwitch13;
        private ToggleSwitch toggleSwitch12;
        private ToggleSwitch toggleSwitch11;
        private ToggleSwitch toggleSwitch10;
        private GroupControl groupControl23;
        private ToggleSwitch toggleSwitch15;
        /// <summary>
        /// A plain WinForms Label, unlike the DevExpress LabelControl fields around it, so
        /// DevExpress appearance settings do not apply to it.
        /// </summary>
        private Label label1;
        private LabelControl labelControl133;
        private LabelControl labelControl134;
        private SpinEdit spinEdit58;
        private LabelControl labelControl139;
        private ComboBoxEdit comboBoxEdit11;
        private LabelControl labelControl138;
        private LabelControl labelControl137;
        private SpinEdit spinEdit60;
        private SpinEdit spinEdit61;
        private SpinEdit spinEdit62;
        private SpinEdit spinEdit59;
        private LabelControl labelControl135;
        private LabelControl labelControl136;
        private GroupControl groupControl25;
        private LabelControl labelControl142;
        private LabelControl labelControl140;
        private LabelControl labelControl141;
        private SpinEdit spinEdit63;
        private LabelControl labelControl143;
        private SpinEdit spinEdit64;
        private SpinEdit spinEdit65;
        private LabelControl labelControl144;
        private LabelControl labelControl145;
        private LabelControl labelControl146;
        private LabelControl labelControl147;
        private SpinEdit spinEdit66;
        private LabelControl labelControl148;
        private LabelControl labelControl149;
        private SpinEdit spinEdit67;
        private SimpleButton simpleButton8;
        private SimpleButton simpleButton7;

        /// <summary>
        /// Device handle; with no initializer it is null until code assigns it, so any use before
        /// then throws NullReferenceException.
        /// </summary>
        private BE_Device Device;
        /// <summary>
        /// Flag with no initializer, so it starts false for every new Main.
        /// </summary>
        private Boolean ParametersRWRead;
        /// <summary>
        /// Also starts false; it only changes when code sets it.
        /// </summary>
        private Boolean DiagActief;
        /// <summary>
        /// Reference to a Diagnostic form; it starts null and is separate from the Diagnostic
        /// class's own reading fields.
        /// </summary>
        private Diagnostic Diag;

        /// <summary>
        /// Standard dispose pattern: disposing is true when called through Dispose() and false from
        /// the finalizer, where managed objects must not be touched.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Both checks are needed: on the finalizer path (disposing false) the container is
            // skipped, and a form that never created one leaves components null.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Runs on both paths so the XtraForm base can release its own handle and resources
            // whatever the disposing value.
            base.Dispose(disposing);
        }
        
    }  // class Main

    /// <summary>
    /// Holds the latest live readings for the motor, diesel, analog, digital, logic and relay
    /// channels. Its constructor (Diagnostic.cs) sets none of them, so every array stays null and
    /// every Byte and Boolean stays 0 or false until code assigns them.
    /// </summary>
    public partial class Diagnostic : DevExpress.XtraEditors.XtraForm
    {
        public Byte Cycle_Counter;  // cyclus in bereik 0 .. 4

        /// <summary>
        /// Each channel group (Motor, Diesel, Analog, Digital, Logick, RO) has a count, a reset
        /// flag and a pointer; as Byte fields the counts and pointers hold only 0 to 255.
        /// </summary>
        public Byte Motor_Count;
        public Byte Diesel_Count;
        public Byte Analog_Count;
        public Byte Digital_Count;
        public Byte Logick_Count;
        public Byte RO_Count;
        /// <summary>
        /// Reset flags start false; nothing in this class sets or clears them.
        /// </summary>
        public Boolean Motor_Reset;
        public Boolean Diesel_Reset;
        public Boolean Analog_Reset;
        public Boolean Digital_Reset;
        public Boolean Logick_Reset;
        public Boolean RO_Reset;
        /// <summary>
        /// Pointers are Byte like the counts; an increment past 255 wraps to 0 unless a checked
        /// context is used.
        /// </summary>
        public Byte Motor_PTR;
        public Byte Diesel_PTR;
        public Byte Analog_PTR;
        public Byte Digital_PTR;
        public Byte Logick_PTR;
        public Byte RO_PTR;

        /// <summary>
        /// Reading arrays start null. GetAnalogValue indexes Analog_Voltage at 2 through 7, so that
        /// array needs at least 8 elements before a mapped type is queried; otherwise the call
        /// throws instead of returning.
        /// </summary>
        public Single[] Motor_Voltage;
        public Single[] Diesel_Voltage;
        public Single[] Analog_Voltage;
        /// <summary>
        /// Digital and relay readings are kept as raw bytes, not as the floats used for voltages.
        /// </summary>
        public Byte[] Digital_Value;
        public Byte[] RO_Value;
        public  Byte[] RO_Status;
        /// <summary>
        /// T0 and T1 pairs of stand and alternator bytes for the relay group, next to a single
        /// RO_Parameter byte.
        /// </summary>
        public Byte RO_Stand_T0;
        public Byte RO_Alternator_T0;
        public Byte RO_Stand_T1;
        public Byte RO_Alternator_T1;
        public Byte RO_Parameter;

        /// <summary>
        /// Logic group values: a byte array and a float array, with no enforced link between their
        /// lengths.
        /// </summary>
        public Byte[] Log_Cond;
        public Single[] Log_Value;

        /// <summary>
        /// Temperatures are kept as Byte, so only whole values from 0 to 255 fit; negative readings
        /// cannot be stored here.
        /// </summary>
        public Byte Temp_Out;
        public Byte Temp_Cool;
        public Byte Diesel_Temp1;
        public Byte Diesel_Temp2;

        /// <summary>
        /// Per-channel active flags, one array per group; all are null until assigned.
        /// </summary>
        public Boolean[] Motor_Active; 
        public Boolean[] Diesel_Active; 
        public Boolean[] Analog_Active; 
        public Boolean[] Digital_Active;
        public Boolean[] Logick_Active;
        public Boolean[] RO_Active;

        /// <summary>
        /// Limit arrays exist only for the Motor, Diesel and Analog groups; Digital, Logick and RO
        /// have none.
        /// </summary>
        public Single[] Motor_Min;
        public Single[] Diesel_Min;
        public Single[] Analog_Min;
        public Single[] Motor_Max;
        public Single[] Diesel_Max;
        public Single[] Analog_Max;

        /// <summary>
        /// Returns a reading for one FPCA type and level by fixed index, with no bounds check.
        /// FPCA2 Low returns Analog_Voltage[2] and FPCA2 High returns Analog_Voltage[7]. FPCA3 High
        /// returns 0 because High maps only FPCA2 and FPCA6. A returned 0 can mean either no
        /// mapping or a genuine 0 reading.
        /// </summary>
        public float GetAnalogValue(Common_Values.FPCA_Type FPCA, Common_Values.FPCA_LowHigh l)
        {
            // Every inner case returns, so no case falls through to the next level.
            switch (l)
            {
                case Common_Values.FPCA_LowHigh.Low:
                    // Low maps four types (FPCA2, 3, 4, 6) to indexes 2, 3, 4 and 6, each equal to
                    // the type's number; index 5 is not used at Low.
                    switch (FPCA)
                    {
                        case Common_Values.FPCA_Type.FPCA2: return Analog_Voltage[2];  // engine pressure
                        case Common_Values.FPCA_Type.FPCA3: return Analog_Voltage[3];  // engine temp
                        case Common_Values.FPCA_Type.FPCA4: return Analog_Voltage[4];  // water temp
                        case Common_Values.FPCA_Type.FPCA6: return Analog_Voltage[6];  // ext temp
                        // Any other FPCA type at Low returns 0 without touching the array, so a
                        // null or short Analog_Voltage cannot throw on this path.
                        default: return 0;
                    }
                case Common_Values.FPCA_LowHigh.High:
                    // High maps only two types, and their indexes do not follow the type numbers:
                    // FPCA2 reads slot 7 and FPCA6 reads slot 5.
                    switch (FPCA)
                    {
                        case Common_Values.FPCA_Type.FPCA2: return Analog_Voltage[7];  // dyno pressure
                        // Together with the Low table, FPCA6 uses slot 6 for Low and slot 5 for
                        // High, so the High slot sits below the Low one for this type.
                        case Common_Values.FPCA_Type.FPCA6: return Analog_Voltage[5];  // fpca6 high
                        default: return 0;
                    }
                // Reached for a level outside Low and High, for example an integer cast to
                // FPCA_LowHigh; it returns 0 like an unmapped type.
                default: return 0;
            }
        }
    }  // class Diagnostic



}  // namespace Velnelor
