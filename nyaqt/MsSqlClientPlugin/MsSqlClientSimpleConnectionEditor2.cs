/*
 * Sets up a SQL Server connection editor on top of SimpleConnectionEditorType2. It hides the
 * server group box, moves the second panel into its place and points ServerBox at ServerBox2; the
 * Load handler and the pre-bind override do nothing.
 */
using System;
using System.Windows.Forms;
using nyaqt.Plugins;

namespace nyaqt.MsSqlClientPlugin
{
    internal partial class MsSqlClientSimpleConnectionEditor2 : SimpleConnectionEditorType2
    {
        public MsSqlClientSimpleConnectionEditor2()
        {
            InitializeComponent();

            serverGroupBox.Visible = false;
            type2Panel.Top = serverGroupBox.Top;
            ServerBox = ServerBox2;
            // If panel1's bottom goes from 300 to 220, the control shrinks by 80.
            int oldbottom = panel1.Bottom;
            panel1.Top = type2Panel.Bottom; // moves the OK|Cancel buttons
            // how much did it move? Shrink the control.
            Height -= oldbottom - panel1.Bottom; 
        }
        private void MsSqlClientSimpleConnectionEditor2_Load(object sender, EventArgs e)
        {
        }
        protected override void EditConnection_PreBind()
        {
        }
    }
}
