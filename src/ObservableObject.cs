/*
 * Base class for objects that tell bound listeners which property changed; subclasses call
 * RaisePropertyChanged with that property's name.
 */
using System.ComponentModel;
using System.Linq.Expressions;

public abstract class ObservableObject : INotifyPropertyChanged
{
    #region notify property changed
    public event PropertyChangedEventHandler PropertyChanged;

    protected void RaisePropertyChanged(string propName)
    {
        var handler = PropertyChanged;
        if (handler != null)
            handler(this, new PropertyChangedEventArgs(propName));
    }
    #endregion
}
