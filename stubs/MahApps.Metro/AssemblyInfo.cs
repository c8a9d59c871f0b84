// Stand-in for MahApps.Metro written for this project: only what WpfSelvaVio (043) uses.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
