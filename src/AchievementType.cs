/// <summary>
/// Kinds of condition an achievement can be tied to.
/// </summary>
public enum AchievementType
{
	Level,
	MoneyGain,
	HealthRestore,
	JoyRestore,
	KnowledgeRestore,
	AllInCategory,
	EachCategoryItem
}
