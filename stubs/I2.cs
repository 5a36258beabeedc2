// Stand-in for I2 Localization: two scripts import its namespaces; the game localizes through its own
// LocalTextLoader, so nothing in them is used.
namespace I2 { internal static class NamespaceMarker { } }
namespace I2.Loc { internal static class NamespaceMarker { } }
