/*
 * Checks that progress reported through the shared PrerequisiteManager singleton moves the form's
 * progress bar while the form is shown, and leaves the bar unchanged after the form is hidden.
 */
using System.Linq;
using System.Windows.Forms;
using Gui;
using SharpSetup.Prerequisites.Base;
using Xunit;

public class SilentModeProgressFormTests
{
    [Fact]
    public void ProgressReachesTheFormOnlyWhileItIsVisible()
    {
        using (var form = new SilentModeProgressForm())
        {
            // Single fails the test unless the child control holds exactly one progress bar.
            ProgressBar bar = form.Controls["installationProgress1"].Controls.OfType<ProgressBar>().Single();
            form.Show();
            PrerequisiteManager.Instance.ReportProgress(null, "Installing", 500000);
            Assert.Equal(500000, bar.Value);
            form.Hide();
            PrerequisiteManager.Instance.ReportProgress(null, "Installing", 900000);
            Assert.Equal(500000, bar.Value);
        }
    }
}
