using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Threading;

namespace Obrotro.Agent.Tools.PresentationModel.Collections
{
    /// <summary>
    /// Holds named property values for an object that is read and written from several threads.
    /// Set raises PropertyChanged only when the stored value changes. The bag remembers the
    /// dispatcher of the thread that created it, and the bag itself serves its owner as a lock.
    /// </summary>
    public sealed class ConcurrentPropertyBag : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public ConcurrentPropertyBag()
        {
            Dispatcher = Dispatcher.CurrentDispatcher;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the dispatcher of the thread that created the bag.
        /// </summary>
        public Dispatcher Dispatcher { get; private set; }

        /// <summary>
        /// Returns the stored value, or the default of T when nothing was set under the name.
        /// </summary>
        public T Get<T>(string name)
        {
            lock (_values)
            {
                object value;
                return _values.TryGetValue(name, out value) ? (T) value : default(T);
            }
        }

        /// <summary>
        /// Stores the value and returns true if it differs from the stored one (an unset name
        /// holds the default of T); PropertyChanged is raised after the value is stored.
        /// </summary>
        public bool Set<T>(string name, T value)
        {
            lock (_values)
            {
                if (EqualityComparer<T>.Default.Equals(Get<T>(name), value))
                {
                    return false;
                }

                _values[name] = value;
            }

            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }

            return true;
        }
    }
}
