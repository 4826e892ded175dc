// What the stand-in database server (TdsServer.cs) answers, computed from its catalog: the
// catalog queries that the SQL Server plug-in sends, the catalog procedures that the Sybase
// plug-in calls, use, print and raiserror. Any other statement is error 102.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace TdsServer
{
    partial class Session
    {
        delegate bool Statement(Session session, Match match, int line);

        const string Literal = @"'(?:[^']|'')*'";
        const string Value = Literal + @"|""(?:[^""]|"""")*""";
        /// <summary>
        /// The subquery's text between the parentheses is only skipped, never read; the rows come
        /// from the catalog's foreignKey elements whatever it selects, where SQL Server would run
        /// it.
        /// </summary>
        const string ForeignKeyColumns = @"\(\s*(?:select\s.*?from\s+sys\.foreign_key_columns\s.*?)\)\s*x\s+where\s+";

        /// <summary>
        /// The result columns that carry numbers (INTN); every other one is NVARCHAR.
        /// </summary>
        static readonly HashSet<string> NumberColumns = new HashSet<string> { "is_ms_shipped", "ORDINAL_POSITION", "CHARACTER_MAXIMUM_LENGTH", "fk_column_id", "pk_column_id", "key_seq", "char_octet_length", "ordinal_position" };

        static readonly Regex Gap = new Regex(@"\G[\s;]*");
        static readonly Regex Word = new Regex(@"\G(\w+|\S)");
        static readonly Regex Argument = new Regex(@"@(?<name>\w+)\s*=\s*(?<value>" + Value + ")");

        /// <summary>
        /// Only these statement shapes are recognized, matched with case ignored from the current
        /// position; SQL Server parses any statement, while here a select with other columns or
        /// clauses is error 102. raiserror takes only a quoted message, severity and state, with no
        /// format arguments or options, and always sends an error token, where SQL Server sends
        /// severity 10 or less as an informational message.
        /// </summary>
        static readonly KeyValuePair<Regex, Statement>[] Statements =
        {
            Pattern(@"use\s+(\[(?<db>(?:[^\]]|\]\])*)\]|(?<db>\w+))", Use),
            Pattern(@"select\s+name\s+from\s+sys\.databases\b", (s, m, l) => s.Rows(new[] { "name" }, s.Databases.Select(d => new object[] { Name(d) }))),
            Pattern(@"select\s+schema_name\(schema_id\)\s+\[schema\]\s*,\s*name\s*,\s*db_name\(\)\s+db_name\s*,\s*type\s*,\s*is_ms_shipped\s+from\s+(?<view>sys\.(tables|views|system_views))\b(?<shipped>\s+where\s+is_ms_shipped\s*=\s*1\s+or\s+name\s*=\s*'sysdiagrams')?", SysObjects),
            Pattern(@"select\s+db_name\(\)\s+db_name\s*,\s*name\s*,\s*schema_name\(schema_id\)\s+\[schema\]\s+from\s+sys\.procedures\s+where\s+type\s*=\s*'P'\s+and\s+name\s+not\s+in\s*\((?<names>[^)]*)\)", SysProcedures),
            Pattern(@"select\s+COLUMN_NAME\s+from\s+INFORMATION_SCHEMA\.TABLE_CONSTRAINTS\s.*?where\s+t\.TABLE_SCHEMA\s*=\s*(?<schema>" + Literal + @")\s+and\s+t\.TABLE_NAME\s*=\s*(?<table>" + Literal + @")\s+and\s+CONSTRAINT_TYPE\s*=\s*'PRIMARY KEY'", PrimaryKey),
            Pattern(@"select\s+\*\s+from\s+INFORMATION_SCHEMA\.COLUMNS\s+where\s+TABLE_SCHEMA\s*=\s*(?<schema>" + Literal + @")\s+and\s+TABLE_NAME\s*=\s*(?<table>" + Literal + @")\s+ORDER\s+BY\s+ORDINAL_POSITION\b", InformationSchemaColumns),
            Pattern(@"select\s+db_name\(\)\s+db_name\s*,\s*\*\s+from\s+INFORMATION_SCHEMA\.PARAMETERS\s+WHERE\s+SPECIFIC_SCHEMA\s*=\s*(?<schema>" + Literal + @")\s+and\s+SPECIFIC_NAME\s*=\s*(?<name>" + Literal + ")", InformationSchemaParameters),
            Pattern(@"select\s+distinct\s+db_name\s*,\s*fk_schema\s*,\s*fk_table\s*,\s*pk_schema\s*,\s*pk_table\s+from\s*" + ForeignKeyColumns + @"pk_schema\s*=\s*(?<pkschema>" + Literal + @")\s+and\s+pk_table\s*=\s*(?<pktable>" + Literal + @")\s+or\s+fk_schema\s*=\s*(?<fkschema>" + Literal + @")\s+and\s+fk_table\s*=\s*(?<fktable>" + Literal + ")", Relations),
            Pattern(@"select\s+\*\s+from\s*" + ForeignKeyColumns + @"fk_schema\s*=\s*(?<fkschema>" + Literal + @")\s+and\s+fk_table\s*=\s*(?<fktable>" + Literal + @")\s+and\s+pk_schema\s*=\s*(?<pkschema>" + Literal + @")\s+and\s+pk_table\s*=\s*(?<pktable>" + Literal + @")\s+order\s+by\s+pk_column_id\b", RelationColumns),
            Pattern(@"(exec(ute)?\s+)?(?<proc>sp_databases|sp_tables|sp_stored_procedures|sp_pkeys|sp_columns|sp_fkeys|sp_sproc_columns)\b(?<args>\s+@\w+\s*=\s*(" + Value + @")(\s*,\s*@\w+\s*=\s*(" + Value + "))*)?", CatalogProcedure),
            Pattern(@"print\s+(?<message>" + Literal + ")", (s, m, l) => { s.Info(0, 1, Unquote(m.Groups["message"].Value), l); return true; }),
            Pattern(@"raiserror\s*\(\s*(?<message>" + Literal + @")\s*,\s*(?<severity>\d+)\s*,\s*(?<state>\d+)\s*\)", (s, m, l) => { s.Error(50000, int.Parse(m.Groups["state"].Value), int.Parse(m.Groups["severity"].Value), Unquote(m.Groups["message"].Value), l); return true; }),
        };

        long _rowCount;
        bool _failed;

        static KeyValuePair<Regex, Statement> Pattern(string pattern, Statement statement)
        {
            return new KeyValuePair<Regex, Statement>(new Regex(@"\G" + pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline), statement);
        }

        /// <summary>
        /// Parses the whole batch first, as a server does: a statement that it does not know is
        /// error 102 on its line, and then nothing runs. A failed use ends the batch.
        /// </summary>
        void RunBatch(string batch)
        {
            var parsed = new List<Tuple<Statement, Match, int>>();
            int at = 0;
            while ((at += Gap.Match(batch, at).Length) < batch.Length)
            {
                int line = 1 + batch.Take(at).Count(c => c == '\n');
                var found = Statements.Select(s => Tuple.Create(s.Value, s.Key.Match(batch, at), line)).FirstOrDefault(s => s.Item2.Success);
                if (found == null)
                {
                    // The word quoted is the first one of the statement that matched no shape, not
                    // the token at which SQL Server's parser would stop.
                    Error(102, 1, 15, "Incorrect syntax near '" + Word.Match(batch, at).Value + "'.", line);
                    Done(DoneError, 0);
                    return;
                }
                parsed.Add(found);
                at += found.Item2.Length;
            }
            if (parsed.Count == 0)
                Done(0, 0);
            for (int i = 0; i < parsed.Count; i++)
            {
                _rowCount = -1;
                _failed = false;
                bool goOn = parsed[i].Item1(this, parsed[i].Item2, parsed[i].Item3);
                bool last = !goOn || i == parsed.Count - 1;
                Done((ushort)((last ? 0 : DoneMore) | (_failed ? DoneError : 0) | (_rowCount >= 0 ? DoneCount : 0)), Math.Max(_rowCount, 0));
                if (last)
                    break;
            }
        }

        static bool Use(Session s, Match m, int line)
        {
            var name = m.Groups["db"].Value.Replace("]]", "]");
            var error = s.UseError(name);
            if (error != null)
            {
                s.Error(error.Item1, 1, error.Item1 == 911 ? 16 : 14, error.Item2, line);
                return false;
            }
            var old = Name(s._database);
            s._database = s.FindDatabase(name);
            s.EnvChange(1, Name(s._database), old);
            return true;
        }

        /// <summary>
        /// Error 911 for a database that the catalog lacks, 10351 for one whose users do not
        /// include the login; null where the login may use it.
        /// </summary>
        Tuple<int, string> UseError(string name)
        {
            var database = FindDatabase(name);
            if (database == null)
                return Tuple.Create(911, "Database '" + name + "' does not exist. Make sure that the name is entered correctly.");
            if (!((string)database.Attribute("users") ?? "").Split(' ').Any(u => Same(u, _login)))
            {
                int id = _catalog.Elements("login").TakeWhile(l => !Same(Name(l), _login)).Count() + 1;
                return Tuple.Create(10351, "Server user id " + id + " is not a valid user in database '" + Name(database) + "'");
            }
            return null;
        }

        static bool SysObjects(Session s, Match m, int line)
        {
            var view = m.Groups["view"].Value.ToLowerInvariant();
            // sys.tables lists every table; sys.views the views that are not shipped, which
            // sys.system_views lists.
            var objects = view == "sys.tables" ? s._database.Elements("table") : s._database.Elements("view").Where(v => Flag(v, "system") == (view == "sys.system_views"));
            if (m.Groups["shipped"].Success)
                objects = objects.Where(o => Flag(o, "system") || Same(Name(o), "sysdiagrams"));
            return s.Rows(new[] { "schema", "name", "db_name", "type", "is_ms_shipped" },
                objects.Select(o => new object[] { Schema(o), Name(o), s.DatabaseName, o.Name == "table" ? "U" : "V", Flag(o, "system") ? 1 : 0 }));
        }

        static bool SysProcedures(Session s, Match m, int line)
        {
            var excluded = Regex.Matches(m.Groups["names"].Value, Literal).Cast<Match>().Select(n => Unquote(n.Value)).ToList();
            return s.Rows(new[] { "db_name", "name", "schema" },
                s._database.Elements("procedure").Where(p => !excluded.Any(n => Same(n, Name(p)))).Select(p => new object[] { s.DatabaseName, Name(p), Schema(p) }));
        }

        static bool PrimaryKey(Session s, Match m, int line)
        {
            return s.Rows(new[] { "COLUMN_NAME" },
                s.Columns("table", Unquote(m.Groups["schema"].Value), Unquote(m.Groups["table"].Value)).Where(c => Flag(c, "primaryKey")).Select(c => new object[] { Name(c) }));
        }

        static bool InformationSchemaColumns(Session s, Match m, int line)
        {
            // Only these eight columns come back; SQL Server's INFORMATION_SCHEMA.COLUMNS has
            // more, such as COLUMN_DEFAULT and NUMERIC_PRECISION, which a reader asking for them
            // by name will not find here.
            return s.Rows(new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "COLUMN_NAME", "ORDINAL_POSITION", "IS_NULLABLE", "DATA_TYPE", "CHARACTER_MAXIMUM_LENGTH" },
                s.Columns(null, Unquote(m.Groups["schema"].Value), Unquote(m.Groups["table"].Value)).Select((c, i) => new object[] { s.DatabaseName, Schema(c.Parent), Name(c.Parent), Name(c), i + 1, YesNo(c), Type(c), Length(c) }));
        }

        /// <summary>
        /// The columns of INFORMATION_SCHEMA.PARAMETERS that a parameter fills here; that view
        /// has no IS_NULLABLE.
        /// </summary>
        static bool InformationSchemaParameters(Session s, Match m, int line)
        {
            // SQL Server's view also has columns such as NUMERIC_PRECISION and
            // CHARACTER_OCTET_LENGTH, which are missing here.
            return s.Rows(new[] { "db_name", "SPECIFIC_CATALOG", "SPECIFIC_SCHEMA", "SPECIFIC_NAME", "ORDINAL_POSITION", "PARAMETER_MODE", "PARAMETER_NAME", "DATA_TYPE", "CHARACTER_MAXIMUM_LENGTH" },
                s.Columns("procedure", Unquote(m.Groups["schema"].Value), Unquote(m.Groups["name"].Value)).Select((p, i) => new object[] { s.DatabaseName, s.DatabaseName, Schema(p.Parent), Name(p.Parent), i + 1, (string)p.Attribute("mode"), Name(p), Type(p), Length(p) }));
        }

        static readonly string[] ForeignKeyColumnNames = { "db_name", "fk_schema", "fk_table", "fk_column", "fk_constraint_name", "pk_column", "pk_schema", "pk_table", "fk_column_id", "pk_column_id" };

        /// <summary>
        /// The rows of the plug-in's subquery over sys.foreign_key_columns, one a key column.
        /// </summary>
        IEnumerable<object[]> ForeignKeyRows()
        {
            return _database.Elements("foreignKey").Select(k => new object[] {
                DatabaseName, Schema(k), (string)k.Attribute("table"), (string)k.Attribute("column"), Name(k),
                (string)k.Attribute("refColumn"), (string)k.Attribute("refSchema"), (string)k.Attribute("refTable"),
                ColumnId(Schema(k), (string)k.Attribute("table"), (string)k.Attribute("column")),
                ColumnId((string)k.Attribute("refSchema"), (string)k.Attribute("refTable"), (string)k.Attribute("refColumn")) }).ToList();
        }

        /// <summary>
        /// Whether the foreign-key row's column i holds the name that the query quotes in group.
        /// </summary>
        static bool On(Match m, object[] row, int i, string group)
        {
            return Same((string)row[i], Unquote(m.Groups[group].Value));
        }

        static bool Relations(Session s, Match m, int line)
        {
            var rows = s.ForeignKeyRows().Where(r => On(m, r, 6, "pkschema") && On(m, r, 7, "pktable") || On(m, r, 1, "fkschema") && On(m, r, 2, "fktable"))
                .Select(r => new object[] { r[0], r[1], r[2], r[6], r[7] });
            return s.Rows(new[] { "db_name", "fk_schema", "fk_table", "pk_schema", "pk_table" }, rows.GroupBy(r => string.Join("\n", r)).Select(g => g.First()));
        }

        static bool RelationColumns(Session s, Match m, int line)
        {
            return s.Rows(ForeignKeyColumnNames,
                s.ForeignKeyRows().Where(r => On(m, r, 1, "fkschema") && On(m, r, 2, "fktable") && On(m, r, 6, "pkschema") && On(m, r, 7, "pktable")).OrderBy(r => (int?)r[9]));
        }

        /// <summary>
        /// The Sybase catalog procedures, filtered by the named arguments that they are given.
        /// </summary>
        static bool CatalogProcedure(Session s, Match m, int line)
        {
            var args = Argument.Matches(m.Groups["args"].Value).Cast<Match>().ToDictionary(a => a.Groups["name"].Value.ToLowerInvariant(), a => Unquote(a.Groups["value"].Value));
            Func<string, string> arg = name => args.ContainsKey(name) ? args[name] : null;
            Func<string, string, bool> given = (name, value) => arg(name) == null || Same(arg(name), value);
            var db = s.DatabaseName;
            switch (m.Groups["proc"].Value.ToLowerInvariant())
            {
                case "sp_databases":
                    // Only database_name comes back, without the database_size and remarks columns
                    // that the catalog procedure also returns.
                    return s.Rows(new[] { "database_name" }, s.Databases.Select(d => new object[] { Name(d) }));
                case "sp_tables":
                    // Any table_name or table_owner argument is ignored here, so every table and
                    // view is listed, filtered only by table_type; the catalog procedure filters
                    // by those arguments too.
                    var types = args.ContainsKey("table_type") ? Regex.Matches(args["table_type"], Literal).Cast<Match>().Select(t => Unquote(t.Value)).ToList() : null;
                    return s.Rows(new[] { "table_qualifier", "table_owner", "table_name", "table_type", "remarks" },
                        s._database.Elements().Where(o => o.Name == "table" || o.Name == "view").Select(o => new object[] { db, Schema(o), Name(o), (Flag(o, "system") ? "SYSTEM " : "") + o.Name.LocalName.ToUpperInvariant(), null })
                        .Where(r => types == null || types.Any(t => Same(t, (string)r[3]))));
                case "sp_stored_procedures":
                    // Any procedure name or owner argument is ignored, so every procedure in the
                    // current database is listed.
                    return s.Rows(new[] { "procedure_qualifier", "procedure_owner", "procedure_name", "remarks" },
                        s._database.Elements("procedure").Select(p => new object[] { db, Schema(p), Name(p), null }));
                case "sp_pkeys":
                    return s.Rows(new[] { "table_qualifier", "table_owner", "table_name", "column_name", "key_seq" },
                        s.Columns("table", arg("table_owner"), arg("table_name")).Where(c => Flag(c, "primaryKey")).Select((c, i) => new object[] { db, Schema(c.Parent), Name(c.Parent), Name(c), i + 1 }));
                case "sp_columns":
                    // Only nine columns come back; the catalog procedure also returns data_type,
                    // precision, length, scale and others. The table name is matched exactly with
                    // case ignored, with no wildcard patterns.
                    return s.Rows(new[] { "table_qualifier", "table_owner", "table_name", "column_name", "type_name", "char_octet_length", "is_nullable", "ordinal_position", "remarks" },
                        s.Columns(null, arg("table_owner"), arg("table_name")).Select((c, i) => new object[] { db, Schema(c.Parent), Name(c.Parent), Name(c), Type(c), Length(c), YesNo(c), i + 1, null }));
                case "sp_fkeys":
                    var keys = s._database.Elements("foreignKey").ToList();
                    return s.Rows(new[] { "pktable_qualifier", "pktable_owner", "pktable_name", "pkcolumn_name", "fktable_qualifier", "fktable_owner", "fktable_name", "fkcolumn_name", "key_seq", "fk_name" },
                        keys.Where(k => given("pktable_owner", (string)k.Attribute("refSchema")) && given("pktable_name", (string)k.Attribute("refTable")) && given("fktable_owner", Schema(k)) && given("fktable_name", (string)k.Attribute("table")))
                        .Select(k => new object[] { db, (string)k.Attribute("refSchema"), (string)k.Attribute("refTable"), (string)k.Attribute("refColumn"), db, Schema(k), (string)k.Attribute("table"), (string)k.Attribute("column"),
                            keys.TakeWhile(o => o != k).Count(o => Name(o) == Name(k)) + 1, Name(k) }));
                default:
                    return s.Rows(new[] { "procedure_qualifier", "procedure_owner", "procedure_name", "column_name", "type_name", "char_octet_length", "is_nullable", "mode", "remarks" },
                        s.Columns("procedure", arg("procedure_owner"), arg("procedure_name")).Select(p => new object[] { db, Schema(p.Parent), Name(p.Parent), Name(p), Type(p), Length(p), YesNo(p), (string)p.Attribute("mode"), null }));
            }
        }

        IEnumerable<XElement> Databases { get { return _catalog.Elements("database"); } }

        string DatabaseName { get { return Name(_database); } }

        XElement FindDatabase(string name)
        {
            return Databases.FirstOrDefault(d => Same(Name(d), name));
        }

        /// <summary>
        /// The column (or parameter) elements of the object of that kind, schema and name in the
        /// current database; a null kind takes a table or a view.
        /// </summary>
        IEnumerable<XElement> Columns(string kind, string schema, string name)
        {
            var found = _database.Elements().FirstOrDefault(o => (kind == null ? o.Name == "table" || o.Name == "view" : o.Name == kind) && Same(Schema(o), schema) && Same(Name(o), name));
            return found == null ? Enumerable.Empty<XElement>() : found.Elements().Where(e => e.Name == "column" || e.Name == "parameter");
        }

        object ColumnId(string schema, string table, string column)
        {
            var columns = Columns("table", schema, table).ToList();
            int index = columns.FindIndex(c => Same(Name(c), column));
            return index < 0 ? null : (object)(index + 1);
        }

        static string Name(XElement e) { return (string)e.Attribute("name"); }
        static string Schema(XElement e) { return (string)e.Attribute("schema"); }
        static string Type(XElement e) { return (string)e.Attribute("type"); }
        static object Length(XElement e) { return (int?)e.Attribute("length"); }
        static bool Flag(XElement e, string name) { return (bool?)e.Attribute(name) ?? false; }
        static string YesNo(XElement e) { return Flag(e, "nullable") ? "YES" : "NO"; }
        static bool Same(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }

        static string Unquote(string literal)
        {
            var quote = literal.Substring(0, 1);
            return literal.Substring(1, literal.Length - 2).Replace(quote + quote, quote);
        }
    }
}
