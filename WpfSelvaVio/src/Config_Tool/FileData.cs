using System.ComponentModel;

namespace Wpf_SelvaVio.Config_Tool
{
    /// <summary>
    /// A file chosen for one device row (Tag: the row); a change of FilePath raises PropertyChanged.
    /// </summary>
    public class FileData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public object Tag { get; set; }

        private string _FilePath;
        public string FilePath
        {
            get { return _FilePath; }
            set
            {
                _FilePath = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FilePath"));
            }
        }
    }
}
