// Namespaces of the maker's framework that the settings library imports without using anything from
// them; they only have to exist.
namespace Elysium
{
    internal static class NamespaceMarker { }
}

namespace Elysium.ApplicationUtility
{
    internal static class NamespaceMarker { }
}

namespace Elysium.ApplicationUtility.IO
{
    internal static class NamespaceMarker { }
}
