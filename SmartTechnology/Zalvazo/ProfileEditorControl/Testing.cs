using System.Drawing;
using System.Windows.Forms;
using Pr0fileEditorForms;

namespace Zalvazo.ProfileEditorControl
{
    /// <summary>
    /// Modal dialog shown while a profile is being tried on the device; closing it ends the test.
    /// </summary>
    class Testing : Form
    {
        public Testing()
        {
            RichTextBox text = new RichTextBox();
            text.Rtf = Localize.TestRTF;
            text.ReadOnly = true;
            text.BorderStyle = BorderStyle.None;
            text.BackColor = SystemColors.Window;
            text.Dock = DockStyle.Fill;

            Button ok = new Button();
            ok.Text = Localize.OK;
            ok.DialogResult = DialogResult.OK;
            ok.Dock = DockStyle.Bottom;

            Text = Localize.TestTitle;
            ClientSize = new Size(360, 160);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AcceptButton = ok;
            Controls.Add(text);
            Controls.Add(ok);
        }
    }
}
