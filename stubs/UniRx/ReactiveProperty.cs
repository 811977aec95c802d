// Stand-in for UniRx.ReactiveProperty<T> and BoolReactiveProperty (UniRx): a value that notifies its changes.
using System;
using System.Collections.Generic;

namespace UniRx
{
	// Only the value is serialized; observers come back empty (created on the first Subscribe).
	[Serializable]
	public class ReactiveProperty<T> : IObservable<T>, IDisposable
	{
		T value;
		[NonSerialized] System.Reactive.Subjects.Subject<T> changed;
		[NonSerialized] bool disposed;

		public ReactiveProperty()
		{
		}

		public ReactiveProperty(T initialValue)
		{
			value = initialValue;
		}

		public T Value
		{
			get { return value; }
			set
			{
				if (EqualityComparer<T>.Default.Equals(this.value, value))
					return;
				this.value = value;
				if (changed != null && !disposed)
					changed.OnNext(value);
			}
		}

		// Sends the current value at once, then every change.
		public IDisposable Subscribe(IObserver<T> observer)
		{
			if (disposed) {
				observer.OnCompleted();
				return Disposable.Empty;
			}
			if (changed == null)
				changed = new System.Reactive.Subjects.Subject<T>();
			var subscription = changed.Subscribe(observer);
			observer.OnNext(value);
			return subscription;
		}

		// Completes the subscribers; later subscribers complete at once.
		public void Dispose()
		{
			if (disposed)
				return;
			disposed = true;
			if (changed != null)
				changed.OnCompleted();
			changed = null;
		}

		public override string ToString()
		{
			return value == null ? "null" : value.ToString();
		}
	}

	[Serializable]
	public class BoolReactiveProperty : ReactiveProperty<bool>
	{
	}
}
