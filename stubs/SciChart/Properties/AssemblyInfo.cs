// Stand-in for SciChart (assembly Abt.Controls.SciChart.Wpf), written for this project: maps the
// XAML namespace used by WpfSelvaVio to the stand-in's CLR namespaces.
using System.Windows.Markup;

[assembly: XmlnsPrefix("http://schemas.abtsoftware.co.uk/scichart", "s")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart.ChartModifiers")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart.Visuals")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart.Visuals.Annotations")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart.Visuals.Axes")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart.Visuals.RenderableSeries")]
