/*
 * Maps string attributes to an unsized VARCHAR column. Null is written as DBNull, and DBNull is
 * read back as null. AbstractPersistenceMapperBlackfish registers this mapper for Blackfish under
 * the name StringAsText.
 */
using System;
using System.Data;
using Eco.Persistence.Configuration;
using Eco.Persistence.Connection;
using Eco.Persistence.Default;

namespace Eco.Persistence.Blackfish 
{
	/// <summary>
	/// StringAsText maps a string to a VARCHAR column.
	/// <p>
	/// See <code>AbstractStringSingleColumnAttribute</code> for documentation.
	/// </summary>
	/// <seealso cref="ISingleColumnAttributemapping">
	/// </seealso>
	public sealed class StringAsText : AbstractStringSingleColumnAttribute, ISingleColumnAttributemapping 
	{
		public new Type ValueType() 
		{
			return typeof(System.String); 
		}

		public string ColumnType(int length) 
		{
			// The length argument is ignored, and the column is declared without a size.
			return "VARCHAR";
		}

		public new void ValueToParameter(object value, IDataParameter parameter) 
		{
			// A null parameter fails here with ArgumentNullException before any type check or
			// assignment.
			if (parameter == null)
				throw new System.ArgumentNullException("parameter");
			EnsureType(value, typeof(System.String));
			
			parameter.DbType = DbType.String;
			if (value == null)
				parameter.Value = System.DBNull.Value;
			else parameter.Value = value;
		}

		public void StringToParameter(string value, System.Data.IDataParameter parameter)
		{
			// No conversion is needed, so strings take the same path as attribute values.
			ValueToParameter(value, parameter);
		}

		public override object ColumnToValue(object columnValue) 
		{
			this.EnsureType(columnValue, typeof(System.String));
			// Any non-DBNull value is returned as the same object, for example "abc" reads back as
			// "abc".
			return System.DBNull.Value.Equals(columnValue) ? null : columnValue;
		}
	}
}
