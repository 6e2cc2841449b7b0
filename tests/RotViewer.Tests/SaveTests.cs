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

        static int[] Pixels(frmMain f)
        {
            return new[] { Ui.At(f, 0, 0), Ui.At(f, 7, 0), Ui.At(f, 0, 7), Ui.At(f, 7, 7) };
        }

        [Theory]
        [InlineData("btnOpenTGA_Click", "pic.TGA", 24)]
        [InlineData("btnOpenDDS_Click", "pic.DDS", 0)]
        public void SaveRotWithTgaDataOpensAgainWithTheSamePicture(string open, string name, int bpp)
        {
            using (frmMain f = Ui.Start())
            {
                Ui.Open(f, open, Files.Write(name, bpp == 0 ? Files.Dds(1) : Files.Tga(bpp, true)));
                int[] shown = Pixels(f);
                string saved = Files.Write("saved.ROT", null);
                Assert.Contains("You image successfully saved !\n" + saved, Ui.Click(f, "btnSaveAs_Click", Save(saved, 1, true)));
                Ui.Open(f, "button1_Click", saved);
                Assert.Contains("Contains TGA file", Ui.Get<RichTextBox>(f, "rchText").Text);
                Assert.Equal(Enumerable.Range(0, frmMain.ImgsList.Count), frmMain.ImgsList.Select(m => (int)m.Num));
                Assert.Equal(shown, Pixels(f));
            }
        }

        [Theory]
        [InlineData("btnOpenDDS_Click", "pic.DDS")]
        [InlineData("button1_Click", "pic.ROT")]
        public void SaveRotWithDdsDataKeepsAllLevels(string open, string name)
        {
            using (frmMain f = Ui.Start())
            {
                Ui.Open(f, open, Files.Write(name, open == "button1_Click" ? Files.Rot(1029) : Files.Dds(4)));
                int[] shown = Pixels(f);
                byte[][] levels = frmMain.ImgsList.Select(m => m.ImageData).ToArray();
                string saved = Files.Write("saved.ROT", null);
                Assert.Contains("You image successfully saved !\n" + saved, Ui.Click(f, "btnSaveAs_Click", Save(saved, 1, false)));
                Ui.Open(f, "button1_Click", saved);
                Assert.Contains("Contains DXT5 file", Ui.Get<RichTextBox>(f, "rchText").Text);
                Assert.Equal(levels, frmMain.ImgsList.Select(m => m.ImageData).ToArray());
                Assert.Equal(shown, Pixels(f));
            }
        }

        [Fact]
        public void SaveTgaOpensAgainWithTheSamePicture()
        {
            using (frmMain f = Ui.Start())
            {
                Ui.Open(f, "btnOpenTGA_Click", Files.Write("pic.TGA", Files.Tga(32, false)));
                int[] shown = Pixels(f);
                string saved = Files.Write("saved.TGA", null);
                Ui.Click(f, "btnSaveAs_Click", Save(saved, 3, null));
                Ui.Open(f, "btnOpenTGA_Click", saved);
                Assert.Equal(shown, Pixels(f));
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
