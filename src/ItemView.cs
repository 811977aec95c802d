/*
 * Drives one list entry for an Operation: AdjustTo fills text, price and passive income from the
 * operation and resets the entry to Locked, and SetLocked, OnBought and OnDelivered then move it
 * one state forward. SetState maps the current state onto button, dim, price, background, timer
 * and speed-up visibility. Button presses are forwarded through the clicked and speedUpClicked
 * subjects, which exist only once Awake has run.
 */
using UnityEngine;
using UnityEngine.UI;

using UniRx;
using I2.Loc;

using System.Collections.Generic;

public class ItemView : ActionViewBase
	{
		public Text salaryText;
		public Button clickButton;

		public Image selectedIcon;
		public Image selectedSoldIcon;

		public GameObject salaryNode;

		public Image bg;

		public Text descriptionText;

		public Text timerDesc;
		public Text timer;

		public Button speedUpNode;
		public Text speedUpText;

		public Sprite normalBg;
		public Sprite boughtBg;

		/// <summary>
		/// Created in Awake, so subscribers must attach after the component has awoken.
		/// </summary>
		public Subject<Unit> clicked;
		public Subject<Unit> speedUpClicked;

		private static Color textBlueColor = new Color (0.192f, 0.314f, 0.455f);
		/// <summary>
		/// Shared by every ItemView; also stores the fallback sprite for ids with no icon, so the
		/// provider is asked only once per id.
		/// </summary>
		private static Dictionary<string, Sprite> cache = new Dictionary<string, Sprite> ();

		void Awake ()
		{
			clickButton.onClick.AddListener (Click);
			clicked = new Subject<Unit> ();

			speedUpNode.onClick.AddListener (this.SpeedUpClick);
			speedUpClicked = new Subject<Unit> ();
		}

		public void Click ()
		{
			clicked.OnNext (Unit.Default);
		}

		public void SpeedUpClick ()
		{
			speedUpClicked.OnNext (Unit.Default);
		}

		/// <summary>
		/// An empty or null id returns the default icon without touching the cache.
		/// </summary>
		public static Sprite FindIcon (string id)
		{
			if (!string.IsNullOrEmpty (id)) {
				Sprite sprite = null;
				if (!cache.TryGetValue (id, out sprite)) {
					sprite = IconsProvider.Instance.Get (id, false);
					if (sprite == null) {
						sprite = ActionView.defaultIcon;
					}
					cache [id] = sprite;
				}
				return sprite;
			} else {
				return ActionView.defaultIcon;
			}
		}

		public override void AdjustTo (Operation op)
		{
			base.AdjustTo (op);

			timer.gameObject.SetActive (false);
			timerDesc.gameObject.SetActive (false);

			if (string.IsNullOrEmpty (op.description)) {
				descriptionText.gameObject.SetActive (false);
			} else {
				descriptionText.gameObject.SetActive (true);
				descriptionText.text = op.Description;
			}				

			// Only records whether the item has a price; SetState decides whether the price node
			// is shown.
			_hasPrice = op.priceSoft > 0 || op.priceHard > 0;

			if (op.incomePassive > 0) {
				salaryNode.SetActive (true);
				string salary = Utils.GetNumberRepresentation (op.incomePassive, 3, 3) + " P / ";
				// An interval of 7 uses the "w" suffix and 31 uses "m"; any other value falls back
				// to "step".
				switch (op.incomePassiveTimeInterval) {
				case 7:
					salary += I18n.Get ("w").Value;
					break;
				case 31:
					salary += I18n.Get ("m").Value;
					break;
				default:
					salary += I18n.Get ("step").Value;
					break;
				}
				salaryText.text = salary;
			} else {
				salaryNode.SetActive (false);
			}

			// Every AdjustTo restarts the entry as Locked, whatever state it was in before.
			currentState = State.Locked;
			SetState ();
		}

		/// <summary>
		/// SetState compares these values with &lt; and &gt;, so reordering them changes which
		/// states show the price and the bought background.
		/// </summary>
		private enum State
		{
			Locked,
			Available,
			Delivering,
			Delivered,
			DeliveredSelectable
		}

		private State currentState;

		private bool _hasPrice;

		private void SetState ()
		{
			clickButton.interactable = currentState == State.Available || currentState == State.Locked || currentState == State.Delivered;
			disableDim.gameObject.SetActive (currentState == State.Locked || currentState == State.Delivering);
			// With a price, it is shown only while Locked or Available.
			priceNode.SetActive (_hasPrice && currentState < State.Delivering);

			bg.sprite = currentState > State.Available ? boughtBg : normalBg;

			timerDesc.gameObject.SetActive (currentState == State.Delivering);
			timer.gameObject.SetActive (currentState == State.Delivering);
			speedUpNode.gameObject.SetActive (currentState == State.Delivering);
		}

		public void SetSelected (bool selected, bool sold)
		{
			selectedIcon.gameObject.SetActive (selected && !sold);
			selectedSoldIcon.gameObject.SetActive (selected && sold);
		}

		public override void SetLocked (bool locked)
		{
			// Each transition advances exactly one step, and only from the expected state, so
			// calls that arrive out of order are ignored.
			if (!locked && currentState == State.Locked) {
				currentState++;
				SetState ();
			}
		}

		public void OnBought (bool bought)
		{
			if (bought && currentState == State.Available) {
				currentState++;
				SetState ();
			}
		}

		public void OnDelivered (bool delivered)
		{
			if (delivered && currentState == State.Delivering) {
				currentState++;
				SetState ();
			}
		}

		public void OnDelivering (int timeLeft, Operation op)
		{
			if (currentState == State.Delivering && timeLeft > 0) {
				string title = I18n.Get ("delivery_time_title").Value;
				if (op.catType == ResourceType.Girls) {
					title = I18n.Get ("moving_time_title").Value;
				}
				timerDesc.gameObject.SetActive (true);
				timer.gameObject.SetActive (true);
				timerDesc.text = title;

				// Splits seconds into minutes and seconds, for example 125 becomes "02:05".
				timer.text = (timeLeft / 60).ToString ("00") + ":" + (timeLeft % 60).ToString ("00");
			}
		}
	}
