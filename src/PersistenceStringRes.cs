/*
 * Messages for the persistence layer's exceptions. sWrongValueType is filled by String.Format,
 * with {0} the expected type and {1} the given one.
 */
using System;

namespace Eco.Persistence {
  /// <summary>
  /// The messages of the persistence layer.
  /// </summary>
  public static class PersistenceStringRes {
    public const String sConnectionNotSetInPMapper = "The persistence mapper has no connection set.";
    public const String sCannotConvertImageToString = "An image value cannot be given as a string.";
    public const String sPMapperActive = "The persistence mapper is active: a database it handed out has not been released.";
    public const String sWrongValueType = "A value of type {0} was expected, but one of type {1} was given.";
  }
}
