using UnityEngine;

/// <summary>
/// The category a tab toggle stands for.
/// </summary>
public class NavigationTag : MonoBehaviour
{
	public ResourceType navTag;
}
