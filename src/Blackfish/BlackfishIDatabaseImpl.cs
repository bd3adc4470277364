/*
 * Adapts the base ADO.NET database class to a Blackfish connection. Table and index metadata come
 * from the connection's GetSchema calls rather than schema views. Reads are forced into
 * transactions, and command parameters are rewritten before a command runs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Borland.Data.DataStore;
using Eco.Persistence;
using Eco.Persistence.Configuration;
using Eco.Persistence.Connection;
using Eco.Persistence.Default;

namespace Eco.Persistence.Blackfish 
{
	/// <summary> 
	/// Implementation of IDatabase for BlackfishSQL, implemented because BlackfishSQL does not seem
	/// to support schema-views.
	/// </summary>
	/// <seealso cref="PersistenceMapperBlackfishRemote">
	/// </seealso>
	/// <seealso cref="Eco.Persistence.IDatabase">
	/// </seealso>
	public sealed class BlackfishIDatabaseImpl : Ado2IDatabaseImpl 
	{
		public BlackfishIDatabaseImpl(DbConnection connection, SqlDatabaseConfig config)
			: base(connection, config)
		{
		}

		public override System.Collections.Generic.IList<string/*!*/> AllTableNames(string pattern) 
		{
			EnsureConnected();

			List<string/*!*/> tableNames = new List<string/*!*/>();

			// Table_Type may not be null according to doc. but Blackfish fails if it not is set
			string[] restrictions = new string[] {null, null, null, "TABLE"};
			// An empty pattern leaves the table-name restriction null, so every table is listed;
			// any other pattern is passed as the third restriction.
			if (pattern != "") restrictions[2] = pattern;
					
			DataTable tmp = Connection.GetSchema("TABLES",restrictions);
			// Each schema row contributes its TABLENAME value, so the result order follows the
			// order of the schema rows.
			foreach (DataRow row in tmp.Rows)
				tableNames.Add(((string)row["TABLENAME"]));
			return tableNames;
		}

		public override DataTable GetIndexDefsForTable(string tableName)
		{
			// Builds the result by copying only the column and index names of each INDEXCOLUMNS
			// schema row, filtered by tableName, into the table shape given by
			// CreateIndexDefsTable.
			DataTable table = CreateIndexDefsTable();
			string[] restrictions = new string[] {null, null, tableName};
			EnsureConnected();
			DataTable tmp = Connection.GetSchema("INDEXCOLUMNS",restrictions);
			foreach (DataRow row in tmp.Rows)
			{
				DataRow newRow = table.NewRow();
				newRow["ColumnName"] = row["ColumnName"];
				newRow["IndexName"] = row["IndexName"];
				table.Rows.Add(newRow);
			}
			return table;
		}

		public override bool AlwaysReadInTransactions
		{
			get
			{
				// A constant true tells callers of the base class that reads must run inside a
				// transaction.
				return true;
			}
		}

		protected override string HandleCommandParameters(
			string commandText, IDataParameterCollection parameters)
		{
			// Unused parameters are dropped first, so the conversion to question-mark placeholders
			// works only on parameters the command text still refers to.
			RemoveUnusedVariables(commandText, parameters);
			return ConvertParametersToQuestionMarks(commandText, parameters);
		}
	}
}
