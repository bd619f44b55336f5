using App;
using System;
using System.Windows.Forms;

namespace CYBERA
{
    /// <summary>
    /// MessageBox.Show on the UI thread, since some messages come from receive handlers; each
    /// message is logged as well.
    /// </summary>
    public static class TalmeroMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            Logger2.Info(caption + ": " + text);
            Form owner = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            if ((owner != null) && owner.InvokeRequired)
                return (DialogResult)owner.Invoke(new Func<DialogResult>(() => MessageBox.Show(owner, text, caption, buttons, icon)));
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }
}
