// Stand-in for Xceed.Wpf.Toolkit, written for this project: maps the toolkit's XAML namespace to the
// stand-in's CLR namespace.
using System.Windows.Markup;

[assembly: XmlnsPrefix("http://schemas.xceed.com/wpf/xaml/toolkit", "xctk")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
