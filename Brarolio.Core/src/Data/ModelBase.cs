using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Brarolio.Core.Data
{
    /// <summary>
    /// Base of the bindable models: Set stores a changed value and raises PropertyChanged under the
    /// caller's property name; an equal value is neither stored nor notified.
    /// </summary>
    public abstract class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
