/*
 * Holds the window's close and rate buttons for other code to wire up.
 */
using UnityEngine;
using UnityEngine.UI;

public class WindowRateUs : MonoBehaviour {
    
    public Button CloseButton;
    public Button RateUsButton;
}
