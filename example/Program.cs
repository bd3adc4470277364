// Does the framework's part with the component: on the database file named first, it stores a
// row for each further argument through the mappers and prints what the database holds.
using System;
using System.Data;
using System.Data.Common;
using System.Text;
using Borland.Data.DataStore;
using Eco.Persistence;
using Eco.Persistence.Blackfish;
using Eco.Persistence.Configuration;

/// <summary>
/// Opens the database file named by args[0] and adds one Person row for each further argument. With
/// no arguments, args[0] throws IndexOutOfRangeException.
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		PersistenceMapperBlackfishRemote mapper = new PersistenceMapperBlackfishRemote();
		mapper.Connection = new DataStoreConnection("Data Source=" + args[0]);
		IDatabase database = mapper.CreateDatabase();
		// The name and byte mappers are looked up in the mapper's config by the names they are
		// registered under. The one-character mapper is built directly instead.
		ISingleColumnAttributemapping text = mapper.SqlDatabaseConfig.PersistenceMappers["StringAsText"];
		ISingleColumnAttributemapping bytes = mapper.SqlDatabaseConfig.PersistenceMappers["System.Byte[]"];
		CharAsVarChar1 initial = new CharAsVarChar1();
		// Column types come from the mappers: 100 for the name, 1 for the initial and 400 bytes.
		// With IF NOT EXISTS, a second run on the same file keeps the table and adds its rows to
		// the ones already there.
		database.Execute(database.CreateCommand("CREATE TABLE IF NOT EXISTS Person (Name " + text.ColumnType(100)
			+ ", Initial " + initial.ColumnType(1) + ", Bytes " + bytes.ColumnType(400) + ")"));
		database.Execute(database.CreateCommand("CREATE INDEX IF NOT EXISTS PersonByInitial ON Person (Initial, Name)"));
		for (int i = 1; i < args.Length; i++)
		{
			// A new command for each argument gives each insert its own parameter list. Parameter
			// adds to the list it is given, so reusing one command would make the list grow.
			DbCommand insert = database.CreateCommand("INSERT INTO Person (Name, Initial, Bytes) VALUES (:Name, :Initial, :Bytes)");
			text.ValueToParameter(args[i], Parameter(insert, "Name"));
			// No ":Position" appears in the SQL, so Execute drops this parameter before the
			// command runs. RunsSqlWithNamedParameters checks this for a parameter that is not
			// referenced.
			Parameter(insert, "Position").Value = i;
			initial.StringToParameter(args[i], Parameter(insert, "Initial"));
			// The bytes are printed as dash-separated hex pairs, so "Ann" prints as 41-6E-6E.
			bytes.ValueToParameter(Encoding.UTF8.GetBytes(args[i]), Parameter(insert, "Bytes"));
			database.Execute(insert);
		}
		Console.WriteLine("Tables like 'P%': " + string.Join(", ", database.AllTableNames("P%")));
		// There is one row for each column of each index, so PersonByInitial prints twice:
		// Initial, then Name.
		foreach (DataRow row in database.GetIndexDefsForTable("Person").Rows)
			Console.WriteLine("Index " + row["IndexName"] + ": " + row["ColumnName"]);
		foreach (DataRow row in database.Read(database.CreateCommand("SELECT Name, Initial, Bytes FROM Person")).Rows)
			Console.WriteLine("Name '" + text.ColumnToValue(row["Name"]) + "', initial '" + initial.ColumnToValue(row["Initial"])
				+ "', bytes " + BitConverter.ToString((byte[])bytes.ColumnToValue(row["Bytes"])));
	}

	/// <summary>A new parameter of the command with the name.</summary>
	private static IDataParameter Parameter(DbCommand command, string name)
	{
		// The name has no colon, while the SQL refers to it as ":Name". The parameter is added to
		// the command before it is returned, so callers only set its value.
		DbParameter parameter = command.CreateParameter();
		parameter.ParameterName = name;
		command.Parameters.Add(parameter);
		return parameter;
	}
}
