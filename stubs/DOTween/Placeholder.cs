// Stand-in for the DG namespace (DOTween): imported as the parent of DG.Tweening, nothing used.
namespace DG
{
	internal static class DGPlaceholder
	{
	}
}
