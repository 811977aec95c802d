using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Icon shown while the discount offer runs; Text holds the countdown.
/// </summary>
public class MmmIcon : MonoBehaviour
{
	public Button button;
	public Text Text;
}
