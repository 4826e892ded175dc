using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using nyaqt.Plugins;

namespace nyaqt
{
    /// <summary>
    /// A plug-in's connection editor in a dialog with OK and Cancel.
    /// </summary>
    class ConnectionDialog : Form
    {
        public ConnectionDialog(SimpleConnectionEditorType2 editor, ConnectionInfo info, List<NyaqtConnectionStringBuilder> recent)
        {
            editor.EditConnection(info.Factory, info, recent);
            Text = "Connect";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(editor.Width - 170, editor.Height + 8) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(editor.Width - 85, editor.Height + 8) };
            // Pressed with Enter, OK leaves the focus in its box: taking the focus validates that
            // box, so what was typed there counts.
            ok.Click += (sender, e) => ok.Focus();
            Controls.Add(editor);
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(editor.Width, ok.Bottom + 8);
        }
    }
}
