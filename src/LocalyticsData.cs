using System;
using System.Collections.Generic;
using UniRx;

[Serializable]
public class LocalyticsData
{
	public bool installSend;
	public LocalyticsSessionInfo session;
	public ReactiveProperty<int> sessionNum = new ReactiveProperty<int>();
	public ReactiveProperty<int> paymentCount = new ReactiveProperty<int>();
	public ReactiveProperty<double> totalCash = new ReactiveProperty<double>();
	/// <summary>
	/// Events summed until the next flush: type, then level, then category, then name.
	/// </summary>
	public Dictionary<LocaliticsEventType, Dictionary<int, Dictionary<string, Dictionary<string, double>>>> cachedEvents
		= new Dictionary<LocaliticsEventType, Dictionary<int, Dictionary<string, Dictionary<string, double>>>>();
}
