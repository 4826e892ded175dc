/*
 * Maps connection-string keywords through tables that the plug-in's ConnectionProperties fill
 * once, in the constructor. Every read and write through the indexer passes its keyword through
 * Canonical. Server, Database, Login and Password first look up the plug-in's own keyword for
 * their known key, then go through the indexer. Copy builds a second builder that shares both
 * tables and parses this one's string anew.
 */
using System;
using System.Collections.Generic;
using nyaqt.Plugins;

namespace nyaqt
{
    /// <summary>
    /// A connection string builder driven by a plug-in's keyword map: a keyword or any of its
    /// synonyms, in any case, is kept under the map's canonical keyword, and Server, Database,
    /// Login and Password go through the known keys. A keyword that is not set reads as null.
    /// </summary>
    class ConnectionStringBuilder : NyaqtConnectionStringBuilder
    {
        /// <summary>
        /// A known key that the plug-in leaves out of this table makes its property throw
        /// KeyNotFoundException, on get and on set.
        /// </summary>
        readonly Dictionary<KnownNyaqtConnectionKeys, string> _knownKeywords;
        readonly Dictionary<string, string> _keywordMap;

        public ConnectionStringBuilder(IConnectionProperties properties)
        {
            _knownKeywords = new Dictionary<KnownNyaqtConnectionKeys, string>();
            var map = new Dictionary<string, string>();
            properties.GetConnectionStringKeywordMap(_knownKeywords, map);
            // Copied into a case-blind table. If the plug-in's map has two keys that differ only
            // in case, the one enumerated later wins.
            _keywordMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in map)
                _keywordMap[pair.Key] = pair.Value;
        }

        ConnectionStringBuilder(ConnectionStringBuilder other)
        {
            _knownKeywords = other._knownKeywords;
            _keywordMap = other._keywordMap;
            // Parsed anew, so a value set on the copy, such as the password in
            // ConnectionStringWithPwd, does not reach this builder.
            ConnectionString = other.ConnectionString;
        }

        string Canonical(string keyword)
        {
            string canonical;
            // With a map entry from "data source" to "Server", Canonical("DATA SOURCE") gives
            // "Server"; a keyword that is not in the map passes through unchanged.
            return _keywordMap.TryGetValue(keyword, out canonical) ? canonical : keyword;
        }

        public override object this[string keyword]
        {
            get
            {
                object value;
                TryGetValue(Canonical(keyword), out value);
                return value;
            }
            set { base[Canonical(keyword)] = value; }
        }

        public override string Server
        {
            // The as cast gives null both for a missing keyword and for a value that is not a
            // string.
            get { return this[_knownKeywords[KnownNyaqtConnectionKeys.Server]] as string; }
            set { this[_knownKeywords[KnownNyaqtConnectionKeys.Server]] = value; }
        }

        public override string Database
        {
            get { return this[_knownKeywords[KnownNyaqtConnectionKeys.Database]] as string; }
            set { this[_knownKeywords[KnownNyaqtConnectionKeys.Database]] = value; }
        }

        public override string Login
        {
            get { return this[_knownKeywords[KnownNyaqtConnectionKeys.Username]] as string; }
            set { this[_knownKeywords[KnownNyaqtConnectionKeys.Username]] = value; }
        }

        public override string Password
        {
            get { return this[_knownKeywords[KnownNyaqtConnectionKeys.Password]] as string; }
            set { this[_knownKeywords[KnownNyaqtConnectionKeys.Password]] = value; }
        }

        public override NyaqtConnectionStringBuilder Copy()
        {
            return new ConnectionStringBuilder(this);
        }
    }
}
