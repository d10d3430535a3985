// Stands for the MvvmCross.Base and MvvmCross.Logging namespaces: a few files of the core import them but use
// none of their types, so each holds only this internal marker to make the imports resolve.
namespace MvvmCross.Base
{
    internal static class NamespaceMarker { }
}

namespace MvvmCross.Logging
{
    internal static class NamespaceMarker { }
}
