// Stand-in for the DS SDK's init status (DSSDK.DSInitType); a fresh status is NotInitialized, not Success.
namespace DSSDK
{
	public enum DSInitType
	{
		NotInitialized,
		Success
	}
}
