/*
 * Adapts the shared simple connection editor for Sybase. The constructor hides the second-type
 * panel, moves panel1 up under the server group box and shrinks the form by that distance, and
 * before binding, the alias box is filled from GetServerList.
 */
using nyaqt.Plugins;
using System.Windows.Forms;

namespace nyaqt.MonoSybasePlugin
{
    internal class SybaseSimpleConnectionEditor2 : SimpleConnectionEditorType2
    {

        public SybaseSimpleConnectionEditor2()
        {
            InitializeComponent();
            type2Panel.Visible = false;
            ServerBox = ServerBox1;

            int dy = panel1.Bottom;
            panel1.Top = serverGroupBox.Bottom;
            Height -= dy - panel1.Bottom;

        }

        private void InitializeComponent()
        {
        }

        protected override void EditConnection_PreBind()
        {
            var list = _connectionInfo.ConnectionProperties.GetServerList();
            foreach (var item in list) AliasBox.Items.Add(item);
        }

    }
}
