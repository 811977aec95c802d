// Stand-in for UniRx's Unity bridges (UniRx): UnityEvent/Button as observables, ObservableWWW, AsyncOperation.
using System;
using System.Collections;
using System.Reactive.Disposables;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
	public static class UnityEventExtensions
	{
		public static IObservable<Unit> AsObservable(this UnityEvent unityEvent)
		{
			return Rx.Create<Unit>(observer => {
				UnityAction handler = () => observer.OnNext(Unit.Default);
				unityEvent.AddListener(handler);
				return () => unityEvent.RemoveListener(handler);
			});
		}

		public static IObservable<T> AsObservable<T>(this UnityEvent<T> unityEvent)
		{
			return Rx.Create<T>(observer => {
				UnityAction<T> handler = observer.OnNext;
				unityEvent.AddListener(handler);
				return () => unityEvent.RemoveListener(handler);
			});
		}
	}

	public static class UnityUIComponentExtensions
	{
		public static IObservable<Unit> OnClickAsObservable(this Button button)
		{
			return button.onClick.AsObservable();
		}
	}

	public static class AsyncOperationExtensions
	{
		// Emits the operation once it is done, then completes.
		public static IObservable<T> AsAsyncOperationObservable<T>(this T asyncOperation) where T : AsyncOperation
		{
			return WaitOnFrames.Until(() => asyncOperation, op => op.isDone, op => null);
		}
	}

	public static class ObservableWWW
	{
		// Starts the download on subscription; emits the finished WWW, or an error carrying WWW.error.
		public static IObservable<WWW> GetWWW(string url)
		{
			return WaitOnFrames.Until(() => new WWW(url), www => www.isDone, www => www.error);
		}
	}

	static class WaitOnFrames
	{
		internal static IObservable<T> Until<T>(Func<T> start, Func<T, bool> isDone, Func<T, string> error)
		{
			return Rx.Create<T>(observer => {
				var cancel = new BooleanDisposable();
				Engine.StartCoroutine(Wait(start(), isDone, error, observer, cancel));
				return cancel;
			});
		}

		static IEnumerator Wait<T>(T item, Func<T, bool> isDone, Func<T, string> error, IObserver<T> observer, BooleanDisposable cancel)
		{
			while (!isDone(item)) {
				if (cancel.IsDisposed)
					yield break;
				yield return null;
			}
			if (cancel.IsDisposed)
				yield break;
			var message = error(item);
			if (!string.IsNullOrEmpty(message)) {
				// A failed download ends with a plain Exception holding the WWW error text, while
				// UniRx sends a WWWErrorException.
				observer.OnError(new Exception(message));
				yield break;
			}
			observer.OnNext(item);
			observer.OnCompleted();
		}
	}
}
