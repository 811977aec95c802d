using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Popup with the first market category; MarketController fills content.
/// </summary>
public class MarketWindow : MonoBehaviour
{
	public RectTransform content;
	public ScrollRect rect;
}
