/*
 * Tests the Blackfish mapper against an in-memory SQLite database that only one test instance
 * uses. Database() gives the mapper a new connection and returns the IDatabase the mapper creates
 * on it. RoundTrip combines a create, an insert and a select to check that a value written by a
 * mapper reads back through ColumnToValue. The other tests check mapper registration, table and
 * index listing, named parameters, and how nulls and wrong types are handled.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using Borland.Data.DataStore;
using Eco.Persistence;
using Eco.Persistence.Blackfish;
using Eco.Persistence.Configuration;
using Microsoft.Data.Sqlite;
using Xunit;

public class MapperTests
{
	/// <summary>
	/// The GUID name keeps each test instance's database separate. With Mode=Memory and
	/// Cache=Shared, every connection opened with this string sees the same database for as long as
	/// any of those connections stays open.
	/// </summary>
	private readonly string connectionString = "Data Source=" + Guid.NewGuid() + ";Mode=Memory;Cache=Shared";
	/// <summary>
	/// xUnit makes a new instance of the class for each test, so no test sees another test's mapper
	/// or database.
	/// </summary>
	private readonly PersistenceMapperBlackfishRemote mapper = new PersistenceMapperBlackfishRemote();

	/// <summary>The database that the mapper hands out on a new connection to the test's database.</summary>
	private IDatabase Database()
	{
		// Each call replaces the mapper's connection without closing the previous one, so the
		// shared in-memory database stays alive between calls.
		mapper.Connection = new DataStoreConnection(connectionString);
		return mapper.CreateDatabase();
	}

	/// <summary>
	/// The name is given without a colon and must match a ":name" reference in sql. Without a name,
	/// the command has no parameters.
	/// </summary>
	private static DbCommand Command(IDatabase database, string sql, string name = null, object value = null)
	{
		DbCommand command = database.CreateCommand(sql);
		if (name != null)
			command.Parameters.Add(new DataStoreParameter { ParameterName = name, Value = value });
		return command;
	}

	/// <summary>Stores what write puts in a parameter in a column of the mapper's type, and reads it back.</summary>
	private object RoundTrip(ISingleColumnAttributemapping attributeMapper, Action<IDataParameter> write)
	{
		IDatabase database = Database();
		database.Execute(Command(database, "CREATE TABLE T (V " + attributeMapper.ColumnType(8) + ")"));
		// The parameter created here is Parameters[0], which write fills.
		DbCommand insert = Command(database, "INSERT INTO T (V) VALUES (:V)", "V");
		write(insert.Parameters[0]);
		database.Execute(insert);
		// This reads row 0, column 0. ColumnToValue turns a DBNull read from the column into null.
		return attributeMapper.ColumnToValue(database.Read(Command(database, "SELECT V FROM T")).Rows[0][0]);
	}

	[Fact]
	public void SetsUpTheMapper()
	{
		// Making a second mapper must not register StringAsText again. Single requires exactly one
		// definition with that name in the static list, even though the field initializer has
		// already made a mapper.
		new PersistenceMapperBlackfishRemote();
		Assert.Single(DatabaseEngineInitializer.AttributeMapperList, d => d.Name == "StringAsText");
		Assert.IsType<StringAsText>(mapper.SqlDatabaseConfig.PersistenceMappers["StringAsText"]);
		Assert.IsType<ByteArrayAsVarBinary>(mapper.SqlDatabaseConfig.PersistenceMappers["System.Byte[]"]);
		Assert.IsType<BlackfishIDatabaseImpl>(Database());
		// A plain SqliteConnection is not of the type the mapper accepts, so the setter throws
		// ArgumentException. A DataStoreConnection is accepted.
		Assert.Throws<ArgumentException>(() => mapper.DbConnection = new SqliteConnection());
		// The Connection property's category and description must resolve to the
		// PersistenceStringRes texts.
		PropertyDescriptor connection = TypeDescriptor.GetProperties(mapper)["Connection"];
		Assert.Equal(PersistenceStringRes.sCategoryPersistence, connection.Category);
		Assert.Equal(PersistenceStringRes.sPropertyConnection, connection.Description);
	}

	[Fact]
	public void ListsTables()
	{
		IDatabase database = Database();
		foreach (string table in new[] { "Person", "Place", "Thing" })
			database.Execute(Command(database, "CREATE TABLE " + table + " (Id INTEGER)"));
		// An empty pattern lists every table in name order. "P%" keeps only the two tables whose
		// names start with P.
		Assert.Equal(new[] { "Person", "Place", "Thing" }, database.AllTableNames(""));
		Assert.Equal(new[] { "Person", "Place" }, database.AllTableNames("P%"));
	}

	[Fact]
	public void ReadsIndexColumns()
	{
		IDatabase database = Database();
		database.Execute(Command(database, "CREATE TABLE Person (Id INTEGER, Name VARCHAR)"));
		database.Execute(Command(database, "CREATE INDEX ByName ON Person (Name, Id)"));
		// A second connection sees the index through the shared cache. Rows come one per index
		// column in index order, so Name comes before Id.
		DataTable indexDefs = Database().GetIndexDefsForTable("Person");
		Assert.Equal(2, indexDefs.Rows.Count);
		Assert.Equal("ByName", indexDefs.Rows[0]["IndexName"]);
		Assert.Equal("Name", indexDefs.Rows[0]["ColumnName"]);
		Assert.Equal("Id", indexDefs.Rows[1]["ColumnName"]);
	}

	[Fact]
	public void RunsSqlWithNamedParameters()
	{
		IDatabase database = Database();
		database.Execute(Command(database, "CREATE TABLE Person (Id INTEGER, Name VARCHAR)"));
		// ":NameText" must not count as a reference to the parameter "Name", because the reference
		// has to be followed by a non-word character. So "Name" is dropped and the count falls
		// from 3 to 2.
		DbCommand insert = Command(database, "INSERT INTO Person (Id, Name) VALUES (:Id, :NameText)", "Id", 7);
		insert.Parameters.Add(new DataStoreParameter { ParameterName = "Name", Value = "unused" });
		insert.Parameters.Add(new DataStoreParameter { ParameterName = "NameText", Value = "Ann" });
		Assert.Equal(1, database.Execute(insert));
		Assert.Equal(2, insert.Parameters.Count);
		Assert.Equal("Ann", database.Read(Command(database, "SELECT Name FROM Person WHERE Id = :Id", "Id", 7)).Rows[0][0]);
	}

	[Fact]
	public void StoresByteArrayAsVarBinary()
	{
		ISingleColumnAttributemapping bytes = mapper.SqlDatabaseConfig.PersistenceMappers["System.Byte[]"];
		// Including 0 and 255 checks that the lowest and highest byte values come back unchanged.
		Assert.Equal(new byte[] { 1, 0, 255 }, RoundTrip(bytes, p => bytes.ValueToParameter(new byte[] { 1, 0, 255 }, p)));
	}

	[Fact]
	public void StoresStringAsText()
	{
		ISingleColumnAttributemapping text = mapper.SqlDatabaseConfig.PersistenceMappers["StringAsText"];
		Assert.Equal("Ann Smith", RoundTrip(text, p => text.ValueToParameter("Ann Smith", p)));
	}

	[Fact]
	public void StoresCharAsVarChar1()
	{
		CharAsVarChar1 character = new CharAsVarChar1();
		// The value is written as the string "A" and read back as the char 'A'.
		Assert.Equal('A', RoundTrip(character, p => character.StringToParameter("A", p)));
	}

	[Fact]
	public void StoresNullAsDBNullAndReadsItBackAsNull()
	{
		foreach (ISingleColumnAttributemapping attributeMapper in new ISingleColumnAttributemapping[] { new ByteArrayAsVarBinary(), new StringAsText(), new CharAsVarChar1() })
		{
			DataStoreParameter parameter = new DataStoreParameter();
			// For each of the three mappers, null is written as DBNull.Value and DBNull reads back
			// as null.
			attributeMapper.ValueToParameter(null, parameter);
			Assert.Equal(DBNull.Value, parameter.Value);
			Assert.Null(attributeMapper.ColumnToValue(DBNull.Value));
		}
	}

	[Fact]
	public void RefusesWrongTypesAndAMissingParameter()
	{
		Assert.Throws<ArgumentException>(() => new StringAsText().ValueToParameter(5, new DataStoreParameter()));
		// ValueToParameter on the char mapper refuses a string. Strings go through
		// StringToParameter, as in StoresCharAsVarChar1.
		Assert.Throws<ArgumentException>(() => new CharAsVarChar1().ValueToParameter("A", new DataStoreParameter()));
		Assert.Throws<ArgumentException>(() => new CharAsVarChar1().ColumnToValue(5));
		// A missing parameter gives ArgumentNullException, which is distinct from the
		// ArgumentException given for a wrong value type.
		Assert.Throws<ArgumentNullException>(() => new StringAsText().ValueToParameter("A", null));
	}

	[Fact]
	public void ReadsAnEmptyColumnAsASpace()
	{
		// An empty column value reads back as a space, not as null.
		Assert.Equal(' ', new CharAsVarChar1().ColumnToValue(""));
	}
}
