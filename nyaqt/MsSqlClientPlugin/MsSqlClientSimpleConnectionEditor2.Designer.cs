using System;
using System.Windows.Forms;

namespace nyaqt.MsSqlClientPlugin
{
    partial class MsSqlClientSimpleConnectionEditor2
    {
        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // MsSqlClientSimpleConnectionEditor2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Name = "MsSqlClientSimpleConnectionEditor2";
            this.Load += new System.EventHandler(this.MsSqlClientSimpleConnectionEditor2_Load);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
