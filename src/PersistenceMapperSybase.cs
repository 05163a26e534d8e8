/*
 * Holds one AseConnection, sets up the Sybase engine settings and three extra attribute mappers
 * when constructed, and hands out SybaseIDatabaseImpl objects. MakeDatabase gives the configured
 * connection to the first caller and marks it busy. While it is busy, each further caller gets a
 * new connection copied from its connection string and NamedParameters. ReturnDatabase disposes
 * these copies, and for the shared connection it closes it and clears the busy flag unless it was
 * disposed. The auto-hookup members attach a designer AseConnection only when none is set yet.
 */
using System;
using System.ComponentModel;
using Eco.Persistence.Connection;
using Eco.Persistence.Configuration;
using Sybase.Data.AseClient;


namespace Eco.Persistence {
  /// <summary>
  /// Persistence mapper that stores objects in a Sybase ASE database.
  /// </summary>
  [ToolboxItem(true)]
  public sealed class PersistenceMapperSybase : PersistenceMapperDb, IAutoHookable {

    #region IAutoHookable Members

    bool IAutoHookable.CanHookup(System.ComponentModel.Component component) {
      return Connection == null && component is AseConnection;
    }

    void IAutoHookable.AutoHookup(System.ComponentModel.Component component) {
      Connection = component as AseConnection;
    }

    bool IAutoHookable.IsHookedUpTo(System.ComponentModel.Component component) {
      return component != null && component.Equals(Connection);
    }

    #endregion

    /// <summary>
    /// Runs after the engine defaults are applied. Byte[] values map to ByteArrayAsImage, and the
    /// two string keys name the TEXT and UNIVARCHAR mappers.
    /// </summary>
    public void InitializeSqlDatabaseConfig() {
      DatabaseEngineInitializer.InitializeDbEngineSettings(DataBaseEngine.Sybase, SqlDatabaseConfig);
      SqlDatabaseConfig.SetPMapper(typeof(Byte[]).FullName, typeof(Persistence.Sybase.Ase.ByteArrayAsImage));
      SqlDatabaseConfig.SetPMapper("StringAsText", typeof(Persistence.Sybase.Ase.StringAsText));
      SqlDatabaseConfig.SetPMapper("StringAsUniVarChar", typeof(Persistence.Sybase.Ase.StringAsUniVarChar));
    }

    public PersistenceMapperSybase() {
      InitializeSqlDatabaseConfig();
    }

    [Browsable(false)]
    override public bool HasConnection { get { return Connection != null; } }

    AseConnection m_Connection = null;
    /// <summary>
    /// Set by the Disposed event and reset whenever Connection is assigned.
    /// </summary>
    bool m_ConnectionDisposed = false;
    /// <summary>
    /// True while the shared connection is handed out. Guarded by the lock in MakeDatabase.
    /// </summary>
    bool m_ConnectionBusy = false;

    [DefaultValue(null)]
    public AseConnection Connection {
      get { return m_Connection; }
      // Unhooking the old connection's Disposed event keeps a replaced connection from marking the
      // new one disposed.
      set {
        EnsureNotActive();
        if (m_Connection != null)
          m_Connection.Disposed -= new EventHandler(ConnectionDisposedEventHandler);
        m_Connection = value;
        if (m_Connection != null)
          m_Connection.Disposed += new EventHandler(ConnectionDisposedEventHandler);
        m_ConnectionDisposed = false;
      }
    }

    void ConnectionDisposedEventHandler(Object sender, EventArgs e) {
      // Ignores Disposed events from a connection that is no longer assigned.
      if (sender == Connection)
        m_ConnectionDisposed = true;
    }

    override protected IDatabase MakeDatabase() {
      if (Connection == null)
        throw new InvalidOperationException(PersistenceStringRes.sConnectionNotSetInPMapper);
      // Locking the connection makes checking and setting the busy flag one step, so two callers
      // cannot both get the shared connection.
      lock (Connection) {
        if (m_ConnectionBusy) {
          AseConnection copiedConnection = new AseConnection();
          copiedConnection.ConnectionString = Connection.ConnectionString;
          copiedConnection.NamedParameters = Connection.NamedParameters;
          return new SybaseIDatabaseImpl(copiedConnection, SqlDatabaseConfig);
        }
        m_ConnectionBusy = true;
        return new SybaseIDatabaseImpl(Connection, SqlDatabaseConfig);
      }
    }

    override protected void ReturnDatabase(IDatabase database) {
      // Comparison is by reference: copies are disposed, while the shared connection is only
      // closed. If it was disposed, the busy flag stays set, so later calls get copies.
      if (database.DbConnection != Connection)
        database.DisposeConnection();
      else if (!m_ConnectionDisposed) {
        Connection.Close();
        m_ConnectionBusy = false;
      }
    }

  }

}
