// SQL Server stand-in (stubs/): the TDS tokens of a server reply, and the column types it reports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    public sealed class TdsWriter
    {
        /// <summary>SQL_Latin1_General_CP1_CI_AS</summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private readonly MemoryStream buffer = new MemoryStream();
        private readonly BinaryWriter output;

        public TdsWriter()
        {
            output = new BinaryWriter(buffer);
        }

        public byte[] ToArray()
        {
            output.Flush();
            return buffer.ToArray();
        }

        /// <summary>Version 16.0, no encryption, instance accepted, no MARS.</summary>
        public void PreLoginResponse()
        {
            // Every client gets the same fixed options whatever it asks for, so a request for
            // encryption is not negotiated as SQL Server would.
            byte[] options = { 0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF };
            output.Write(options);
            output.Write(new byte[] { 16, 0, 0, 0, 0, 0 });
            output.Write(new byte[] { 0x02, 0x00, 0x00 });
        }

        public void LoginAck()
        {
            byte[] name = Encoding.Unicode.GetBytes("SQL Server stand-in");
            output.Write((byte)0xAD);
            output.Write((ushort)(1 + 4 + 1 + name.Length + 4));
            output.Write((byte)1);
            output.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            output.Write((byte)(name.Length / 2));
            output.Write(name);
            output.Write(new byte[] { 16, 0, 0, 0 });
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            WriteEnvChange(type, Encoding.Unicode.GetBytes(newValue), newValue.Length,
                Encoding.Unicode.GetBytes(oldValue), oldValue.Length);
        }

        public void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue)
        {
            WriteEnvChange(type, newValue, newValue.Length, oldValue, oldValue.Length);
        }

        /// <summary>The lengths are in characters for text values, in bytes for binary ones.</summary>
        private void WriteEnvChange(byte type, byte[] newValue, int newLength, byte[] oldValue, int oldLength)
        {
            output.Write((byte)0xE3);
            output.Write((ushort)(3 + newValue.Length + oldValue.Length));
            output.Write(type);
            output.Write((byte)newLength);
            output.Write(newValue);
            output.Write((byte)oldLength);
            output.Write(oldValue);
        }

        public void Done(ushort status, ushort command, long rowCount)
        {
            output.Write((byte)0xFD);
            output.Write(status);
            output.Write(command);
            output.Write(rowCount);
        }

        public void Error(string message)
        {
            byte[] text = Encoding.Unicode.GetBytes(message);
            output.Write((byte)0xAA);
            output.Write((ushort)(4 + 1 + 1 + 2 + text.Length + 1 + 1 + 4));
            output.Write(50000);
            output.Write((byte)1);   // state
            output.Write((byte)16);  // class: an error the client throws for
            output.Write((ushort)message.Length);
            output.Write(text);
            output.Write((byte)0);   // server name
            output.Write((byte)0);   // procedure name
            output.Write(1);         // line
        }

        public void ColumnMetadata(ColumnType[] columns, Func<int, string> nameOf)
        {
            output.Write((byte)0x81);
            output.Write((ushort)columns.Length);
            for (int i = 0; i < columns.Length; i++)
            {
                output.Write(0);              // user type
                // Every column is reported nullable and updatable, whatever the table definition
                // says; SQL Server reports the real flags.
                output.Write((ushort)0x0009); // nullable, updatable
                output.Write(columns[i].TdsType);
                if (columns[i].TdsType == ColumnType.NVarChar)
                {
                    output.Write(columns[i].MaxLength);
                    output.Write(Collation);
                }
                else
                {
                    output.Write((byte)columns[i].MaxLength);
                }
                string name = nameOf(i);
                output.Write((byte)name.Length);
                output.Write(Encoding.Unicode.GetBytes(name));
            }
        }

        public void Row(ColumnType[] columns, object[] values)
        {
            output.Write((byte)0xD1);
            for (int i = 0; i < columns.Length; i++)
                columns[i].WriteValue(output, values[i] is DBNull ? null : values[i]);
        }
    }

    /// <summary>A result column as the client sees it: the type the schema names, else one fitting its values.</summary>
    public sealed class ColumnType
    {
        public const byte IntN = 0x26, BitN = 0x68, Guid = 0x24, FloatN = 0x6D, NVarChar = 0xE7;
        public byte TdsType;
        public ushort MaxLength;

        private ColumnType(byte tdsType, ushort maxLength)
        {
            TdsType = tdsType;
            MaxLength = maxLength;
        }

        private bool IsPlp
        {
            get { return TdsType == NVarChar && MaxLength == 0xFFFF; }
        }

        public static ColumnType Of(string declared, List<object[]> rows, int column)
        {
            string type = (declared ?? "").ToLowerInvariant();
            if (type == "int") return new ColumnType(IntN, 4);
            if (type == "bigint") return new ColumnType(IntN, 8);
            if (type == "bit") return new ColumnType(BitN, 1);
            if (type == "uniqueidentifier") return new ColumnType(Guid, 16);
            // Only these declared types are mapped. Any other declared type, such as datetime or
            // decimal, falls through to inference from the values, unlike SQL Server, which
            // reports the declared type.
            if (type == "float") return new ColumnType(FloatN, 8);
            if (type == "nvarchar" || type == "nchar")
                return Text(rows, column);

            // no declared type (an expression): the type of its values
            ColumnType inferred = new ColumnType(IntN, 4);
            foreach (object[] row in rows)
            {
                object value = row[column];
                if (value is long l && (l < int.MinValue || l > int.MaxValue))
                    inferred = new ColumnType(IntN, 8);
                else if (value is double)
                    return new ColumnType(FloatN, 8);
                else if (value is string)
                    return Text(rows, column);
            }
            return inferred;
        }

        /// <summary>nvarchar(4000), or nvarchar(max) where a value is longer (SQLite gives no declared length).</summary>
        private static ColumnType Text(List<object[]> rows, int column)
        {
            foreach (object[] row in rows)
            {
                if (row[column] is string s && s.Length > 4000)
                    return new ColumnType(NVarChar, 0xFFFF);
            }
            // Reports 8000 bytes (4000 characters) rather than the column's declared length, which
            // SQL Server would report.
            return new ColumnType(NVarChar, 8000);
        }

        public void WriteValue(BinaryWriter output, object value)
        {
            if (TdsType == NVarChar)
            {
                byte[] text = value == null ? null : Encoding.Unicode.GetBytes(Convert.ToString(value));
                if (IsPlp)
                {
                    output.Write(text == null ? ulong.MaxValue : (ulong)text.Length);
                    if (text == null)
                        return;
                    if (text.Length > 0)
                    {
                        output.Write(text.Length);
                        output.Write(text);
                    }
                    output.Write(0);
                    return;
                }
                output.Write(text == null ? (ushort)0xFFFF : (ushort)text.Length);
                if (text != null)
                    output.Write(text);
                return;
            }
            if (value == null)
            {
                output.Write((byte)0);
                return;
            }
            output.Write((byte)MaxLength);
            switch (TdsType)
            {
                case Guid:
                    output.Write((value is byte[] bytes ? new System.Guid(bytes) : System.Guid.Parse(value.ToString())).ToByteArray());
                    break;
                case BitN:
                    output.Write((byte)(Convert.ToInt64(value) != 0 ? 1 : 0));
                    break;
                case FloatN:
                    output.Write(Convert.ToDouble(value));
                    break;
                default:
                    if (MaxLength == 8)
                        output.Write(Convert.ToInt64(value));
                    else
                        output.Write(Convert.ToInt32(value));
                    break;
            }
        }
    }
}
