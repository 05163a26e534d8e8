// Stand-in for the Sybase ASE client (Sybase.Data.AseClient), which can't be had here: the members
// this library calls, handing the real work to SQLite through Microsoft.Data.Sqlite.
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Sybase.Data.AseClient {
  public enum AseDbType { Image, Text, UniVarChar }

  /// <summary>
  /// A connection to a SQLite database that also offers ASE's catalog view sysobjects.
  /// </summary>
  public class AseConnection: SqliteConnection {
    public bool NamedParameters { get; set; }

    override public void Open() {
      base.Open();
      using (SqliteCommand command = CreateCommand()) {
        command.CommandText = "CREATE TEMP VIEW IF NOT EXISTS sysobjects AS SELECT name, CASE type WHEN 'table' THEN 'U' ELSE 'V' END AS type FROM main.sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite!_%' ESCAPE '!'";
        command.ExecuteNonQuery();
      }
    }

    override protected DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) {
      return new AseTransaction(this, BeginTransaction(isolationLevel));
    }
  }

  /// <summary>
  /// Wraps the SQLite transaction, whose class can't be derived from.
  /// </summary>
  public sealed class AseTransaction: DbTransaction {
    internal AseTransaction(AseConnection connection, SqliteTransaction transaction) {
      m_Connection = connection;
      Transaction = transaction;
    }

    internal readonly SqliteTransaction Transaction;
    private readonly AseConnection m_Connection;

    override protected DbConnection DbConnection { get { return m_Connection; } }
    override public IsolationLevel IsolationLevel { get { return Transaction.IsolationLevel; } }
    override public void Commit() { Transaction.Commit(); }
    override public void Rollback() { Transaction.Rollback(); }
  }

  public class AseCommand: SqliteCommand {
    public bool NamedParameters { get; set; }

    new public AseTransaction Transaction {
      get { return m_Transaction; }
      set {
        m_Transaction = value;
        base.Transaction = value == null ? null : value.Transaction;
      }
    }

    private AseTransaction m_Transaction;
  }

  public class AseParameter: SqliteParameter {
    /// <summary>
    /// Image is stored as a SQLite blob, Text and UniVarChar as SQLite text.
    /// </summary>
    public AseDbType AseDbType {
      get { return m_AseDbType; }
      set {
        m_AseDbType = value;
        SqliteType = value == AseDbType.Image ? SqliteType.Blob : SqliteType.Text;
      }
    }

    private AseDbType m_AseDbType;
  }
}
