/*
 * A base class for objects that raise PropertyChanged when a property setter stores a new value
 * through ChangeProperty.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace EvneNo
{
    [DataContract(Namespace = "http://www.evneno.com")]
    public class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Sets the field and raises PropertyChanged when the value differs.</summary>
        protected bool ChangeProperty<T>(string name, ref T field, T value)
        {
            // The default comparer decides equality, so storing an equal value leaves the field
            // alone, raises nothing and returns false.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            return true;
        }

        /// <summary>The same, named after the calling property.</summary>
        protected bool ChangeProperty<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string name = null) => ChangeProperty(name, ref field, value);
    }
}
