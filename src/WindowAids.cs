/*
 * Holds the window's shop button so other code can attach its click handling.
 */
using UnityEngine;
using UnityEngine.UI;

public class WindowAids : MonoBehaviour {

	public Button shopButton;
}
