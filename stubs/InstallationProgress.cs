// Stand-in for SharpSetup.UI.Controls.InstallationProgress, the installer framework's progress control,
// which can't be had here: while it listens, it shows the progress that PrerequisiteManager reports.
using System;
using System.Windows.Forms;
using SharpSetup.Prerequisites.Base;

namespace SharpSetup.UI.Controls
{
    public class InstallationProgress : UserControl
    {
        private readonly ProgressBar progressBar = new ProgressBar { Dock = DockStyle.Top, Maximum = 1000000 };
        private readonly Label detailsLabel = new Label { Dock = DockStyle.Fill };

        public InstallationProgress()
        {
            Controls.Add(detailsLabel);
            Controls.Add(progressBar);
        }

        /// <summary>Whether the text of each step is shown under the bar.</summary>
        public bool ShowDetails { get; set; }

        public void StartListening()
        {
            PrerequisiteManager.Instance.Progress -= Instance_Progress;
            PrerequisiteManager.Instance.Progress += Instance_Progress;
        }

        public void StopListening()
        {
            PrerequisiteManager.Instance.Progress -= Instance_Progress;
        }

        void Instance_Progress(object sender, PrerequisiteProgressEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<PrerequisiteProgressEventArgs>(Instance_Progress), sender, e);
                return;
            }
            progressBar.Style = e.PartsPerMillion < 0 ? ProgressBarStyle.Marquee : ProgressBarStyle.Blocks;
            if (e.PartsPerMillion >= 0)
                progressBar.Value = Math.Min(e.PartsPerMillion, progressBar.Maximum);
            if (ShowDetails && !string.IsNullOrEmpty(e.Description))
                detailsLabel.Text = e.Description;
        }
    }
}
