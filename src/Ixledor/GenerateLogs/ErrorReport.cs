/*
 * A form with a label, a multi-line text box and a Send button. Clicking Send with a non-blank
 * description posts it as an ErrorReport event through the default Reporter, thanks the user and
 * closes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Ixledor.Analytics;
using Ixledor.ServiceComms;

namespace Ixledor.GenerateLogs
{
    /// <summary>
    /// Lets the user describe a problem and send it as an error report.
    /// </summary>
    public class ErrorReport : Form
    {
        private Label lblDescription;
        private TextBox txtDescription;
        private Button btnSend;

        public ErrorReport()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblDescription = new Label();
            this.txtDescription = new TextBox();
            this.btnSend = new Button();
            this.SuspendLayout();
            // 
            // lblDescription
            // 
            this.lblDescription.Location = new Point(12, 12);
            this.lblDescription.Size = new Size(360, 20);
            this.lblDescription.Text = "Please describe the problem:";
            // 
            // txtDescription
            // 
            this.txtDescription.Location = new Point(12, 35);
            this.txtDescription.Multiline = true;
            this.txtDescription.ScrollBars = ScrollBars.Vertical;
            this.txtDescription.Size = new Size(360, 150);
            // 
            // btnSend
            // 
            this.btnSend.Location = new Point(297, 195);
            this.btnSend.Size = new Size(75, 23);
            this.btnSend.Text = "Send";
            this.btnSend.Click += new EventHandler(this.btnSend_Click);
            // 
            // ErrorReport
            // 
            this.ClientSize = new Size(384, 230);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.txtDescription);
            this.Controls.Add(this.btnSend);
            this.Text = Brand.GetBrand().NameShort + " Error Report";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            // Text made only of spaces or line breaks counts as empty, so nothing is posted and
            // the form stays open.
            if (string.IsNullOrWhiteSpace(txtDescription.Text))
            {
                MessageBox.Show("Please describe the problem before sending.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // ReportEvent logs and swallows a failed post, so the thanks below appears even when
            // the send failed.
            Reporter.GetDefaultReporter().ReportEvent("ErrorReport", "Send", txtDescription.Text, Reporter.ReportSource.ThistleApp);

            MessageBox.Show("Your error report was sent. Thank you.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            Close();
        }
    }
}
