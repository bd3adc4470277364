// Stand-in for the persistence framework that loads this component (namespaces Eco.*): only the
// members that src/ uses, and the host's calls that reach its overrides.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Eco.Persistence.Configuration;

namespace Eco.Persistence
{
	public interface IAutoHookable
	{
	}

	public interface IDatabase
	{
		IList<string> AllTableNames(string pattern);
		DataTable GetIndexDefsForTable(string tableName);
		DbCommand CreateCommand(string commandText);
		int Execute(DbCommand command);
		DataTable Read(DbCommand command);
	}

	public abstract class PersistenceMapperAdo2 : Component
	{
		private DbConnection dbConnection;

		public SqlDatabaseConfig SqlDatabaseConfig { get; } = new SqlDatabaseConfig();

		/// <summary>The connection; it must be of the type that ConnectionType gives.</summary>
		public DbConnection DbConnection
		{
			get { return dbConnection; }
			set
			{
				if (value != null && !ConnectionType().IsInstanceOfType(value))
					throw new ArgumentException("Not a " + ConnectionType().Name, "value");
				dbConnection = value;
			}
		}

		protected virtual Type ConnectionType()
		{
			return typeof(DbConnection);
		}

		protected abstract IDatabase InternalCreateIDatabase(DbConnection connection, SqlDatabaseConfig config);

		public IDatabase CreateDatabase()
		{
			return InternalCreateIDatabase(DbConnection, SqlDatabaseConfig);
		}
	}

	public static class PersistenceStringRes
	{
		public const string sCategoryPersistence = "Persistence";
		public const string sPropertyConnection = "The connection to the database.";
	}
}

namespace Eco.Globalization
{
	/// <summary>A category whose text is the named string of the resource class.</summary>
	public sealed class LocalizableCategoryAttribute : CategoryAttribute
	{
		public LocalizableCategoryAttribute(Type resources, string name)
			: base((string)resources.GetField(name).GetValue(null))
		{
		}
	}

	/// <summary>A description whose text is the named string of the resource class.</summary>
	public sealed class LocalizableDescriptionAttribute : DescriptionAttribute
	{
		public LocalizableDescriptionAttribute(Type resources, string name)
			: base((string)resources.GetField(name).GetValue(null))
		{
		}
	}
}

namespace Eco.Persistence.Configuration
{
	public enum DataBaseEngine
	{
		Remote_Blackfish
	}

	public interface ISingleColumnAttributemapping
	{
		string ColumnType(int length);
		void ValueToParameter(object value, IDataParameter parameter);
		object ColumnToValue(object columnValue);
	}

	public sealed class MapperDefinition
	{
		public MapperDefinition(DataBaseEngine engine, string name, Type mapperType)
		{
			Engine = engine;
			Name = name;
			MapperType = mapperType;
		}

		public DataBaseEngine Engine { get; }
		public string Name { get; }
		public Type MapperType { get; }
	}

	/// <summary>A mapper's settings: its attribute mappers by name.</summary>
	public sealed class SqlDatabaseConfig
	{
		public IDictionary<string, ISingleColumnAttributemapping> PersistenceMappers { get; } =
			new Dictionary<string, ISingleColumnAttributemapping>();
	}

	public static class DatabaseEngineInitializer
	{
		public static List<MapperDefinition> AttributeMapperList { get; } = new List<MapperDefinition>();

		/// <summary>Puts a mapper of each definition registered for the engine into the config.</summary>
		public static void InitializeDbEngineSettings(DataBaseEngine engine, SqlDatabaseConfig config)
		{
			foreach (MapperDefinition definition in AttributeMapperList)
			{
				if (definition.Engine == engine)
					config.PersistenceMappers[definition.Name] =
						(ISingleColumnAttributemapping)Activator.CreateInstance(definition.MapperType);
			}
		}
	}
}

namespace Eco.Persistence.Connection
{
	public abstract class Ado2IDatabaseImpl : IDatabase
	{
		protected Ado2IDatabaseImpl(DbConnection connection, SqlDatabaseConfig config)
		{
			Connection = connection;
		}

		public DbConnection Connection { get; }

		public abstract IList<string> AllTableNames(string pattern);

		public abstract DataTable GetIndexDefsForTable(string tableName);

		public virtual bool AlwaysReadInTransactions
		{
			get { return false; }
		}

		protected void EnsureConnected()
		{
			if (Connection.State == ConnectionState.Closed)
				Connection.Open();
		}

		protected DataTable CreateIndexDefsTable()
		{
			DataTable table = new DataTable();
			table.Columns.Add("IndexName");
			table.Columns.Add("ColumnName");
			return table;
		}

		protected virtual string HandleCommandParameters(string commandText, IDataParameterCollection parameters)
		{
			return commandText;
		}

		/// <summary>A reference to the parameter in a text: a colon and its whole name.</summary>
		private static Regex Reference(object parameter)
		{
			return new Regex(":" + Regex.Escape(((IDataParameter)parameter).ParameterName) + @"(?!\w)");
		}

		protected void RemoveUnusedVariables(string commandText, IDataParameterCollection parameters)
		{
			for (int i = parameters.Count - 1; i >= 0; i--)
			{
				if (!Reference(parameters[i]).IsMatch(commandText))
					parameters.RemoveAt(i);
			}
		}

		protected string ConvertParametersToQuestionMarks(string commandText, IDataParameterCollection parameters)
		{
			foreach (object parameter in parameters)
				commandText = Reference(parameter).Replace(commandText, "?");
			return commandText;
		}

		public DbCommand CreateCommand(string commandText)
		{
			EnsureConnected();
			DbCommand command = Connection.CreateCommand();
			command.CommandText = commandText;
			return command;
		}

		public int Execute(DbCommand command)
		{
			command.CommandText = HandleCommandParameters(command.CommandText, command.Parameters);
			return command.ExecuteNonQuery();
		}

		public DataTable Read(DbCommand command)
		{
			command.CommandText = HandleCommandParameters(command.CommandText, command.Parameters);
			DataTable table = new DataTable();
			using (DbTransaction transaction = AlwaysReadInTransactions ? Connection.BeginTransaction() : null)
			{
				command.Transaction = transaction;
				using (DbDataReader reader = command.ExecuteReader())
					table.Load(reader);
				if (transaction != null)
					transaction.Commit();
			}
			return table;
		}
	}
}

namespace Eco.Persistence.Default
{
	public abstract class AbstractStringSingleColumnAttribute
	{
		/// <summary>Throws ArgumentException for a value not null, DBNull or of the type.</summary>
		protected void EnsureType(object value, Type type)
		{
			if (value != null && !(value is DBNull) && !type.IsInstanceOfType(value))
				throw new ArgumentException("Not a " + type.Name, "value");
		}

		public abstract object ColumnToValue(object columnValue);
	}

	public abstract class GenericByteArrayAsVarBinary
	{
		public string ColumnType(int length)
		{
			return "VARBINARY(" + length + ")";
		}

		public object ColumnToValue(object columnValue)
		{
			return DBNull.Value.Equals(columnValue) ? null : columnValue;
		}
	}

	public static class MappingUtils
	{
		/// <summary>The char of a one-character string; null for null or an empty string.</summary>
		public static object ConvertStringToChar(string value)
		{
			if (string.IsNullOrEmpty(value))
				return null;
			return value[0];
		}
	}
}
