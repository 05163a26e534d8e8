/*
 * Maps attribute values to Sybase ASE columns: byte arrays to IMAGE, and strings to TEXT or
 * UNIVARCHAR. Each mapper checks the value type with EnsureType, sets AseDbType on the parameter,
 * so the parameter must be an AseParameter, writes null as DBNull, and reads DBNull back as null.
 * Any other value passes through unchanged, and default values are returned exactly as modeled.
 */
using System;
using System.Data;
using Sybase.Data.AseClient;
using Eco.Persistence.Default;
using Eco.Persistence.Configuration;


namespace Eco.Persistence.Sybase.Ase {
  #region P-mappers

  public sealed class ByteArrayAsImage: AbstractSingleColumnAttribute, ISingleColumnAttributemapping {
    public Type ValueType() {
      return typeof(Byte[]);
    }

    /// <summary>
    /// The length is ignored because IMAGE takes no size.
    /// </summary>
    public String ColumnType(int length) {
      return "IMAGE";
    }

    public String DefaultDbValue(String modeledValue, SqlDatabaseConfig sqlDatabaseConfig) {
      return modeledValue;
    }

    public void ValueToParameter(Object value, IDataParameter parameter) {
      EnsureType(value, typeof(Byte[]));
      ((AseParameter)parameter).AseDbType = AseDbType.Image;
      // ADO.NET parameters need DBNull.Value rather than null to send SQL NULL.
      if (value == null)
        parameter.Value = DBNull.Value;
      else
        parameter.Value = value;
    }

    /// <summary>
    /// An image attribute cannot be set from text, so this call always throws.
    /// </summary>
    public void StringToParameter(String value, IDataParameter parameter) {
      throw new InvalidOperationException(PersistenceStringRes.sCannotConvertImageToString);
    }

    override public Object ColumnToValue(Object columnValue) {
      EnsureType(columnValue, typeof(Byte[]));
      if (DBNull.Value.Equals(columnValue))
        return null;
      else
        return columnValue;
    }
  }

  public sealed class StringAsText: AbstractSingleColumnAttribute, ISingleColumnAttributemapping {
    public Type ValueType() {
      return typeof(String);
    }

    public String ColumnType(int length) {
      return "TEXT";
    }

    public String DefaultDbValue(String modeledValue, SqlDatabaseConfig sqlDatabaseConfig) {
      return modeledValue;
    }

    public void ValueToParameter(Object value, IDataParameter parameter) {
      EnsureType(value, typeof(String));
      ((AseParameter)parameter).AseDbType = AseDbType.Text;
      if (value == null)
        parameter.Value = DBNull.Value;
      else
        parameter.Value = value;
    }

    /// <summary>
    /// Text input goes through ValueToParameter, so the same type check and null handling apply.
    /// </summary>
    public void StringToParameter(String value, IDataParameter parameter) {
      ValueToParameter(value, parameter);
    }

    override public Object ColumnToValue(Object columnValue) {
      EnsureType(columnValue, typeof(String));
      if (DBNull.Value.Equals(columnValue))
        return null;
      else
        return columnValue;
    }
  }

  public sealed class StringAsUniVarChar: AbstractSingleColumnAttribute, ISingleColumnAttributemapping {
    public Type ValueType() {
      return typeof(String);
    }

    /// <summary>
    /// A length of 50 gives "UNIVARCHAR(50)". Zero or a negative length falls back to
    /// UNIVARCHAR(1024).
    /// </summary>
    public String ColumnType(int length) {
      if (length > 0)
        return String.Format("UNIVARCHAR({0})", length);
      else
        return "UNIVARCHAR(1024)";
    }

    public String DefaultDbValue(String modeledValue, SqlDatabaseConfig sqlDatabaseConfig) {
      return modeledValue;
    }

    public void ValueToParameter(Object value, IDataParameter parameter) {
      EnsureType(value, typeof(String));
      ((AseParameter)parameter).AseDbType = AseDbType.UniVarChar;
      if (value == null)
        parameter.Value = DBNull.Value;
      else
        parameter.Value = value;
    }

    /// <summary>
    /// Reuses ValueToParameter, so a null string is stored as NULL.
    /// </summary>
    public void StringToParameter(String value, IDataParameter parameter) {
      ValueToParameter(value, parameter);
    }

    override public Object ColumnToValue(Object columnValue) {
      EnsureType(columnValue, typeof(String));
      if (DBNull.Value.Equals(columnValue))
        return null;
      else
        return columnValue;
    }
  }

  #endregion

}
