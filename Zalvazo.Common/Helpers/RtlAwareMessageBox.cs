/*
 * Wraps MessageBox.Show so the options follow the current UI culture: right-to-left cultures get
 * RTL reading and right alignment. MessageBoxOK is the single OK-button form.
 */
using System.Globalization;
using System.Windows.Forms;

namespace Zalvazo.MessageBox
{
    /// <summary>
    /// A message box that reads right to left when the UI culture does.
    /// </summary>
    public static class RtlAwareMessageBox
    {
        public static DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons)
        {
            // Zero means no options, which is the left-to-right layout every other culture gets.
            MessageBoxOptions options = 0;
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                options = MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign;
            }

            return System.Windows.Forms.MessageBox.Show(text, caption, buttons, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, options);
        }

        public static DialogResult MessageBoxOK(string text, string caption)
        {
            return ShowMessage(text, caption, MessageBoxButtons.OK);
        }
    }
}
