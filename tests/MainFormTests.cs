using System.Windows.Forms;
using Xunit;

namespace Metin2Patcher.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void LaunchShowsTheWindowWithPlayDisabled()
        {
            using (var form = new MainForm())
            {
                Assert.Equal(PatcherConfig.WindowTitle, form.Text);
                Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
                Assert.Equal(new System.Drawing.Size(PatcherConfig.WindowWidth, PatcherConfig.WindowHeight), form.Size);
                Assert.Equal(PatcherConfig.Design.BackgroundColor, form.BackColor);
                foreach (string name in new[] { "statusLabel", "configButton", "closeButton", "minimizeButton", "newsDisplayPanel", "currentProgressBar", "totalProgressBar" })
                    Assert.True(form.Controls.ContainsKey(name), name);
                Assert.False(form.Controls["playButton"].Enabled);
                Assert.Equal(PatcherConfig.Messages.NotVerified, form.Controls["statusLabel"].Text);
            }
        }
    }
}
