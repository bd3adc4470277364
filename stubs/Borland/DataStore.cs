// Stand-in for the Blackfish database client (Borland.Data.DataStore) over SQLite, through
// Microsoft.Data.Sqlite: the connection string is SQLite's, "Data Source=FILE".
using System.Data;
using System.Text;
using Microsoft.Data.Sqlite;

namespace Borland.Data.DataStore
{
	public enum DataStoreType
	{
		Binary
	}

	public class DataStoreConnection : SqliteConnection
	{
		public DataStoreConnection(string connectionString)
			: base(connectionString)
		{
		}

		/// <summary>A DataStoreCommand in the connection's open transaction.</summary>
		public override SqliteCommand CreateCommand()
		{
			DataStoreCommand command = new DataStoreCommand();
			command.Connection = this;
			command.Transaction = base.CreateCommand().Transaction;
			return command;
		}

		/// <summary>
		/// TABLES (restrictions: catalog, schema, name pattern or null, type) gives a TABLENAME for
		/// each table; INDEXCOLUMNS (catalog, schema, table) an IndexName and a ColumnName for each
		/// column of the table's indexes.
		/// </summary>
		public override DataTable GetSchema(string collectionName, string[] restrictionValues)
		{
			using (SqliteCommand command = CreateCommand())
			{
				if (collectionName == "TABLES")
					command.CommandText = "SELECT name AS TABLENAME FROM sqlite_master WHERE type = 'table'"
						+ " AND name NOT GLOB 'sqlite_*' AND name LIKE coalesce($name, '%') ORDER BY name";
				else if (collectionName == "INDEXCOLUMNS")
					command.CommandText = "SELECT l.name AS IndexName, i.name AS ColumnName"
						+ " FROM pragma_index_list($name) l, pragma_index_info(l.name) i";
				else
					return base.GetSchema(collectionName, restrictionValues);
				command.Parameters.AddWithValue("$name", (object)restrictionValues[2] ?? System.DBNull.Value);
				DataTable table = new DataTable();
				using (SqliteDataReader reader = command.ExecuteReader())
					table.Load(reader);
				return table;
			}
		}
	}

	/// <summary>
	/// Binds "?" markers by position: it numbers those outside quoted literals ?1, ?2, ... and
	/// names its parameters to match, in order, as SQLite binds by name only.
	/// </summary>
	public class DataStoreCommand : SqliteCommand
	{
		public override SqliteParameter CreateParameter()
		{
			return new DataStoreParameter();
		}

		public override SqliteDataReader ExecuteReader(CommandBehavior behavior)
		{
			StringBuilder text = new StringBuilder();
			char quote = ' ';
			int markers = 0;
			foreach (char c in CommandText)
			{
				text.Append(c);
				if (c == quote)
					quote = ' ';
				else if (quote == ' ' && (c == '\'' || c == '"'))
					quote = c;
				else if (quote == ' ' && c == '?')
					text.Append(++markers);
			}
			if (markers > 0)
			{
				CommandText = text.ToString();
				for (int i = 0; i < Parameters.Count; i++)
					Parameters[i].ParameterName = "?" + (i + 1);
			}
			return base.ExecuteReader(behavior);
		}
	}

	public class DataStoreParameter : SqliteParameter
	{
		private DataStoreType dataStoreType;

		/// <summary>The value's type in the database; Binary sends it as a BLOB.</summary>
		public DataStoreType DataStoreType
		{
			get { return dataStoreType; }
			set
			{
				dataStoreType = value;
				SqliteType = SqliteType.Blob;
			}
		}
	}
}
