// Stand-in for the namespaces SimpleJson and I2.Loc, which the game imports but takes nothing from.
namespace SimpleJson
{
	internal static class SimpleJsonPlaceholder
	{
	}
}

namespace I2.Loc
{
	internal static class I2LocPlaceholder
	{
	}
}
