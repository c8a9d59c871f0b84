// Stand-in for MahApps.Metro.IconPacks written for this project: only what WpfSelvaVio (043) uses.
// The icon keeps its Kind and its place in the layout but draws no glyph.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/iconpacks", "MahApps.Metro.IconPacks")]

namespace MahApps.Metro.IconPacks
{
    public enum PackIconZondiconsKind
    {
        LockClosed
    }

    public class PackIconZondicons : Control
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconZondiconsKind), typeof(PackIconZondicons), new PropertyMetadata(PackIconZondiconsKind.LockClosed));

        public PackIconZondiconsKind Kind
        {
            get => (PackIconZondiconsKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }
    }
}
