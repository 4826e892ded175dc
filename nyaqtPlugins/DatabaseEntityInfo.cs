using System;

namespace nyaqt.Plugins
{
    /// <summary>
    /// One server alias; a list shows it, and finds a typed alias, by its DisplayName.
    /// </summary>
    public class ServerInfo
    {
        public string DisplayName { get; set; }
        public string ServerAddress { get; set; }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    /// <summary>
    /// One node of the browse tree: a database, table, view, procedure, column, relation or an
    /// ERROR row. Lists sort by DisplayName, ignoring case.
    /// </summary>
    public class DatabaseEntityInfo : IComparable<DatabaseEntityInfo>
    {
        public string DatabaseName { get; set; }
        public string DisplayName { get; set; }
        public string TableNamespace { get; set; }
        public string TableName { get; set; }
        public string TableType { get; set; }
        public string TableDescription { get; set; }
        public string ColumnName { get; set; }
        public string RelatedTable { get; set; }
        public string RelatedTableNamespace { get; set; }
        public string RelatedColumnName { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool IsNullable { get; set; }
        public bool IsOutGoing { get; set; }
        public string ClipboardText1 { get; set; }
        public string ClipboardText2 { get; set; }

        public int CompareTo(DatabaseEntityInfo other)
        {
            return string.Compare(DisplayName, other.DisplayName, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
