using System;
using System.ComponentModel;
using System.Threading;
using Eco.Persistence.Connection;
using Eco.Persistence.Configuration;

namespace Eco.Persistence {
  /// <summary>
  /// Base of the persistence mappers that hand out databases; the mapper is active while a
  /// database it handed out has not come back.
  /// </summary>
  public abstract class PersistenceMapperDb: Component {
    private readonly SqlDatabaseConfig m_SqlDatabaseConfig = new SqlDatabaseConfig();
    private int m_DatabasesOut = 0;

    public SqlDatabaseConfig SqlDatabaseConfig {
      get { return m_SqlDatabaseConfig; }
    }

    public abstract bool HasConnection { get; }

    protected abstract IDatabase MakeDatabase();

    protected abstract void ReturnDatabase(IDatabase database);

    public IDatabase GetDatabase() {
      IDatabase database = MakeDatabase();
      Interlocked.Increment(ref m_DatabasesOut);
      return database;
    }

    public void ReleaseDatabase(IDatabase database) {
      ReturnDatabase(database);
      Interlocked.Decrement(ref m_DatabasesOut);
    }

    protected void EnsureNotActive() {
      if (m_DatabasesOut > 0)
        throw new InvalidOperationException(PersistenceStringRes.sPMapperActive);
    }
  }
}
