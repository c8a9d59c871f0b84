// Stand-in for MahApps.Metro written for this project: only what WpfSelvaVio (043) uses.
// 043 names these namespaces in using directives but calls nothing from them; a namespace
// exists in an assembly only through a public type, so each holds one empty class.
namespace MahApps.Metro
{
    public static class NamespaceHolder
    {
    }
}

namespace MahApps.Metro.Controls.Dialogs
{
    public static class NamespaceHolder
    {
    }
}
