using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Velnelor;

namespace Tests
{
    /// <summary>
    /// Starts Main as Program.Main does, on the stand-in unit, and reaches its private members.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Returns once the unit is connected and its configuration is in the controls.
        /// </summary>
        public static Main Start()
        {
            Main Window = new Main();
            Window.Show();
            Unit.Pump(() => Window.Text.Contains("V1.") && !Get<bool>(Window, "ParametersRWRead"));
            return Window;
        }

        public static T Get<T>(object Target, string Name)
        {
            return (T)Target.GetType().GetField(Name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(Target);
        }

        public static void Set(object Target, string Name, object Value)
        {
            Target.GetType().GetField(Name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).SetValue(Target, Value);
        }

        public static object Call(object Target, string Name, params object[] Arguments)
        {
            return Target.GetType().GetMethod(Name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(Target, Arguments);
        }

        /// <summary>
        /// Types text into a spin editor's box as a user does.
        /// </summary>
        public static void Type(SpinEdit Edit, string Text)
        {
            Edit.Controls.OfType<TextBox>().Single().Text = Text;
        }

        /// <summary>
        /// Runs a button's or the timer's handler as a click or a tick does.
        /// </summary>
        public static void Raise(object Target, string Handler)
        {
            Call(Target, Handler, null, EventArgs.Empty);
        }
    }
}
