/*
 * Implements SQL Server metadata browsing for the plugin. It lists databases, tables, views,
 * stored procedures, columns, parameters and foreign-key relations as DatabaseEntityInfo items, by
 * running catalog queries on the connection held in _cn. Every catalog query except the database
 * list starts with a USE of the requested database, so browsing also changes the connection's
 * current database. Database names are bracket-quoted by QuoteIdentifier, and schema and object
 * names compared in WHERE clauses are escaped by EscapeLiteral. Connection must be assigned before
 * any query; its setter also forwards server info messages to FireConnectionMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using nyaqt.Plugins;

namespace nyaqt.MsSqlClientPlugin
{
    public class ConnectionProperties : Type1ConnectionProperties, IConnectionProperties
    {
        /* Relation Table FK/PK */
        const string _constraintColumns = @"
select
	db_name() db_name,
	object_schema_name(parent_object_id) fk_schema,
	object_name(parent_object_id) fk_table,
	pc.name fk_column,
	object_name(constraint_object_id) fk_constraint_name,
	rc.name pk_column,
	object_schema_name(referenced_object_id) pk_schema,
	object_name(referenced_object_id) pk_table,
	parent_column_id fk_column_id,
	referenced_column_id pk_column_id
from sys.foreign_key_columns k
join sys.columns pc on k.parent_object_id = pc.object_id and k.parent_column_id = pc.column_id
join sys.columns rc on k.parent_object_id = rc.object_id and k.parent_column_id = rc.column_id
";
        /// <summary>
        /// Template for GetDatabaseTableRelations: {0} is the schema and {1} the table, filled by
        /// string.Format with escaped values. The outer select distinct drops the column-level
        /// fields, so a foreign key over several columns, or several keys between the same two
        /// tables, yields one row per table pair. A row matches when the given table is on either
        /// the referenced or the referencing side.
        /// </summary>
        const string _constraints = @"
select distinct
       db_name, fk_schema, fk_table,
       pk_schema, pk_table
from (

select
	db_name() db_name,
	object_schema_name(parent_object_id) fk_schema,
	object_name(parent_object_id) fk_table,
	pc.name fk_column,
	object_name(constraint_object_id) fk_constraint_name,
	rc.name pk_column,
	object_schema_name(referenced_object_id) pk_schema,
	object_name(referenced_object_id) pk_table,
	parent_column_id fk_column_id,
	referenced_column_id pk_column_id
from sys.foreign_key_columns k
join sys.columns pc on k.parent_object_id = pc.object_id and k.parent_column_id = pc.column_id
join sys.columns rc on k.parent_object_id = rc.object_id and k.parent_column_id = rc.column_id

) x
where
    pk_schema = '{0}' and pk_table = '{1}'
    or
    fk_schema = '{0}' and fk_table = '{1}'
";
        /// <summary>
        /// Wraps a name in square brackets and doubles any closing bracket inside it, e.g. a]b
        /// becomes [a]]b]; null becomes [].
        /// </summary>
        static string QuoteIdentifier(string name)
        {
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }
        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' SQL literal, e.g. O'Brien
        /// becomes O''Brien; null becomes an empty string.
        /// </summary>
        static string EscapeLiteral(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }
        /// <summary>
        /// Reading returns _cn cast to SqlConnection; writing swaps the connection and moves the
        /// InfoMessage subscription to it.
        /// </summary>
        public System.Data.IDbConnection Connection
        {
            get
            {
                return SqlConnection;
            }
            set
            {
                // Unsubscribe from the outgoing connection first, so a replaced connection no
                // longer raises messages through this object and the handler is not attached
                // twice.
                if (SqlConnection != null)
                    SqlConnection.InfoMessage -= SqlConnection_InfoMessage;

                _cn = value as System.Data.SqlClient.SqlConnection;

                if (value != null)
                {
                    SqlConnection.InfoMessage += SqlConnection_InfoMessage;
                }
            }
        }
        /// <summary>
        /// A single info message can carry several SqlError entries, such as PRINT output or
        /// low-severity messages; each is passed on separately.
        /// </summary>
        void SqlConnection_InfoMessage(object sender, System.Data.SqlClient.SqlInfoMessageEventArgs e)
        {
            foreach (SqlError s in e.Errors)
            {
                FireConnectionMessage(s.Message);
            }
        }
        public string Server { get { return SqlConnection.DataSource; } }
        /// <summary>
        /// Key of the form server/user, e.g. host1/sa, so the same server reached under different
        /// logins gets separate keys.
        /// </summary>
        public String ServerBrowseKey { get { return Server + "/" + UserName; } }
        public System.Data.SqlClient.SqlConnection SqlConnection { get { return _cn as System.Data.SqlClient.SqlConnection; } }
        /// <summary>
        /// Lists every name in sys.databases on the current server, with DisplayName equal to the
        /// name, then sorts the result.
        /// </summary>
        public virtual List<DatabaseEntityInfo> GetDatabases()
        {
            List<DatabaseEntityInfo> ret = new List<DatabaseEntityInfo>();
            var cmd = _cn.CreateCommand();
            cmd.CommandText = "select name from sys.databases";
            cmd.Connection = _cn;
            using (System.Data.IDataReader dr = cmd.ExecuteReader())
            {
                DatabaseEntityInfo i;
                while (dr.Read())
                {
                    i = new DatabaseEntityInfo();
                    i.DatabaseName = dr["name"] as string;
                    i.DisplayName = i.DatabaseName;
                    ret.Add(i);
                }
                dr.Close();
            }

            // Sort relies on DatabaseEntityInfo's own ordering.
            ret.Sort();
            return ret;
        }
        public List<DatabaseEntityInfo> GetDatabaseTables(String database)
        {
            return GetDatabaseTablesEx(database, "sys.tables", false);
        }
        public List<DatabaseEntityInfo> GetDatabaseViews(String database)
        {
            return GetDatabaseTablesEx(database, "sys.views", false);
        }
        public List<DatabaseEntityInfo> GetDatabaseSystemTables(String database)
        {
            return GetDatabaseTablesEx(database, "sys.tables", true);
        }
        public List<DatabaseEntityInfo> GetDatabaseSystemViews(String database)
        {
            return GetDatabaseTablesEx(database, "sys.system_views", true);
        }
        /// <summary>
        /// Shared by the four table and view listings. sysview picks the catalog view to read, and
        /// msShipped both filters the rows and prefixes the type with SYSTEM. For example,
        /// GetDatabaseSystemViews reads sys.system_views and labels each row SYSTEM VIEW.
        /// </summary>
        List<DatabaseEntityInfo> GetDatabaseTablesEx(String database, String sysview, bool msShipped)
        {
            List<DatabaseEntityInfo> ret = new List<DatabaseEntityInfo>();
            var cmd = _cn.CreateCommand();
            // The USE and the select run in one batch, so db_name() and schema_name() resolve in
            // the requested database.
            cmd.CommandText = "use " + QuoteIdentifier(database) + "  select schema_name(schema_id) [schema],name,db_name() db_name,type,is_ms_shipped from " + sysview;
            // Without msShipped there is no WHERE clause, so every row of the view is returned.
            // With it, sysdiagrams is also included by name.
            if (msShipped) cmd.CommandText += " where is_ms_shipped=1 or name = 'sysdiagrams'";
            cmd.Connection = _cn;
            using (System.Data.IDataReader dr = cmd.ExecuteReader())
            {
                DatabaseEntityInfo i;
                string realtype;
                while (dr.Read())
                {
                    i = new DatabaseEntityInfo();
                    i.DatabaseName = dr["db_name"] as string;
                    i.TableNamespace = dr["schema"] as string;
                    i.TableName = dr["name"] as string;
                    // Only sys.tables gives TABLE; any other view name, including
                    // sys.system_views, gives VIEW.
                    if (sysview == "sys.tables")
                        realtype = "TABLE";
                    else
                        realtype = "VIEW";
                    if (msShipped)
                        realtype = "SYSTEM " + realtype;
                    i.TableType = realtype;
                    i.TableDescription = "";
                    i.DisplayName = string.Format("{0}.{1}", i.TableNamespace, i.TableName);
                    // in general this is all the same but derived DBs may need different links to columns
                    i.ClipboardText1 = i.TableName;
                    // Bracket-quoted two-part name, e.g. [dbo].[Order Details], while
                    // ClipboardText1 holds the bare table name.
                    i.ClipboardText2 = string.Format("{0}.{1}", QuoteIdentifier(i.TableNamespace), QuoteIdentifier(i.TableName));
                    ret.Add(i);
                }
                dr.Close();
            }

            ret.Sort();
            return ret;
        }
        /// <summary>
        /// Lists procedures of type 'P' in the given database, leaving out the listed
        /// database-diagram support procedures, as schema.name items sorted by DatabaseEntityInfo's
        /// ordering.
        /// </summary>
        public virtual List<DatabaseEntityInfo> GetDatabaseStoredProcedures(String database)
        {
            List<DatabaseEntityInfo> ret = new List<DatabaseEntityInfo>();
            var cmd = _cn.CreateCommand();
            cmd.CommandText = "use " + QuoteIdentifier(database) + "  select db_name() db_name,name,schema_name(schema_id) [schema] from sys.procedures where type = 'P' and name not in ('sp_helpdiagramdefinition','sp_creatediagram','sp_renamediagram','sp_alterdiagram','sp_dropdiagram','sp_upgraddiagrams','sp_helpdiagrams') ";
            cmd.Connection = _cn;
            using (System.Data.IDataReader dr = cmd.ExecuteReader())
            {
                DatabaseEntityInfo i;
                while (dr.Read())
                {
                    i = new DatabaseEntityInfo();
                    i.DatabaseName = dr["db_name"] as string;
                    i.TableNamespace = dr["schema"] as string;
                    i.TableName = dr["name"] as string;
                    i.TableType = "STORED PROC";
                    i.TableDescription = "";
                    i.DisplayName = i.TableNamespace + "." + i.TableName;
                    ret.Add(i);
                }
                dr.Close();
            }
            ret.Sort();
            return ret;
        }
        /// <summary>
        /// Builds a type text from an INFORMATION_SCHEMA row. For example, varchar with length 50
        /// and IS_NULLABLE YES gives varchar(50) null; nvarchar with length -1 and NO gives
        /// nvarchar(max) not null; int, whose length is DBNull, gives int not null. With withMode
        /// set, the parameter mode goes in front, e.g. IN int.
        /// </summary>
        protected string FormatColumnType(System.Data.IDataRecord col, bool withMode)
        {
            string s = "";
            object colsize = col["CHARACTER_MAXIMUM_LENGTH"];
            int nsize = 0;

            // DBNull (types without a character length) leaves nsize at 0, so no length suffix is
            // written.
            if (colsize != DBNull.Value)
                nsize = (int)colsize;

            string coltype = col["DATA_TYPE"] as string;
            // INFORMATION_SCHEMA.PARAMETERS has no IS_NULLABLE, so a parameter shows no nullability.
            bool nullable = !withMode && "YES".Equals(col["IS_NULLABLE"] as string, StringComparison.CurrentCultureIgnoreCase);
            // In CHARACTER_MAXIMUM_LENGTH, -1 marks a (max) type; any other nonzero value is
            // printed as the length.
            if (nsize == 0)
                s += coltype;
            else
                if (nsize == -1)
                s += coltype + "(max)";
            else
                s += coltype + "(" + nsize + ")";

            // Parameters never get a nullability suffix, because nullable is always false when
            // withMode is set.
            if (nullable)
                s += " null";
            else if (!withMode)
                s += " not null";

            if (withMode)
                s = col["PARAMETER_MODE"] as string + " " + s;

            return s;
        }
        /// <summary>
        /// Makes two round trips: first the primary-key column names of the table, then all of its
        /// columns. Each column is flagged against that list. The result is not sorted, so it stays
        /// in ORDINAL_POSITION order.
        /// </summary>
        public virtual List<DatabaseEntityInfo> GetDatabaseTableColumns(String database, String tableNamespace, String table)
        {
            List<DatabaseEntityInfo> ret = new List<DatabaseEntityInfo>();
            // first get primary key data
            List<String> primarykeylist = new List<string>();
            var cmd = _cn.CreateCommand();
            // Collects the names of the columns in the table's PRIMARY KEY constraint; the list is
            // empty for a table without one.
            cmd.CommandText = "use " + QuoteIdentifier(database) + "  select COLUMN_NAME from INFORMATION_SCHEMA.TABLE_CONSTRAINTS t join INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE c on t.CONSTRAINT_SCHEMA=c.CONSTRAINT_SCHEMA and t.CONSTRAINT_NAME = c.CONSTRAINT_NAME where t.TABLE_SCHEMA = '" + EscapeLiteral(tableNamespace) + "' and t.TABLE_NAME = '" + EscapeLiteral(table) + "' and CONSTRAINT_TYPE = 'PRIMARY KEY'";
            cmd.Connection = _cn;
            using (var dr1 = cmd.ExecuteReader())
            {
                while (dr1.Read())
                {
                    primarykeylist.Add(dr1["COLUMN_NAME"] as string);
                }
                dr1.Close();
            }

            cmd = _cn.CreateCommand();
            // ORDER BY ORDINAL_POSITION gives the columns in declaration order, and no Sort
            // follows to change it.
            cmd.CommandText = "use " + QuoteIdentifier(database) + "  select * from INFORMATION_SCHEMA.COLUMNS where TABLE_SCHEMA = '" + EscapeLiteral(tableNamespace) + "' and TABLE_NAME = '" + EscapeLiteral(table) + "' ORDER BY ORDINAL_POSITION";
            cmd.Connection = _cn;
            using (System.Data.IDataReader dr = cmd.ExecuteReader())
            {
                DatabaseEntityInfo i;
                while (dr.Read())
                {
                    i = new DatabaseEntityInfo();
                    i.DatabaseName = dr["TABLE_CATALOG"] as string;
                    i.TableNamespace = dr["TABLE_SCHEMA"] as string;
                    i.TableName = dr["TABLE_NAME"] as string;
                    i.ColumnName = dr["COLUMN_NAME"] as string;
                    i.TableType = "COLUMN";
                    i.TableDescription = "";
                    // Exact, case-sensitive match against the primary-key names read above.
                    if (primarykeylist.Contains(i.ColumnName))
                        i.IsPrimaryKey = true;
                    i.IsNullable = "YES".Equals(dr["IS_NULLABLE"] as string, StringComparison.CurrentCultureIgnoreCase);
                    String dt;
                    // date types as referenced in queries are tricky because when dropped into a query editor in with clause 
                    // it will complain about the var length of the type without a length -this should not effect query
                    // However as a parameter type the server reports this wrong so then we must grab the length and re-format it correctly.
                    // precision, scale etc. maybe we can do that as a followon step with parameter
                    dt = FormatColumnType(dr, false);

                    i.DisplayName = i.ColumnName + " : " + dt;
                    i.ClipboardText1 = i.ColumnName;
                    // Column name, two spaces, then the formatted type, e.g. Id  int not null,
                    // ready to paste as a column definition.
                    i.ClipboardText2 = i.ColumnName + "  " + dt;
                    ret.Add(i);
                }
                dr.Close();
            }

            return ret;
        }
        /// <summary>
        /// Returns one RELATION item per related table, with direction seen from the given table.
        /// If the given table is the referenced one, the pk and fk fields are swapped so TableName
        /// is always the given table and RelatedTable the other side. IsOutGoing is true only when
        /// the given table holds the foreign key.
        /// </summary>
        public List<DatabaseEntityInfo> GetDatabaseTableRelations(string database, string tableNamespace, string table)
        {
            List<DatabaseEntityInfo> ret = new List<DatabaseEntityInfo>();
            IDbCommand cmd = _cn.CreateCommand();

            // The escaped schema and table replace {0} and {1} in _constraints after the USE
            // prefix.
            cmd.CommandText = "use " + QuoteIdentifier(database) + string.Format(_constraints, EscapeLiteral(tableNamespace), EscapeLiteral(table));

            cmd.Connection = _cn;
            using (System.Data.IDataReader dr = cmd.ExecuteReader())
            {
                DatabaseEntityInfo i;
                while (dr.Read())
                {
                    bool outgoing;
                    string tableColumn, schemaColumn, relatedTableColumn, relatedSchemaColumn, databaseColumn;
                    // A self-referencing key matches here first, so it is reported as incoming.
                    // The comparison is ordinal and case-sensitive, so names must match the
                    // catalog's spelling to be seen as the referenced side.
                    if (dr["pk_table"] as string == table && dr["pk_schema"] as string == tableNamespace) // if its the pk table then its relationship is incoming (from a out point of view) and we're reversing all the rel,fk
                    {
                        outgoing = false;
                        tableColumn = "pk_table";
                        schemaColumn = "pk_schema";
                        relatedTableColumn = "fk_table";
                        relatedSchemaColumn = "fk_schema";
                        databaseColumn = "db_name";
                    }
                    else // fk is out point so just report this normally
                    {
                        outgoing = true;
                        tableColumn = "fk_table";
                        schemaColumn = "fk_schema";
                        relatedTableColumn = "pk_table";
                        relatedSchemaColumn = "pk_schema";
                        databaseColumn = "db_name";
                    }

                    // this little dance is required because of the above incoming link reversals
                    i = new DatabaseEntityInfo();
                    i.DatabaseName = dr[databaseColumn] as string;
                    i.TableNamespace = dr[schemaColumn] as string;
                    i.TableName = dr[tableColumn] as string;
                    i.RelatedTable = dr[relatedTableColumn] as string;
                    i.RelatedTableNamespace = dr[relatedSchemaColumn] as string;
                    i.IsOutGoing = outgoing;
                    i.TableType = "RELATION";
                    // Shows the other table as schema.table, e.g. dbo.Customers.
                    i.DisplayName = string.Concat(i.RelatedTableNamespace, ".", dr[relatedTableColumn]);
                    ret.Add(i);
                }
                dr.Close();
            }
            ret.Sort();
            return ret;
        }
        /// <summary>
        /// Lists the column pairs of the foreign keys from table (the referencing side) to
        /// relatedTable (the referenced side), ordered by referenced column id. Only that direction
        /// matches the WHERE clause, so for an incoming relation the referencing table must be
        /// passed as tableNamespace and table.
        /// </summary>
        public virtual List<DatabaseEntityInfo> GetDatabaseTableRelationColumns(String database, String tableNamespace, String table, String relatedTableNamespace, String relatedTable)
        {
            List<DatabaseEntityInfo> ret = new List<DatabaseEntityInfo>();
            var cmd = _cn.CreateCommand();
            cmd.CommandText = "use " + QuoteIdentifier(database) + @" SELECT * FROM (
select
	db_name() db_name,
	object_schema_name(parent_object_id) fk_schema,
	object_name(parent_object_id) fk_table,
	pc.name fk_column,
	object_name(constraint_object_id) fk_constraint_name,
	rc.name pk_column,
	object_schema_name(referenced_object_id) pk_schema,
	object_name(referenced_object_id) pk_table,
	parent_column_id fk_column_id,
	referenced_column_id pk_column_id
from sys.foreign_key_columns k
join sys.columns pc on k.parent_object_id = pc.object_id and k.parent_column_id = pc.column_id
join sys.columns rc on k.referenced_object_id = rc.object_id and k.referenced_column_id = rc.column_id
) x WHERE fk_schema = '" + EscapeLiteral(tableNamespace) + "' and fk_table = '" + EscapeLiteral(table) + "' and pk_schema = '" + EscapeLiteral(relatedTableNamespace) + "' and pk_table = '" + EscapeLiteral(relatedTable) + "' order by pk_column_id";
            cmd.Connection = _cn;
            using (System.Data.IDataReader dr = cmd.ExecuteReader())
            {
                DatabaseEntityInfo i;
                while (dr.Read())
                {
                    i = new DatabaseEntityInfo();
                    i.DatabaseName = dr["db_name"] as string;
                    i.TableNamespace = dr["fk_schema"] as string;
                    i.TableName = dr["fk_table"] as string;
                    i.RelatedTable = dr["pk_table"] as string;
                    i.RelatedTableNamespace = dr["pk_schema"] as string;
                    i.ColumnName = dr["fk_column"] as string;
                    i.RelatedColumnName = dr["pk_column"] as string;
                    i.TableType = "RELATION COLUMN";
                    if (i.IsOutGoing)
                        i.DisplayName = i.RelatedColumnName + " = " + i.ColumnName;
                    else
                        i.DisplayName = i.ColumnName + " = " + i.RelatedColumnName;
                    ret.Add(i);
                }
                dr.Close();
            }
            return ret;
        }
        /// <summary>
        /// Reads a procedure's parameters from INFORMATION_SCHEMA.PARAMETERS. There is no ORDER BY
        /// and no Sort, so items come in the order the server returns them. Each item's type text
        /// carries the parameter mode, as from FormatColumnType with withMode set.
        /// </summary>
        public virtual List<DatabaseEntityInfo> GetDatabaseStoredProcedureParameters(String database, String tableNamespace, String table)
        {
            List<DatabaseEntityInfo> ret = new List<DatabaseEntityInfo>();
            var cmd = _cn.CreateCommand();
            cmd.CommandText = "use " + QuoteIdentifier(database) + "  select db_name() db_name,* from INFORMATION_SCHEMA.PARAMETERS WHERE  SPECIFIC_SCHEMA = '" + EscapeLiteral(tableNamespace) + "' and SPECIFIC_NAME = '" + EscapeLiteral(table) + "' ";
            cmd.Connection = _cn;
            using (System.Data.IDataReader dr = cmd.ExecuteReader())
            {
                while (dr.Read())
                {
                    DatabaseEntityInfo i;
                    i = new DatabaseEntityInfo();
                    i.DatabaseName = dr["db_name"] as string;
                    i.TableNamespace = dr["SPECIFIC_SCHEMA"] as string;
                    i.TableName = dr["SPECIFIC_NAME"] as string;
                    i.ColumnName = dr["PARAMETER_NAME"] as string;
                    i.TableType = "COLUMN";
                    i.TableDescription = "";
                    string dt;
                    // param mode is only here for the sprocs
                    dt = FormatColumnType(dr, true);

                    i.DisplayName = i.ColumnName + " : " + dt;
                    ret.Add(i);
                }
                dr.Close();
            }
            return ret;
        }
        /// <summary>
        /// Fills knownKeywords with the SqlConnection keyword for each of the four generic keys,
        /// overwriting any earlier value. It also adds every accepted keyword and synonym to
        /// keywordMap, mapped to its canonical form. keywordMap uses Add, so a map that already
        /// holds any of these keys makes Dictionary throw ArgumentException.
        /// </summary>
        public void GetConnectionStringKeywordMap(Dictionary<KnownNyaqtConnectionKeys, string> knownKeywords, Dictionary<string, string> keywordMap)
        {
            knownKeywords[KnownNyaqtConnectionKeys.Server] = "Data Source";
            knownKeywords[KnownNyaqtConnectionKeys.Database] = "Initial Catalog";
            knownKeywords[KnownNyaqtConnectionKeys.Username] = "User ID";
            knownKeywords[KnownNyaqtConnectionKeys.Password] = "Password";
            // keywords and synonyms accepted by SqlConnection.ConnectionString
            keywordMap.Add("Application Name", "Application Name");
            // Each canonical keyword maps to itself, so a lookup works whether a string uses the
            // canonical name or a synonym.
            keywordMap.Add("Asynchronous Processing", "Asynchronous Processing");
            keywordMap.Add("AttachDbFilename", "AttachDbFilename");
            keywordMap.Add("Connect Timeout", "Connect Timeout");
            keywordMap.Add("Connection Reset", "Connection Reset");
            keywordMap.Add("Context Connection", "Context Connection");
            keywordMap.Add("Current Language", "Current Language");
            keywordMap.Add("Data Source", "Data Source");
            keywordMap.Add("Encrypt", "Encrypt");
            keywordMap.Add("Enlist", "Enlist");
            keywordMap.Add("Failover Partner", "Failover Partner");
            keywordMap.Add("Initial Catalog", "Initial Catalog");
            keywordMap.Add("Integrated Security", "Integrated Security");
            keywordMap.Add("Load Balance Timeout", "Load Balance Timeout");
            keywordMap.Add("MultipleActiveResultSets", "MultipleActiveResultSets");
            keywordMap.Add("Max Pool Size", "Max Pool Size");
            keywordMap.Add("Min Pool Size", "Min Pool Size");
            keywordMap.Add("Network Library", "Network Library");
            keywordMap.Add("Packet Size", "Packet Size");
            keywordMap.Add("Password", "Password");
            keywordMap.Add("Persist Security Info", "Persist Security Info");
            keywordMap.Add("Pooling", "Pooling");
            keywordMap.Add("Replication", "Replication");
            keywordMap.Add("Transaction Binding", "Transaction Binding");
            keywordMap.Add("TrustServerCertificate", "TrustServerCertificate");
            keywordMap.Add("Type System Version", "Type System Version");
            keywordMap.Add("User ID", "User ID");
            keywordMap.Add("User Instance", "User Instance");
            keywordMap.Add("Workstation ID", "Workstation ID");
            // Synonyms from here on, e.g. uid and user both resolve to User ID, and server, addr
            // and address to Data Source.
            keywordMap.Add("app", "Application Name");
            keywordMap.Add("async", "Asynchronous Processing");
            keywordMap.Add("extended properties", "AttachDbFilename");
            keywordMap.Add("initial file name", "AttachDbFilename");
            keywordMap.Add("connection timeout", "Connect Timeout");
            keywordMap.Add("timeout", "Connect Timeout");
            keywordMap.Add("language", "Current Language");
            keywordMap.Add("addr", "Data Source");
            keywordMap.Add("address", "Data Source");
            keywordMap.Add("network address", "Data Source");
            keywordMap.Add("server", "Data Source");
            keywordMap.Add("database", "Initial Catalog");
            keywordMap.Add("trusted_connection", "Integrated Security");
            keywordMap.Add("connection lifetime", "Load Balance Timeout");
            keywordMap.Add("net", "Network Library");
            keywordMap.Add("network", "Network Library");
            keywordMap.Add("pwd", "Password");
            keywordMap.Add("persistsecurityinfo", "Persist Security Info");
            keywordMap.Add("uid", "User ID");
            keywordMap.Add("user", "User ID");
            keywordMap.Add("wsid", "Workstation ID");
        }
        /// <summary>
        /// Asks SqlClient's data source enumerator for the servers visible on the network and
        /// returns one ServerInfo per row, using the same text for display name and address.
        /// </summary>
        public List<ServerInfo> GetServerList()
        {
            List<ServerInfo> ret = new List<ServerInfo>();
            System.Data.Common.DbDataSourceEnumerator dsenum = SqlClientFactory.Instance.CreateDataSourceEnumerator();
            System.Data.DataTable table = dsenum.GetDataSources();
            ServerInfo i;
            foreach (System.Data.DataRow r in table.Rows)
            {
                i = new ServerInfo();
                i.DisplayName = r["ServerName"] as string;
                // A named instance is appended after a backslash, e.g. host1 and SQLEXPRESS give
                // host1\SQLEXPRESS; a default instance keeps just the server name.
                if (r["InstanceName"] != DBNull.Value)
                    i.DisplayName += "\\" + r["InstanceName"];
                i.ServerAddress = i.DisplayName;

                ret.Add(i);
            }
            return ret;
        }
        /// <summary>
        /// Plain ordinal string equality, so host1 and HOST1 count as different addresses.
        /// </summary>
        public bool ServerAddressEqual(String addr1, String addr2)
        {
            return addr1 == addr2;
        }
        public string FormatOwnException(int lineoffset, Exception ex)
        {
            String ret = "";

            if (ex is SqlException)
            {
                var sqlex = ex as SqlException;
                foreach (SqlError serr in sqlex.Errors)
                {
                    // Insert the line break only before the second and later errors, so there is
                    // no leading or trailing newline.
                    if (ret != "")
                        ret += "\r\n";

                    ret += "Line:" + (lineoffset + serr.LineNumber) + " Number:" + serr.Number + " State:" + serr.State;

                    if (!string.IsNullOrEmpty(serr.Procedure))
                        ret += " Procedure: " + serr.Procedure;
                    ret += " ; " + serr.Message;
                }
            }

            return ret;
        }
    }
}
