/*
 * Fills a level-up popup with the new level and the operations that have just become available,
 * and plays particles and a sound each time the popup reports it was shown.
 */
using UnityEngine;
using UniRx;

using System;
using System.Collections.Generic;

public class LevelUpWindow : MonoBehaviour
	{
		public UnityEngine.UI.Text levelText;
		public ShortActionListView availbleList;
		public ParticleNode particles;

		void Awake ()
		{
			GetComponent<PopupWindow> ().shownEvent.Subscribe (_ => {
				particles.Play ();
				GetComponent<AudioSource> ().Play ();
			});
		}

		public void Setup (int level, List<Operation> availableNow)
		{
			levelText.text = level.ToString ();
			// Lists the actions first, then resizes the layout to fit them.
			availbleList.ShowActions (availableNow);
			availbleList.AdjustLayoutSizeToContent (100);
		}
	}
