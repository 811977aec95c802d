// Stand-in for the UniRx.Triggers, UniRx.Operators and UniRx.Diagnostics namespaces (UniRx): imported, nothing used.
namespace UniRx.Triggers
{
	internal static class TriggersPlaceholder
	{
	}
}

namespace UniRx.Operators
{
	internal static class OperatorsPlaceholder
	{
	}
}

namespace UniRx.Diagnostics
{
	internal static class DiagnosticsPlaceholder
	{
	}
}
