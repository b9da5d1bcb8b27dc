/*
 * Starts the application on a single-threaded apartment thread. It turns on visual styles and
 * DevExpress form skins, selects the iMaginary skin, then runs the Main form until it closes.
 */
using DevExpress.Skins;
using DevExpress.UserSkins;
using DevExpress.LookAndFeel;
using System;
using System.Windows.Forms;

namespace Velnelor
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            SkinManager.EnableFormSkins();
            BonusSkins.Register();
            UserLookAndFeel.Default.SetSkinStyle("iMaginary");
            
            Application.Run(new Main());
        }
    }
}
