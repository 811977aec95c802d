/*
 * Serializable alert flags that views subscribe to, kept per main category and per sub-tab
 * NavInfo.
 */
using System;
using System.Collections.Generic;
using UniRx;

[Serializable]
public class AlertData
{
	public Dictionary<ResourceType, ReactiveProperty<bool>> catData = new Dictionary<ResourceType, ReactiveProperty<bool>>();
	public Dictionary<NavInfo, ReactiveProperty<bool>> subData = new Dictionary<NavInfo, ReactiveProperty<bool>>();
}
