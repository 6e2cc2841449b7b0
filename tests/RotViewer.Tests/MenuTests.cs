using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace RotViewer.Tests
{
    public class MenuTests
    {
        static readonly int Red = Color.Red.ToArgb(), Green = Color.Lime.ToArgb(), Blue = Color.Blue.ToArgb();

        static string Key(frmMain f, Keys key)
        {
            typeof(frmMain).GetMethod("frmMain_KeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(f, new object[] { f, new KeyEventArgs(key) });
            return Ui.Get<Label>(f, "label1").Text;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FlipsChangeTheShownLevelAndStay(bool alpha)
        {
            using (frmMain f = Ui.Start())
            {
                Assert.Equal(new[] { "You must load image first !" }, Ui.Click(f, "flipVerticalToolStripMenuItem_Click"));
                frmMain.usealpha = alpha;
                Ui.Open(f, "btnOpenROT_Click", Files.Write("pic.ROT", Files.Rot(1028)));
                f.Refresh();
                Assert.Equal(Blue, Ui.At(f, 0, 0));
                Ui.Click(f, "flipVerticalToolStripMenuItem_Click");
                Assert.Equal(Red, Ui.At(f, 0, 0));
                Key(f, Keys.PageDown);
                Key(f, Keys.PageUp);
                Assert.Equal(Red, Ui.At(f, 0, 0));
                Ui.Click(f, "flipHorizontalToolStripMenuItem_Click");
                Assert.Equal(Green, Ui.At(f, 0, 0));
            }
        }

        [Fact]
        public void MipLevelsStepAndStopAtTheFirstAndLast()
        {
            using (frmMain f = Ui.Start())
            {
                Ui.Open(f, "btnOpenROT_Click", Files.Write("pic.ROT", Files.Rot(1029)));
                Assert.Equal("MipMap Level [0]", Key(f, Keys.PageUp));
                Assert.Equal("MipMap Level [1]", Key(f, Keys.PageDown));
                Ui.Click(f, "pageDownNextMipMapToolStripMenuItem_Click");
                Ui.Click(f, "pageDownNextMipMapToolStripMenuItem_Click");
                Assert.Equal("MipMap Level [3]", Key(f, Keys.PageDown));
                Assert.Equal(1, Ui.Get<PictureBox>(f, "pictureBox1").Image.Width);
                Ui.Click(f, "pageUpToolStripMenuItem_Click");
                Assert.Equal("MipMap Level [0]", Key(f, Keys.Home));
                Key(f, Keys.PageDown);
                Ui.Click(f, "mipMapLevel00ToolStripMenuItem_Click");
                Assert.Equal("MipMap Level [0]", Ui.Get<Label>(f, "label1").Text);
                Assert.Equal(8, Ui.Get<PictureBox>(f, "pictureBox1").Image.Width);
                // A TGA opened after another level was shown starts at its only level
                Key(f, Keys.PageDown);
                Ui.Open(f, "btnOpenTGA_Click", Files.Write("pic.TGA", Files.Tga(24, false)));
                Assert.Equal("MipMap Level [0]", Ui.Get<Label>(f, "label1").Text);
                Ui.Click(f, "flipVerticalToolStripMenuItem_Click");
            }
        }

        [Fact]
        public void LoadFlippedOffShowsDdsAsStored()
        {
            using (frmMain f = Ui.Start())
            {
                string dds = Files.Write("pic.DDS", Files.Dds(1));
                Ui.Open(f, "btnOpenDDS_Click", dds);
                Assert.Equal(Blue, Ui.At(f, 0, 0));
                Assert.Equal(new[] { "You must reload image to take effects !" }, Ui.Click(f, "loadFlipedToolStripMenuItem_Click"));
                Ui.Open(f, "btnOpenDDS_Click", dds);
                Assert.Equal(Red, Ui.At(f, 0, 0));
            }
        }

        [Fact]
        public void ShowAlphaKeepsTransparentPartsAfterReload()
        {
            using (frmMain f = Ui.Start())
            {
                string tga = Files.Write("pic.TGA", Files.Tga(32, false)), dds = Files.Write("pic.DDS", Files.Dds(4));
                Ui.Open(f, "btnOpenTGA_Click", tga);
                Assert.Equal(255, Color.FromArgb(Ui.At(f, 7, 7)).A);
                Ui.Click(f, "showAlphaChanelToolStripMenuItem_Click");
                Ui.Open(f, "btnOpenTGA_Click", tga);
                Assert.Equal(PixelFormat.Format32bppArgb, frmMain.BitMapsList[0].PixelFormat);
                Assert.Equal(new byte[] { 255, 0 }, new[] { Color.FromArgb(Ui.At(f, 0, 0)).A, Color.FromArgb(Ui.At(f, 7, 7)).A });
                Ui.Open(f, "btnOpenDDS_Click", dds);
                Assert.Equal(new byte[] { 255, 0 }, new[] { Color.FromArgb(Ui.At(f, 0, 7)).A, Color.FromArgb(Ui.At(f, 7, 0)).A });
            }
        }
    }
}
