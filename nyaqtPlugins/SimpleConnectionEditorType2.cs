/*
 * A WinForms control that edits one database connection's server, alias, login, password, database
 * and Windows authentication setting. EditConnection takes a provider factory, a connection info
 * and a list of recent connection builders. It copies the connection's builder, fills the
 * suggestion lists from the recents on the first call, and binds the boxes. Each field handler
 * writes a changed value into the builder copy, pushes the regenerated string and password into
 * the connection info, and then may take a password from a matching recent entry. EditConnection
 * must run before any handler, because every handler reads _connectionStringBuilder,
 * _connectionInfo or _recent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;

namespace nyaqt.Plugins
{
    /// <summary>
    /// Edits one connection. Changes go to a private copy of the connection string builder and are
    /// pushed back into the connection info as each field is validated.
    /// </summary>
    public class SimpleConnectionEditorType2 : UserControl, ISimpleConnectionEdit
    {
        protected DbProviderFactory _factory;
        /// <summary>
        /// The connection being edited. It receives the regenerated connection string and password
        /// after each change, and its ConnectionProperties does the alias matching, server lookup
        /// and database lookup.
        /// </summary>
        protected IConnectionInfo _connectionInfo;
        /// <summary>
        /// The builder copy that the handlers edit. Its ConnectionString is what gets written into
        /// _connectionInfo.
        /// </summary>
        protected NyaqtConnectionStringBuilder _connectionStringBuilder;
        /// <summary>
        /// Holds the caller's list by reference, so CheckKnownPwd sees entries the caller adds
        /// after EditConnection.
        /// </summary>
        protected List<NyaqtConnectionStringBuilder> _recent;

        protected System.Windows.Forms.ComboBox ServerBox;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        protected System.Windows.Forms.Panel type2Panel;
        protected System.Windows.Forms.GroupBox serverGroupBox;
        protected System.Windows.Forms.Panel panel1;
        protected System.Windows.Forms.ComboBox DatabaseBox;
        protected System.Windows.Forms.ComboBox ServerBox1;
        protected System.Windows.Forms.TextBox PwdBox;
        protected System.Windows.Forms.ComboBox AliasBox;
        protected System.Windows.Forms.CheckBox windowsAuthCheckbox;
        protected System.Windows.Forms.ComboBox ServerBox2;
        protected System.Windows.Forms.ComboBox LoginBox;

        /// <summary>
        /// These marker items are compared by reference, not by text, so only these exact objects
        /// act as commands in the lists.
        /// </summary>
        protected object _browseServersItem = "<find servers>";
        protected object _retrieveDbs = "<connect>";

        /// <summary>
        /// The suggestion lists are filled only on the first EditConnection call. Later calls keep
        /// the items already loaded.
        /// </summary>
        protected bool _initialized = false;

        private System.ComponentModel.IContainer components = null;

        public SimpleConnectionEditorType2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies the builder's values into the boxes. The password comes from the connection info
        /// rather than the builder, and the checkbox step last can replace the login text.
        /// </summary>
        void BindControls()
        {
            ServerBox.Text = _connectionStringBuilder.Server;
            DatabaseBox.Text = _connectionStringBuilder.Database;
            LoginBox.Text = _connectionStringBuilder.Login;
            PwdBox.Text = _connectionInfo.Password;
            // Only a string value is read here, and the match ignores case, so "true" also counts.
            // A missing key or a non-string value leaves the box unchecked.
            windowsAuthCheckbox.Checked = "True".Equals(_connectionStringBuilder["Integrated Security"] as string, StringComparison.OrdinalIgnoreCase);
            // Setting Checked raises CheckedChanged only when the value changes, so this explicit
            // call keeps the login and password boxes in step when it stays the same.
            WindowsAuthCheckbox_Dependencies();
        }

        /// <summary>
        /// Can be called again on the same control. Each call replaces the stored factory,
        /// connection and recents, makes a fresh copy and rebinds, but leaves the lists loaded by
        /// the first call in place.
        /// </summary>
        public virtual void EditConnection(DbProviderFactory factory, IConnectionInfo cninfo, List<NyaqtConnectionStringBuilder> recent)
        {
            _recent = recent;
            _factory = factory;
            _connectionInfo = cninfo;

            // The copy is reset from the string that includes the password, so the edited string
            // carries it.
            _connectionStringBuilder = _connectionInfo.ConnectionStringBuilder.Copy();
            _connectionStringBuilder.ConnectionString = _connectionInfo.ConnectionStringWithPwd;

            // Hook for subclasses. It runs before the lists are filled and the fields are bound.
            EditConnection_PreBind();

            if (!_initialized)
            {
                List<string> recentServers = new List<string>();
                List<string> recentLogins = new List<string>();
                List<string> recentDatabases = new List<string>();
                // Set if any one recent entry uses Windows authentication, and never cleared once
                // set.
                bool recentWindowsAuth = false;

                // Empty values are skipped. Duplicates are dropped by exact, case-sensitive match,
                // keeping first-seen order: "srv", "SRV", "srv" gives "srv", "SRV".
                foreach (var item in _recent)
                {
                    if (!string.IsNullOrEmpty(item.Server))
                    {
                        if (!recentServers.Contains(item.Server))
                            recentServers.Add(item.Server);
                    }

                    if (!string.IsNullOrEmpty(item.Login))
                    {
                        if (!recentLogins.Contains(item.Login))
                            recentLogins.Add(item.Login);
                    }

                    if (!string.IsNullOrEmpty(item.Database))
                    {
                        if (!recentDatabases.Contains(item.Database))
                            recentDatabases.Add(item.Database);
                    }

                    // Only the exact text "True" counts here.
                    if(item["Integrated Security"] as string == "True")
                    {
                        recentWindowsAuth = true;
                    }
                }

                ServerBox.Items.Clear();
                foreach (string item in recentServers)
                {
                    ServerBox.Items.Add(item);
                }

                // Added after the recent servers so the command always sits at the end of the
                // list.
                ServerBox.Items.Add(_browseServersItem);

                LoginBox.Items.Clear();
                foreach (string item in recentLogins)
                {
                    LoginBox.Items.Add(item);                    
                }

                // If this changes the value, CheckedChanged fires and writes Integrated Security
                // into the builder and the connection info, so the recent mode is taken only by a
                // connection that has neither a login nor an auth mode of its own.
                if (string.IsNullOrEmpty(_connectionStringBuilder.Login) && _connectionStringBuilder["Integrated Security"] == null)
                    windowsAuthCheckbox.Checked = recentWindowsAuth;

                DatabaseBox.Items.Clear();
                foreach (var item in recentDatabases)
                {
                    DatabaseBox.Items.Add(item);
                }

                // Added last, so the connect command always follows the recent databases.
                DatabaseBox.Items.Add(_retrieveDbs);

                // Set only after every list is filled, so a call that throws while filling will
                // fill again on the next call.
                _initialized = true;
            }   

            // Binding comes after the lists are filled, and the alias lookup comes after the
            // server text is set.
            BindControls();
            SelectAliasFromServer();
        }

        /// <summary>
        /// Does nothing by default. An override can change _connectionStringBuilder, and on the
        /// first call the recent-auth check reads that changed builder, then BindControls shows it.
        /// </summary>
        protected virtual void EditConnection_PreBind()
        {
        }

        /// <summary>
        /// When the control loads, it attaches Validated handlers that write each box's text back
        /// through the builder.
        /// </summary>
        private void SimpleConnectionEditor_Load(object sender, EventArgs e)
        {
            ServerBox.Validated += new EventHandler(Server_Validated);
            DatabaseBox.Validated += new EventHandler(Database_Validated);
            LoginBox.Validated += new EventHandler(Login_Validated);
            PwdBox.Validated += new EventHandler(Pwd_Validated);
        }

        /// <summary>
        /// Runs whenever the password box is validated, even with unchanged text. The connection
        /// string is not regenerated, so the password reaches the connection info only through its
        /// Password property.
        /// </summary>
        void Pwd_Validated(object sender, EventArgs e)
        {
            _connectionStringBuilder.Password = PwdBox.Text;
            _connectionInfo.Password = PwdBox.Text;
        }

        /// <summary>
        /// The test uses ordinal, case-sensitive inequality, so changing "sa" to "SA" counts as a
        /// change and triggers the write and the password lookup.
        /// </summary>
        void Login_Validated(object sender, EventArgs e)
        {
            // Nothing is written when the text is unchanged, so a password already picked from a
            // recent connection is kept.
            if (_connectionStringBuilder.Login != LoginBox.Text)
            {
                _connectionStringBuilder.Login = LoginBox.Text;
                _connectionInfo.ConnectionString = _connectionStringBuilder.ConnectionString;
                // The builder still holds the password it got from ConnectionStringWithPwd, so
                // that password is copied over first.
                _connectionInfo.Password = _connectionStringBuilder.Password;

                // Runs after the new string is stored, so a matching recent entry's password
                // overrides the one just copied.
                CheckKnownPwd();
            }
        }

        /// <summary>
        /// Works like Login_Validated for the database name, including the case-sensitive change
        /// test.
        /// </summary>
        void Database_Validated(object sender, EventArgs e)
        {
            if (_connectionStringBuilder.Database != DatabaseBox.Text)
            {
                _connectionStringBuilder.Database = DatabaseBox.Text;
                _connectionInfo.ConnectionString = _connectionStringBuilder.ConnectionString;
                _connectionInfo.Password = _connectionStringBuilder.Password;

                CheckKnownPwd();
            }
        }

        /// <summary>
        /// The first recent entry whose server, database and login all match, ignoring case,
        /// supplies the password. With no match, the password is left as it is.
        /// </summary>
        void CheckKnownPwd()
        {
            foreach (NyaqtConnectionStringBuilder item in _recent)
            {
                if (
                    ServerBox.Text.Equals(item.Server,StringComparison.OrdinalIgnoreCase) &&
                    DatabaseBox.Text.Equals(item.Database, StringComparison.OrdinalIgnoreCase) &&
                    LoginBox.Text.Equals(item.Login, StringComparison.OrdinalIgnoreCase))
                {
                    _connectionInfo.Password = item.Password;
                    break;
                }                
            }
        }

        void Server_Validated(object sender, EventArgs e)
        {
            // The alias is chosen from the server text first, and then that text is written into
            // the builder.
            SelectAliasFromServer();
            RetrieveServerBox();
        }        

		void windowsAuthCheckbox_CheckedChanged(object sender, EventArgs e)
		{
            // bool.ToString gives "True" or "False". Comparing without case avoids a rewrite when
            // only the case differs.
            if (
                windowsAuthCheckbox.Checked.ToString().Equals(
                    _connectionStringBuilder["Integrated Security"] as string, StringComparison.OrdinalIgnoreCase) == false)
            {
                _connectionStringBuilder["Integrated Security"] = windowsAuthCheckbox.Checked.ToString();
                _connectionInfo.ConnectionString = _connectionStringBuilder.ConnectionString;
                _connectionInfo.Password = _connectionStringBuilder.Password;
            }

            // Runs even when nothing was written, so the login and password boxes always follow
            // the checkbox.
            WindowsAuthCheckbox_Dependencies();
        }

        void WindowsAuthCheckbox_Dependencies()
        {
            if(windowsAuthCheckbox.Checked)
            {
                LoginBox.Text = System.Environment.UserDomainName + "\\" + System.Environment.UserName;
                LoginBox.Enabled = false;
                PwdBox.Enabled = false;
            }
            else
            {
                LoginBox.Text = _connectionStringBuilder.Login;
                LoginBox.Enabled = true;
                PwdBox.Enabled = true;
            }
        }

        /// <summary>
        /// An alias item matches when ConnectionProperties.ServerAddressEqual treats its
        /// ServerAddress as the same as the server box text.
        /// </summary>
        void SelectAliasFromServer()
        {
            string address = ServerBox.Text;
            IConnectionProperties properties = this._connectionInfo.ConnectionProperties;

            // Cleared first so an address with no matching alias leaves the alias empty. If
            // several aliases match, the last one wins.
            AliasBox.Text = "";
            AliasBox.SelectedItem = null;

            foreach (ServerInfo item in AliasBox.Items)
            {
                if (properties.ServerAddressEqual(item.ServerAddress, address))
				{                    
                    AliasBox.SelectedItem = item;
                }
            }
        }

        /// <summary>
        /// Puts the picked alias's address into the server box, then writes it to the builder and
        /// looks for a known password.
        /// </summary>
        private void AliasBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            ServerInfo selected = AliasBox.SelectedItem as ServerInfo;
            ServerBox.Text = selected.ServerAddress;
            RetrieveServerBox();
        }

        /// <summary>
        /// Lets a typed alias name act as if it were picked from the list, once the box loses
        /// focus.
        /// </summary>
        void AliasBox_Validated(object sender, EventArgs e)
        {
            int idx;
            // FindStringExact ignores case. The commit handler is then run with a null sender.
            if ((idx = AliasBox.FindStringExact(AliasBox.Text)) != -1)
            {
                AliasBox.SelectedItem = AliasBox.Items[idx];
                AliasBox_SelectionChangeCommitted(null,null);
            }
        }

        /// <summary>
        /// Called by the server, alias and server-selection handlers. The builder and connection
        /// info are written only when the text differs from the stored server, using ordinal
        /// comparison.
        /// </summary>
        void RetrieveServerBox()
        {
            if (_connectionStringBuilder.Server != ServerBox.Text)
            {
                _connectionStringBuilder.Server = ServerBox.Text;
                _connectionInfo.ConnectionString = _connectionStringBuilder.ConnectionString;
                _connectionInfo.Password = _connectionStringBuilder.Password;

                CheckKnownPwd();
            }
        }

        void DatabaseBox_DropDown(object sender, EventArgs e)
        {            
        }

        /// <summary>
        /// Picking the browse command replaces every item, including recents and the command
        /// itself, with the found server names, then reopens the list.
        /// </summary>
        void ServerBox2_DropDownClosed(object sender, EventArgs e)
        {
            if (ServerBox.SelectedItem == this._browseServersItem)
            {
                LoadBrowseServerList();
                // Reopens the list so a found server can be picked at once. Since later
                // EditConnection calls skip the refill, the browse command and the recent servers
                // do not return.
                ServerBox.DroppedDown = true;
            }
        }

        private void ServerBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // A null or command selection is ignored so the command text never becomes the server
            // address.
            if (ServerBox.SelectedItem == null || ServerBox.SelectedItem == this._browseServersItem)
                return;

            // The item's text becomes the server address, and it is written through the same path
            // as a typed value.
            ServerBox.Text = ServerBox.SelectedItem.ToString();
            RetrieveServerBox();
        }

        /// <summary>
        /// Each found server is added as its DisplayName string, not as the ServerInfo object.
        /// </summary>
        void LoadBrowseServerList()
        {            
            List<ServerInfo> l = _connectionInfo.ConnectionProperties.GetServerList();
            ServerBox.Items.Clear();

            foreach (ServerInfo item in l)
            {
                ServerBox.Items.Add(item.DisplayName);
            }
        }

        void LoadDatabaseList()
        {
            // The connection is created against "master" and the stored database is restored
            // before Open. This relies on the connection taking its string when it is created.
            // Note that this changes the connection info's own builder, not the edited copy.
            string old_db = _connectionInfo.ConnectionStringBuilder.Database;

            _connectionInfo.ConnectionStringBuilder.Database = "master";
            _connectionInfo.ConnectionString = _connectionInfo.ConnectionStringBuilder.ConnectionString;
            IDbConnection cn = _connectionInfo.CreateConnection();

            _connectionInfo.ConnectionStringBuilder.Database = old_db;
            _connectionInfo.ConnectionString = _connectionInfo.ConnectionStringBuilder.ConnectionString;

            // If Open throws, the exception leaves this method before the list is cleared. The
            // database list stays as it was, and the connection info already holds its original
            // database again.
            cn.Open();
            // The open connection is handed to ConnectionProperties and is not closed here.
            _connectionInfo.ConnectionProperties.Connection = cn;
            // The database names are queried through the connection that was just assigned, with
            // "master" as its database.
            List<DatabaseEntityInfo> l = _connectionInfo.ConnectionProperties.GetDatabases();
            // The fetched names replace the recent databases and the connect command.
            DatabaseBox.Items.Clear();

            // The names are added as plain strings, and the connect command is not added back.
            foreach (DatabaseEntityInfo item in l)
            {
                DatabaseBox.Items.Add(item.DisplayName);
            }
            
        }

        /// <summary>
        /// Picking a login from the list goes through the same write and password lookup as leaving
        /// the box after typing it.
        /// </summary>
        private void LoginBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            LoginBox.Text = LoginBox.SelectedItem.ToString();
            Login_Validated(sender, e);
        }

        void DatabaseBox_DropDownClosed(object sender, EventArgs e)
        {
            // Choosing the connect command loads the server's databases and reopens the list so
            // one can be picked.
            if (DatabaseBox.SelectedItem == _retrieveDbs)
            {
                LoadDatabaseList();
                DatabaseBox.DroppedDown = true;
            }
        }

        private void DatabaseBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // A null selection or the connect command is ignored, so the command text never
            // becomes the database name.
            if (DatabaseBox.SelectedItem == null || DatabaseBox.SelectedItem == this._retrieveDbs)
                return;

            DatabaseBox.Text = DatabaseBox.SelectedItem.ToString();
            Database_Validated(sender, e);
        }

        private void AliasBox_DropDown(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Disposes the components container when called from Dispose(). The base call then
        /// releases the control and its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds three areas: the server group with the alias and ServerBox1, type2Panel with
        /// ServerBox2 and the checkbox, and panel1 with the login, password and database. It wires
        /// their events. Layout is suspended while the children are added and resumed once at the
        /// end.
        /// </summary>
        private void InitializeComponent()
        {
            this.DatabaseBox = new System.Windows.Forms.ComboBox();
            this.ServerBox1 = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.PwdBox = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.serverGroupBox = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.AliasBox = new System.Windows.Forms.ComboBox();
            this.type2Panel = new System.Windows.Forms.Panel();
            this.windowsAuthCheckbox = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.ServerBox2 = new System.Windows.Forms.ComboBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.LoginBox = new System.Windows.Forms.ComboBox();
            this.serverGroupBox.SuspendLayout();
            this.type2Panel.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // DatabaseBox
            // 
            this.DatabaseBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.DatabaseBox.FormattingEnabled = true;
            this.DatabaseBox.Location = new System.Drawing.Point(64, 61);
            this.DatabaseBox.Name = "DatabaseBox";
            this.DatabaseBox.Size = new System.Drawing.Size(174, 21);
            this.DatabaseBox.TabIndex = 1;
            this.DatabaseBox.SelectionChangeCommitted += new System.EventHandler(this.DatabaseBox_SelectionChangeCommitted);
            this.DatabaseBox.Validated += new System.EventHandler(this.Database_Validated);
            this.DatabaseBox.DropDownClosed += new System.EventHandler(this.DatabaseBox_DropDownClosed);
            this.DatabaseBox.DropDown += new System.EventHandler(this.DatabaseBox_DropDown);
            // 
            // ServerBox1
            // 
            this.ServerBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.ServerBox1.FormattingEnabled = true;
            this.ServerBox1.Location = new System.Drawing.Point(59, 46);
            this.ServerBox1.Name = "ServerBox1";
            this.ServerBox1.Size = new System.Drawing.Size(174, 21);
            this.ServerBox1.TabIndex = 1;
            this.ServerBox1.Text = "serverAAA";
            this.ServerBox1.SelectionChangeCommitted += new System.EventHandler(this.ServerBox_SelectionChangeCommitted);
            this.ServerBox1.Validated += new System.EventHandler(this.Server_Validated);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(2, 64);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(56, 13);
            this.label7.TabIndex = 0;
            this.label7.Text = "Database:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 22);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(32, 13);
            this.label6.TabIndex = 18;
            this.label6.Text = "Alias:";
            // 
            // PwdBox
            // 
            this.PwdBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.PwdBox.Location = new System.Drawing.Point(64, 35);
            this.PwdBox.Name = "PwdBox";
            this.PwdBox.PasswordChar = '*';
            this.PwdBox.Size = new System.Drawing.Size(174, 20);
            this.PwdBox.TabIndex = 3;
            this.PwdBox.Validated += new System.EventHandler(this.Pwd_Validated);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(2, 38);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(56, 13);
            this.label5.TabIndex = 6;
            this.label5.Text = "Password:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(2, 9);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(36, 13);
            this.label4.TabIndex = 4;
            this.label4.Text = "Login:";
            // 
            // serverGroupBox
            // 
            this.serverGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.serverGroupBox.Controls.Add(this.label1);
            this.serverGroupBox.Controls.Add(this.label6);
            this.serverGroupBox.Controls.Add(this.AliasBox);
            this.serverGroupBox.Controls.Add(this.ServerBox1);
            this.serverGroupBox.Location = new System.Drawing.Point(6, 3);
            this.serverGroupBox.Name = "serverGroupBox";
            this.serverGroupBox.Size = new System.Drawing.Size(241, 73);
            this.serverGroupBox.TabIndex = 0;
            this.serverGroupBox.TabStop = false;
            this.serverGroupBox.Text = "Server";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 49);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(48, 13);
            this.label1.TabIndex = 18;
            this.label1.Text = "Address:";
            // 
            // AliasBox
            // 
            this.AliasBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.AliasBox.FormattingEnabled = true;
            this.AliasBox.Location = new System.Drawing.Point(59, 19);
            this.AliasBox.Name = "AliasBox";
            this.AliasBox.Size = new System.Drawing.Size(174, 21);
            this.AliasBox.TabIndex = 0;
            this.AliasBox.SelectionChangeCommitted += new System.EventHandler(this.AliasBox_SelectionChangeCommitted);
            this.AliasBox.Validated += new System.EventHandler(this.AliasBox_Validated);
            this.AliasBox.DropDown += new System.EventHandler(this.AliasBox_DropDown);
            // 
            // type2Panel
            // 
            this.type2Panel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.type2Panel.Controls.Add(this.windowsAuthCheckbox);
            this.type2Panel.Controls.Add(this.label2);
            this.type2Panel.Controls.Add(this.ServerBox2);
            this.type2Panel.Location = new System.Drawing.Point(1, 76);
            this.type2Panel.Name = "type2Panel";
            this.type2Panel.Size = new System.Drawing.Size(241, 45);
            this.type2Panel.TabIndex = 7;
            // 
            // windowsAuthCheckbox
            // 
            this.windowsAuthCheckbox.AutoSize = true;
            this.windowsAuthCheckbox.Location = new System.Drawing.Point(64, 27);
            this.windowsAuthCheckbox.Name = "windowsAuthCheckbox";
            this.windowsAuthCheckbox.Size = new System.Drawing.Size(163, 17);
            this.windowsAuthCheckbox.TabIndex = 22;
            this.windowsAuthCheckbox.Text = "Use Windows Authentication";
            this.windowsAuthCheckbox.UseVisualStyleBackColor = true;
            this.windowsAuthCheckbox.CheckedChanged += new System.EventHandler(this.windowsAuthCheckbox_CheckedChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(2, 3);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 13);
            this.label2.TabIndex = 21;
            this.label2.Text = "Server:";
            // 
            // ServerBox2
            // 
            this.ServerBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.ServerBox2.FormattingEnabled = true;
            this.ServerBox2.Location = new System.Drawing.Point(64, 0);
            this.ServerBox2.Name = "ServerBox2";
            this.ServerBox2.Size = new System.Drawing.Size(174, 21);
            this.ServerBox2.TabIndex = 20;
            this.ServerBox2.Text = "serverAAA";
            this.ServerBox2.SelectionChangeCommitted += new System.EventHandler(this.ServerBox_SelectionChangeCommitted);
            this.ServerBox2.Validated += new System.EventHandler(this.Server_Validated);
            this.ServerBox2.DropDownClosed += new System.EventHandler(this.ServerBox2_DropDownClosed);
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Controls.Add(this.LoginBox);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.label5);
            this.panel1.Controls.Add(this.DatabaseBox);
            this.panel1.Controls.Add(this.PwdBox);
            this.panel1.Controls.Add(this.label7);
            this.panel1.Location = new System.Drawing.Point(1, 138);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(246, 85);
            this.panel1.TabIndex = 8;
            // 
            // LoginBox
            // 
            this.LoginBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.LoginBox.FormattingEnabled = true;
            this.LoginBox.Location = new System.Drawing.Point(64, 6);
            this.LoginBox.Name = "LoginBox";
            this.LoginBox.Size = new System.Drawing.Size(174, 21);
            this.LoginBox.TabIndex = 21;
            this.LoginBox.SelectionChangeCommitted += new System.EventHandler(this.LoginBox_SelectionChangeCommitted);
            this.LoginBox.Validated += new System.EventHandler(this.Login_Validated);
            // 
            // SimpleConnectionEditorType2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.type2Panel);
            this.Controls.Add(this.serverGroupBox);
            this.Name = "SimpleConnectionEditorType2";
            this.Size = new System.Drawing.Size(250, 223);
            this.Load += new System.EventHandler(this.SimpleConnectionEditor_Load);
            this.serverGroupBox.ResumeLayout(false);
            this.serverGroupBox.PerformLayout();
            this.type2Panel.ResumeLayout(false);
            this.type2Panel.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

		}
	}
}
