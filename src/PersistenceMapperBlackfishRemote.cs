using System.ComponentModel;
using System.Drawing;
using System.ComponentModel.Design;
using Borland.Data.DataStore;

namespace Eco.Persistence 
{
	/// <summary>
	/// Connects to a remote BlackfishSQL database engine. 
	/// </summary>
	[ToolboxItem(true)]
	[ToolboxBitmap(typeof(PersistenceMapperBlackfishRemote))]
	[Designer("Eco.Persistence.Design.BlackfishRemotePersistenceMapperDesigner, Eco.Persistence.BlackfishSQLRemote.Design, Version=5.0.0.0, Culture=neutral, PublicKeyToken=46a833be9e90de8c", typeof(IDesigner))]
	public class PersistenceMapperBlackfishRemote : AbstractPersistenceMapperBlackfish, IAutoHookable 
	{
		/// <summary>Override in subclasses that don't use class DbConnection.</summary>
		/// <returns>the connection type used </returns>
		protected override System.Type ConnectionType() 
		{
			// Tells the base class to create and expect DataStoreConnection instead of the generic
			// DbConnection.
			return typeof(DataStoreConnection);
		}
		
		public PersistenceMapperBlackfishRemote() : base() {}
	}
}
