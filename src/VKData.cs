using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UniRx;

[Serializable]
public class VKData
{
	public ReactiveProperty<bool> firstLogin = new ReactiveProperty<bool>();
	public ReactiveProperty<bool> firstJoinGroup = new ReactiveProperty<bool>();
	public ReactiveProperty<int> invitedFriendsCount = new ReactiveProperty<int>();
	public ReactiveProperty<int> totalFriendsInvitedCount = new ReactiveProperty<int>();
	public List<string> invitedFriends = new List<string>();

	/// <summary>
	/// Not saved: after loading it holds null and the VK wrapper fetches the profile again.
	/// </summary>
	[NonSerialized]
	public ReactiveProperty<VKProfileInfo> vkProfileInfo = new ReactiveProperty<VKProfileInfo>();

	[OnDeserialized]
	void OnDeserialized(StreamingContext context)
	{
		vkProfileInfo = new ReactiveProperty<VKProfileInfo>();
	}
}
