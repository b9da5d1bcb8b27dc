/*
 * Shows the device's active alarms in a fixed-size DevExpress dialog. InitializeComponent, called
 * from the constructor, creates the list box and hooks the Load handler. Alarm_Load then reads the
 * shared Parameters.State.Alarm bit field and adds one localized text per set bit, so the form
 * shows whatever state was last stored there.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows.Forms;

using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.UserSkins;

namespace Velnelor
{
    public class Alarm : DevExpress.XtraEditors.XtraForm 
    {
        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraEditors.ListBoxControl listBoxControl1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the single list box, takes its layout and texts from the form's resource file and
        /// hooks Load; BeginInit/EndInit and SuspendLayout/ResumeLayout batch the changes so layout
        /// runs once.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Alarm));
            this.listBoxControl1 = new DevExpress.XtraEditors.ListBoxControl();
            ((System.ComponentModel.ISupportInitialize)(this.listBoxControl1)).BeginInit();
            this.SuspendLayout();
            // 
            // listBoxControl1
            // 
            resources.ApplyResources(this.listBoxControl1, "listBoxControl1");
            this.listBoxControl1.Name = "listBoxControl1";
            // 
            // Alarm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listBoxControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Alarm";
            this.Load += new System.EventHandler(this.Alarm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.listBoxControl1)).EndInit();
            this.ResumeLayout(false);
        }

        public Alarm()
        {
            InitializeComponent();
        }

        private void Alarm_Load(object sender, EventArgs e)
        {
         
            // Clearing first keeps a repeated Load from listing the same alarms twice.
            listBoxControl1.Items.Clear();


            // Texts come from the Velnelor.Language.Other resources for the current UI culture,
            // under keys Alarm_Al0 through Alarm_Al10.
            System.Resources.ResourceManager rm = new System.Resources.ResourceManager("Velnelor.Language.Other", Assembly.GetExecutingAssembly());

            // Bits 0 to 10 are tested in order, and each maps to key Alarm_Al plus its bit number.
            // For Alarm = 0x0005, bits 0 and 2 are set, so Alarm_Al0 and then Alarm_Al2 are
            // listed. Bits 11 and up are not looked at, and Convert.ToInt32 throws
            // OverflowException when the uint is above int.MaxValue, that is, when bit 31 is set.
            if (Convert.ToBoolean ( Convert.ToInt32( Parameters.State.Alarm) & 0x01 ) ) 
            {
                listBoxControl1.Items.Add (rm.GetString("Alarm_Al0"));
            }
            if (Convert.ToBoolean(Convert.ToInt32(Parameters.State.Alarm) & 0x02))
            {
                listBoxControl1.Items.Add(rm.GetString("Alarm_Al1"));
            }
            if (Convert.ToBoolean(Convert.ToInt32(Parameters.State.Alarm) & 0x04))
            {
                listBoxControl1.Items.Add(rm.GetString("Alarm_Al2"));
            }
            if (Convert.ToBoolean(Convert.ToInt32(Parameters.State.Alarm) & 0x08))
            {
                listBoxControl1.Items.Add(rm.GetString("Alarm_Al3"));
            }
            if (Convert.ToBoolean(Convert.ToInt32(Parameters.State.Alarm) & 0x10))
            {
                listBoxControl1.Items.Add(rm.GetString("Alarm_Al4"));
            }
            if (Convert.ToBoolean(Convert.ToInt32(Parameters.State.Alarm) & 0x20))
            {
                listBoxControl1.Items.Add(rm.GetString("Alarm_Al5"));
            }
            if (Convert.ToBoolean(Convert.ToInt32(Parameters.State.Alarm) & 0x40))
            {
                listBoxControl1.Items.Add(rm.GetString("Alarm_Al6"));
            }
            if (Convert.ToBoolean(Convert.ToInt32(Parameters.State.Alarm) & 0x80))
            {
                listBoxControl1.Items.Add(rm.GetString("Alarm_Al7"));
            }
            if (Convert.ToBoolean(Convert.ToInt32(Parameters.State.Alarm) & 0x0100))
            {
                listBoxControl1.Items.Add(rm.GetString("Alarm_Al8"));
            }
            if (Convert.ToBoolean(Convert.ToInt32(Parameters.State.Alarm) & 0x0200))
            {
                listBoxControl1.Items.Add(rm.GetString("Alarm_Al9"));
            }
            if (Convert.ToBoolean(Convert.ToInt32(Parameters.State.Alarm) & 0x0400))
            {
                listBoxControl1.Items.Add(rm.GetString("Alarm_Al10"));
            }
        }
    }
}
