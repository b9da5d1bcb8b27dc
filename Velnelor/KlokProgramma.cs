/*
 * This user control edits one clock program. The on/off toggle maps to Actief, seven check boxes
 * map to the Dagen bit mask, and four spinners hold the start and stop hour and minute, with two
 * more for the ventilation values. Every property reads or writes its control directly, so the
 * controls themselves hold the program; no separate copy is kept. Setting Nummer also rewrites the
 * group caption.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace Velnelor
{
    /// <summary>
    /// One of the unit's clock programs: whether it runs, on which days (one bit a day, bit 0 is
    /// Sunday as in the unit's day of week), from when to when and at which ventilation.
    /// </summary>
    public class KlokProgramma : UserControl
    {
        private GroupControl groupControl1;
        private ToggleSwitch toggleSwitch1;
        /// <summary>
        /// Indexed by day of week, not by position on screen. InitializeComponent fills all seven
        /// slots, which Dagen relies on.
        /// </summary>
        private CheckBox[] checkDays = new CheckBox[7];
        private LabelControl labelControl1;
        private LabelControl labelControl2;
        private LabelControl labelControl3;
        private LabelControl labelControl4;
        private SpinEdit spinEdit1;
        private SpinEdit spinEdit2;
        private SpinEdit spinEdit3;
        private SpinEdit spinEdit4;
        private SpinEdit spinEdit5;
        private SpinEdit spinEdit6;
        private int _Nummer;

        public KlokProgramma()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(KlokProgramma));
            this.groupControl1 = new GroupControl();
            this.toggleSwitch1 = new ToggleSwitch();
            this.labelControl1 = new LabelControl();
            this.labelControl2 = new LabelControl();
            this.labelControl3 = new LabelControl();
            this.labelControl4 = new LabelControl();
            this.spinEdit1 = new SpinEdit();
            this.spinEdit2 = new SpinEdit();
            this.spinEdit3 = new SpinEdit();
            this.spinEdit4 = new SpinEdit();
            this.spinEdit5 = new SpinEdit();
            this.spinEdit6 = new SpinEdit();
            this.SuspendLayout();
            this.groupControl1.Dock = DockStyle.Fill;
            this.groupControl1.Controls.AddRange(new Control[] { this.toggleSwitch1, this.labelControl1, this.spinEdit1, this.spinEdit2,
                this.labelControl2, this.spinEdit3, this.spinEdit4, this.labelControl3, this.spinEdit5, this.labelControl4, this.spinEdit6 });
            resources.ApplyResources(this.toggleSwitch1, "toggleSwitch1");
            this.toggleSwitch1.Bounds = new Rectangle(10, 18, 170, 24);
            // Monday first; each box sets the bit of its day of week.
            for (int I = 0; I < 7; I++)
            {
                int Day = (I + 1) % 7;
                this.checkDays[Day] = new CheckBox();
                this.checkDays[Day].Text = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[Day];
                this.checkDays[Day].Bounds = new Rectangle(10 + (I % 4) * 45, 44 + (I / 4) * 24, 45, 22);
                this.groupControl1.Controls.Add(this.checkDays[Day]);
            }
            resources.ApplyResources(this.labelControl1, "labelControl1");
            this.labelControl1.Location = new Point(10, 98);
            this.spinEdit1.Bounds = new Rectangle(70, 95, 50, 20);
            this.spinEdit1.Maximum = 23;
            this.spinEdit2.Bounds = new Rectangle(125, 95, 50, 20);
            this.spinEdit2.Maximum = 59;
            resources.ApplyResources(this.labelControl2, "labelControl2");
            this.labelControl2.Location = new Point(10, 124);
            this.spinEdit3.Bounds = new Rectangle(70, 121, 50, 20);
            this.spinEdit3.Maximum = 23;
            this.spinEdit4.Bounds = new Rectangle(125, 121, 50, 20);
            this.spinEdit4.Maximum = 59;
            resources.ApplyResources(this.labelControl3, "labelControl3");
            this.labelControl3.Location = new Point(10, 150);
            this.spinEdit5.Bounds = new Rectangle(70, 147, 60, 20);
            resources.ApplyResources(this.labelControl4, "labelControl4");
            this.labelControl4.Location = new Point(10, 176);
            this.spinEdit6.Bounds = new Rectangle(70, 173, 60, 20);
            this.Controls.Add(this.groupControl1);
            this.Size = new Size(195, 205);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The program's number, shown in its caption after the Klok_Programma text.
        /// </summary>
        public int Nummer
        {
            get { return _Nummer; }
            set
            {
                _Nummer = value;
                // The resource is looked up on every set. A missing Klok_Programma key
                // concatenates as empty, giving a caption such as " 3".
                ResourceManager resources = new ResourceManager("Velnelor.Language.Other", Assembly.GetExecutingAssembly());
                groupControl1.Text = resources.GetString("Klok_Programma") + " " + value;
            }
        }

        public bool Actief
        {
            get { return toggleSwitch1.IsOn; }
            set { toggleSwitch1.IsOn = value; }
        }

        public byte Dagen
        {
            get
            {
                // Each checked day sets its own bit. For example, Monday and Friday give bits 1
                // and 5, so 0x22 = 34. Bit 7 is never set.
                byte Days = 0;
                for (int Day = 0; Day < 7; Day++)
                {
                    if (checkDays[Day].Checked) Days |= (byte)(1 << Day);
                }
                return Days;
            }
            set
            {
                for (int Day = 0; Day < 7; Day++)
                {
                    // Only bits 0 to 6 are read, so bit 7 of the value is ignored; 0x7F checks all
                    // seven days.
                    checkDays[Day].Checked = (value & (1 << Day)) != 0;
                }
            }
        }

        public byte Start_Hour
        {
            get { return Convert.ToByte(spinEdit1.Value); }
            set { spinEdit1.Value = value; }
        }

        public byte Start_Minute
        {
            get { return Convert.ToByte(spinEdit2.Value); }
            set { spinEdit2.Value = value; }
        }

        public byte Stop_Hour
        {
            get { return Convert.ToByte(spinEdit3.Value); }
            set { spinEdit3.Value = value; }
        }

        public byte Stop_Minute
        {
            get { return Convert.ToByte(spinEdit4.Value); }
            set { spinEdit4.Value = value; }
        }

        public byte Ventilation_AV
        {
            // Convert.ToByte rounds the spinner's decimal and throws OverflowException below 0 or
            // above 255. spinEdit5 and spinEdit6 get no Maximum here.
            get { return Convert.ToByte(spinEdit5.Value); }
            set { spinEdit5.Value = value; }
        }

        public byte Ventilation_TV
        {
            get { return Convert.ToByte(spinEdit6.Value); }
            set { spinEdit6.Value = value; }
        }
    }
}
