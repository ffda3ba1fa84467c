using System.Drawing;
using System.Windows.Forms;

namespace Ixledor.GenerateLogs
{
    /// <summary>
    /// The progress window of the log generation. It is shown on a thread that runs no message
    /// loop, so each change repaints it at once.
    /// </summary>
    public class TempGUI : Form
    {
        private Label lblStatus;
        private ProgressBar progressBar;

        public TempGUI(string title)
        {
            InitializeComponent();
            this.Text = title;
        }

        private void InitializeComponent()
        {
            this.lblStatus = new Label();
            this.progressBar = new ProgressBar();
            this.SuspendLayout();
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new Point(12, 12);
            this.lblStatus.Size = new Size(300, 20);
            // 
            // progressBar
            // 
            this.progressBar.Location = new Point(12, 40);
            this.progressBar.Size = new Size(300, 23);
            // The last step generateLogFile passes.
            this.progressBar.Maximum = 19;
            // 
            // TempGUI
            // 
            this.ClientSize = new Size(324, 75);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }

        public void SetStatusText(string text)
        {
            lblStatus.Text = text;
            RepaintNow();
        }

        public void LogGenerationProgress(int step)
        {
            progressBar.Value = step;
            RepaintNow();
        }

        /// <summary>
        /// Without a message loop, the window and each of its controls are painted here.
        /// </summary>
        private void RepaintNow()
        {
            Refresh();
            foreach (Control control in Controls)
            {
                control.Update();
            }
        }
    }
}
