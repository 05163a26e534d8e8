using System;
using System.Data;
using System.Collections.Generic;

namespace Eco.Persistence.Connection {
  /// <summary>
  /// A database handed out by a persistence mapper: queries, catalog and transactions.
  /// </summary>
  public interface IDatabase {
    IDbConnection DbConnection { get; }
    void DisposeConnection();
    IQuery GetQuery();
    void ReleaseQuery(IQuery query);
    IList<String> AllTableNames(String pattern);
    DataTable GetIndexDefsForTable(String tableName);
    void StartTransaction();
    void Commit();
    void RollBack();
  }

  /// <summary>
  /// A SQL command with parameters, and the rows it returns.
  /// </summary>
  public interface IQuery {
    void AssignSqlText(String sqlText);
    IDataParameter ParamByName(String name);
    void Open();
    void ExecSql();
    bool Eof { get; }
    void Next();
    void Close();
    QueryField this[int index] { get; }
    QueryField FieldByName(String name);
  }

  /// <summary>
  /// One column of a query's current row.
  /// </summary>
  public sealed class QueryField {
    internal QueryField(Object value) {
      m_Value = value;
    }

    public Object Value {
      get { return m_Value; }
    }

    private readonly Object m_Value;
  }
}
