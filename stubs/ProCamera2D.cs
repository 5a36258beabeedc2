// Stand-in for ProCamera2D: one script imports its namespace; nothing in it is used.
namespace Com.LuisPedroFonseca.ProCamera2D { internal static class NamespaceMarker { } }
