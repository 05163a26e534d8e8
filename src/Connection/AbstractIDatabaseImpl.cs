using System;
using System.Data;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Eco.Persistence.Configuration;

namespace Eco.Persistence.Connection {

  /// <summary>
  /// Base of the IDatabase implementations: queries, explicit and implicit transactions.
  /// </summary>
  public abstract class AbstractIDatabaseImpl: IDatabase {
    protected AbstractIDatabaseImpl(SqlDatabaseConfig config) {
      m_Config = config;
    }

    public abstract IDbConnection DbConnection { get; }

    public abstract DataTable GetIndexDefsForTable(String tableName);

    public abstract IList<String> AllTableNames(String pattern);

    public virtual Boolean AlwaysReadInTransactions {
      get { return false; }
    }

    protected abstract AbstractIQueryImpl CreateCommand();

    protected virtual String HandleCommandParameters(String commandText, IDataParameterCollection parameters) {
      return commandText;
    }

    internal String PrepareCommandText(String commandText, IDataParameterCollection parameters) {
      return HandleCommandParameters(commandText, parameters);
    }

    /// <summary>
    /// With AlwaysReadInTransactions and no transaction open, the query runs in an implicit
    /// transaction that ReleaseQuery commits.
    /// </summary>
    public IQuery GetQuery() {
      if (AlwaysReadInTransactions && !InTransaction && !InImplicitTransaction) {
        EnsureConnected();
        m_ImplicitTransaction = DbConnection.BeginTransaction();
      }
      return CreateCommand();
    }

    public void ReleaseQuery(IQuery query) {
      if (InImplicitTransaction) {
        m_ImplicitTransaction.Commit();
        m_ImplicitTransaction = null;
      }
    }

    protected void EnsureConnected() {
      if (DbConnection.State != ConnectionState.Open)
        DbConnection.Open();
    }

    protected bool InTransaction {
      get { return m_CurrentTransaction != null; }
    }

    protected IDbTransaction CurrentTransaction {
      get { return m_CurrentTransaction; }
    }

    protected bool InImplicitTransaction {
      get { return m_ImplicitTransaction != null; }
    }

    protected IDbTransaction ImplicitTransaction {
      get { return m_ImplicitTransaction; }
    }

    public void StartTransaction() {
      EnsureConnected();
      m_CurrentTransaction = DbConnection.BeginTransaction();
    }

    public void Commit() {
      m_CurrentTransaction.Commit();
      m_CurrentTransaction = null;
    }

    public void RollBack() {
      m_CurrentTransaction.Rollback();
      m_CurrentTransaction = null;
    }

    /// <summary>
    /// Each parameter written :name in the text becomes @name there and in its ParameterName.
    /// </summary>
    protected String ConvertParametersToAtPrefix(String commandText, IDataParameterCollection parameters) {
      foreach (IDataParameter parameter in parameters) {
        String name = parameter.ParameterName.TrimStart('@');
        commandText = Regex.Replace(commandText, ":" + Regex.Escape(name) + @"\b", "@" + name);
        parameter.ParameterName = "@" + name;
      }
      return commandText;
    }

    public void DisposeConnection() {
      DbConnection.Dispose();
    }

    private readonly SqlDatabaseConfig m_Config;
    private IDbTransaction m_CurrentTransaction;
    private IDbTransaction m_ImplicitTransaction;
  }

  /// <summary>
  /// Base of the IQuery implementations over one IDbCommand.
  /// </summary>
  public abstract class AbstractIQueryImpl: IQuery {
    protected AbstractIQueryImpl(IDbCommand command, AbstractIDatabaseImpl database) {
      m_Command = command;
      m_Database = database;
    }

    protected abstract IDataParameter CreateParam(String paramName);

    public void AssignSqlText(String sqlText) {
      m_Command.CommandText = sqlText;
    }

    /// <summary>
    /// The parameter of that name, made through CreateParam the first time.
    /// </summary>
    public IDataParameter ParamByName(String name) {
      foreach (IDataParameter parameter in m_Command.Parameters)
        if (parameter.ParameterName.TrimStart('@') == name)
          return parameter;
      IDataParameter result = CreateParam(name);
      m_Command.Parameters.Add(result);
      return result;
    }

    private void PrepareCommand() {
      m_Command.CommandText = m_Database.PrepareCommandText(m_Command.CommandText, m_Command.Parameters);
    }

    /// <summary>
    /// Runs the command and stands on the first row.
    /// </summary>
    public void Open() {
      PrepareCommand();
      m_Reader = m_Command.ExecuteReader();
      Next();
    }

    public void ExecSql() {
      PrepareCommand();
      m_Command.ExecuteNonQuery();
    }

    public bool Eof {
      get { return m_Eof; }
    }

    /// <summary>
    /// Moves to the next row; at the end of a result set, on into the next one's rows.
    /// </summary>
    public void Next() {
      m_Eof = !m_Reader.Read();
      while (m_Eof && m_Reader.NextResult())
        m_Eof = !m_Reader.Read();
    }

    public void Close() {
      if (m_Reader != null)
        m_Reader.Dispose();
      m_Reader = null;
      m_Eof = true;
    }

    public QueryField this[int index] {
      get { return new QueryField(m_Reader.GetValue(index)); }
    }

    public QueryField FieldByName(String name) {
      return this[m_Reader.GetOrdinal(name)];
    }

    private readonly IDbCommand m_Command;
    private readonly AbstractIDatabaseImpl m_Database;
    private IDataReader m_Reader;
    private bool m_Eof = true;
  }
}
