// Stand-in database server: neither SQL Server nor Sybase ASE can be had here, so this plain
// server speaks TDS 7.4 on a loopback port, well enough for System.Data.SqlClient (and the Sybase
// provider's stand-in, which hands on to it) to log in and run batches. It answers from a catalog
// file read at start; Answers.cs says what it answers. SQL logins only, no TLS.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace TdsServer
{
    public class Server
    {
        readonly TcpListener _listener;
        readonly XElement _catalog;

        /// <summary>
        /// Listens on 127.0.0.1 at the port given; port 0 takes a free one, which Port tells.
        /// </summary>
        public Server(string catalogPath, int port)
        {
            _catalog = XElement.Load(catalogPath);
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
        }

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        /// <summary>
        /// Serves each client on a thread of its own until Stop.
        /// </summary>
        public void Run()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    new Thread(() => new Session(client, _catalog).Serve()) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // Stop closes the listener, which ends the accept loop.
            }
        }

        public void Stop()
        {
            _listener.Stop();
        }
    }

    /// <summary>
    /// One client connection: PRELOGIN, LOGIN7, then SQL batches, each answered in tokens.
    /// </summary>
    partial class Session
    {
        const byte PreLogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, Attention = 0x06, Reply = 0x04;
        const ushort DoneMore = 0x1, DoneError = 0x2, DoneCount = 0x10, DoneAttention = 0x20;

        /// <summary>
        /// Latin1_General_CI_AS: LCID 1033 with its flags, and sort id 52.
        /// </summary>
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        readonly TcpClient _client;
        readonly Stream _stream;
        readonly XElement _catalog;
        readonly BinaryWriter _out = new BinaryWriter(new MemoryStream());
        string _login;
        XElement _database;

        public Session(TcpClient client, XElement catalog)
        {
            _client = client;
            _stream = client.GetStream();
            _catalog = catalog;
        }

        public void Serve()
        {
            using (_client)
            {
                try
                {
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(out type)) != null)
                    {
                        if (type == PreLogin)
                            SendPreLogin();
                        else if (type == Login7)
                        {
                            if (!LogIn(message))
                                return;
                        }
                        else if (type == SqlBatch && _login != null)
                        {
                            // ALL_HEADERS comes first; its first DWORD is its total length.
                            int headers = BitConverter.ToInt32(message, 0);
                            RunBatch(Encoding.Unicode.GetString(message, headers, message.Length - headers));
                        }
                        else if (type == Attention)
                            Done(DoneAttention, 0);
                        else
                            Error(102, 1, 15, "This server answers SQL batches only.", 1);
                        Send();
                    }
                }
                catch (IOException)
                {
                    // The client went away.
                }
            }
        }

        /// <summary>
        /// Reads packets up to the one with the end-of-message bit; null at the end of the stream.
        /// </summary>
        byte[] ReadMessage(out byte type)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadExactly(header))
                    return null;
                type = header[0];
                var body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadExactly(body))
                    return null;
                message.Write(body, 0, body.Length);
                if ((header[1] & 1) != 0)
                    return message.ToArray();
            }
        }

        bool ReadExactly(byte[] buffer)
        {
            int read = 0, n;
            while (read < buffer.Length && (n = _stream.Read(buffer, read, buffer.Length - read)) > 0)
                read += n;
            return read == buffer.Length;
        }

        /// <summary>
        /// Sends what the tokens wrote as one reply message, in packets of at most 4096 bytes.
        /// </summary>
        void Send()
        {
            var data = ((MemoryStream)_out.BaseStream).ToArray();
            _out.BaseStream.SetLength(0);
            byte packet = 1;
            int offset = 0;
            do
            {
                int size = Math.Min(4096 - 8, data.Length - offset);
                bool last = offset + size == data.Length;
                var header = new byte[] { Reply, (byte)(last ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, packet++, 0 };
                _stream.Write(header, 0, 8);
                _stream.Write(data, offset, size);
                offset += size;
            } while (offset < data.Length);
            _stream.Flush();
        }

        /// <summary>
        /// Options VERSION, ENCRYPTION (2: not supported, so the login goes without TLS), INSTOPT,
        /// THREADID and MARS, each as token, offset and length, then their data.
        /// </summary>
        void SendPreLogin()
        {
            var options = new[] { new byte[] { 11, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                _out.Write(new[] { (byte)i, (byte)(offset >> 8), (byte)offset, (byte)0, (byte)options[i].Length });
                offset += options[i].Length;
            }
            _out.Write((byte)0xFF);
            foreach (var option in options)
                _out.Write(option);
        }

        /// <summary>
        /// Checks the LOGIN7 user, password and database against the catalog and answers
        /// ENVCHANGE, LOGINACK and DONE, or a login-failed error.
        /// </summary>
        bool LogIn(byte[] login)
        {
            Func<int, string> text = at => Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, at), BitConverter.ToUInt16(login, at + 2) * 2);
            string user = text(40), database = text(68);
            var password = new byte[BitConverter.ToUInt16(login, 46) * 2];
            Array.Copy(login, BitConverter.ToUInt16(login, 44), password, 0, password.Length);
            // The protocol scrambles each byte: nibbles swapped, then XOR 0xA5. This undoes it.
            for (int i = 0; i < password.Length; i++)
            {
                int b = password[i] ^ 0xA5;
                password[i] = (byte)((b << 4 | b >> 4) & 0xFF);
            }
            if ((login[25] & 0x80) != 0)
                return LoginFailed(18452, "Login failed. The login is from an untrusted domain and cannot be used with Integrated authentication.");
            var known = _catalog.Elements("login").FirstOrDefault(l => Same(Name(l), user));
            if (known == null || (string)known.Attribute("password") != Encoding.Unicode.GetString(password))
                return LoginFailed(18456, "Login failed for user '" + user + "'.");
            _login = (string)known.Attribute("name");
            if (database == "")
                database = "master";
            if (UseError(database) != null)
            {
                Error(4060, 1, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed.", 1);
                return LoginFailed(18456, "Login failed for user '" + user + "'.");
            }
            _database = FindDatabase(database);
            EnvChange(1, Name(_database), "master");
            EnvChange(4, "4096", "4096");
            var collation = new BinaryWriter(new MemoryStream());
            collation.Write((byte)7);
            collation.Write((byte)Collation.Length);
            collation.Write(Collation);
            collation.Write((byte)0);
            Token(0xE3, collation);
            var ack = new BinaryWriter(new MemoryStream());
            ack.Write((byte)1);
            ack.Write(new byte[] { 0x74, 0, 0, 4 });
            BVarChar(ack, "TdsServer");
            ack.Write(new byte[] { 11, 0, 0, 0 });
            Token(0xAD, ack);
            Done(0, 0);
            return true;
        }

        bool LoginFailed(int number, string message)
        {
            _login = null;
            Error(number, 1, 14, message, 1);
            Done(DoneError, 0);
            Send();
            return false;
        }

        void EnvChange(byte type, string newValue, string oldValue)
        {
            var change = new BinaryWriter(new MemoryStream());
            change.Write(type);
            BVarChar(change, newValue);
            BVarChar(change, oldValue);
            Token(0xE3, change);
        }

        void Info(int number, int state, string message, int line)
        {
            Message(0xAB, number, state, 0, message, line);
        }

        void Error(int number, int state, int severity, string message, int line)
        {
            Message(0xAA, number, state, severity, message, line);
        }

        void Message(byte token, int number, int state, int severity, string message, int line)
        {
            _failed |= token == 0xAA;
            var body = new BinaryWriter(new MemoryStream());
            body.Write(number);
            body.Write((byte)state);
            body.Write((byte)severity);
            body.Write((ushort)message.Length);
            body.Write(Encoding.Unicode.GetBytes(message));
            BVarChar(body, "TdsServer");
            BVarChar(body, "");
            body.Write(line);
            Token(token, body);
        }

        /// <summary>
        /// COLMETADATA and ROW tokens: NVARCHAR columns of at most 8000 bytes, and INTN(4) for the columns whose
        /// names Answers.cs lists as numbers. True, so that a statement can end with it.
        /// </summary>
        bool Rows(string[] columns, IEnumerable<object[]> rows)
        {
            _out.Write((byte)0x81);
            _out.Write((ushort)columns.Length);
            foreach (var column in columns)
            {
                _out.Write(0);
                _out.Write((ushort)1);
                if (NumberColumns.Contains(column))
                    _out.Write(new byte[] { 0x26, 4 });
                else
                {
                    _out.Write(new byte[] { 0xE7, 0x40, 0x1F });
                    _out.Write(Collation);
                }
                BVarChar(_out, column);
            }
            long count = 0;
            foreach (var row in rows)
            {
                _out.Write((byte)0xD1);
                for (int i = 0; i < columns.Length; i++)
                {
                    if (NumberColumns.Contains(columns[i]))
                    {
                        _out.Write((byte)(row[i] == null ? 0 : 4));
                        if (row[i] != null)
                            _out.Write((int)row[i]);
                    }
                    else if (row[i] == null)
                        _out.Write(ushort.MaxValue);
                    else
                    {
                        var bytes = Encoding.Unicode.GetBytes((string)row[i]);
                        _out.Write((ushort)bytes.Length);
                        _out.Write(bytes);
                    }
                }
                count++;
            }
            _rowCount = count;
            return true;
        }

        void Done(ushort status, long rowCount)
        {
            _out.Write((byte)0xFD);
            _out.Write(status);
            _out.Write((ushort)0xC1);
            _out.Write(rowCount);
        }

        void Token(byte token, BinaryWriter body)
        {
            var bytes = ((MemoryStream)body.BaseStream).ToArray();
            _out.Write(token);
            _out.Write((ushort)bytes.Length);
            _out.Write(bytes);
        }

        static void BVarChar(BinaryWriter writer, string value)
        {
            writer.Write((byte)value.Length);
            writer.Write(Encoding.Unicode.GetBytes(value));
        }
    }
}
