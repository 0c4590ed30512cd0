// Stand-in for Microsoft SQL Server Compact (System.Data.SqlServerCe, not served by any registry).
// The database file is an SQLite file, worked through Mono's Mono.Data.Sqlite (Debian's
// libsqlite3). Only "Data Source" of the connection string is used; password, encryption and size
// settings have no SQLite counterpart and are ignored, and foreign keys are not enforced (SQLite's
// default). SQLite's errors come out as SqlCeException with the OLE DB code SQL Server Compact
// gives for the same failure; statements only SQL Server Compact speaks fail with SQLite's error.
using System;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public class SqlCeConnection : IDisposable
	{
		internal readonly SqliteConnection _Connection;

		public SqlCeConnection(string connectionString)
		{
			ConnectionString = connectionString;
			_Connection = new SqliteConnection("Data Source=" + SqlitePath(DataSource));
		}

		/// <summary>
		/// Mono.Data.Sqlite reads every ',' of a connection string as ';', so a file in a folder
		/// whose path holds a comma (the data folder "Dorvinex Devices, Inc") is opened through a
		/// comma-free link to that folder in the temporary folder.
		/// </summary>
		static string SqlitePath(string path)
		{
			string folder = IO.Path.GetDirectoryName(IO.Path.GetFullPath(path));
			if (folder.IndexOf(',') < 0)
				return path;
			string link = IO.Path.Combine(IO.Path.GetTempPath(), "sqlce" + folder.Replace('/', '_').Replace(',', '_'));
			symlink(folder, link);
			return IO.Path.Combine(link, IO.Path.GetFileName(path));
		}

		[Runtime.InteropServices.DllImport("libc")]
		static extern int symlink(string target, string linkPath);

		public string ConnectionString { get; private set; }

		public string DataSource
		{
			get { return (string)new DbConnectionStringBuilder { ConnectionString = ConnectionString }["Data Source"]; }
		}

		public void Open() { _Connection.Open(); }

		public void Close() { _Connection.Close(); }

		public SqlCeCommand CreateCommand() { return new SqlCeCommand(null, this); }

		public void Dispose() { _Connection.Dispose(); }
	}

	public class SqlCeCommand : IDisposable
	{
		private readonly SqliteCommand _Command;

		public SqlCeCommand(string commandText, SqlCeConnection connection)
		{
			_Command = new SqliteCommand(commandText, connection._Connection);
			Parameters = new SqlCeParameterCollection(_Command.Parameters);
		}

		public string CommandText
		{
			get { return _Command.CommandText; }
			set { _Command.CommandText = value; }
		}

		public SqlCeParameterCollection Parameters { get; private set; }

		public int ExecuteNonQuery()
		{
			try { return _Command.ExecuteNonQuery(); }
			catch (SqliteException e) { throw new SqlCeException(e); }
		}

		/// <summary>
		/// SQLite hands every integer back as a long; SQL Server Compact gives an int for INT columns
		/// and for COUNT, so a long that fits comes back as an int.
		/// </summary>
		public object ExecuteScalar()
		{
			object value;
			try { value = _Command.ExecuteScalar(); }
			catch (SqliteException e) { throw new SqlCeException(e); }
			if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue)
				return (int)(long)value;
			return value;
		}

		public DbDataReader ExecuteReader()
		{
			try { return _Command.ExecuteReader(); }
			catch (SqliteException e) { throw new SqlCeException(e); }
		}

		public void Dispose() { _Command.Dispose(); }
	}

	public class SqlCeParameterCollection
	{
		private readonly SqliteParameterCollection _Parameters;

		internal SqlCeParameterCollection(SqliteParameterCollection parameters) { _Parameters = parameters; }

		public void AddWithValue(string parameterName, object value) { _Parameters.AddWithValue(parameterName, value); }

		public void Clear() { _Parameters.Clear(); }
	}

	public class SqlCeException : DbException
	{
		// SQLite's message text for a failure -> the OLE DB code SQL Server Compact gives for it.
		private static readonly string[] _Messages = { "^no such column", "^duplicate column name", "^no such table", "^table .* already exists", "constraint failed", "^cannot drop" };
		private static readonly uint[] _Codes =
		{
			0x80040E11, // DB_E_BADCOLUMNID
			0x80040E3E, // DB_E_DUPLICATECOLUMNID
			0x80040E37, // DB_E_NOTABLE
			0x80040E3F, // DB_E_DUPLICATETABLEID
			0x80040E2F, // DB_E_INTEGRITYVIOLATION
			0x80040E90  // DB_E_DROPRESTRICTED
		};

		internal SqlCeException(SqliteException inner)
			: base(inner.Message.Substring(inner.Message.LastIndexOf('\n') + 1), inner)
		{
			for (int i = 0; i < _Messages.Length; i++)
			{
				if (Regex.IsMatch(Message, _Messages[i]))
					HResult = unchecked((int)_Codes[i]);
			}
		}
	}
}
