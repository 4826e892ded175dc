/*
 * Supplies Sybase catalog metadata and connection settings. Each catalog method runs a Sybase
 * system procedure (sp_databases, sp_tables, sp_columns, sp_fkeys and others) on the shared
 * connection _cn. Most of them put a use statement for the requested database in front of the
 * call. Each result row becomes a DatabaseEntityInfo carrying display and clipboard text. Owner
 * and object names go into the command text after EscapeLiteral doubles their quotes. Server
 * aliases are read from the sql.ini file found through the SYBASE environment variable, and
 * ServerAddressEqual compares host,port addresses with a default port filled in.
 */
using nyaqt.Plugins;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace nyaqt
{
    class SybaseConnectionProperties : Type1ConnectionProperties
    {
        /// <summary>
        /// Name of the environment variable whose value replaces %SYBASE% in _iniPath.
        /// </summary>
        const string _sybaseEnv = "SYBASE";
        const string _iniPath = @"%SYBASE%\INI\sql.ini";
        const string _notloaded = "##notloaded##";

        /// <summary>
        /// Doubles each single quote so a value can sit inside a '...' literal in the generated
        /// command text, e.g. a'b becomes a''b; null is returned as null and then interpolates as
        /// an empty literal.
        /// </summary>
        static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Lists databases through sp_databases, one entry per row, with the display name equal to
        /// the database name, ordered by DatabaseEntityInfo's default comparer.
        /// </summary>
        public virtual List<DatabaseEntityInfo> GetDatabases()
        {
            var list = new List<DatabaseEntityInfo>();
            var cmd = _cn.CreateCommand();
            cmd.CommandText = "sp_databases";
            cmd.Connection = _cn;
            var dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                var database = new DatabaseEntityInfo();
                database.DatabaseName = dr["database_name"] as string;
                database.DisplayName = database.DatabaseName;
                list.Add(database);
            }
            dr.Close();
            list.Sort();
            return list;
        }

        /// <summary>
        /// Shared worker for the table, view and system table lists: type is passed to sp_tables
        /// wrapped in single quotes inside double quotes, so TABLE is sent as "'TABLE'", and the
        /// same type is stored as TableType on each entry.
        /// </summary>
        protected virtual List<DatabaseEntityInfo> GetDatabaseTablesEx(string database, string type)
        {
            var list = new List<DatabaseEntityInfo>();
            var cmd = _cn.CreateCommand();
            // The use statement switches the current database of the shared connection, and that
            // switch stays in effect for later commands on _cn.
            cmd.CommandText = $"use {database}  exec sp_tables @table_type = \"'{type}'\" ";
            cmd.Connection = _cn;
            var dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                var table = new DatabaseEntityInfo();
                table.DatabaseName = dr["table_qualifier"] as string;
                table.TableNamespace = dr["table_owner"] as string;
                table.TableName = dr["table_name"] as string;
                table.TableType = type;
                table.TableDescription = dr["remarks"] as string;
                table.DisplayName = table.TableName;
                // Objects not owned by dbo show their owner, e.g. owner sales and table orders
                // give the display orders(sales) and ClipboardText2 [sales].[orders].
                if (table.TableNamespace != "dbo") table.DisplayName += $"({table.TableNamespace})";
                table.ClipboardText1 = table.TableName;
                table.ClipboardText2 = $"[{table.TableNamespace}].[{table.TableName}]";
                list.Add(table);
            }
            dr.Close();
            list.Sort();
            return list;
        }

        public List<DatabaseEntityInfo> GetDatabaseTables(string database)
        {
            return GetDatabaseTablesEx(database, "TABLE");
        }

        public List<DatabaseEntityInfo> GetDatabaseViews(string database)
        {
            return GetDatabaseTablesEx(database, "VIEW");
        }

        public List<DatabaseEntityInfo> GetDatabaseSystemTables(string database)
        {
            return GetDatabaseTablesEx(database, @"SYSTEM TABLE");
        }

        /// <summary>
        /// Same row-to-entry pattern as GetDatabaseTablesEx but over sp_stored_procedures; entries
        /// get TableType STORED PROC and no clipboard text.
        /// </summary>
        public virtual List<DatabaseEntityInfo> GetDatabaseStoredProcedures(string database)
        {
            var list = new List<DatabaseEntityInfo>();
            var cmd = _cn.CreateCommand();
            cmd.CommandText = $"use {database}  exec sp_stored_procedures ";
            cmd.Connection = _cn;
            var dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                var table = new DatabaseEntityInfo();
                table.DatabaseName = dr["procedure_qualifier"] as string;
                table.TableNamespace = dr["procedure_owner"] as string;
                table.TableName = dr["procedure_name"] as string;
                table.TableType = "STORED PROC";
                table.TableDescription = dr["remarks"] as string;
                table.DisplayName = table.TableName;
                if (table.TableNamespace != "dbo") table.DisplayName += $"({table.TableNamespace})";
                list.Add(table);
            }
            dr.Close();
            list.Sort();
            return list;
        }

        /// <summary>
        /// Builds a type description from an sp_columns or sp_sproc_columns row. A null or zero
        /// char_octet_length leaves just the type name; otherwise the length is appended in
        /// parentheses. Then null or not null follows from is_nullable, where YES in any letter
        /// case means nullable. E.g. varchar, 30, NO gives varchar(30) not null; with withMode the
        /// row's mode value is put in front, separated by a space.
        /// </summary>
        protected string FormatColumnType(IDataRecord col, bool withMode)
        {
            string ret = "";
            var lenObj = col["char_octet_length"];
            int len = 0;
            if (lenObj != DBNull.Value)
                len = (int)lenObj;
            var type_name = col["type_name"] as string;
            var nullable = "YES".Equals(col["is_nullable"] as string, StringComparison.CurrentCultureIgnoreCase);
            if (len == 0) ret += type_name; else ret += $"{type_name}({len})";
            if (nullable) ret += " null"; else ret += " not null";
            if (withMode) ret = (col["mode"] as string) + " " + ret;
            return ret;
        }

        /// <summary>
        /// Runs two queries: sp_pkeys first to collect the primary key column names, then
        /// sp_columns, flagging each column whose name is in that list by exact, case-sensitive
        /// match.
        /// </summary>
        public virtual List<DatabaseEntityInfo> GetDatabaseTableColumns(string database, string tableNamespace, string table)
        {
            var list = new List<DatabaseEntityInfo>();

            var primaryKeys = new List<string>();
            //get primary key columns
            var cmd = _cn.CreateCommand();
            cmd.CommandText = $"use {database}  exec sp_pkeys @table_owner = '{EscapeLiteral(tableNamespace)}', @table_name = '{EscapeLiteral(table)}' ";
            cmd.Connection = _cn;
            var dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                primaryKeys.Add(dr["column_name"] as string);
            }
            dr.Close();

            //get all columns
            cmd = _cn.CreateCommand();
            cmd.CommandText = $"use {database}  exec sp_columns @table_owner = '{EscapeLiteral(tableNamespace)}', @table_name = '{EscapeLiteral(table)}' ";
            cmd.Connection = _cn;
            dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                var column = new DatabaseEntityInfo();
                column.DatabaseName = dr["table_qualifier"] as string;
                column.TableNamespace = dr["table_owner"] as string;
                column.TableName = dr["table_name"] as string;
                column.ColumnName = dr["column_name"] as string;
                column.TableType = "COLUMN";
                column.TableDescription = dr["remarks"] as string;
                if (primaryKeys.Contains(column.ColumnName)) column.IsPrimaryKey = true;
                column.IsNullable = "YES".Equals(dr["is_nullable"] as string, StringComparison.CurrentCultureIgnoreCase);
                // Display text is name : type, e.g. id : int not null; ClipboardText2 joins the
                // name and the type with two spaces instead of a colon.
                column.DisplayName = column.ColumnName + " : " + FormatColumnType(dr, false);

                column.ClipboardText1 = column.ColumnName;
                column.ClipboardText2 = column.ColumnName + "  " + FormatColumnType(dr, false);

                list.Add(column);
            }
            dr.Close();

            return list;
        }

        /// <summary>
        /// Adds one RELATION entry per related table to list. With outgoing false, the given table
        /// is matched as the primary-key side of sp_fkeys, and the related tables are the ones
        /// referencing it. With outgoing true, it is matched as the foreign-key side, and the
        /// related tables are the ones it references. The c* variables hold the result column names
        /// for the chosen direction.
        /// </summary>
        protected virtual void GetDatabaseTableRelations(List<DatabaseEntityInfo> list, string database, string tableNamespace, string table, bool outgoing)
        {

            string cTableName;
            string cTableNamespace;
            string cRelTableName;
            string cRelTableNamespace;
            string cDatabase;
            if (!outgoing)
            {
                cTableName = "pktable_name";
                cTableNamespace = "pktable_owner";
                cRelTableName = "fktable_name";
                cRelTableNamespace = "fktable_owner";
                cDatabase = "fktable_qualifier";
            }
            else
            {
                cTableName = "fktable_name";
                cTableNamespace = "fktable_owner";
                cRelTableName = "pktable_name";
                cRelTableNamespace = "pktable_owner";
                cDatabase = "pktable_qualifier";
            }

            var cmd = _cn.CreateCommand();
            // Procedure parameter names are built from the same column-name variables, e.g.
            // @pktable_owner and @pktable_name for incoming relations.
            cmd.CommandText = $"use {database}  exec sp_fkeys @{cTableNamespace} = '{EscapeLiteral(tableNamespace)}', @{cTableName} = '{EscapeLiteral(table)}' ";
            cmd.Connection = _cn;
            var dr = cmd.ExecuteReader();

            // sp_fkeys returns a row per key column, so consecutive rows with the same related
            // table collapse into one entry: a two-column key to orders yields a single orders
            // entry. Only adjacent rows are compared. Starting from the empty string means any
            // first row whose related table name is not empty produces an entry.
            string lastRelName = "";
            while (dr.Read())
            {
                if (lastRelName != dr[cRelTableName] as string)
                {
                    lastRelName = dr[cRelTableName] as string;
                    var relation = new DatabaseEntityInfo();
                    // DatabaseName comes from the qualifier column of the related side in both
                    // directions.
                    relation.DatabaseName = dr[cDatabase] as string;
                    relation.TableNamespace = dr[cTableNamespace] as string;
                    relation.TableName = dr[cTableName] as string;
                    relation.RelatedTable = dr[cRelTableName] as string;
                    relation.RelatedTableNamespace = dr[cRelTableNamespace] as string;
                    relation.IsOutGoing = outgoing;
                    relation.TableType = "RELATION";
                    relation.DisplayName = lastRelName;
                    if (relation.RelatedTableNamespace != "dbo") relation.DisplayName += $"({relation.RelatedTableNamespace})";
                    list.Add(relation);
                }
            }
            dr.Close();

        }

        /// <summary>
        /// Collects incoming relations, then outgoing ones, into one list and sorts it, so both
        /// directions end up interleaved in the comparer's order.
        /// </summary>
        public List<DatabaseEntityInfo> GetDatabaseTableRelations(string database, string tableNamespace, string table)
        {
            var list = new List<DatabaseEntityInfo>();

            GetDatabaseTableRelations(list, database, tableNamespace, table, false);
            GetDatabaseTableRelations(list, database, tableNamespace, table, true);

            list.Sort();

            return list;
        }

        /// <summary>
        /// Lists the column pairs of the foreign key from the given table to relatedTable. It calls
        /// sp_fkeys with relatedTable as the primary-key side and table as the foreign-key side.
        /// Each row becomes one RELATION COLUMN entry pairing fkcolumn_name with pkcolumn_name.
        /// </summary>
        public virtual List<DatabaseEntityInfo> GetDatabaseTableRelationColumns(string database, string tableNamespace, string table, string relatedTableNamespace, string relatedTable)
        {
            var list = new List<DatabaseEntityInfo>();
            var cmd = _cn.CreateCommand();
            cmd.CommandText = $"use {database}  exec sp_fkeys @pktable_owner = '{EscapeLiteral(relatedTableNamespace)}', @pktable_name = '{EscapeLiteral(relatedTable)}', @fktable_owner = '{EscapeLiteral(tableNamespace)}', @fktable_name = '{EscapeLiteral(table)}' ";
            cmd.Connection = _cn;
            var dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                var info = new DatabaseEntityInfo();
                info.DatabaseName = dr["fktable_qualifier"] as string;
                info.TableNamespace = dr["fktable_owner"] as string;
                info.TableName = dr["fktable_name"] as string;
                info.RelatedTable = dr["pktable_name"] as string;
                info.RelatedTableNamespace = dr["pktable_owner"] as string;
                info.ColumnName = dr["fkcolumn_name"] as string;
                info.RelatedColumnName = dr["pkcolumn_name"] as string;
                info.TableType = "RELATION COLUMN";
                if (info.IsOutGoing) info.DisplayName = info.RelatedColumnName + " = " + info.ColumnName;
                else info.DisplayName = info.ColumnName + " = " + info.RelatedColumnName;
                list.Add(info);
            }
            dr.Close();
            return list;
        }

        /// <summary>
        /// Lists procedure parameters from sp_sproc_columns in the same entry shape as table
        /// columns, with TableType COLUMN. FormatColumnType is called with withMode true, so the
        /// row's mode value leads the type text.
        /// </summary>
        public virtual List<DatabaseEntityInfo> GetDatabaseStoredProcedureParameters(string database, string tableNamespace, string table)
        {
            var list = new List<DatabaseEntityInfo>();
            var cmd = _cn.CreateCommand();
            cmd.CommandText = $"use {database}  exec sp_sproc_columns @procedure_owner = '{EscapeLiteral(tableNamespace)}', @procedure_name = '{EscapeLiteral(table)}' ";
            cmd.Connection = _cn;
            var dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                var column = new DatabaseEntityInfo();
                column.DatabaseName = dr["procedure_qualifier"] as string;
                column.TableNamespace = dr["procedure_owner"] as string;
                column.TableName = dr["procedure_name"] as string;
                column.ColumnName = dr["column_name"] as string;
                column.TableType = "COLUMN";
                column.TableDescription = dr["remarks"] as string;
                column.DisplayName = column.ColumnName + " : " + FormatColumnType(dr, true);
                list.Add(column);
            }
            dr.Close();
            return list;
        }


        /// <summary>
        /// Fills knownKeywords with the canonical keyword for each of the four known keys. It then
        /// maps upper-case aliases to canonical names in keywordMap, e.g. SERVER, ADDR and
        /// DATASOURCE all map to Data Source. knownKeywords must be filled first, because several
        /// aliases read their target back from it. Existing entries in either dictionary are
        /// overwritten by the indexer assignments.
        /// </summary>
        public void GetConnectionStringKeywordMap(Dictionary<KnownNyaqtConnectionKeys, string> knownKeywords, Dictionary<string, string> keywordMap)
        {
            knownKeywords[KnownNyaqtConnectionKeys.DataSource] = "Data Source";
            knownKeywords[KnownNyaqtConnectionKeys.InitialCatalog] = "Initial Catalog";
            knownKeywords[KnownNyaqtConnectionKeys.UserID] = "User ID";
            knownKeywords[KnownNyaqtConnectionKeys.Password] = "Password";
            keywordMap["APP"] = "Application Name";
            keywordMap["APPLICATION NAME"] = "Application Name";
            keywordMap["ATTACHDBFILENAME"] = "AttachDbFilename";
            keywordMap["EXTENDED PROPERTIES"] = "Extended Properties";
            keywordMap["INITIAL FILE NAME"] = "Initial File Name";
            keywordMap["TIMEOUT"] = "Connect Timeout";
            keywordMap["CONNECT TIMEOUT"] = "Connect Timeout";
            keywordMap["CONNECTION TIMEOUT"] = "Connect Timeout";
            keywordMap["CONNECTION RESET"] = "Connection Reset";
            keywordMap["LANGUAGE"] = "Current Language";
            keywordMap["CURRENT LANGUAGE"] = "Current Language";
            keywordMap["DATA SOURCE"] = knownKeywords[KnownNyaqtConnectionKeys.DataSource];
            keywordMap["DATASOURCE"] = knownKeywords[KnownNyaqtConnectionKeys.DataSource];
            keywordMap["SERVER"] = knownKeywords[KnownNyaqtConnectionKeys.DataSource];
            keywordMap["SERVER NAME"] = knownKeywords[KnownNyaqtConnectionKeys.DataSource];
            keywordMap["ADDRESS"] = knownKeywords[KnownNyaqtConnectionKeys.DataSource];
            keywordMap["ADDR"] = knownKeywords[KnownNyaqtConnectionKeys.DataSource];
            keywordMap["NETWORK ADDRESS"] = knownKeywords[KnownNyaqtConnectionKeys.DataSource];
            keywordMap["ENCRYPT"] = "Encrypt";
            keywordMap["ENLIST"] = "Enlist";
            keywordMap["INITIAL CATALOG"] = knownKeywords[KnownNyaqtConnectionKeys.InitialCatalog];
            keywordMap["DATABASE"] = knownKeywords[KnownNyaqtConnectionKeys.InitialCatalog];
            keywordMap["INTEGRATED SECURITY"] = "Integrated Security";
            keywordMap["TRUSTED_CONNECTION"] = "Integrated Security";
            keywordMap["MAX POOL SIZE"] = "Max Pool Size";
            keywordMap["MIN POOL SIZE"] = "Min Pool Size";
            keywordMap["ASYNCHRONOUS PROCESSING"] = "Asynchronous Processing";
            keywordMap["ASYNC"] = "Async";
            keywordMap["PACKET SIZE"] = "Packet Size";
            keywordMap["PASSWORD"] = knownKeywords[KnownNyaqtConnectionKeys.Password];
            keywordMap["PWD"] = knownKeywords[KnownNyaqtConnectionKeys.Password];
            keywordMap["PERSISTSECURITYINFO"] = "Persist Security Info";
            keywordMap["PERSIST SECURITY INFO"] = "Persist Security Info";
            keywordMap["POOLING"] = "Pooling";
            keywordMap["UID"] = knownKeywords[KnownNyaqtConnectionKeys.UserID];
            keywordMap["USER"] = knownKeywords[KnownNyaqtConnectionKeys.UserID];
            keywordMap["USER ID"] = knownKeywords[KnownNyaqtConnectionKeys.UserID];
            keywordMap["WSID"] = "Workstation ID";
            keywordMap["WORKSTATION ID"] = "Workstation ID";

        }

        /// <summary>
        /// Builds the sql.ini path from the SYBASE environment variable, falling back to C:\SYBASE
        /// when it is unset or empty, which gives C:\SYBASE\INI\sql.ini.
        /// </summary>
        string ResolveIniPath()
        {
            string sybasePath = Environment.GetEnvironmentVariable(_sybaseEnv);
            if (string.IsNullOrEmpty(sybasePath))
                sybasePath = @"C:\SYBASE";
            return _iniPath.Replace("%SYBASE%", sybasePath);
        }

        /// <summary>
        /// Matches a sql.ini section header [NAME] followed, after any line breaks, by a line
        /// starting query=protocol,host,port. IgnorePatternWhitespace drops the tabs and line
        /// breaks inside the pattern itself. Multiline lets ^ match at each line start,
        /// ExplicitCapture keeps only the named groups, and IgnoreCase also accepts QUERY=. The
        /// name must be word characters, and a query line separated from its header by other text
        /// is not matched.
        /// </summary>
        Regex _sqlIniRegex = new Regex(
@"	^\[(?<SERVER>\w+)\]
	(\r\n)*\n*
	^query=(?<PROTOCOL>\w*),(?<IP>[\w.]*),(?<PORT>\w*)"
, RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | RegexOptions.Multiline | RegexOptions.ExplicitCapture);
        /// <summary>
        /// Reads the whole sql.ini file and returns one ServerInfo per matching section;
        /// File.ReadAllText throws if the file does not exist. E.g. [SRV1] followed by
        /// query=TCP,dbhost,4100 gives DisplayName SRV1 and ServerAddress dbhost,4100, the
        /// host,port form ServerAddressEqual splits.
        /// </summary>
        public List<ServerInfo> GetServerList()
        {
            var ret = new List<ServerInfo>();
            var contents = File.ReadAllText(ResolveIniPath());
            var matches = _sqlIniRegex.Matches(contents);
            foreach (Match match in matches)
            {
                var srvinfo = new ServerInfo();
                srvinfo.DisplayName = match.Groups["SERVER"].Value;
                srvinfo.ServerAddress = match.Groups["IP"].Value + "," + match.Groups["PORT"].Value;
                ret.Add(srvinfo);
            }
            return ret;
        }
        /// <summary>
        /// Compares two host,port addresses, treating a missing port as 5000, so dbhost and
        /// dbhost,5000 are equal. Both parts use ordinal, case-sensitive string equality, and
        /// anything after a second comma is ignored. Split always returns at least one element, so
        /// the host part is always read.
        /// </summary>
        public bool ServerAddressEqual(string addr1, string addr2)
        {
            var parts = addr1.Split(new char[] { ',' });
            string ip1 = "", port1 = "5000";
            if (parts.Length > 0) ip1 = parts[0];
            if (parts.Length > 1) port1 = parts[1];
            parts = addr2.Split(new char[] { ',' });
            string ip2 = "", port2 = "5000";
            if (parts.Length > 0) ip2 = parts[0];
            if (parts.Length > 1) port2 = parts[1];
            return ip1 == ip2 && port1 == port2;
        }
    }
}
