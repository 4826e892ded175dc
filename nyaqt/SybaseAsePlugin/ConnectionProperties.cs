/*
 * Adapts a Sybase ASE connection to the plugin's connection-properties interface. The base-class
 * metadata queries (tables, stored procedures, columns, relations, relation columns, procedure
 * parameters) are wrapped so that an AseException carrying message number 10351 comes back as one
 * row with TableType "ERROR" instead of propagating. The Connection setter moves the InfoMessage
 * subscription from the old connection to the new one. Those server messages reach handlers added
 * through ConnectionMessage, one call per AseError.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;

using Sybase.Data.AseClient;

using nyaqt.Plugins;

namespace nyaqt.SybaseAsePlugin
{
    class ConnectionProperties : SybaseConnectionProperties, IConnectionProperties
    {
        /// <summary>
        /// Yields null when _cn is null or holds something other than an AseConnection.
        /// </summary>
        private AseConnection AseConnection
        {
            get { return _cn as AseConnection; }
        }
        /// <summary>
        /// This member hides the base one rather than overriding it, so code that holds the object
        /// as the base class type reaches the base member, not this setter with its event wiring.
        /// </summary>
        public new IDbConnection Connection
        {
            get { return AseConnection; }
            set
            {
                // The handler is detached before _cn changes; without this the old connection
                // would keep feeding messages into Log after being replaced.
                if (AseConnection != null)
                    AseConnection.InfoMessage -= new AseInfoMessageEventHandler(Connection_InfoMessage);
                // Any value that is not an AseConnection is stored as null.
                _cn = value as AseConnection;
                if (value != null)
                    AseConnection.InfoMessage += new AseInfoMessageEventHandler(Connection_InfoMessage);
            }
        }
        /// <summary>
        /// Backing multicast delegate for ConnectionMessage; it stays null until a handler is
        /// added, which is why Connection_InfoMessage checks it first.
        /// </summary>
        ConnectionMessageDelegate Log;
        public event ConnectionMessageDelegate ConnectionMessage
        {
            add
            {
                Log += value;
            }
            remove
            {
                Log -= value;
            }
        }
        /// <summary>
        /// Each AseError in the batch is logged on its own, so an InfoMessage carrying three errors
        /// produces three Log calls.
        /// </summary>
        private void Connection_InfoMessage(object sender, AseInfoMessageEventArgs e)
        {
            if (Log != null)
            {
                foreach (AseError err in e.Errors)
                    Log(err.Message);
            }
        }
        /// <summary>
        /// Read from the connection string builder held by ConnectionInfo, not from the open
        /// connection.
        /// </summary>
        public string Server
        {
            get
            {
                return ConnectionInfo.ConnectionStringBuilder.Server;
            }
        }
        /// <summary>
        /// Joins server and user name with a slash, so server "srv1" and user "sa" give "srv1/sa".
        /// </summary>
        public string ServerBrowseKey
        {
            get
            {
                return Server + "/" + UserName;
            }
        }

        protected override List<DatabaseEntityInfo> GetDatabaseTablesEx(string database, string type)
        {
            // Starts empty so that, when the base call throws, the ERROR row is the only entry
            // returned.
            var tmp = new List<DatabaseEntityInfo>();
            try
            {
                tmp = base.GetDatabaseTablesEx(database, type);
            }
            catch (AseException ex)
            {
                foreach (AseError e in ex.Errors)
                {
                    // Only error 10351 is shown as an "ERROR" row; any other AseException is
                    // thrown on.
                    if (e.MessageNumber == 10351)
                    {
                        var t = new DatabaseEntityInfo();
                        t.DisplayName = ex.Message;
                        t.TableType = "ERROR";
                        tmp.Add(t);
                        return tmp;
                    }
                }
                throw;
            }
            return tmp;
        }

        public override List<DatabaseEntityInfo> GetDatabaseStoredProcedures(string database)
        {
            // Same handling as the table query: a 10351 error becomes a single ERROR row, and any
            // other AseException is rethrown.
            var tmp = new List<DatabaseEntityInfo>();
            try
            {
                tmp = base.GetDatabaseStoredProcedures(database);
            }
            catch (AseException ex)
            {
                foreach (AseError e in ex.Errors)
                {
                    if (e.MessageNumber == 10351)
                    {
                        var t = new DatabaseEntityInfo();
                        t.DisplayName = ex.Message;
                        t.TableType = "ERROR";
                        tmp.Add(t);
                        return tmp;
                    }
                }
                throw;
            }
            return tmp;
        }


        public override List<DatabaseEntityInfo> GetDatabaseTableColumns(string database, string tableNamespace, string table)
        {
            // On a 10351 error the returned list holds just the ERROR row, whose DisplayName is
            // the exception message.
            var tmp = new List<DatabaseEntityInfo>();
            try
            {
                tmp = base.GetDatabaseTableColumns(database, tableNamespace, table);
            }
            catch (AseException ex)
            {
                foreach (AseError e in ex.Errors)
                {
                    if (e.MessageNumber == 10351)
                    {
                        var t = new DatabaseEntityInfo();
                        t.DisplayName = ex.Message;
                        t.TableType = "ERROR";
                        tmp.Add(t);
                        return tmp;
                    }
                }
                throw;
            }
            return tmp;
        }

        /// <summary>
        /// The list is filled in place, so on a 10351 error the ERROR row is appended after any
        /// rows the base call added before it threw.
        /// </summary>
        protected override void GetDatabaseTableRelations(List<DatabaseEntityInfo> list, string database, string tableNamespace, string table, bool outgoing)
        {
            try
            {
                base.GetDatabaseTableRelations(list, database, tableNamespace, table, outgoing);
            }
            catch (AseException ex)
            {
                foreach (AseError e in ex.Errors)
                {
                    if (e.MessageNumber == 10351)
                    {
                        var t = new DatabaseEntityInfo();
                        t.DisplayName = ex.Message;
                        t.TableType = "ERROR";
                        list.Add(t);
                        return;
                    }
                }
                throw;
            }
        }

        public override List<DatabaseEntityInfo> GetDatabaseTableRelationColumns(string database, string tableNamespace, string table, string relatedTableNamespace, string relatedTable)
        {
            // Same 10351-to-ERROR-row handling as the other metadata queries.
            var tmp = new List<DatabaseEntityInfo>();
            try
            {
                tmp = base.GetDatabaseTableRelationColumns(database, tableNamespace, table, relatedTableNamespace, relatedTable);
            }
            catch (AseException ex)
            {
                foreach (AseError e in ex.Errors)
                {
                    if (e.MessageNumber == 10351)
                    {
                        var t = new DatabaseEntityInfo();
                        t.DisplayName = ex.Message;
                        t.TableType = "ERROR";
                        tmp.Add(t);
                        return tmp;
                    }
                }
                throw;
            }
            return tmp;
        }


        public override List<DatabaseEntityInfo> GetDatabaseStoredProcedureParameters(string database, string tableNamespace, string table)
        {
            // Same handling as the other metadata queries; any other AseException still propagates
            // to the caller.
            var tmp = new List<DatabaseEntityInfo>();
            try
            {
                tmp = base.GetDatabaseStoredProcedureParameters(database, tableNamespace, table);
            }
            catch (AseException ex)
            {
                foreach (AseError e in ex.Errors)
                {
                    if (e.MessageNumber == 10351)
                    {
                        var t = new DatabaseEntityInfo();
                        t.DisplayName = ex.Message;
                        t.TableType = "ERROR";
                        tmp.Add(t);
                        return tmp;
                    }
                }
                throw;
            }
            return tmp;
        }

        /// <summary>
        /// Builds one line per AseError, shifting each error's line number by lineoffset. For
        /// example, lineoffset 10 and an error at LineNum 3 with number 102 and state 1 gives
        /// "Line:13 Number:102 State:1 ; " followed by the message. Any other exception type yields
        /// an empty string.
        /// </summary>
        public string FormatOwnException(int lineoffset, Exception ex)
        {
            string s = "";
            if (ex is AseException)
            {
                var ae = ex as AseException;
                foreach (AseError e in ae.Errors)
                {
                    // A CRLF separates entries, except before the first one and when the previous
                    // message already ends in a newline, which avoids blank lines.
                    if (s != "" && !s.EndsWith("\n"))
                        s += "\r\n";
                    s += "Line:" + (lineoffset + e.LineNum) + " Number:" + e.MessageNumber + " State:" + e.State;
                    if (!string.IsNullOrEmpty(e.ProcName))
                        s += " Procedure: " + e.ProcName;
                    s += " ; " + e.Message;
                }
            }


            return s;
        }

        /// <summary>
        /// A parameter Scale of 0 is treated as unset and both values come from the base class.
        /// Otherwise scale and precision are both taken from the AseParameter, even when its
        /// Precision is 0.
        /// </summary>
        protected override void GetScaleAndPrecision(out int scale, out int precision, System.Data.IDataParameter param)
        {
            var cp = param as AseParameter;
            if (cp.Scale == 0)
                base.GetScaleAndPrecision(out scale, out precision, param);
            else
            {
                scale = cp.Scale;
                precision = cp.Precision;
            }
        }
    }
}
