/*
 * Checks the catalog-browsing calls of the MsSqlClient and SybaseAse plug-ins against the sample
 * catalog served by the StandIn fixture. Each test reaches that catalog through StandIn.Connect.
 * The theories make the same calls for both plug-ins, and only the expected names differ:
 * MsSqlClient prefixes the schema, while SybaseAse leaves dbo bare and puts any other owner in
 * parentheses. The other tests cover how SybaseAse reports a database it cannot open, and how
 * print messages and server errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using nyaqt.Plugins;
using Xunit;

namespace nyaqt.Tests
{
    /// <summary>
    /// Sharing this collection gives every test the same StandIn, so one server runs for all of
    /// them. The assembly also turns off parallel test runs.
    /// </summary>
    [Collection("stand-in")]
    public class BrowseTests
    {
        readonly StandIn _standIn;

        public BrowseTests(StandIn standIn)
        {
            _standIn = standIn;
        }

        /// <summary>
        /// Reduces a browse result to its display names, so a whole list can be compared in order
        /// with one Assert.Equal.
        /// </summary>
        static string[] Names(List<DatabaseEntityInfo> items)
        {
            return items.Select(i => i.DisplayName).ToArray();
        }

        [Theory]
        [InlineData("MsSqlClient")]
        [InlineData("SybaseAse")]
        public void BrowsesTheSampleCatalog(string plugin)
        {
            bool msSql = plugin == "MsSqlClient";
            var properties = _standIn.Connect(plugin, TextWriter.Null);

            Assert.Equal(new[] { "master", "payroll", "Shop" }, Names(properties.GetDatabases()));
            // For MsSqlClient, dbo.sysusers also appears among the tables. SybaseAse lists only
            // the two user tables, with Orders shown under its sales owner.
            Assert.Equal(msSql ? new[] { "dbo.Customer", "dbo.sysusers", "sales.Orders" } : new[] { "Customer", "Orders(sales)" }, Names(properties.GetDatabaseTables("Shop")));
            Assert.Equal(msSql ? "dbo.CustomerOrders" : "CustomerOrders", Names(properties.GetDatabaseViews("Shop")).Single());
            Assert.Equal(msSql ? "dbo.sysusers" : "sysusers", Names(properties.GetDatabaseSystemTables("Shop")).Single());
            // System views are asked of MsSqlClient only, through its own ConnectionProperties
            // type, hence the cast.
            if (msSql)
                Assert.Equal("sys.objects", Names(((MsSqlClientPlugin.ConnectionProperties)properties).GetDatabaseSystemViews("Shop")).Single());

            var columns = properties.GetDatabaseTableColumns("Shop", "dbo", "Customer");
            Assert.Equal(new[] { "CustomerId : int not null", "Name : varchar(50) not null", "Email : varchar(80) null" }, Names(columns));
            // Only CustomerId is a key, so the flags follow the column order of the names above.
            Assert.Equal(new[] { true, false, false }, columns.Select(c => c.IsPrimaryKey));

            // One foreign key, sales.Orders.BuyerId to dbo.Customer.CustomerId, is seen from both
            // ends: from Customer it is incoming, and from Orders it is outgoing.
            var incoming = properties.GetDatabaseTableRelations("Shop", "dbo", "Customer").Single();
            Assert.Equal(new object[] { false, "Customer", "Orders", "sales" }, new object[] { incoming.IsOutGoing, incoming.TableName, incoming.RelatedTable, incoming.RelatedTableNamespace });
            var outgoing = properties.GetDatabaseTableRelations("Shop", "sales", "Orders").Single();
            Assert.Equal(new object[] { true, "Orders", "Customer", "dbo" }, new object[] { outgoing.IsOutGoing, outgoing.TableName, outgoing.RelatedTable, outgoing.RelatedTableNamespace });
            Assert.Empty(properties.GetDatabaseTableRelations("Shop", "dbo", "sysusers"));

            // Arguments go from the referencing table to the referenced table, and the display
            // name puts the referencing column first.
            var relationColumn = properties.GetDatabaseTableRelationColumns("Shop", "sales", "Orders", "dbo", "Customer").Single();
            Assert.Equal(new[] { "BuyerId = CustomerId", "Orders", "Customer" }, new[] { relationColumn.DisplayName, relationColumn.TableName, relationColumn.RelatedTable });

            Assert.Equal(msSql ? "dbo.OrdersOfCustomer" : "OrdersOfCustomer", Names(properties.GetDatabaseStoredProcedures("Shop")).Single());
            // SybaseAse also gives each parameter's nullability.
            Assert.Equal(msSql ? new[] { "@CustomerId : IN int", "@Since : IN datetime" } : new[] { "@CustomerId : IN int not null", "@Since : IN datetime null" },
                Names(properties.GetDatabaseStoredProcedureParameters("Shop", "dbo", "OrdersOfCustomer")));
        }

        [Fact]
        public void SybaseListsAClosedDatabaseAsAnErrorRow()
        {
            var properties = _standIn.Connect("SybaseAse", TextWriter.Null);
            // Tables, procedures and columns of payroll each come back as a single row whose
            // TableType is ERROR and which holds the server's message, so Single succeeds instead
            // of the call throwing.
            foreach (var list in new[] { properties.GetDatabaseTables("payroll"), properties.GetDatabaseStoredProcedures("payroll"), properties.GetDatabaseTableColumns("payroll", "dbo", "Salary") })
            {
                var row = list.Single();
                Assert.Equal("ERROR", row.TableType);
                Assert.StartsWith("Server user id 2 is not a valid user in database 'payroll'", row.DisplayName);
            }
            // Any other server error is thrown on.
            Assert.ThrowsAny<Exception>(() => properties.GetDatabaseTables("nosuchdb"));
        }

        [Theory]
        [InlineData("MsSqlClient")]
        [InlineData("SybaseAse")]
        public void PrintReachesConnectionMessageAndAnErrorNamesItsLine(string plugin)
        {
            var messages = new StringWriter();
            var properties = _standIn.Connect(plugin, messages);
            var command = properties.Connection.CreateCommand();
            command.CommandText = "print 'first'\nprint 'second'\nraiserror('broken', 16, 4)";

            var error = Assert.ThrowsAny<Exception>(() => command.ExecuteReader().Dispose());
            // The two prints arrive in the writer given to Connect, before the error ends the
            // batch.
            Assert.Equal(new[] { "first", "second" }, messages.ToString().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            // raiserror sits on the third line of the command text, and the expected Line:13 is
            // that line plus the 10 passed in. Number and State come from the raiserror.
            Assert.Equal("Line:13 Number:50000 State:4 ; broken", properties.FormatOwnException(10, error));
            // An exception that the server did not raise formats as an empty string.
            Assert.Equal("", properties.FormatOwnException(10, new InvalidOperationException("not the server's")));
        }
    }
}
