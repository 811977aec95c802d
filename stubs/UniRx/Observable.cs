// Stand-in for UniRx.Observable (UniRx): the game's operators and factories over System.Reactive, timed ones on Engine.frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
	public static class Observable
	{
		public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
		{
			return Rx.Where(source, predicate);
		}

		public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector)
		{
			return Rx.Select(source, selector);
		}

		public static IObservable<TR> SelectMany<T, TC, TR>(this IObservable<T> source, Func<T, IObservable<TC>> collectionSelector, Func<T, TC, TR> resultSelector)
		{
			return Rx.SelectMany(source, collectionSelector, resultSelector);
		}

		public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, IObservable<TR> other)
		{
			return Rx.SelectMany(source, other);
		}

		public static IObservable<TRes> CombineLatest<TL, TR, TRes>(this IObservable<TL> left, IObservable<TR> right, Func<TL, TR, TRes> selector)
		{
			return Rx.CombineLatest(left, right, selector);
		}

		public static IObservable<TR> CombineLatest<T1, T2, T3, TR>(this IObservable<T1> source1, IObservable<T2> source2, IObservable<T3> source3, Func<T1, T2, T3, TR> selector)
		{
			return Rx.CombineLatest(source1, source2, source3, selector);
		}

		public static IObservable<TR> CombineLatest<T1, T2, T3, T4, T5, TR>(this IObservable<T1> source1, IObservable<T2> source2, IObservable<T3> source3, IObservable<T4> source4, IObservable<T5> source5, Func<T1, T2, T3, T4, T5, TR> selector)
		{
			return Rx.CombineLatest(source1, source2, source3, source4, source5, selector);
		}

		public static IObservable<IList<T>> CombineLatest<T>(this IEnumerable<IObservable<T>> sources)
		{
			return Rx.CombineLatest(sources);
		}

		public static IObservable<bool> CombineLatestValuesAreAllTrue(this IEnumerable<IObservable<bool>> sources)
		{
			return Rx.Select(Rx.CombineLatest(sources), values => !values.Contains(false));
		}

		// One value, then completion (does not block).
		public static IObservable<T> First<T>(this IObservable<T> source)
		{
			return Rx.FirstAsync(source);
		}

		public static IObservable<T> First<T>(this IObservable<T> source, Func<T, bool> predicate)
		{
			return Rx.FirstAsync(source, predicate);
		}

		public static IObservable<T> Skip<T>(this IObservable<T> source, int count)
		{
			return Rx.Skip(source, count);
		}

		public static IObservable<T> Take<T>(this IObservable<T> source, int count)
		{
			return Rx.Take(source, count);
		}

		public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source)
		{
			return Rx.DistinctUntilChanged(source);
		}

		public static IObservable<IList<T>> Buffer<T>(this IObservable<T> source, int count, int skip)
		{
			return Rx.Buffer(source, count, skip);
		}

		public static IObservable<T> DoOnCompleted<T>(this IObservable<T> source, Action onCompleted)
		{
			return Rx.Do(source, _ => { }, onCompleted);
		}

		// Frame-based: one step per Engine.frame, counted from the frame after the subscription.

		public static IObservable<long> EveryUpdate()
		{
			return Rx.Create<long>(observer => {
				int start = Time.frameCount;
				long count = 0;
				Action tick = () => {
					if (Time.frameCount != start)
						observer.OnNext(count++);
				};
				Engine.frame += tick;
				return () => Engine.frame -= tick;
			});
		}

		public static IObservable<long> TimerFrame(int dueTimeFrameCount)
		{
			return Rx.Take(Rx.Select(Rx.Skip(EveryUpdate(), Math.Max(dueTimeFrameCount - 1, 0)), _ => 0L), 1);
		}

		public static IObservable<T> DelayFrame<T>(this IObservable<T> source, int frameCount)
		{
			return Rx.SelectMany(source, value => Rx.Select(TimerFrame(frameCount), _ => value));
		}

		// Time-based: each subscription gets a virtual clock moved on by Time.deltaTime every frame.

		public static IObservable<long> Timer(TimeSpan dueTime)
		{
			return OnGameClock(clock => Rx.Timer(dueTime, clock));
		}

		public static IObservable<long> Interval(TimeSpan period)
		{
			return OnGameClock(clock => Rx.Interval(period, clock));
		}

		// Emits every window, empty ones included.
		public static IObservable<IList<T>> Buffer<T>(this IObservable<T> source, TimeSpan timeSpan)
		{
			return OnGameClock(clock => Rx.Buffer(source, timeSpan, clock));
		}

		static IObservable<T> OnGameClock<T>(Func<IScheduler, IObservable<T>> create)
		{
			return Rx.Create<T>(observer => {
				var clock = new HistoricalScheduler();
				int start = Time.frameCount;
				var subscription = create(clock).Subscribe(observer);
				Action tick = () => {
					if (Time.frameCount != start)
						clock.AdvanceBy(TimeSpan.FromSeconds(Time.deltaTime));
				};
				Engine.frame += tick;
				return () => {
					Engine.frame -= tick;
					subscription.Dispose();
				};
			});
		}

		// A coroutine (on the engine's hidden host) that ends when the source completes; an error is thrown there.
		public static Coroutine StartAsCoroutine<T>(this IObservable<T> source)
		{
			return Engine.StartCoroutine(WaitForCompletion(source));
		}

		static IEnumerator WaitForCompletion<T>(IObservable<T> source)
		{
			bool done = false;
			Exception error = null;
			using (System.ObservableExtensions.Subscribe(source, _ => { }, e => { error = e; done = true; }, () => done = true)) {
				while (!done)
					yield return null;
			}
			if (error != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(error);
		}
	}
}
