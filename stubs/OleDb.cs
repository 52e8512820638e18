// Stand-in for the OLE DB provider (System.Data.OleDb), which Mono does not implement: the
// classes and members that the program calls, in the same namespace, handing the SQL on
// unchanged to SQLite through Mono.Data.Sqlite. The database is the file that the connection
// string's "Data Source" names.
using System.Collections.Generic;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public sealed class OleDbConnection
	{
		internal SqliteConnection Sqlite;

		public string ConnectionString { get; set; }

		public void Open()
		{
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			builder.ConnectionString = ConnectionString;
			// As with the real provider, a missing database file is an error, not a new database.
			SqliteConnectionStringBuilder sqlite = new SqliteConnectionStringBuilder();
			sqlite.DataSource = Convert.ToString(builder["Data Source"]);
			sqlite.FailIfMissing = true;
			Sqlite = new SqliteConnection(sqlite.ToString());
			Sqlite.Open();
		}

		public void Close()
		{
			Sqlite.Close();
		}
	}

	public sealed class OleDbCommand
	{
		private readonly string commandText;
		private readonly OleDbConnection connection;

		public OleDbCommand()
		{
			Parameters = new OleDbParameterCollection();
		}

		public OleDbCommand(string cmdText, OleDbConnection connection) : this()
		{
			commandText = cmdText;
			this.connection = connection;
		}

		public OleDbParameterCollection Parameters { get; private set; }

		public OleDbDataReader ExecuteReader()
		{
			SqliteCommand command = new SqliteCommand(commandText, connection.Sqlite);
			// OLE DB binds the ? marks by position, in the order the values were added.
			foreach (object value in Parameters.Values)
			{
				command.Parameters.Add(new SqliteParameter { Value = value });
			}
			return new OleDbDataReader(command.ExecuteReader());
		}
	}

	public sealed class OleDbParameterCollection
	{
		internal readonly List<object> Values = new List<object>();

		// The name is only for the reader of the code: the value goes to the next ? mark.
		public void AddWithValue(string parameterName, object value)
		{
			Values.Add(value);
		}
	}

	public sealed class OleDbDataReader
	{
		private readonly SqliteDataReader reader;

		internal OleDbDataReader(SqliteDataReader reader)
		{
			this.reader = reader;
		}

		public object this[int ordinal]
		{
			get { return reader.GetValue(ordinal); }
		}

		public int FieldCount
		{
			get { return reader.FieldCount; }
		}

		public bool Read()
		{
			return reader.Read();
		}

		public void Close()
		{
			reader.Close();
		}
	}
}
