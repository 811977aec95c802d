using UnityEngine;
using UnityEngine.UI;
using UniRx;

/// <summary>
/// Переключатель. В чистом виде только выдает сообщения, что его переключили.
/// Для визуала нужно повесить еще какой-то обработчик сообщений о переключении.
/// </summary>
public class ReactiveToggle : MonoBehaviour {

	public ReactiveProperty<bool> selected = new ReactiveProperty<bool>();

	/// <summary>
	/// Assigning the current value again notifies nobody; ReactiveProperty emits only on change.
	/// </summary>
	public void SetSelected(bool on)
	{
		selected.Value = on;
	}

	public void Switch()
	{
		selected.Value = !selected.Value;
	}
}
