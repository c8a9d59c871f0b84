// Stand-in for SharpVectors (assembly SharpVectors.Converters.Wpf), written for this project: maps
// the svgc XAML namespace to the stand-in's CLR namespace.
using System.Windows.Markup;

[assembly: XmlnsPrefix("http://sharpvectors.codeplex.com/svgc/", "svgc")]
[assembly: XmlnsDefinition("http://sharpvectors.codeplex.com/svgc/", "SharpVectors.Converters")]
