using System;
using System.Collections.Generic;

namespace Eco.Persistence.Configuration {
  public enum DataBaseEngine { Sybase }

  public static class DatabaseEngineInitializer {
    public static void InitializeDbEngineSettings(DataBaseEngine engine, SqlDatabaseConfig config) {
      config.DataBaseEngine = engine;
    }
  }

  /// <summary>
  /// The settings of a SQL database: its engine and the P-mapper types registered by name.
  /// </summary>
  public sealed class SqlDatabaseConfig {
    private readonly Dictionary<String, Type> m_PMappers = new Dictionary<String, Type>();

    /// <summary>
    /// Null until an engine is initialized.
    /// </summary>
    public DataBaseEngine? DataBaseEngine { get; set; }

    /// <summary>
    /// Registers a P-mapper type under a type's full name or a mapper name, replacing an earlier one.
    /// </summary>
    public void SetPMapper(String name, Type mapperType) {
      m_PMappers[name] = mapperType;
    }

    /// <summary>
    /// The P-mapper type registered under the name, or null.
    /// </summary>
    public Type GetPMapper(String name) {
      Type mapperType;
      m_PMappers.TryGetValue(name, out mapperType);
      return mapperType;
    }
  }
}
