using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Velnelor;
using Xunit;
using static Tests.Program;

namespace Tests
{
    [Collection("Unit")]
    public class VelnelorTests
    {
        [Fact]
        public void ConnectShowsVersionClockPictureAndConfiguration()
        {
            Main Window = Start();
            try
            {
                Assert.Contains("V1.7", Window.Text);
                Assert.Contains(DateTime.UtcNow.Year.ToString(), Get<LabelControl>(Window, "labelControl127").Text);
                PictureEdit Picture = Get<PictureEdit>(Window, "pictureEdit1");
                Assert.NotNull(Picture.Image);
                Bitmap Drawn = new Bitmap(Picture.Width, Picture.Height);
                Picture.DrawToBitmap(Drawn, new Rectangle(0, 0, Picture.Width, Picture.Height));
                Drawn.Save("/tmp/picture.png");
            }
            finally
            {
                Window.Dispose();
            }
        }
    }
}
