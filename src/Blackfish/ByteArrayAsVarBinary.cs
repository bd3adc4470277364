/*
 * Writes byte array attribute values into Blackfish parameters typed as binary.
 */
using System;
using System.Data;
using Eco.Persistence.Configuration;
using Eco.Persistence.Connection;
using Eco.Persistence.Default;
using Borland.Data.DataStore;

namespace Eco.Persistence.Blackfish 
{
	using Borland.Data.DataStore;

	public sealed class ByteArrayAsVarBinary : GenericByteArrayAsVarBinary, ISingleColumnAttributemapping
	{
		public new Type ValueType() 
		{
			return typeof(byte []); 
		}
     
		public new void ValueToParameter(object value, IDataParameter parameter) 
		{
			((DataStoreParameter)parameter).DataStoreType = DataStoreType.Binary;
			
			// Null is stored as DBNull; any other value is passed through unchanged.
			if (value == null) 
			{
				parameter.Value = DBNull.Value;
			} 
			else 
			{
				parameter.Value = value;
			}
		}
	}
}
