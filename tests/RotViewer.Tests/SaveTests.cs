using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace RotViewer.Tests
{
    public class SaveTests
    {
        // Answers the save dialog with the path and filter, the ROT data dialog with TGA, DDS
        // or Cancel (tga null), message boxes with OK
        internal static Action<Form> Save(string path, int filter, bool? tga)
        {
            return d =>
            {
                if (d is frmSelOutFile && tga == null)
                {
                    ((Button)d.CancelButton).PerformClick();
                    return;
                }
                if (d is frmSelOutFile)
                {
                    d.Controls[0].Controls.OfType<RadioButton>().First(r => r.Text.StartsWith(tga.Value ? "TGA" : "DDS")).Checked = true;
                }
                ComboBox[] boxes = d.Controls.OfType<ComboBox>().Where(c => c.GetType() == typeof(ComboBox)).ToArray();
                if (boxes.Length == 2)
                {
                    boxes.First(c => c.DropDownStyle == ComboBoxStyle.DropDownList).SelectedIndex = filter - 1;
                    boxes.First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                }
                ((Button)d.AcceptButton).PerformClick();
            };
        }

        static int[] Pixels(frmMain f, int last = 7)
        {
            return new[] { Ui.At(f, 0, 0), Ui.At(f, last, 0), Ui.At(f, 0, last), Ui.At(f, last, last) };
        }

        [Theory]
        [InlineData("btnOpenTGA_Click", "pic.TGA", 6)]
        [InlineData("btnOpenDDS_Click", "pic.DDS", 8)]
        public void SaveRotWithTgaDataOpensAgainWithTheSamePicture(string open, string name, int size)
        {
            using (frmMain f = Ui.Start())
            {
                // A 24-bit row of 6 pixels ends with 2 bytes of padding in the bitmap
                Ui.Open(f, open, Files.Write(name, size == 8 ? Files.Dds(1) : Files.Tga(24, false, size)));
                int[] shown = Pixels(f, size - 1);
                string saved = Files.Write("saved.ROT", null);
                Assert.Contains("You image successfully saved !\n" + saved, Ui.Click(f, "btnSaveAs_Click", Save(saved, 1, true)));
                Ui.Open(f, "btnOpenROT_Click", saved);
                Assert.Contains("Contains TGA file", Ui.Get<RichTextBox>(f, "rchText").Text);
                Assert.Equal(Enumerable.Range(0, frmMain.ImgsList.Count), frmMain.ImgsList.Select(m => (int)m.Num));
                Assert.Equal(shown, Pixels(f, size - 1));
            }
        }

        [Theory]
        [InlineData("btnOpenDDS_Click", "pic.DDS")]
        [InlineData("btnOpenROT_Click", "pic.ROT")]
        public void SaveRotWithDdsDataKeepsAllLevels(string open, string name)
        {
            using (frmMain f = Ui.Start())
            {
                Ui.Open(f, open, Files.Write(name, open == "btnOpenROT_Click" ? Files.Rot(1029) : Files.Dds(4)));
                int[] shown = Pixels(f);
                byte[][] levels = frmMain.ImgsList.Select(m => m.ImageData).ToArray();
                string saved = Files.Write("saved.ROT", null);
                Assert.Contains("You image successfully saved !\n" + saved, Ui.Click(f, "btnSaveAs_Click", Save(saved, 1, false)));
                Ui.Open(f, "btnOpenROT_Click", saved);
                Assert.Contains("Contains DXT5 file", Ui.Get<RichTextBox>(f, "rchText").Text);
                Assert.Equal(levels, frmMain.ImgsList.Select(m => m.ImageData).ToArray());
                Assert.Equal(shown, Pixels(f));
            }
        }

        [Theory]
        [InlineData(32, 8)]
        [InlineData(24, 6)]
        public void SaveTgaOpensAgainWithTheSamePicture(int bpp, int size)
        {
            using (frmMain f = Ui.Start())
            {
                Ui.Open(f, "btnOpenTGA_Click", Files.Write("pic.TGA", Files.Tga(bpp, false, size)));
                int[] shown = Pixels(f, size - 1);
                string saved = Files.Write("saved.TGA", null);
                Ui.Click(f, "btnSaveAs_Click", Save(saved, 3, null));
                Ui.Open(f, "btnOpenTGA_Click", saved);
                Assert.Equal(shown, Pixels(f, size - 1));
            }
        }

        [Fact]
        public void CancelWritesNothingAndDdsFromTgaDataIsNotSupportedYet()
        {
            using (frmMain f = Ui.Start())
            {
                string saved = Files.Write("saved.ROT", null);
                Assert.Empty(Ui.Click(f, "btnSaveAs_Click", Save(saved, 1, null)));
                Ui.Open(f, "btnOpenTGA_Click", Files.Write("pic.TGA", Files.Tga(24, false)));
                Assert.Equal(new[] { "Save image as...", "Save ROT file as..." }, Ui.Click(f, "btnSaveAs_Click", Save(saved, 1, null)));
                Assert.False(File.Exists(saved));
                Assert.Contains("It is not supported yet!\n", Ui.Click(f, "btnSaveAs_Click", Save(saved, 2, null)));
                Assert.Equal(new[] { "Save image as...", "Save ROT file as...", "It is not supported yet!\n" }, Ui.Click(f, "btnSaveAs_Click", Save(saved, 1, false)));
            }
        }
    }
}
