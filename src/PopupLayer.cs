/*
 * Turns a UI click call into an event on the click stream.
 */
using UnityEngine;
using UniRx;

public class PopupLayer : MonoBehaviour
{
	public Subject<Unit> click = new Subject<Unit>();

	public void Click()
	{
		click.OnNext(Unit.Default);
	}
}
