using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Velnelor;

namespace Tests
{
    /// <summary>
    /// Starts Main as Program.Main does and reaches its private members.
    /// </summary>
    static class Program
    {
        public static Main Start()
        {
            Main Window = new Main();
            Window.Show();
            Unit.Pump(() => Get<Boolean>(Window, "ParametersRWRead") == false && Window.Text.Contains("V1."));
            return Window;
        }

        public static T Get<T>(object Target, string Name)
        {
            return (T)Target.GetType().GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(Target);
        }

        public static object Call(object Target, string Name, params object[] Arguments)
        {
            return Target.GetType().GetMethod(Name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).Invoke(Target, Arguments);
        }

        public static void Click(object Target, string Button)
        {
            Call(Target, Button + "_Click", null, EventArgs.Empty);
        }
    }
}
