using System;
using System.Data;
using Eco.Persistence.Configuration;

namespace Eco.Persistence.Default {
  /// <summary>
  /// Maps a value to one column and back.
  /// </summary>
  public interface ISingleColumnAttributemapping {
    Type ValueType();
    String ColumnType(int length);
    String DefaultDbValue(String modeledValue, SqlDatabaseConfig sqlDatabaseConfig);
    void ValueToParameter(Object value, IDataParameter parameter);
    void StringToParameter(String value, IDataParameter parameter);
    Object ColumnToValue(Object columnValue);
  }

  public abstract class AbstractSingleColumnAttribute {
    public abstract Object ColumnToValue(Object columnValue);

    /// <summary>
    /// Lets null and DBNull through; a value of another type than the given one is refused.
    /// </summary>
    protected void EnsureType(Object value, Type type) {
      if (value != null && !DBNull.Value.Equals(value) && !type.IsInstanceOfType(value))
        throw new ArgumentException(String.Format(PersistenceStringRes.sWrongValueType, type, value.GetType()));
    }
  }
}
