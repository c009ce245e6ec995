/*
 * Base for bindable objects: subclasses call OnPropertyChanged with a property name to raise
 * PropertyChanged for WPF bindings.
 */
using System.ComponentModel;

namespace Console.Controls
{
  public abstract class NotifyPropertyChangedAbs : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
      PropertyChangedEventHandler eventHandler = this.PropertyChanged;
      if (eventHandler != null)
      {
        eventHandler(this, new PropertyChangedEventArgs(propertyName));
      }
    }
  }
}
