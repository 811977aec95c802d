using System;
using UniRx;

/// <summary>
/// The ruble balance (PlayerData.money).
/// </summary>
[Serializable]
public class MoneyProperty : ReactiveProperty<long>
{
	/// <summary>
	/// Each rise of the balance (new - old) from the moment of subscription. Decreases are left
	/// out, so the earned total built from it never goes down with spending.
	/// </summary>
	public IObservable<long> diff
	{
		get
		{
			return this.Buffer(2, 1).Where(v => v.Count == 2).Select(v => v[1] - v[0]).Where(d => d > 0);
		}
	}
}
