/*
 * xUnit tests of PersistenceMapperSybase and its three P-mappers, driven through IDatabase and
 * IQuery. Most tests use a mapper from NewMapper with a fresh in-memory connection. They cover
 * config registration, hookup to the first connection only, handing out the shared connection to
 * one database at a time, table listing, explicit and implicit transactions, and how parameters
 * and columns map values and nulls.
 */
using System;
using System.ComponentModel;
using System.Data;
using Eco.Persistence;
using Eco.Persistence.Connection;
using Eco.Persistence.Configuration;
using Eco.Persistence.Default;
using Eco.Persistence.Sybase.Ase;
using Sybase.Data.AseClient;
using Xunit;

public class PersistenceMapperSybaseTests {
  static PersistenceMapperSybase NewMapper() {
    PersistenceMapperSybase mapper = new PersistenceMapperSybase();
    // NamedParameters is set so test 580 can check that it carries over to the copied connection.
    mapper.Connection = new AseConnection { ConnectionString = "Data Source=:memory:", NamedParameters = true };
    return mapper;
  }

  /// <summary>
  /// Binds the optional name to :name as UniVarChar, and releases the query so any implicit
  /// transaction commits.
  /// </summary>
  static void Exec(IDatabase database, String sql, String name = null) {
    IQuery query = database.GetQuery();
    query.AssignSqlText(sql);
    if (name != null)
      new StringAsUniVarChar().ValueToParameter(name, query.ParamByName("name"));
    query.ExecSql();
    database.ReleaseQuery(query);
  }

  [Fact]
  public void ConfigIsSetForSybaseWithThePMappers() {
    SqlDatabaseConfig config = new PersistenceMapperSybase().SqlDatabaseConfig;
    Assert.Equal(DataBaseEngine.Sybase, config.DataBaseEngine);
    // Byte arrays are registered under the type's full name, and the string mappers under their
    // own names.
    Assert.Equal(typeof(ByteArrayAsImage), config.GetPMapper("System.Byte[]"));
    Assert.Equal(typeof(StringAsText), config.GetPMapper("StringAsText"));
    Assert.Equal(typeof(StringAsUniVarChar), config.GetPMapper("StringAsUniVarChar"));
  }

  [Fact]
  public void AutoHookupTakesTheFirstConnectionOnly() {
    PersistenceMapperSybase mapper = new PersistenceMapperSybase();
    IAutoHookable hookable = mapper;
    AseConnection first = new AseConnection(), second = new AseConnection();
    Assert.False(hookable.CanHookup(new Component()));
    Assert.True(hookable.CanHookup(first));
    hookable.AutoHookup(first);
    Assert.Same(first, mapper.Connection);
    Assert.False(hookable.CanHookup(second));
    Assert.True(hookable.IsHookedUpTo(first));
    Assert.False(hookable.IsHookedUpTo(second));
  }

  [Fact]
  public void TheSharedConnectionIsHandedOutOneAtATime() {
    // A mapper with no connection refuses to hand out a database.
    Assert.Throws<InvalidOperationException>(() => new PersistenceMapperSybase().GetDatabase());
    PersistenceMapperSybase mapper = NewMapper();
    AseConnection shared = mapper.Connection;
    // The first database gets the shared connection, and the second gets a copy with the same
    // connection string.
    IDatabase first = mapper.GetDatabase(), second = mapper.GetDatabase();
    Assert.Same(shared, first.DbConnection);
    AseConnection copy = (AseConnection)second.DbConnection;
    Assert.NotSame(shared, copy);
    Assert.Equal(shared.ConnectionString, copy.ConnectionString);
    Assert.True(copy.NamedParameters);
    // While databases are out, the Connection setter throws.
    Assert.Throws<InvalidOperationException>(() => mapper.Connection = new AseConnection());
    bool copyDisposed = false;
    copy.Disposed += delegate { copyDisposed = true; };
    // Releasing the database that holds the copy disposes the copy.
    mapper.ReleaseDatabase(second);
    Assert.True(copyDisposed);
    Exec(first, "create table Person (Name TEXT)");
    mapper.ReleaseDatabase(first);
    // Releasing the shared connection's database closes the connection rather than disposing it,
    // so the next GetDatabase reuses it.
    Assert.Equal(ConnectionState.Closed, shared.State);
    Assert.Same(shared, mapper.GetDatabase().DbConnection);
  }

  [Fact]
  public void AllTableNamesListsUserTablesMatchingThePatternInAnyCase() {
    IDatabase database = NewMapper().GetDatabase();
    Exec(database, "create table Person (Name TEXT)");
    Exec(database, "create table Place (Name TEXT)");
    Exec(database, "create view Everyone as select Name from Person");
    // The view Everyone is left out, and "PERSON" matches Person regardless of case but not Place.
    Assert.Equal(new[] { "Person", "Place" }, database.AllTableNames(""));
    Assert.Equal(new[] { "Person" }, database.AllTableNames("PERSON"));
  }

  [Fact]
  public void CommandsStoreAndReadValuesInTransactions() {
    IDatabase database = NewMapper().GetDatabase();
    Exec(database, "create table Person (Name UNIVARCHAR(50), Photo IMAGE)");
    ByteArrayAsImage image = new ByteArrayAsImage();
    database.StartTransaction();
    IQuery query = database.GetQuery();
    query.AssignSqlText("insert into Person (Name, Photo) values (:name, :photo)");
    new StringAsUniVarChar().ValueToParameter("Ann", query.ParamByName("name"));
    image.ValueToParameter(new Byte[] { 1, 2 }, query.ParamByName("photo"));
    query.ExecSql();
    database.ReleaseQuery(query);
    database.Commit();
    database.StartTransaction();
    Exec(database, "insert into Person (Name) values (:name)", "Bob");
    database.RollBack();

    query = database.GetQuery();
    // This returns two result sets, and Next crosses from the end of the first into the second.
    query.AssignSqlText("select Name, Photo from Person; select count(*) from Person");
    query.Open();
    // The read runs in the implicit transaction, so no other can start before it is released.
    Assert.Throws<InvalidOperationException>(() => database.StartTransaction());
    Assert.Equal("Ann", new StringAsUniVarChar().ColumnToValue(query.FieldByName("Name").Value));
    Assert.Equal(new Byte[] { 1, 2 }, image.ColumnToValue(query.FieldByName("Photo").Value));
    query.Next();
    // count(*) comes back as a 64-bit integer, hence 1L.
    Assert.Equal(1L, query[0].Value);
    query.Next();
    Assert.True(query.Eof);
    query.Close();
    database.ReleaseQuery(query);
    // ReleaseQuery committed the implicit transaction, so a new one can start.
    database.StartTransaction();
  }

  /// <summary>
  /// Null goes in as DBNull, with the mapper's AseDbType set, and DBNull reads back as null. An int
  /// is refused in both directions.
  /// </summary>
  static void AssertMapsNullAndRefusesOtherTypes(ISingleColumnAttributemapping mapper, AseDbType dbType) {
    AseParameter parameter = new AseParameter();
    mapper.ValueToParameter(null, parameter);
    Assert.Equal(DBNull.Value, parameter.Value);
    Assert.Equal(dbType, parameter.AseDbType);
    Assert.Null(mapper.ColumnToValue(DBNull.Value));
    Assert.Throws<ArgumentException>(() => mapper.ValueToParameter(1, parameter));
    Assert.Throws<ArgumentException>(() => mapper.ColumnToValue(1));
  }

  [Fact]
  public void PMappersMapColumnTypesAndNulls() {
    StringAsUniVarChar uniVarChar = new StringAsUniVarChar();
    Assert.Equal("IMAGE", new ByteArrayAsImage().ColumnType(50));
    Assert.Equal("TEXT", new StringAsText().ColumnType(50));
    Assert.Equal("UNIVARCHAR(50)", uniVarChar.ColumnType(50));
    // A length of 0 falls back to 1024.
    Assert.Equal("UNIVARCHAR(1024)", uniVarChar.ColumnType(0));
    AssertMapsNullAndRefusesOtherTypes(new ByteArrayAsImage(), AseDbType.Image);
    AssertMapsNullAndRefusesOtherTypes(new StringAsText(), AseDbType.Text);
    AssertMapsNullAndRefusesOtherTypes(uniVarChar, AseDbType.UniVarChar);
    // An image value cannot be given as a string.
    Assert.Throws<InvalidOperationException>(() => new ByteArrayAsImage().StringToParameter("x", new AseParameter()));
  }
}
