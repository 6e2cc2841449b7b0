using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace RotViewer.Tests
{
    public class ErrorTests
    {
        [Fact]
        public void FailedOpenShowsItsMessageAndTheNextGoodFileOpens()
        {
            byte[] png = { 0x89, 0x50, 0x4E, 0x47, 13, 10, 26, 10, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, 8, 0, 0, 0, 8, 8, 6, 0, 0, 0 };
            string notrot = Files.Write("pic.ROT", png), badrot = Files.Write("bad.ROT", Files.Rot(1028).Take(80).ToArray());
            string[][] cases =
            {
                new[] { "button1_Click", notrot, "Not a ROT file :" + notrot, Files.Write("pic.ROT", Files.Rot(1024)) },
                new[] { "button1_Click", badrot, "Incorrect ROT file :" + badrot, Files.Write("pic.ROT", Files.Rot(1028)) },
                new[] { "btnOpenTGA_Click", Files.Write("pic.TGA", png), "Error reading TGA file !!!", Files.Write("pic.TGA", Files.Tga(24, false)) },
                new[] { "btnOpenDDS_Click", Files.Write("pic.DDS", png), "Not a DDS File !!!", Files.Write("pic.DDS", Files.Dds(1)) },
                new[] { "btnOpenDDS_Click", Files.Write("pic.DDS", Encoding.ASCII.GetBytes("DDS 1234")), "Error loading DDS File !!!", Files.Write("pic.DDS", Files.Dds(2)) },
            };
            using (frmMain f = Ui.Start())
            {
                PictureBox pictureBox1 = Ui.Get<PictureBox>(f, "pictureBox1");
                foreach (string[] c in cases)
                {
                    Assert.Contains(c[2], Ui.Open(f, c[0], c[1]));
                    f.Refresh();
                    Ui.Open(f, c[0], c[3]);
                    f.Refresh();
                    Assert.Equal(new Size(8, 8), pictureBox1.Image.Size);
                }
            }
        }
    }
}
