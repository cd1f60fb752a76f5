// SQL Server stand-in (stubs/): one client connection. Reads TDS messages (PRELOGIN, LOGIN7, SQL batch,
// RPC sp_executesql, transaction manager requests) and answers with TDS tokens; the SQL runs on SQLite.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class TdsSession
    {
        private const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, TransactionManager = 0x0E,
            Login7 = 0x10, PreLogin = 0x12;
        private const ushort DoneFinal = 0x00, DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        private const ushort CmdSelect = 0xC1;
        private const int PacketSize = 4096;

        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly string connectionString;
        private SqliteConnection db;
        private SqliteTransaction transaction;
        private long transactionId;

        public TdsSession(TcpClient client, string connectionString)
        {
            this.client = client;
            this.connectionString = connectionString;
            stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] message;
                while ((message = ReadMessage(out type)) != null)
                {
                    TdsWriter reply = new TdsWriter();
                    try
                    {
                        Dispatch(type, new BinaryReader(new MemoryStream(message), Encoding.Unicode), reply);
                    }
                    catch (Exception e) when (!(e is IOException))
                    {
                        // Every failure becomes one error token built from the .NET exception's
                        // message, rather than the error SQL Server itself would raise.
                        reply.Error(e.Message);
                        reply.Done(DoneError, 0, 0);
                    }
                    Send(reply.ToArray());
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                transaction?.Dispose();
                db?.Dispose();
                client.Close();
            }
        }

        private void Dispatch(byte type, BinaryReader input, TdsWriter reply)
        {
            switch (type)
            {
                case PreLogin:
                    reply.PreLoginResponse();
                    break;
                case Login7:
                    // The LOGIN7 body is never read, so any user name, password and requested
                    // database are accepted and the reply always names master. SQL Server instead
                    // checks the login and switches to the requested database.
                    db = SqlEngine.Open(connectionString);
                    reply.EnvChange(1, "master", "master");
                    reply.EnvChangeBytes(7, TdsWriter.Collation, new byte[0]);
                    reply.LoginAck();
                    reply.EnvChange(4, PacketSize.ToString(), PacketSize.ToString());
                    reply.Done(DoneFinal, 0, 0);
                    break;
                case SqlBatch:
                    SkipAllHeaders(input);
                    Execute(Encoding.Unicode.GetString(Rest(input)), new List<KeyValuePair<string, object>>(), reply);
                    break;
                case Rpc:
                    SkipAllHeaders(input);
                    ExecuteRpc(input, reply);
                    break;
                case TransactionManager:
                    SkipAllHeaders(input);
                    ManageTransaction(input.ReadUInt16(), reply);
                    break;
                // An attention only gets an acknowledging DONE here. Each message is answered in
                // full before the next is read, so nothing is cancelled, whereas SQL Server stops
                // the running request.
                case Attention:
                    reply.Done(DoneAttention, 0, 0);
                    break;
                default:
                    throw new NotSupportedException("TDS message type " + type + " is not supported.");
            }
        }

        private void ExecuteRpc(BinaryReader input, TdsWriter reply)
        {
            ushort nameLength = input.ReadUInt16();
            string procedure = nameLength == 0xFFFF ? (input.ReadUInt16() == 10 ? "sp_executesql" : "?")
                : new string(input.ReadChars(nameLength));
            // Only sp_executesql is accepted as an RPC, so commands of type StoredProcedure fail
            // here though SQL Server would run them.
            if (!string.Equals(procedure, "sp_executesql", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Only sp_executesql is supported, not " + procedure + ".");
            input.ReadUInt16(); // option flags

            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            while (input.BaseStream.Position < input.BaseStream.Length)
            {
                string name = new string(input.ReadChars(input.ReadByte()));
                input.ReadByte(); // status flags
                parameters.Add(new KeyValuePair<string, object>(name, ReadValue(input)));
            }
            string sql = (string)parameters[0].Value;
            // The second sp_executesql parameter, the declaration list, is skipped. Parameter
            // types therefore come from the values sent, not from the declarations SQL Server
            // applies.
            Execute(sql, parameters.GetRange(Math.Min(2, parameters.Count), Math.Max(0, parameters.Count - 2)), reply);
        }

        private static object ReadValue(BinaryReader input)
        {
            byte type = input.ReadByte();
            switch (type)
            {
                case 0x26: // INTN
                case 0x68: // BITN
                case 0x24: // GUID
                {
                    input.ReadByte(); // max length
                    int length = input.ReadByte();
                    if (length == 0)
                        return null;
                    if (type == 0x24)
                        return new Guid(input.ReadBytes(16));
                    if (type == 0x68)
                        return input.ReadByte() != 0;
                    switch (length)
                    {
                        case 1: return (long)input.ReadByte();
                        case 2: return (long)input.ReadInt16();
                        case 4: return (long)input.ReadInt32();
                        default: return input.ReadInt64();
                    }
                }
                case 0xE7: // NVARCHAR
                case 0xEF: // NCHAR
                {
                    ushort maxLength = input.ReadUInt16();
                    input.ReadBytes(5); // collation
                    if (maxLength == 0xFFFF)
                        return ReadPlpString(input);
                    ushort length = input.ReadUInt16();
                    return length == 0xFFFF ? null : Encoding.Unicode.GetString(input.ReadBytes(length));
                }
                // Only int, bit, uniqueidentifier and nvarchar/nchar parameters are read; other
                // types SQL Server accepts, such as datetime, are rejected.
                default:
                    throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported.");
            }
        }

        private static string ReadPlpString(BinaryReader input)
        {
            if (input.ReadUInt64() == ulong.MaxValue)
                return null;
            MemoryStream data = new MemoryStream();
            int chunk;
            while ((chunk = input.ReadInt32()) != 0)
                data.Write(input.ReadBytes(chunk), 0, chunk);
            return Encoding.Unicode.GetString(data.ToArray());
        }

        private void Execute(string sql, List<KeyValuePair<string, object>> parameters, TdsWriter reply)
        {
            using (SqliteCommand command = db.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = SqlEngine.Rewrite(sql);
                foreach (KeyValuePair<string, object> p in parameters)
                {
                    // SQL Server binds a parameter whatever the case of its name in the SQL; SQLite only to the same spelling
                    command.CommandText = Regex.Replace(command.CommandText, Regex.Escape(p.Key) + @"\b", _ => p.Key, RegexOptions.IgnoreCase);
                    command.Parameters.AddWithValue(p.Key, SqlEngine.ToSqlite(p.Value));
                }
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount > 0)
                            WriteResult(reader, reply);
                    } while (reader.NextResult());
                    int affected = reader.RecordsAffected;
                    reply.Done(affected >= 0 ? DoneCount : DoneFinal, 0, Math.Max(affected, 0));
                }
            }
        }

        private static void WriteResult(SqliteDataReader reader, TdsWriter reply)
        {
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            ColumnType[] columns = new ColumnType[reader.FieldCount];
            for (int i = 0; i < columns.Length; i++)
                columns[i] = ColumnType.Of(reader.GetDataTypeName(i), rows, i);

            reply.ColumnMetadata(columns, i => reader.GetName(i));
            foreach (object[] row in rows)
                reply.Row(columns, row);
            reply.Done(DoneMore | DoneCount, CmdSelect, rows.Count);
        }

        private void ManageTransaction(ushort request, TdsWriter reply)
        {
            byte[] id = BitConverter.GetBytes(transactionId);
            switch (request)
            {
                case 5: // begin
                    // The isolation level and transaction name in the begin request are not read,
                    // so SQL Server's per-request isolation level is not applied.
                    transaction = db.BeginTransaction();
                    id = BitConverter.GetBytes(++transactionId);
                    reply.EnvChangeBytes(8, id, new byte[0]);
                    break;
                case 7: // commit
                case 8: // rollback
                    if (transaction == null)
                        throw new InvalidOperationException("There is no transaction to end.");
                    if (request == 7)
                        transaction.Commit();
                    else
                        transaction.Rollback();
                    transaction.Dispose();
                    transaction = null;
                    reply.EnvChangeBytes(request == 7 ? (byte)9 : (byte)10, new byte[0], id);
                    break;
                default:
                    throw new NotSupportedException("Transaction request " + request + " is not supported.");
            }
            reply.Done(DoneFinal, 0, 0);
        }

        private static void SkipAllHeaders(BinaryReader input)
        {
            uint total = input.ReadUInt32();
            input.BaseStream.Position += total - 4;
        }

        private static byte[] Rest(BinaryReader input)
        {
            return input.ReadBytes((int)(input.BaseStream.Length - input.BaseStream.Position));
        }

        /// <summary>One whole message, joined from its packets; null when the client has gone.</summary>
        private byte[] ReadMessage(out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadFully(header, 8))
                    return null;
                type = header[0];
                int length = (header[2] << 8) | header[3];
                byte[] payload = new byte[length - 8];
                if (!ReadFully(payload, payload.Length))
                    return null;
                message.Write(payload, 0, payload.Length);
                if ((header[1] & 0x01) != 0)
                    return message.ToArray();
            }
        }

        private bool ReadFully(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                    return false;
                read += n;
            }
            return true;
        }

        private void Send(byte[] message)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(PacketSize - 8, message.Length - offset);
                bool last = offset + length == message.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = Reply;
                packet[1] = last ? (byte)0x01 : (byte)0x00;
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                packet[6] = packetId++;
                Buffer.BlockCopy(message, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            } while (offset < message.Length);
        }
    }
}
