// Stand-in for uPalette's TinyRx observable property (uPalette package): a value that tells its subscribers when it changes.
using System;
using System.Collections.Generic;

namespace uPalette.Runtime.Foundation.TinyRx.ObservableProperty
{
    public interface IReadOnlyObservableProperty<T>
    {
        T Value { get; }
        IDisposable Subscribe(Action<T> onNext);
    }

    internal sealed class ObservableProperty<T> : IReadOnlyObservableProperty<T>
    {
        private readonly List<Action<T>> _observers = new List<Action<T>>();
        private T _value;

        public ObservableProperty(T value) => _value = value;

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                foreach (var observer in _observers.ToArray()) observer(value);
            }
        }

        public IDisposable Subscribe(Action<T> onNext)
        {
            _observers.Add(onNext);
            return new Subscription(() => _observers.Remove(onNext));
        }

        private sealed class Subscription : IDisposable
        {
            private Action _dispose;
            public Subscription(Action dispose) => _dispose = dispose;
            public void Dispose() { _dispose?.Invoke(); _dispose = null; }
        }
    }
}
