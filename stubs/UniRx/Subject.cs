// Stand-in for UniRx.Subject<T> and UniRx.BehaviorSubject<T> (UniRx), over System.Reactive's subjects.
using System;

namespace UniRx
{
	public class Subject<T> : IObservable<T>
	{
		readonly System.Reactive.Subjects.Subject<T> inner = new System.Reactive.Subjects.Subject<T>();

		public void OnNext(T value)
		{
			inner.OnNext(value);
		}

		public IDisposable Subscribe(IObserver<T> observer)
		{
			return inner.Subscribe(observer);
		}
	}

	// Replays the latest value to each new subscriber.
	public class BehaviorSubject<T> : IObservable<T>
	{
		readonly System.Reactive.Subjects.BehaviorSubject<T> inner;

		public BehaviorSubject(T defaultValue)
		{
			inner = new System.Reactive.Subjects.BehaviorSubject<T>(defaultValue);
		}

		public void OnNext(T value)
		{
			inner.OnNext(value);
		}

		public IDisposable Subscribe(IObserver<T> observer)
		{
			return inner.Subscribe(observer);
		}
	}
}
