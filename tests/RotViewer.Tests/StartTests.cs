using System.Windows.Forms;
using Xunit;

namespace RotViewer.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowStartsWithButtonsBesideThePicture()
        {
            using (frmMain f = Ui.Start())
            {
                Panel panel1 = Ui.Get<Panel>(f, "panel1");
                Button btnOpenROT = Ui.Get<Button>(f, "btnOpenROT");
                Assert.True(f.Visible);
                Assert.True(panel1.Right <= btnOpenROT.Left);
            }
        }
    }
}
