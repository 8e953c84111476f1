/*
 * Base for bindable objects: subclasses call RaisePropertyChanged with one or several names, and
 * each name fires PropertyChanged once, in the order given.
 */
using System.ComponentModel;

namespace De.Lantavo.DorrelorStatus
{
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        protected void RaisePropertyChanged(string propertyName)
        {
            // The ?. skips the call when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        protected void RaisePropertyChanged(params string[] propertyNames)
        {
            foreach (var propertyName in propertyNames)
                RaisePropertyChanged(propertyName);
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
