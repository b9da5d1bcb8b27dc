// Stand-in for the DevExpress WinForms controls that Velnelor uses: each control is a thin subclass of the Windows
// Forms control that does the same work. Skins are rendering only, so the skin calls do nothing.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public class XtraForm : Form
    {
    }

    public class SimpleButton : Button
    {
    }

    public class LabelControl : Label
    {
        public LabelControl()
        {
            AutoSize = true;
        }
    }

    public class GroupControl : GroupBox
    {
    }

    public class PanelControl : Panel
    {
    }

    public class XtraScrollableControl : Panel
    {
        public XtraScrollableControl()
        {
            AutoScroll = true;
        }
    }

    public class PictureEdit : PictureBox
    {
    }

    public class ListBoxControl : ListBox, ISupportInitialize
    {
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    /// <summary>
    /// Value is what the box shows: it takes in typed text first, and a value set is shown even when
    /// it equals the old one. A value outside Minimum..Maximum is brought to the nearest limit
    /// instead of throwing.
    /// </summary>
    public class SpinEdit : NumericUpDown
    {
        public new decimal Value
        {
            get
            {
                ValidateEditText();
                return base.Value;
            }
            set
            {
                base.Value = Math.Max(Minimum, Math.Min(Maximum, value));
                UpdateEditText();
            }
        }
    }

    public class ComboBoxEdit : ComboBox
    {
        public ComboBoxEdit()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
        }
    }

    /// <summary>
    /// Its items are Controls.ImageComboBoxItem; EditValue is the Value of the selected item.
    /// </summary>
    public class ImageComboBoxEdit : ComboBoxEdit
    {
        public object EditValue
        {
            get { return SelectedItem == null ? null : ((Controls.ImageComboBoxItem)SelectedItem).Value; }
            set
            {
                foreach (Controls.ImageComboBoxItem Item in Items)
                {
                    if (Equals(Item.Value, value))
                    {
                        SelectedItem = Item;
                    }
                }
            }
        }
    }

    public class ToggleSwitch : CheckBox
    {
        public bool IsOn
        {
            get { return Checked; }
            set { Checked = value; }
        }
    }

    /// <summary>
    /// One radio button an item, stacked; SelectedIndex is the checked one (-1: none).
    /// </summary>
    public class RadioGroup : FlowLayoutPanel
    {
        public RadioGroup()
        {
            FlowDirection = FlowDirection.TopDown;
        }

        public void AddItems(params string[] Items)
        {
            foreach (string Item in Items)
            {
                Controls.Add(new RadioButton { Text = Item, AutoSize = true });
            }
        }

        public int SelectedIndex
        {
            get
            {
                for (int I = 0; I < Controls.Count; I++)
                {
                    if (((RadioButton)Controls[I]).Checked) return I;
                }
                return -1;
            }
            set
            {
                for (int I = 0; I < Controls.Count; I++)
                {
                    ((RadioButton)Controls[I]).Checked = I == value;
                }
            }
        }
    }

    public static class XtraMessageBox
    {
        public static DialogResult Show(string Text, string Caption, MessageBoxButtons Buttons, MessageBoxIcon Icon)
        {
            return MessageBox.Show(Text, Caption, Buttons, Icon);
        }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public class ImageComboBoxItem
    {
        private readonly string Description;

        public object Value { get; private set; }

        public ImageComboBoxItem(string Description, object Value)
        {
            this.Description = Description;
            this.Value = Value;
        }

        public override string ToString()
        {
            return Description;
        }
    }
}

namespace DevExpress.XtraTab
{
    public class XtraTabControl : TabControl
    {
    }

    public class XtraTabPage : TabPage
    {
    }
}

namespace DevExpress.Utils
{
    public class ImageCollection
    {
    }
}

namespace DevExpress.Skins
{
    public static class SkinManager
    {
        public static void EnableFormSkins()
        {
        }
    }
}

namespace DevExpress.UserSkins
{
    public static class BonusSkins
    {
        public static void Register()
        {
        }
    }
}

namespace DevExpress.LookAndFeel
{
    public class UserLookAndFeel
    {
        public static readonly UserLookAndFeel Default = new UserLookAndFeel();

        public void SetSkinStyle(string SkinName)
        {
        }
    }
}
