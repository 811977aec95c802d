/*
 * Shows a number in its Text, formatted by Utils.GetNumberRepresentation.
 */
using UnityEngine;
using UnityEngine.UI;

public class Counter : MonoBehaviour
{
	public Text text;

	public long number {
		set { text.text = Utils.GetNumberRepresentation(value); }
	}
}
