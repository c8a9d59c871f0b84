using System.Windows.Media;
using ReactiveUI;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// One tab of the show: its name and the colour of its header.
    /// </summary>
    public class Scene : ReactiveObject
    {
        private string _name;
        private Color _color;

        public string Name
        {
            get => _name;
            set => this.RaiseAndSetIfChanged(ref _name, value);
        }

        public Color Color
        {
            get => _color;
            set => this.RaiseAndSetIfChanged(ref _color, value);
        }
    }
}
