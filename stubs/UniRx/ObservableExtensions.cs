// Stand-in for UniRx.ObservableExtensions (UniRx): Subscribe with an onNext callback, an onError one too, or none.
using System;

namespace UniRx
{
	public static class ObservableExtensions
	{
		// An exception in onNext reaches the code that sent the value; an error with no handler is rethrown.
		public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
		{
			return System.ObservableExtensions.Subscribe(source, onNext);
		}

		public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError)
		{
			return System.ObservableExtensions.Subscribe(source, onNext, onError);
		}

		public static IDisposable Subscribe<T>(this IObservable<T> source)
		{
			return System.ObservableExtensions.Subscribe(source);
		}
	}
}
