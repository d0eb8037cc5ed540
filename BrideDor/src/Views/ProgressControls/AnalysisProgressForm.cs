/*
 * Modal progress form shown while an analysis runs; its title is set by the caller.
 */
using System.Windows.Forms;

namespace BrideDor.Views.ProgressControls
{
    public class AnalysisProgressForm : Form
    {
        public AnalysisProgressForm()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new System.Drawing.Size(360, 60);
            Controls.Add(new ProgressBar { Style = ProgressBarStyle.Marquee, Dock = DockStyle.Fill });
        }
    }
}
