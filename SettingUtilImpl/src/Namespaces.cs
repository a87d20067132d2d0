// Namespaces that files of this library import without using anything from them; they only have
// to exist.
namespace SettingUtilImpl.Constant
{
    internal static class NamespaceMarker { }
}

namespace SettingUtilImpl.Model.ExtensionMethod
{
    internal static class NamespaceMarker { }
}
