// Stand-in for SQL Server, which can't be had here. It listens on 127.0.0.1 and speaks as much
// TDS 7.4 as System.Data.SqlClient uses for RecognizeSignature's statements: PRELOGIN without
// encryption, LOGIN7 (any login is accepted), SQL batches and RPC sp_executesql with int, float and
// nvarchar parameters. Every statement runs in SQLite, in the database file named on the command
// line; the schema script runs when that file is new.
// Usage: SqlServer <database file> <schema script> [port, 1433 by default]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
	class Program
	{
		static void Main(string[] args)
		{
			bool isNew = !File.Exists(args[0]);
			Session.ConnectionString = new SqliteConnectionStringBuilder { DataSource = args[0] }.ToString();
			if (isNew)
				using (SqliteConnection db = Session.Open())
				using (SqliteCommand command = new SqliteCommand(Session.Translate(File.ReadAllText(args[1])), db))
					command.ExecuteNonQuery();

			int port = args.Length > 2 ? int.Parse(args[2]) : 1433;
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + port);
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
			}
		}
	}

	/// <summary>
	/// One client connection: reads TDS messages and answers each with a token stream.
	/// </summary>
	class Session
	{
		public static string ConnectionString;
		static readonly object Gate = new object();

		const byte PreLogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04;
		const byte IntN = 0x26, FloatN = 0x6D, NVarChar = 0xE7;
		const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;
		const int PacketSize = 4096;
		// SQL_Latin1_General_CP1_CI_AS
		static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

		readonly TcpClient client;
		readonly NetworkStream stream;
		SqliteConnection db;

		public Session(TcpClient client)
		{
			this.client = client;
			stream = client.GetStream();
		}

		public static SqliteConnection Open()
		{
			SqliteConnection db = new SqliteConnection(ConnectionString);
			db.Open();
			return db;
		}

		/// <summary>
		/// Rewrites only what SQLite reads otherwise than SQL Server: a bracketed name with trailing
		/// spaces, an int IDENTITY column, the (max) length and @@IDENTITY (the last id this
		/// session inserted).
		/// </summary>
		public static string Translate(string sql)
		{
			sql = Regex.Replace(sql, @"\[([^\]]*?)\s+\]", "[$1]");
			sql = Regex.Replace(sql, @"@@IDENTITY\b", "last_insert_rowid()", RegexOptions.IgnoreCase);
			sql = Regex.Replace(sql, @"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "INTEGER", RegexOptions.IgnoreCase);
			return Regex.Replace(sql, @"\(\s*max\s*\)", "", RegexOptions.IgnoreCase);
		}

		public void Run()
		{
			try
			{
				using (db = Open())
				{
					byte type;
					byte[] message;
					while ((message = ReadMessage(out type)) != null)
					{
						// A message of any other type, such as an attention sent to cancel a
						// running statement, is read and dropped with no reply; SQL Server
						// acknowledges an attention with a DONE token.
						if (type == PreLogin)
							Send(PreLoginReply());
						else if (type == Login7)
							Send(LoginReply(message));
						else if (type == SqlBatch)
							Send(Execute(Encoding.Unicode.GetString(message, SkipHeaders(message), message.Length - SkipHeaders(message)), new List<object[]>(), false));
						else if (type == Rpc)
							Send(ExecuteRpc(message));
					}
				}
			}
			catch (IOException)
			{
			}
			finally
			{
				client.Close();
			}
		}

		/// <summary>
		/// Joins a message's packets; null when the client has gone.
		/// </summary>
		byte[] ReadMessage(out byte type)
		{
			MemoryStream message = new MemoryStream();
			byte[] header = new byte[8];
			type = 0;
			while (true)
			{
				if (!ReadExactly(header))
					return null;
				type = header[0];
				byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
				if (!ReadExactly(body))
					return null;
				message.Write(body, 0, body.Length);
				if ((header[1] & 0x01) != 0)
					return message.ToArray();
			}
		}

		bool ReadExactly(byte[] buffer)
		{
			for (int read = 0, n; read < buffer.Length; read += n)
				if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0)
					return false;
			return true;
		}

		void Send(byte[] data)
		{
			byte packetId = 1;
			for (int offset = 0; offset < data.Length || offset == 0; offset += PacketSize - 8)
			{
				int length = Math.Min(PacketSize - 8, data.Length - offset);
				bool last = offset + length >= data.Length;
				byte[] header = { Reply, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 };
				stream.Write(header, 0, 8);
				stream.Write(data, offset, length);
				if (last)
					break;
			}
		}

		static byte[] PreLoginReply()
		{
			// Options VERSION, ENCRYPTION (not supported), INSTOPT and MARS (off), then their data.
			return new byte[] {
				0x00, 0, 21, 0, 6,
				0x01, 0, 27, 0, 1,
				0x02, 0, 28, 0, 1,
				0x04, 0, 29, 0, 1,
				0xFF,
				16, 0, 0, 0, 0, 0,
				0x02,
				0x00,
				0x00 };
		}

		byte[] LoginReply(byte[] login)
		{
			// The database named in the login is only echoed back in the ENVCHANGE below, and
			// every statement still runs on the one SQLite file; SQL Server refuses a login to a
			// database that does not exist.
			string database = Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, 68), 2 * BitConverter.ToUInt16(login, 70));
			Tokens t = new Tokens();

			Tokens ack = new Tokens();
			ack.Byte(1);
			ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
			ack.BVarChar("SqlServer stand-in");
			ack.Bytes(new byte[] { 16, 0, 0, 0 });
			t.Byte(0xAD);
			t.UShort((ushort)ack.Length);
			t.Bytes(ack.ToArray());

			EnvChange(t, 1, database);
			Tokens collation = new Tokens();
			collation.Byte(7);
			collation.Byte((byte)Collation.Length);
			collation.Bytes(Collation);
			collation.Byte(0);
			t.Byte(0xE3);
			t.UShort((ushort)collation.Length);
			t.Bytes(collation.ToArray());
			EnvChange(t, 4, PacketSize.ToString(CultureInfo.InvariantCulture));

			t.Bytes(Done(0xFD, 0, 0, 0));
			return t.ToArray();
		}

		static void EnvChange(Tokens t, byte type, string value)
		{
			Tokens change = new Tokens();
			change.Byte(type);
			change.BVarChar(value);
			change.BVarChar("");
			t.Byte(0xE3);
			t.UShort((ushort)change.Length);
			t.Bytes(change.ToArray());
		}

		/// <summary>
		/// Length of ALL_HEADERS at the start of a batch or RPC.
		/// </summary>
		static int SkipHeaders(byte[] message)
		{
			return BitConverter.ToInt32(message, 0);
		}

		/// <summary>
		/// sp_executesql: the statement, the parameter declarations, then the parameters' values.
		/// </summary>
		byte[] ExecuteRpc(byte[] message)
		{
			BinaryReader r = new BinaryReader(new MemoryStream(message));
			r.BaseStream.Position = SkipHeaders(message);
			ushort nameLength = r.ReadUInt16();
			string procedure = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "") : Encoding.Unicode.GetString(r.ReadBytes(2 * nameLength));
			r.ReadUInt16();
			List<object[]> parameters = new List<object[]>();
			if (procedure != "sp_executesql")
				return Error("Could not find stored procedure '" + procedure + "'.", true);
			try
			{
				while (r.BaseStream.Position < message.Length)
				{
					string name = Encoding.Unicode.GetString(r.ReadBytes(2 * r.ReadByte()));
					r.ReadByte();
					parameters.Add(new object[] { name, ReadValue(r) });
				}
			}
			catch (NotSupportedException ex)
			{
				return Error(ex.Message, true);
			}
			string statement = (string)parameters[0][1];
			// The declarations in parameter 1 are skipped, so each value binds by its name with
			// the type it arrived in; SQL Server's sp_executesql converts each value to its
			// declared type and rejects a value with no declaration.
			return Execute(statement, parameters.GetRange(2, parameters.Count - 2), true);
		}

		static object ReadValue(BinaryReader r)
		{
			byte type = r.ReadByte();
			if (type == IntN || type == FloatN)
			{
				r.ReadByte();
				int length = r.ReadByte();
				if (length == 0)
					return DBNull.Value;
				if (type == FloatN)
					return length == 4 ? r.ReadSingle() : r.ReadDouble();
				return length == 4 ? r.ReadInt32() : (object)r.ReadInt64();
			}
			if (type == NVarChar)
			{
				ushort maxLength = r.ReadUInt16();
				r.ReadBytes(Collation.Length);
				if (maxLength != 0xFFFF)
				{
					ushort length = r.ReadUInt16();
					return length == 0xFFFF ? DBNull.Value : (object)Encoding.Unicode.GetString(r.ReadBytes(length));
				}
				if (r.ReadUInt64() == ulong.MaxValue)
					return DBNull.Value;
				MemoryStream text = new MemoryStream();
				for (uint chunk; (chunk = r.ReadUInt32()) != 0; )
					text.Write(r.ReadBytes((int)chunk), 0, (int)chunk);
				return Encoding.Unicode.GetString(text.ToArray());
			}
			throw new NotSupportedException("The SQL Server stand-in takes no parameter of TDS type 0x" + type.ToString("X2") + ".");
		}

		byte[] Execute(string sql, List<object[]> parameters, bool rpc)
		{
			Tokens t = new Tokens();
			byte statementDone = rpc ? (byte)0xFF : (byte)0xFD;
			// Every statement of every session runs under this one lock, one after another, so a
			// long statement holds up all other clients; SQL Server runs sessions side by side
			// under its own row and table locks.
			lock (Gate)
				try
				{
					using (SqliteCommand command = new SqliteCommand(Translate(sql), db))
					{
						foreach (object[] parameter in parameters)
							command.Parameters.AddWithValue((string)parameter[0], parameter[1]);
						int affected;
						using (SqliteDataReader reader = command.ExecuteReader())
						{
							do
								if (reader.FieldCount > 0)
									ResultSet(t, reader, statementDone);
							while (reader.NextResult());
							affected = reader.RecordsAffected;
						}
						if (affected >= 0)
							t.Bytes(Done(statementDone, DoneMore | DoneCount, 0, affected));
					}
				}
				catch (Exception ex)
				{
					return Error(ex.Message, rpc);
				}
			t.Bytes(Done(rpc ? (byte)0xFE : (byte)0xFD, 0, 0, 0));
			return t.ToArray();
		}

		/// <summary>
		/// Column types come from the declared types (int, float, nvarchar), else from the values.
		/// Every text column goes out as nvarchar(max).
		/// </summary>
		static void ResultSet(Tokens t, SqliteDataReader reader, byte statementDone)
		{
			List<object[]> rows = new List<object[]>();
			while (reader.Read())
			{
				object[] row = new object[reader.FieldCount];
				reader.GetValues(row);
				rows.Add(row);
			}
			byte[] types = new byte[reader.FieldCount];
			t.Byte(0x81);
			t.UShort((ushort)types.Length);
			for (int i = 0; i < types.Length; i++)
			{
				string declared = reader.GetDataTypeName(i).ToUpperInvariant();
				object sample = rows.Find(row => !(row[i] is DBNull))?[i];
				if (declared.Contains("INT"))
					types[i] = 4;
				else if (declared.Contains("CHAR") || declared.Contains("TEXT") || declared.Contains("CLOB") || sample is string)
					types[i] = NVarChar;
				else if (declared.Contains("REAL") || declared.Contains("FLOA") || declared.Contains("DOUB") || sample is double)
					types[i] = FloatN;
				else
					types[i] = 8;
				t.Bytes(new byte[] { 0, 0, 0, 0, 0x01, 0x00 });
				if (types[i] == NVarChar)
				{
					t.Byte(NVarChar);
					t.UShort(0xFFFF);
					t.Bytes(Collation);
				}
				else
				{
					t.Byte(types[i] == FloatN ? FloatN : IntN);
					t.Byte(types[i] == FloatN ? (byte)8 : types[i]);
				}
				t.BVarChar(reader.GetName(i));
			}
			foreach (object[] row in rows)
			{
				t.Byte(0xD1);
				for (int i = 0; i < row.Length; i++)
					Value(t, types[i], row[i]);
			}
			t.Bytes(Done(statementDone, DoneMore | DoneCount, 0xC1, rows.Count));
		}

		/// <summary>
		/// Type 4 and 8 are int and bigint (INTN of that length).
		/// </summary>
		static void Value(Tokens t, byte type, object value)
		{
			bool isNull = value is DBNull;
			if (type == NVarChar)
			{
				if (isNull)
				{
					t.Bytes(BitConverter.GetBytes(ulong.MaxValue));
					return;
				}
				byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
				t.Bytes(BitConverter.GetBytes((ulong)text.Length));
				if (text.Length > 0)
				{
					t.Bytes(BitConverter.GetBytes(text.Length));
					t.Bytes(text);
				}
				t.Bytes(BitConverter.GetBytes(0));
			}
			else if (isNull)
				t.Byte(0);
			else if (type == FloatN)
			{
				t.Byte(8);
				t.Bytes(BitConverter.GetBytes(Convert.ToDouble(value, CultureInfo.InvariantCulture)));
			}
			else
			{
				t.Byte(type);
				t.Bytes(type == 4 ? BitConverter.GetBytes(Convert.ToInt32(value, CultureInfo.InvariantCulture)) : BitConverter.GetBytes(Convert.ToInt64(value, CultureInfo.InvariantCulture)));
			}
		}

		/// <summary>
		/// An ERROR token of severity 16, so the client raises SqlException, then the closing DONE.
		/// </summary>
		static byte[] Error(string text, bool rpc)
		{
			Tokens error = new Tokens();
			error.Bytes(BitConverter.GetBytes(50000));
			error.Byte(1);
			error.Byte(16);
			error.UShort((ushort)text.Length);
			error.Bytes(Encoding.Unicode.GetBytes(text));
			error.BVarChar("SqlServer stand-in");
			error.BVarChar("");
			error.Bytes(BitConverter.GetBytes(1));

			Tokens t = new Tokens();
			t.Byte(0xAA);
			t.UShort((ushort)error.Length);
			t.Bytes(error.ToArray());
			t.Bytes(Done(rpc ? (byte)0xFE : (byte)0xFD, DoneError, 0, 0));
			return t.ToArray();
		}

		static byte[] Done(byte token, ushort status, ushort command, long count)
		{
			Tokens t = new Tokens();
			t.Byte(token);
			t.UShort(status);
			t.UShort(command);
			t.Bytes(BitConverter.GetBytes(count));
			return t.ToArray();
		}
	}

	/// <summary>
	/// A little-endian token stream.
	/// </summary>
	class Tokens
	{
		readonly MemoryStream data = new MemoryStream();

		public int Length
		{
			get { return (int)data.Length; }
		}

		public void Byte(byte value)
		{
			data.WriteByte(value);
		}

		public void UShort(ushort value)
		{
			Bytes(BitConverter.GetBytes(value));
		}

		public void Bytes(byte[] value)
		{
			data.Write(value, 0, value.Length);
		}

		public void BVarChar(string value)
		{
			Byte((byte)value.Length);
			Bytes(Encoding.Unicode.GetBytes(value));
		}

		public byte[] ToArray()
		{
			return data.ToArray();
		}
	}
}
