/// <summary>
/// Sources of gold, sent as GoldGainInfo.type on PlayerData.goldGain.
/// </summary>
public enum GoldGain
{
	InApp,
	Offerwall,
	VideoAds,
	Free,
	InviteFriend,
	VKJoinGroup,
	VKLogin,
	Ds
}
