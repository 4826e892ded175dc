using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using nyaqt.Plugins;
using Sybase.Data.AseClient;

namespace nyaqt
{
    /// <summary>
    /// The program's start. "MsSqlClient|SybaseAse [connection string] [recent ...]" edits the
    /// connection in the plug-in's dialog, prints the tree of what it browses, then runs the SQL
    /// batches read from standard input; "test ASSEMBLY" runs the test commands in an assembly.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "test")
            {
                RunTestCommands(Assembly.LoadFrom(args[1]), Console.Out);
                return 0;
            }
            if (args.Length == 0 || args[0] != "MsSqlClient" && args[0] != "SybaseAse")
            {
                Console.Error.WriteLine("usage: nyaqt.exe MsSqlClient|SybaseAse [connection string] [recent connection string ...]");
                Console.Error.WriteLine("       nyaqt.exe test ASSEMBLY");
                return 2;
            }
            var info = CreateInfo(args[0], args.Length > 1 ? args[1] : "");
            var recent = args.Skip(2).Select(s => Builder(info.ConnectionProperties, s)).ToList();
            try
            {
                using (var dialog = new ConnectionDialog(CreateEditor(args[0]), info, recent))
                {
                    if (dialog.ShowDialog() != DialogResult.OK)
                        return 1;
                }
                Connect(info, Console.Out);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
            PrintTree(info.ConnectionProperties, Console.Out);
            RunBatches(info.ConnectionProperties, Console.In, Console.Out);
            return 0;
        }

        /// <summary>
        /// The plug-in's ConnectionProperties and provider factory, with a builder of the string.
        /// </summary>
        internal static ConnectionInfo CreateInfo(string plugin, string connectionString)
        {
            if (plugin == "SybaseAse")
            {
                var sybase = new SybaseAsePlugin.ConnectionProperties();
                return new ConnectionInfo(sybase, AseClientFactory.Instance, Builder(sybase, connectionString));
            }
            var msSql = new MsSqlClientPlugin.ConnectionProperties();
            return new ConnectionInfo(msSql, SqlClientFactory.Instance, Builder(msSql, connectionString));
        }

        internal static SimpleConnectionEditorType2 CreateEditor(string plugin)
        {
            if (plugin == "SybaseAse")
                return new MonoSybasePlugin.SybaseSimpleConnectionEditor2();
            return new MsSqlClientPlugin.MsSqlClientSimpleConnectionEditor2();
        }

        internal static NyaqtConnectionStringBuilder Builder(IConnectionProperties properties, string connectionString)
        {
            return new ConnectionStringBuilder(properties) { ConnectionString = connectionString };
        }

        /// <summary>
        /// Opens the connection and hands it to the ConnectionProperties, whose messages are
        /// printed as they come.
        /// </summary>
        internal static void Connect(IConnectionInfo info, TextWriter output)
        {
            info.ConnectionProperties.ConnectionMessage += output.WriteLine;
            var connection = info.CreateConnection();
            connection.Open();
            info.ConnectionProperties.Connection = connection;
        }

        /// <summary>
        /// Prints each database under ServerBrowseKey with its tables (columns, relations and the
        /// columns of each relation), views, system tables, system views where the plug-in has
        /// them, and stored procedures (parameters). An exception while listing one database is
        /// printed and the tree goes on.
        /// </summary>
        internal static void PrintTree(IConnectionProperties properties, TextWriter output)
        {
            output.WriteLine(properties.ServerBrowseKey);
            foreach (var database in properties.GetDatabases())
            {
                output.WriteLine("  " + database.DisplayName);
                var name = database.DatabaseName;
                try
                {
                    Print(output, 2, "Tables", properties.GetDatabaseTables(name), table =>
                    {
                        Print(output, 4, "Columns", properties.GetDatabaseTableColumns(name, table.TableNamespace, table.TableName), null);
                        // An incoming relation's related table is the foreign-key side.
                        Print(output, 4, "Relations", properties.GetDatabaseTableRelations(name, table.TableNamespace, table.TableName), relation =>
                            Print(output, 6, null, relation.IsOutGoing
                                ? properties.GetDatabaseTableRelationColumns(name, relation.TableNamespace, relation.TableName, relation.RelatedTableNamespace, relation.RelatedTable)
                                : properties.GetDatabaseTableRelationColumns(name, relation.RelatedTableNamespace, relation.RelatedTable, relation.TableNamespace, relation.TableName), null));
                    });
                    Print(output, 2, "Views", properties.GetDatabaseViews(name), view =>
                        Print(output, 4, "Columns", properties.GetDatabaseTableColumns(name, view.TableNamespace, view.TableName), null));
                    Print(output, 2, "System Tables", properties.GetDatabaseSystemTables(name), null);
                    var msSql = properties as MsSqlClientPlugin.ConnectionProperties;
                    if (msSql != null)
                        Print(output, 2, "System Views", msSql.GetDatabaseSystemViews(name), null);
                    Print(output, 2, "Stored Procedures", properties.GetDatabaseStoredProcedures(name), procedure =>
                        Print(output, 4, null, properties.GetDatabaseStoredProcedureParameters(name, procedure.TableNamespace, procedure.TableName), null));
                }
                catch (Exception ex)
                {
                    output.WriteLine("    " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Prints a heading, where there is one and the list is not empty, then each item by
        /// DisplayName; the children of an item that is not an ERROR row follow it.
        /// </summary>
        static void Print(TextWriter output, int depth, string heading, List<DatabaseEntityInfo> items, Action<DatabaseEntityInfo> children)
        {
            if (heading != null && items.Count > 0)
                output.WriteLine(new string(' ', 2 * depth) + heading);
            int indent = 2 * (heading == null ? depth : depth + 1);
            foreach (var item in items)
            {
                output.WriteLine(new string(' ', indent) + item.DisplayName);
                if (children != null && item.TableType != "ERROR")
                    children(item);
            }
        }

        /// <summary>
        /// Reads SQL batches, each ended by a line "go" or by the end of the input, and runs each
        /// on the connection. An error prints FormatOwnException, with the number of input lines
        /// before the batch as its line offset, or the exception's message where that is empty.
        /// </summary>
        internal static void RunBatches(IConnectionProperties properties, TextReader input, TextWriter output)
        {
            var batch = new StringBuilder();
            int read = 0, offset = 0;
            while (true)
            {
                var line = input.ReadLine();
                if (line != null && !line.Trim().Equals("go", StringComparison.OrdinalIgnoreCase))
                {
                    batch.AppendLine(line);
                    read++;
                    continue;
                }
                if (batch.ToString().Trim() != "")
                {
                    try
                    {
                        var command = properties.Connection.CreateCommand();
                        command.CommandText = batch.ToString();
                        using (var reader = command.ExecuteReader())
                            PrintRows(reader, output);
                    }
                    catch (Exception ex)
                    {
                        var text = properties.FormatOwnException(offset, ex);
                        output.WriteLine(text != "" ? text : ex.Message);
                    }
                }
                if (line == null)
                    return;
                batch.Clear();
                offset = ++read;
            }
        }

        /// <summary>
        /// Prints each result: its column names, then its rows, tab-separated.
        /// </summary>
        static void PrintRows(IDataReader reader, TextWriter output)
        {
            do
            {
                if (reader.FieldCount == 0)
                    continue;
                output.WriteLine(string.Join("\t", Enumerable.Range(0, reader.FieldCount).Select(reader.GetName)));
                while (reader.Read())
                    output.WriteLine(string.Join("\t", Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue)));
            } while (reader.NextResult());
        }

        /// <summary>
        /// Builds each test command in the assembly, prints its provider, text and parameters,
        /// then runs it on its own connection and prints its rows or the error.
        /// </summary>
        internal static void RunTestCommands(Assembly assembly, TextWriter output)
        {
            foreach (var type in assembly.GetTypes().Where(t => typeof(TestCommand).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var test = (TestCommand)Activator.CreateInstance(type);
                test.BuildCommand();
                output.WriteLine(type.FullName);
                output.WriteLine("Provider: " + test.ProviderInvariantName);
                output.WriteLine("Command: " + test.Command.CommandText);
                foreach (var parameter in test.Parameters.Where(p => p != null))
                    output.WriteLine("Parameter: " + parameter.ParameterName + " = " + parameter.Value);
                using (var connection = test.Command.Connection)
                {
                    try
                    {
                        connection.Open();
                        using (var reader = test.Command.ExecuteReader())
                            PrintRows(reader, output);
                    }
                    catch (Exception ex)
                    {
                        output.WriteLine("Error: " + ex.Message);
                    }
                }
            }
        }
    }
}
