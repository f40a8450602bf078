using System.Windows.Forms;
using Microsoft.Reporting.WinForms;

namespace SOLRELIO.DortaTro.MVPlugIn
{
    /// <summary>
    /// Text boxes of a report viewer's toolbar (page number, find) inside a WPF
    /// WindowsFormsHost do not take the keyboard focus when clicked; this gives it to them.
    /// </summary>
    public static class ToolStripTextBoxFixer
    {
        public static void FixToolbarTextBoxes(ReportViewer viewer)
        {
            if (viewer != null)
            {
                FixControls(viewer.Controls);
            }
        }

        private static void FixControls(Control.ControlCollection controls)
        {
            foreach (Control control in controls)
            {
                ToolStrip toolStrip = control as ToolStrip;
                if (toolStrip != null)
                {
                    foreach (ToolStripItem item in toolStrip.Items)
                    {
                        ToolStripTextBox textBox = item as ToolStripTextBox;
                        if (textBox != null)
                        {
                            textBox.TextBox.MouseDown += (sender, e) => ((Control)sender).Focus();
                        }
                    }
                }
                FixControls(control.Controls);
            }
        }
    }
}
