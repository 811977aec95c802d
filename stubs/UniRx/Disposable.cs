// Stand-in for UniRx.Disposable (UniRx): the do-nothing subscription.
using System;

namespace UniRx
{
	public static class Disposable
	{
		public static readonly IDisposable Empty = System.Reactive.Disposables.Disposable.Empty;
	}
}
