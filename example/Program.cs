/*
 * Stores each command-line name through a PersistenceMapperSybase and reads the rows back. It
 * hooks a connection to the mapper, takes one database, and creates a Person table whose column
 * types come from the three P-mappers. All inserts run in one explicit transaction, and the rows
 * are printed through ColumnToValue. Each query goes back through ReleaseQuery after use, and the
 * database goes back through ReleaseDatabase at the end.
 */
using System;
using System.Text;
using Eco.Persistence;
using Eco.Persistence.Connection;
using Eco.Persistence.Sybase.Ase;
using Sybase.Data.AseClient;

/// <summary>
/// Does the caller's part: hooks a connection to the mapper, stores each name given on the
/// command line through the three P-mappers, reads the rows back and lists the tables.
/// </summary>
static class Program {
  static void Main(String[] names) {
    PersistenceMapperSybase mapper = new PersistenceMapperSybase();
    AseConnection connection = new AseConnection();
    connection.ConnectionString = "Data Source=example;Mode=Memory;Cache=Shared";
    IAutoHookable hookable = mapper;
    // The tests show CanHookup is false for a component that is not an AseConnection, or once a
    // connection is set.
    if (hookable.CanHookup(connection))
      hookable.AutoHookup(connection);

    ByteArrayAsImage image = new ByteArrayAsImage();
    StringAsText text = new StringAsText();
    StringAsUniVarChar uniVarChar = new StringAsUniVarChar();
    IDatabase database = mapper.GetDatabase();
    IQuery query = database.GetQuery();
    query.AssignSqlText(String.Format("create table Person (Name {0}, Note {1}, Photo {2})",
      uniVarChar.ColumnType(50), text.ColumnType(0), image.ColumnType(0)));
    query.ExecSql();
    database.ReleaseQuery(query);

    database.StartTransaction();
    foreach (String name in names) {
      query = database.GetQuery();
      query.AssignSqlText("insert into Person (Name, Note, Photo) values (:name, :note, :photo)");
      uniVarChar.ValueToParameter(name, query.ParamByName("name"));
      text.ValueToParameter("stored by the example", query.ParamByName("note"));
      // The photo is the name's UTF-8 bytes, so "Ann" is printed as 3 bytes.
      image.ValueToParameter(Encoding.UTF8.GetBytes(name), query.ParamByName("photo"));
      query.ExecSql();
      database.ReleaseQuery(query);
    }
    database.Commit();
    // With no names the loop is skipped, but the empty transaction is still started and committed.
    if (names.Length == 0)
      Console.WriteLine("No names given, none stored.");

    query = database.GetQuery();
    query.AssignSqlText("select Name, Note, Photo from Person");
    // Open already stands on the first row, so an empty table leaves Eof true and prints nothing.
    for (query.Open(); !query.Eof; query.Next())
      Console.WriteLine("{0}: {1}, {2} bytes", uniVarChar.ColumnToValue(query.FieldByName("Name").Value),
        text.ColumnToValue(query.FieldByName("Note").Value), ((Byte[])image.ColumnToValue(query.FieldByName("Photo").Value)).Length);
    query.Close();
    database.ReleaseQuery(query);
    // An empty pattern lists every user table, here just Person.
    Console.WriteLine("Tables: " + String.Join(", ", database.AllTableNames("")));
    mapper.ReleaseDatabase(database);
  }
}
