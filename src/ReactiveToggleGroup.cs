/*
 * Keeps a list of toggles so that only one is on. When any toggle turns on, it is stored in
 * currentSelected and its list position in indexSelected. The currentSelected subscription then
 * sets every other toggle off.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UniRx;

/// <summary>
/// Список переключателей. Только один может быть вкл. другие автоматически перекючаются
/// </summary>
public class ReactiveToggleGroup : MonoBehaviour {

	public List<ReactiveToggle> buttons;

	public bool allowDeselect;
 
	public ReactiveProperty<ReactiveToggle> currentSelected = new ReactiveProperty<ReactiveToggle>();	
	public ReactiveProperty<int> indexSelected = new ReactiveProperty<int>(0);

	// Use this for initialization
	void Start () {
		for (int i = 0; i < buttons.Count; i++) {
			var toggle = buttons[i];

			// A copy is made on each pass so that each closure keeps its own index instead of the
			// shared loop variable.
			int index = i;
			toggle.selected.Subscribe(s => {
					if (s) {
					currentSelected.Value = toggle;
					indexSelected.Value = index;
				} 
			});
		}

		currentSelected.Subscribe(selectedToggle => {
			foreach (var toggle in buttons)
			{
				var sel = ReferenceEquals(toggle, selectedToggle);
			 	toggle.selected.Value = sel;
				// If deselecting is not allowed, the chosen toggle is made non-interactive so it
				// can't be clicked off. This needs a Toggle component on each button.
				if (!allowDeselect){			
					toggle.GetComponent<Toggle>().interactable = !sel;
				}
			}
		});
	}
}
