using System.ComponentModel;
using System;
using System.Data.Common;
using Eco.Globalization;
using Eco.Persistence.Blackfish;
using Eco.Persistence.Configuration;
using Eco.Persistence.Connection;
using Borland.Data.DataStore;

namespace Eco.Persistence
{
	/// <summary>
	/// Base class for Remote-Blackfish PersistenceMappers.
	/// </summary>
	public abstract class AbstractPersistenceMapperBlackfish : PersistenceMapperAdo2, IAutoHookable
	{
		/// <summary>
		/// Guards RegisterAttributeMappers so each mapper definition is added to the shared list
		/// only once per process.
		/// </summary>
		private static Boolean attributeMappersRegistered = false;

		/// <summary>
		/// Configures the database settings to the needs of Blackfish.
		/// </summary>
		public void InitializeSqlDatabaseConfig() 
		{
			DatabaseEngineInitializer.InitializeDbEngineSettings(
					DataBaseEngine.Remote_Blackfish, SqlDatabaseConfig);
		}

		/// <summary> Get the Connection of this PersistenceMapper.</summary>
		/// <value> the Connection property of this PersistenceMapper </value>
		[LocalizableCategory(typeof(PersistenceStringRes), "sCategoryPersistence")]
		[LocalizableDescription(typeof(PersistenceStringRes), "sPropertyConnection")]
		[DefaultValue(null)]
		public DataStoreConnection Connection
		{
			// Returns null when the underlying DbConnection is not a DataStoreConnection.
			get { return DbConnection as DataStoreConnection; }
			set { DbConnection = value; }
		}

		/// <summary> Create a Database to be used.</summary>
		/// <param name="connection"> 
		///    a DbConnection to be used to connect to the database.</param>
		/// <param name="config"> 
		///    the <code>SqlDatabaseConfig</code> connected to this database.</param>
		/// <returns> a PersistenceManager used with this mapper</returns>
		protected override IDatabase InternalCreateIDatabase(DbConnection connection, SqlDatabaseConfig config)
		{
			return new BlackfishIDatabaseImpl(connection, config);
		}

		/// <summary> Default constructor. </summary>
		public AbstractPersistenceMapperBlackfish() : base() {
			// Runs on every instance so each mapper's SqlDatabaseConfig starts from the
			// Remote_Blackfish engine defaults.
			InitializeSqlDatabaseConfig();
		}

		/// <summary>
		/// Registering from the static constructor ensures the mapper definitions exist before any
		/// instance or static member is first used.
		/// </summary>
		static AbstractPersistenceMapperBlackfish() {
			RegisterAttributeMappers();
		}

		/// <summary>
		/// Register the Attributemappers that are required for Blackfish.
		/// </summary>
		public static void RegisterAttributeMappers()
		{
			// The flag check and set are not locked, so two threads calling this at once could
			// both add the definitions.
			if (!attributeMappersRegistered)
			{
				// Maps "System.Byte[]" attributes to ByteArrayAsVarBinary for this engine only.
				DatabaseEngineInitializer.AttributeMapperList.Add(
					new MapperDefinition(DataBaseEngine.Remote_Blackfish, 
					"System.Byte[]", typeof(ByteArrayAsVarBinary)));

				DatabaseEngineInitializer.AttributeMapperList.Add(
					new MapperDefinition(DataBaseEngine.Remote_Blackfish, "StringAsText", typeof(StringAsText)));

				attributeMappersRegistered = true;
			}
		}
	}
}
