using System;
using UniRx;
using UnityEngine;

/// <summary>
/// Purchase and delivery state of one static item (PlayerData.items).
/// </summary>
[Serializable]
public class ItemData
{
	public ReactiveProperty<bool> bought = new ReactiveProperty<bool>();
	public ReactiveProperty<bool> delivered = new ReactiveProperty<bool>();
	public DateTime boughtTime;

	/// <summary>
	/// Seconds of delivery left (never below 0), recomputed from boughtTime on every tick of
	/// player.gameTime; emits the current value on subscribe. Null until Init.
	/// </summary>
	[NonSerialized]
	public IObservable<int> remainingTime;
	[NonSerialized]
	float deliveryTime;
	[NonSerialized]
	PlayerData player;

	/// <summary>
	/// Gold to finish the delivery now: the whole delivery for an item not bought yet, the time
	/// left while it is on its way, 0 once delivered or without delivery.
	/// </summary>
	public int currentSpeedUpProp
	{
		get
		{
			if (delivered.Value || deliveryTime <= 0)
				return 0;
			if (!bought.Value)
				return CalculatePrice(Mathf.CeilToInt(deliveryTime));
			return CalculatePrice(SecondsLeft(player.gameTime.Value));
		}
	}

	/// <summary>
	/// One gold per started minute, e.g. 61 s cost 2; nothing when no time is left.
	/// </summary>
	public static int CalculatePrice(int secondsLeft)
	{
		if (secondsLeft <= 0)
			return 0;
		return Mathf.CeilToInt(secondsLeft / 60f);
	}

	public void Init(Operation op, PlayerData player)
	{
		this.player = player;
		deliveryTime = op.deliveryTime;
		remainingTime = player.gameTime.Select(now => SecondsLeft(now));
	}

	public void StartDelivery(Operation op, PlayerData player)
	{
		Init(op, player);
		boughtTime = player.gameTime.Value;
		delivered.Value = false;
	}

	public int SecondsLeft(DateTime now)
	{
		var left = deliveryTime - (now - boughtTime).TotalSeconds;
		return left <= 0 ? 0 : (int)Math.Ceiling(left);
	}
}
