// Stand-in for SharpVectors (SharpVectors.Converters), written for this project: a plain Viewbox
// that holds the Uri of its SVG source; the SVG is not drawn.
using System;
using System.Windows;
using System.Windows.Controls;

namespace SharpVectors.Converters
{
    public class SvgViewbox : Viewbox
    {
        public static readonly DependencyProperty UriSourceProperty = DependencyProperty.Register(
            nameof(UriSource), typeof(Uri), typeof(SvgViewbox), new PropertyMetadata(null));

        public Uri UriSource
        {
            get { return (Uri)GetValue(UriSourceProperty); }
            set { SetValue(UriSourceProperty, value); }
        }
    }
}
