using System;
using System.ComponentModel;

namespace Eco.Persistence {
  /// <summary>
  /// A component that can hook itself up to other components, such as its connection.
  /// </summary>
  public interface IAutoHookable {
    bool CanHookup(Component component);
    void AutoHookup(Component component);
    bool IsHookedUpTo(Component component);
  }
}
