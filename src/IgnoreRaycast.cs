/*
 * Stops this UI element from catching any raycasts.
 */
using UnityEngine;
using UnityEngine.UI;

public class IgnoreRaycast : MonoBehaviour, ICanvasRaycastFilter {
	
	public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)  {
		return false;
	}
}
