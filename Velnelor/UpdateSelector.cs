/*
 * This dialog drives a firmware update. Load shows the unit's firmware and subscribes to
 * Device.Update's events. The first button reads a HEX file into Hex and shows the version found
 * in it, and the second passes Hex to Device.Update.Program. Status and finish events arrive on
 * another thread and are marshalled back with BeginInvoke to move the progress bar, or to close
 * the dialog or report an error. FormClosed removes the handlers so the device no longer calls
 * into a closed form. Device must be set before the form loads.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using GallaRel;

namespace Velnelor
{
    /// <summary>
    /// Firmware update dialog: a .hex file is chosen, its version shown beside the unit's, and
    /// Device.Update programs it. Closes with OK once the update has ended well.
    /// </summary>
    public class UpdateSelector : XtraForm
    {
        public BE_Device Device;
        /// <summary>
        /// Hex holds the raw file bytes and is null until a file is read, which is why the program
        /// button starts disabled.
        /// </summary>
        private byte[] Hex;
        private SimpleButton simpleButton1;
        private SimpleButton simpleButton2;
        private LabelControl labelControl1;
        private LabelControl labelControl2;
        private LabelControl labelControl3;
        private LabelControl labelControl4;
        private ProgressBar progressBar1;

        public UpdateSelector()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateSelector));
            this.simpleButton1 = new SimpleButton();
            this.simpleButton2 = new SimpleButton();
            this.labelControl1 = new LabelControl();
            this.labelControl2 = new LabelControl();
            this.labelControl3 = new LabelControl();
            this.labelControl4 = new LabelControl();
            this.progressBar1 = new ProgressBar();
            this.SuspendLayout();
            resources.ApplyResources(this.simpleButton1, "simpleButton1");
            this.simpleButton1.Bounds = new Rectangle(12, 12, 150, 28);
            this.simpleButton1.Click += new EventHandler(this.simpleButton1_Click);
            resources.ApplyResources(this.simpleButton2, "simpleButton2");
            this.simpleButton2.Bounds = new Rectangle(172, 12, 150, 28);
            this.simpleButton2.Enabled = false;
            this.simpleButton2.Click += new EventHandler(this.simpleButton2_Click);
            resources.ApplyResources(this.labelControl1, "labelControl1");
            this.labelControl1.Location = new Point(12, 52);
            this.labelControl2.Location = new Point(172, 52);
            resources.ApplyResources(this.labelControl3, "labelControl3");
            this.labelControl3.Location = new Point(12, 74);
            this.labelControl4.Location = new Point(172, 74);
            this.progressBar1.Bounds = new Rectangle(12, 100, 310, 22);
            resources.ApplyResources(this, "$this");
            this.ClientSize = new Size(334, 134);
            this.Controls.AddRange(new Control[] { this.simpleButton1, this.simpleButton2, this.labelControl1, this.labelControl2, this.labelControl3, this.labelControl4, this.progressBar1 });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Load += new EventHandler(this.UpdateSelector_Load);
            this.FormClosed += new FormClosedEventHandler(this.UpdateSelector_FormClosed);
            this.ResumeLayout(false);
        }

        private void UpdateSelector_Load(object sender, EventArgs e)
        {
            labelControl4.Text = Device.System.Information.Firmware + "";
            Device.Update.StatusChanged += Update_StatusChanged;
            Device.Update.FinishChanged += Update_FinishChanged;
        }

        private void UpdateSelector_FormClosed(object sender, FormClosedEventArgs e)
        {
            Device.Update.StatusChanged -= Update_StatusChanged;
            Device.Update.FinishChanged -= Update_FinishChanged;
        }

        private void simpleButton1_Click(object sender, EventArgs e)
        {
            OpenFileDialog OpenHexFileDialog = new OpenFileDialog();
            OpenHexFileDialog.Filter = "Intel HEX (*.hex)|*.hex";
            if (OpenHexFileDialog.ShowDialog() == DialogResult.OK)
            {
                OpenFile(OpenHexFileDialog.FileName);
            }
        }

        /// <summary>
        /// Reads the chosen file and shows the version it holds.
        /// </summary>
        internal void OpenFile(string FileName)
        {
            Hex = File.ReadAllBytes(FileName);
            Version FileVersion = null;
            // BE_Version.Get fills FileVersion through ref and reports success. When it fails the
            // label shows "-", but the program button is still enabled, so such a file can still
            // be sent.
            labelControl2.Text = BE_Version.Get(ref FileVersion, Hex) ? FileVersion.ToString() : "-";
            simpleButton2.Enabled = true;
        }

        private void simpleButton2_Click(object sender, EventArgs e)
        {
            // Both buttons stay disabled for the whole update, so no second Program call or new
            // file can start. Only the error path re-enables them.
            simpleButton1.Enabled = false;
            simpleButton2.Enabled = false;
            Device.Update.Program(Hex);
        }

        /// <summary>
        /// Raised on the update thread.
        /// </summary>
        private void Update_StatusChanged(StatusEventArgs e)
        {
            // BeginInvoke posts the change to the UI thread without waiting, so the update thread
            // is not held up by the form.
            BeginInvoke(new MethodInvoker(delegate { progressBar1.Value = e.Percent; }));
        }

        /// <summary>
        /// Raised on the update thread.
        /// </summary>
        private void Update_FinishChanged(FinishEventArgs e)
        {
            BeginInvoke(new MethodInvoker(delegate
            {
                if (e.Error == BE_UpdateType.ProgramError.Ok)
                {
                    // When the dialog was opened with ShowDialog, setting DialogResult closes it,
                    // and FormClosed then removes the handlers.
                    DialogResult = DialogResult.OK;
                    return;
                }
                ResourceManager resources = new ResourceManager("Velnelor.Language.Other", Assembly.GetExecutingAssembly());
                // The message is the same for every ProgramError other than Ok; e.Error itself is
                // not shown.
                XtraMessageBox.Show(resources.GetString("Update_Error"), "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                simpleButton1.Enabled = true;
                simpleButton2.Enabled = true;
            }));
        }
    }
}
