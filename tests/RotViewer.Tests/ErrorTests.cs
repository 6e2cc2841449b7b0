using System.Collections.Generic;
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
            // The open dialog, then the message; a null one: the message of the exception the open ends in
            string[][] cases =
            {
                new[] { "btnOpenROT_Click", notrot, "Not a ROT file :" + notrot, Files.Write("pic.ROT", Files.Rot(1024)) },
                new[] { "btnOpenROT_Click", badrot, "Incorrect ROT file :" + badrot, Files.Write("pic.ROT", Files.Rot(1028)) },
                new[] { "btnOpenTGA_Click", Files.Write("pic.TGA", png), "Error reading TGA file !!!", Files.Write("pic.TGA", Files.Tga(24, false)) },
                new[] { "btnOpenTGA_Click", Files.Write("pic.TGA", Files.Tga(16, false)), "Error reading TGA file !!!", Files.Write("pic.TGA", Files.Tga(32, true)) },
                new[] { "btnOpenTGA_Click", Files.Write("pic.TGA", Files.Tga(24, true).Take(40).ToArray()), null, Files.Write("pic.TGA", Files.Tga(24, true)) },
                new[] { "btnOpenDDS_Click", Files.Write("pic.DDS", png), "Not a DDS File !!!", Files.Write("pic.DDS", Files.Dds(1)) },
                new[] { "btnOpenDDS_Click", Files.Write("pic.DDS", Encoding.ASCII.GetBytes("DDS 1234")), "Error loading DDS File !!!", Files.Write("pic.DDS", Files.Dds(2)) },
            };
            using (frmMain f = Ui.Start())
            {
                PictureBox pictureBox1 = Ui.Get<PictureBox>(f, "pictureBox1");
                Ui.Open(f, "btnOpenTGA_Click", Files.Write("pic.TGA", Files.Tga(24, false)));
                foreach (string[] c in cases)
                {
                    List<string> seen = Ui.Open(f, c[0], c[1]);
                    Assert.Equal(2, seen.Count);
                    Assert.Equal(c[2] ?? seen[1], seen[1]);
                    f.Refresh();
                    // The image menu and a save still act on the picture shown
                    int corner = Ui.At(f, 7, 7);
                    foreach (string item in new[] { "flipVerticalToolStripMenuItem_Click", "flipHorizontalToolStripMenuItem_Click", "mipMapLevel00ToolStripMenuItem_Click", "copyToClipboardToolStripMenuItem_Click" })
                    {
                        Ui.Click(f, item);
                    }
                    Assert.Equal(corner, Ui.At(f, 0, 0));
                    string saved = Files.Write("saved.TGA", null);
                    Assert.Contains("You image successfully saved !\n" + saved, Ui.Click(f, "btnSaveAs_Click", SaveTests.Save(saved, 3, null)));
                    Ui.Open(f, c[0], c[3]);
                    f.Refresh();
                    Assert.Equal(new Size(8, 8), pictureBox1.Image.Size);
                }
            }
        }
    }
}
