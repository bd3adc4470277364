/*
 * Stores a single char in a VARCHAR(1) column. Writes turn the char into a one-character string,
 * and reads turn the string back into a char.
 */
using System;
using System.Data;
using Eco.Persistence.Configuration;
using Eco.Persistence.Connection;
using Eco.Persistence.Default;

namespace Eco.Persistence.Blackfish 
{
	/// <summary>
	/// CharAsVarChar1 maps a single character to a VARCHAR(1) column.
	/// </summary>
	/// <seealso cref="ISingleColumnAttributemapping">
	/// </seealso>
	public sealed class CharAsVarChar1 : AbstractStringSingleColumnAttribute, ISingleColumnAttributemapping 
	{
		public new Type ValueType() 
		{
			return typeof(char); 
		}

		public string ColumnType(int length) 
		{
			// The length argument is ignored, and the size is always 1.
			return "VARCHAR(1)";
		}

		public new void ValueToParameter(object value, IDataParameter parameter) 
		{
			this.EnsureType(value, typeof(System.Char));
			
			parameter.DbType = DbType.String;
			
			// A null value is written as DBNull; otherwise, for example, 'x' becomes the string
			// "x".
			if (value == null) 
				parameter.Value = System.DBNull.Value;
			else
				parameter.Value = new string((char)value, 1);
		}

		public void StringToParameter(string value, System.Data.IDataParameter parameter)
		{
			// The string is first turned into a char by MappingUtils.ConvertStringToChar and then
			// takes the same path as a char value.
			this.ValueToParameter(Eco.Persistence.Default.MappingUtils.
				ConvertStringToChar(value), parameter);
		}

		public override object ColumnToValue(object columnValue) 
		{
			this.EnsureType(columnValue, typeof(System.String));
			
			if (DBNull.Value.Equals(columnValue)) 
				return null;

			// An empty string reads back as a space, not null; only DBNull gives null.
			if (((string)columnValue).Length == 0)
				return ' ';

			// Only the first character is kept, so "ab" reads as 'a'.
			char ch = ((String)columnValue)[0];
			return ch;
		}
	}
}
