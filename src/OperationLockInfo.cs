using System;
using UniRx;

public class OperationLockInfo
{
	public IObservable<bool> unlocked;
	public IDisposable unlockedConnection;
	public bool notified;
	public bool firstChecked;
	// Both start true: operations without a price or item requirement never set them.
	public ReactiveProperty<bool> enoughMoneyForPurchase = new ReactiveProperty<bool>(true);
	public ReactiveProperty<bool> reqsFulfilled = new ReactiveProperty<bool>(true);
	public IDisposable purchaseNotificationConnection;

	/// <summary>
	/// Fallback for operations that have no entry: unlocked, affordable, requirements met.
	/// </summary>
	public static OperationLockInfo Def()
	{
		return new OperationLockInfo { unlocked = new ReactiveProperty<bool>(true) };
	}
}
