using UnityEngine;
using UnityEngine.UI;
using UniRx;

/// <summary>
/// Has no state or behaviour; both Unity callbacks are empty.
/// </summary>
public class ReactiveButton : MonoBehaviour {
	

	// Use this for initialization
	void Start () {	
	}
	
	// Update is called once per frame
	void Update () {		
	}
}
