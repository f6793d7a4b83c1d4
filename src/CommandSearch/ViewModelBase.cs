using System.ComponentModel;

namespace Valrizo.T4I.Labs.CommandSearch
{
    /// <summary>
    /// Raises PropertyChanged for the bindings of the search views.
    /// </summary>
    internal abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
