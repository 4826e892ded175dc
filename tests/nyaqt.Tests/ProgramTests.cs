/*
 * Drives the Program and its connection dialog end to end. It covers connection strings passed
 * through the plug-ins' builders, the WinForms ConnectionDialog shown for real and operated by
 * focus and text, and the printing of the sample catalog tree, of batch output and of an
 * assembly's test commands. Tests that need a server take the shared StandIn fixture, and the
 * others build a ConnectionInfo from a string with Program.CreateInfo. The helpers find controls
 * by name and pump the message loop after each step, so the dialog's event handlers have run
 * before any assertion.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using nyaqt.Plugins;
using TestTestCommand;
using Xunit;

namespace nyaqt.Tests
{
    [Collection("stand-in")]
    public class ProgramTests
    {
        readonly StandIn _standIn;

        public ProgramTests(StandIn standIn)
        {
            _standIn = standIn;
        }

        [Theory]
        [InlineData("MsSqlClient")]
        [InlineData("SybaseAse")]
        public void BuilderKeepsSynonymsUnderTheKnownKeys(string plugin)
        {
            var info = Program.CreateInfo(plugin, "server=srv1;UID=joe;pwd=secret;database=db1");
            // Working on a copy keeps the changes below off info, so info.ConnectionString still
            // shows joe afterwards.
            var builder = info.ConnectionStringBuilder.Copy();
            builder.ConnectionString = info.ConnectionStringWithPwd;
            // The synonyms server, UID, pwd and database all land under the known keys.
            Assert.Equal(new[] { "srv1", "db1", "joe", "secret" }, new[] { builder.Server, builder.Database, builder.Login, builder.Password });
            Assert.Null(builder["Integrated Security"]);

            // Keys match regardless of case.
            builder["USER id"] = "ann";
            Assert.Equal("ann", builder.Login);
            // The connection string uses the canonical names and leaves the password out, and info
            // keeps the password separately.
            Assert.Equal("Data Source=srv1;User ID=joe;Initial Catalog=db1", info.ConnectionString);
            Assert.Equal("secret", info.Password);
        }

        static ConnectionDialog Show(string plugin, ConnectionInfo info, params string[] recent)
        {
            // Each recent string becomes a builder of the same plug-in, and the dialog draws its
            // lists from these builders.
            var dialog = new ConnectionDialog(Program.CreateEditor(plugin), info, recent.Select(r => Program.Builder(info.ConnectionProperties, r)).ToList());
            dialog.Show();
            // Pumps queued messages so the handlers queued by Show have run before the caller
            // looks at the controls.
            Application.DoEvents();
            return dialog;
        }

        static T Find<T>(Form dialog, string name) where T : Control
        {
            // Searches nested controls too, and Single fails the test if the name is missing or
            // used twice.
            return (T)dialog.Controls.Find(name, true).Single();
        }

        static string[] Items(Form dialog, string name)
        {
            return Find<ComboBox>(dialog, name).Items.Cast<object>().Select(i => i.ToString()).ToArray();
        }

        /// <summary>
        /// Types into a box as a user does: focus, text, then the focus leaves it, by OK where
        /// asked.
        /// </summary>
        static void Type(Form dialog, string name, string text, bool pressOk = false)
        {
            var box = Find<Control>(dialog, name);
            box.Focus();
            box.Text = text;
            // The OK button is looked for among the form's direct children only.
            var ok = dialog.Controls.OfType<Button>().Single(b => b.Text == "OK");
            if (pressOk)
                ok.PerformClick();
            else
                ok.Focus();
            Application.DoEvents();
        }

        [Fact]
        public void EditorOffersRecentConnectionsAndFillsTheKnownPassword()
        {
            var info = Program.CreateInfo("MsSqlClient", "Data Source=srvA;Initial Catalog=db1;User ID=ann");
            using (var dialog = Show("MsSqlClient", info, "Data Source=srvA;Initial Catalog=db1;User ID=ann;Password=pa", "server=srvB;database=db2;uid=bob;pwd=pb", "Data Source=srvB;Integrated Security=True"))
            {
                // Servers appear without repeats and the search entry comes last. The database
                // list ends with the entry that connects to fetch database names.
                Assert.Equal(new[] { "srvA", "srvB", "<find servers>" }, Items(dialog, "ServerBox2"));
                // The Windows-login entry adds no login.
                Assert.Equal(new[] { "ann", "bob" }, Items(dialog, "LoginBox"));
                Assert.Equal(new[] { "db1", "db2", "<connect>" }, Items(dialog, "DatabaseBox"));
                // A recent Windows login leaves this SQL login as it is.
                Assert.False(Find<CheckBox>(dialog, "windowsAuthCheckbox").Checked);
                Assert.Null(info.ConnectionStringBuilder["Integrated Security"]);

                Type(dialog, "ServerBox2", "srvB");
                Type(dialog, "DatabaseBox", "db2");
                // No password yet: srvB and db2 alone are not enough to fill one in before the
                // login is known.
                Assert.Null(info.Password);
                Type(dialog, "LoginBox", "bob", pressOk: true);
                // With srvB, db2 and bob matching the second recent string, its password pb is
                // filled in.
                Assert.Equal("pb", info.Password);
                Assert.Equal(new[] { "srvB", "bob", "db2" }, new[] { info.ConnectionStringBuilder.Server, info.ConnectionStringBuilder.Login, info.ConnectionStringBuilder.Database });

                // A typed password outlives a change of database.
                Type(dialog, "PwdBox", "typed");
                Type(dialog, "DatabaseBox", "db3");
                Assert.Equal("typed", info.Password);
            }
        }

        [Fact]
        public void PickingASqlIniAliasSetsTheServerAddress()
        {
            Sybase.Ini("[ONE]\nquery=TCP,hostone,5000\n\n[TWO]\nquery=TCP,hosttwo,4100\n");
            var info = Program.CreateInfo("SybaseAse", "Data Source=hostone;User ID=sample");
            using (var dialog = Show("SybaseAse", info))
            {
                // Data Source=hostone matches ONE's hostone,5000 through the default port, so ONE
                // is preselected.
                Assert.Equal("ONE", Find<ComboBox>(dialog, "AliasBox").Text);
                // The lowercase two still picks TWO, and its address goes to both the server box
                // and the builder.
                Type(dialog, "AliasBox", "two");
                Assert.Equal("hosttwo,4100", Find<ComboBox>(dialog, "ServerBox1").Text);
                Assert.Equal("hosttwo,4100", info.ConnectionStringBuilder.Server);
            }
        }

        [Fact]
        public void ConnectInTheDatabaseListFillsItFromTheServer()
        {
            var info = _standIn.Info("MsSqlClient");
            using (var dialog = Show("MsSqlClient", info))
            {
                var databases = Find<ComboBox>(dialog, "DatabaseBox");
                // Opening the list, choosing its last entry (the connect entry) and closing the
                // list makes the dialog connect and replace the items with the server's databases.
                databases.DroppedDown = true;
                Application.DoEvents();
                databases.SelectedIndex = databases.Items.Count - 1;
                databases.DroppedDown = false;
                Application.DoEvents();
                Assert.Equal(new[] { "master", "payroll", "Shop" }, Items(dialog, "DatabaseBox"));
                // Database stays the Shop given by StandIn.Info.
                Assert.Equal("Shop", info.ConnectionStringBuilder.Database);
            }
        }

        [Fact]
        public void WindowsAuthenticationDisablesLoginAndPassword()
        {
            var info = Program.CreateInfo("MsSqlClient", "Data Source=srv;User ID=ann");
            using (var dialog = Show("MsSqlClient", info))
            {
                // Checking the box writes Integrated Security=True at once, without any OK.
                Find<CheckBox>(dialog, "windowsAuthCheckbox").Checked = true;
                Assert.Equal("True", info.ConnectionStringBuilder["Integrated Security"]);
                Assert.False(Find<Control>(dialog, "LoginBox").Enabled);
                Assert.False(Find<Control>(dialog, "PwdBox").Enabled);
            }
        }
        /// <summary>
        /// Expected tree for MsSqlClient, indented two spaces per level. payroll cannot be opened,
        /// so its one child is the server's message, and system tables and views have folders of
        /// their own.
        /// </summary>
        const string MsSqlTree = @"
  master
    Tables
      dbo.spt_values
        Columns
          name : nvarchar(35) null
          number : int not null
    System Tables
      dbo.spt_values
    System Views
      sys.databases
  payroll
    Server user id 2 is not a valid user in database 'payroll'
  Shop
    Tables
      dbo.Customer
        Columns
          CustomerId : int not null
          Name : varchar(50) not null
          Email : varchar(80) null
        Relations
          sales.Orders
            BuyerId = CustomerId
      dbo.sysusers
        Columns
          uid : int not null
          name : nvarchar(128) not null
      sales.Orders
        Columns
          OrderId : int not null
          BuyerId : int not null
          OrderDate : datetime not null
        Relations
          dbo.Customer
            BuyerId = CustomerId
    Views
      dbo.CustomerOrders
        Columns
          Name : varchar(50) not null
          OrderDate : datetime not null
    System Tables
      dbo.sysusers
    System Views
      sys.objects
    Stored Procedures
      dbo.OrdersOfCustomer
        @CustomerId : IN int
        @Since : IN datetime
";

        /// <summary>
        /// For SybaseAse the same catalog looks different: names carry no dbo, another owner goes
        /// in parentheses, there are no system views, and payroll's message is repeated under each
        /// folder it could not read.
        /// </summary>
        const string SybaseTree = @"
  master
    System Tables
      spt_values
  payroll
    Tables
      Server user id 2 is not a valid user in database 'payroll'
    Views
      Server user id 2 is not a valid user in database 'payroll'
    System Tables
      Server user id 2 is not a valid user in database 'payroll'
    Stored Procedures
      Server user id 2 is not a valid user in database 'payroll'
  Shop
    Tables
      Customer
        Columns
          CustomerId : int not null
          Name : varchar(50) not null
          Email : varchar(80) null
        Relations
          Orders(sales)
            BuyerId = CustomerId
      Orders(sales)
        Columns
          OrderId : int not null
          BuyerId : int not null
          OrderDate : datetime not null
        Relations
          Customer
            BuyerId = CustomerId
    Views
      CustomerOrders
        Columns
          Name : varchar(50) not null
          OrderDate : datetime not null
    System Tables
      sysusers
    Stored Procedures
      OrdersOfCustomer
        @CustomerId : IN int not null
        @Since : IN datetime null
";

        static string Text(StringWriter output)
        {
            // Makes the output comparable whatever line ending the platform writes.
            return output.ToString().Replace("\r\n", "\n");
        }

        /// <summary>
        /// Mono's SqlException repeats its message on a line of its own, which the tree's lines
        /// leave out: the first line and the indented ones.
        /// </summary>
        [Theory]
        [InlineData("MsSqlClient", MsSqlTree)]
        [InlineData("SybaseAse", SybaseTree)]
        public void ProgramPrintsTheTreeOfTheSampleCatalog(string plugin, string tree)
        {
            var output = new StringWriter();
            Program.PrintTree(_standIn.Connect(plugin, output), output);
            var lines = Text(output).Split('\n').Where((line, i) => i == 0 || line.StartsWith(" "));
            // The tree string starts with a newline, so prefixing the address and /sample rebuilds
            // the header line, and TrimEnd drops the trailing newline.
            Assert.Equal(_standIn.Address + "/sample" + tree.Replace("\r\n", "\n").TrimEnd(), string.Join("\n", lines));
        }

        [Fact]
        public void ProgramRunsBatchesAndNamesTheInputLineOfAnError()
        {
            var output = new StringWriter();
            var properties = _standIn.Connect("MsSqlClient", output);
            // The separator matches GO with spaces around it and go in lowercase. The select's
            // rows follow their column header, one value per line.
            Program.RunBatches(properties, new StringReader("print 'one'\nselect name from sys.databases\n GO \n\nprint 'two'\nraiserror('bad', 16, 2)\ngo\n"), output);
            // raiserror is the sixth input line but only the second line of its batch, and the
            // error names 6, counting from the start of the input.
            Assert.Equal("one\nname\nmaster\nShop\npayroll\ntwo\nLine:6 Number:50000 State:2 ; bad\n", Text(output));
        }

        [Fact]
        public void ProgramRunsTheTestCommandsOfAnAssembly()
        {
            var output = new StringWriter();
            // Takes the assembly holding AdventureWorksTop10Products. The output starts with that
            // type's full name, then its provider and its command text.
            Program.RunTestCommands(typeof(AdventureWorksTop10Products).Assembly, output);
            var lines = Text(output).Split('\n');
            Assert.Equal("TestTestCommand.AdventureWorksTop10Products", lines[0]);
            Assert.Equal("Provider: System.Data.SqlClient", lines[1]);
            Assert.Equal("Command: SELECT TOP 10 * FROM [AdventureWorks].[Production].[Product]", lines[2]);
            // It has no parameters, and its Windows login cannot succeed here.
            Assert.StartsWith("Error: ", lines[3]);
        }
    }
}
