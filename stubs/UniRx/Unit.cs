// Stand-in for UniRx.Unit (UniRx): the value-less notification.
namespace UniRx
{
	public struct Unit
	{
		public static readonly Unit Default = new Unit();
	}
}
