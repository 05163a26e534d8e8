/*
 * Wraps a single AseConnection so the persistence layer can run commands and read the database
 * catalog through it. Catalog reads take a query from GetQuery, step through rows until Eof, then
 * close it and give it back with ReleaseQuery inside finally blocks, so a failing read still
 * returns the query. CreateCommand binds each new AseCommand to the connection and to whichever
 * transaction is open, then wraps it in SybaseIQueryImpl, whose CreateParam supplies AseParameter
 * objects. Parameter names in command text are passed to ConvertParametersToAtPrefix.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Eco.Persistence.Configuration;
using Sybase.Data.AseClient;

namespace Eco.Persistence.Connection {

  public sealed class SybaseIDatabaseImpl: AbstractIDatabaseImpl {

    public SybaseIDatabaseImpl(AseConnection connection, SqlDatabaseConfig config) : base(config) {
      m_Connection = connection;
    }

    override public IDbConnection DbConnection {
      get { return m_Connection; }
    }

    public static DataColumn CreateColumn(String name, String dataType) {
      return CreateColumn(name, dataType, true);
    }

    /// <summary>
    /// Type.GetType resolves the type from its name, for example "System.String". Unique is false
    /// because one index name repeats across several rows, one row per key column.
    /// </summary>
    public static DataColumn CreateColumn(String name, String dataType, bool readOnly) {
      DataColumn column = new DataColumn();

      column.ColumnName = name;
      column.DataType = Type.GetType(dataType);
      column.ReadOnly = readOnly;
      column.Unique = false;

      return column;
    }

    public override DataTable GetIndexDefsForTable(String tableName) {
      // Doubling single quotes lets the name sit inside the quoted literals of the batch, so
      // O'Hara becomes O''Hara. A null name becomes an empty string.
      String safeTableName = (tableName ?? String.Empty).Replace("'", "''");
      // The batch counts index ids down from the highest to 1. For each id it counts key positions
      // down from keycnt, or from keycnt - 1 when the id is not 1, and selects one row of key
      // column name and index name per position.
      String query = string.Format("declare @keycnt integer declare @indexcnt integer select @indexcnt = max(indid)   from sysindexes   where id = object_id('{0}') while @indexcnt>0 begin   select @keycnt = \t case when @indexcnt= 1 then \t   keycnt     else \t   keycnt - 1 \t end \t from sysindexes \t where id = object_id('{0}') \t   and indid=@indexcnt \twhile @keycnt > 0 \tbegin \t  select index_col('{0}', @indexcnt, @keycnt), name \t    from sysindexes \t\twhere id = object_id('{0}') \t\t  and indid = @indexcnt \t  select @keycnt = @keycnt - 1 \tend \tselect @indexcnt = @indexcnt-1 end", safeTableName);

      IQuery localQry = GetQuery();
      DataTable indexinfo = new DataTable();
      indexinfo.Columns.Add(CreateColumn("IndexName", "System.String"));
      indexinfo.Columns.Add(CreateColumn("ColumnName", "System.String"));
      try {
        localQry.AssignSqlText(query);
        localQry.Open();

        while(!localQry.Eof) {
          DataRow row = indexinfo.NewRow();
          // The batch selects index_col first and name second, so field 0 is the column and field
          // 1 is the index.
          row["ColumnName"] = localQry[0].Value;
          row["IndexName"] = localQry[1].Value;
          indexinfo.Rows.Add(row);
          localQry.Next();
        }
      } finally {
        localQry.Close();
        ReleaseQuery(localQry);
      }

      return indexinfo;
    }

    /// <summary>
    /// An empty pattern returns every user table (type 'U'). Otherwise the pattern must match the
    /// whole name, ignoring case under the invariant culture; it is not a wildcard. The pattern
    /// must not be null, because its Length is read.
    /// </summary>
    public override IList<string> AllTableNames(string pattern) {
      List<string> result = new List<string>();
      IQuery localQry = GetQuery();
      try {
        string queryStr = "select name from sysobjects where type='U'";

        localQry.AssignSqlText(queryStr);
        localQry.Open();
        // The inner finally closes the query only once Open has succeeded. The outer finally
        // releases it in every case.
        try {
          while (!localQry.Eof) {
            string tableName = localQry.FieldByName("name").Value.ToString();
            if (pattern.Length == 0 || String.Compare(tableName, pattern, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
              result.Add(tableName);
            localQry.Next();
          }
        } finally {
          localQry.Close();
        }
      } finally {
        ReleaseQuery(localQry);
      }
      return result;
    }

    public override Boolean AlwaysReadInTransactions {
      get {
        return true;
      }
    }

    /// <summary>
    /// EnsureConnected runs before the command is bound. An explicit transaction takes precedence
    /// over the implicit one. If the transaction is not an AseTransaction, "as" yields null and the
    /// command runs without one. CommandTimeout is in seconds.
    /// </summary>
    override protected AbstractIQueryImpl CreateCommand() {
      EnsureConnected();
      AseCommand command = new AseCommand();
      command.NamedParameters = true;
      command.Connection = m_Connection;
      command.CommandTimeout = 30;
      if (InTransaction) {
        command.Transaction = CurrentTransaction as AseTransaction;
      } else if (InImplicitTransaction) {
        command.Transaction = ImplicitTransaction as AseTransaction;
      }
      return new SybaseIQueryImpl(command, this);
    }

    override protected String HandleCommandParameters(String commandText, IDataParameterCollection parameters) {
      return ConvertParametersToAtPrefix(commandText, parameters);
    }

    private AseConnection m_Connection;
  }

  internal sealed class SybaseIQueryImpl: AbstractIQueryImpl {
    public SybaseIQueryImpl(AseCommand command, SybaseIDatabaseImpl connectionAdapter) : base(command, connectionAdapter) {
      m_Command = command;
      m_ConnectionAdapter = connectionAdapter;
    }

    override protected IDataParameter CreateParam(string paramName) {
      AseParameter parameter = new AseParameter();
      parameter.ParameterName = paramName;
      return parameter;
    }

    private AseCommand m_Command;
    private SybaseIDatabaseImpl m_ConnectionAdapter;
  }

}
