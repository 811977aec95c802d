using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The limited-time discount offer; GameController wires the buttons and fills the texts.
/// </summary>
public class MmmWindow : MonoBehaviour
{
	public Button CloseButton;
	public Button BuyButton;

	public Text time;
	public Text newPrice;
	public Text oldPrice;
	public Text goldCount;
	public Text discount;
}
