/*
 * Runs the skin menu. Each tab rebuilds a horizontal strip of SkinButton tiles from
 * ChallengeManager's list for its reward type. While the menu is open, Update makes the tile
 * nearest the screen centre the selection, which sets the description, use and buy buttons and
 * clears that tile's notification. Separately, a queue of just-completed unlockables is shown one
 * popup at a time. Closing a popup drops the head of the queue and either shows the next one or
 * hides the popup. Notification dots are recomputed after each step that can clear one.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using System;
using System.Collections.Generic;
using DG.Tweening;

public class SkinMenuController : MonoBehaviour {

	public Text descriptionText;
	public GameObject useButton;
	public GameObject popup;
	public GameObject buyButton;
	public Text buyButtonText;
	private List<Unlockable> currentUnlockables = new List<Unlockable> ();
	/// <summary>
	/// Update scans this list to find the tile nearest the centre.
	/// </summary>
	private List<SkinButton> skinButtons = new List<SkinButton> ();
	public Button ballButton;
	public Button roadButton;
	public Button gateButton;
	public GameObject skinButtonPrefab;
	public CanvasGroup menuGroup;
	public RectTransform scrollContent;
	/// <summary>
	/// Stays null until Update first finds a tile after Show.
	/// </summary>
	private SkinButton selectedSkinButton;
	public Button popupUseButton;
	public Button popupOkButton;
	/// <summary>
	/// Defaults to BALL, the first enum value, so the menu opens on balls until a tab is chosen.
	/// </summary>
	SkinType currentSkinType;
	public Image popupImg;
	public Text popupTitleText;
	public Text popupChallengeText;
	/// <summary>
	/// Used as a queue: index 0 is the unlock whose popup is currently shown.
	/// </summary>
	private List<Unlockable> justCompletedUnlockables = new List<Unlockable> ();
	public Image skinButtonImg;
	public GameObject skinButtonNotification;
	public GameObject ballNotif;
	public GameObject roadNotif;
	public GameObject gateNotif;
	public Text coinText;

	void Start () {
		menuGroup.gameObject.SetActive (false);
		// The skin button's radial fill shows overall completion; Image.fillAmount is clamped to
		// 0–1.
		skinButtonImg.fillAmount = ChallengeManager.GetCompletePercentAll ();

		justCompletedUnlockables = ChallengeManager.GetListOfShouldPopups ();
		if (justCompletedUnlockables.Count > 0) {
			ShowPopup ();
		}
		RefreshSkinButtonNotif ();

		if (ABTestManager.TestingCurrency) {
			coinText.gameObject.SetActive (true);
			coinText.text = GameManager.Currency.ToString ();
		} else {
			coinText.gameObject.SetActive (false);
		}
	}

	private enum SkinType
	{
		BALL,
		GATE,
		ROAD
	}

	public void Show() {
		menuGroup.gameObject.SetActive (true);
		menuGroup.alpha = 0;
		menuGroup.DOFade (1, 0.25f);
		// The 1f forces float division; with integers, width/height would truncate to 0. On a
		// 1080×1920 screen this is (int)(0.5625*0.5625*440) = 139 px.
		scrollContent.gameObject.GetComponent<HorizontalLayoutGroup> ().padding.left = (int)(1f * Screen.width / Screen.height * 0.5625f * 440);
		scrollContent.gameObject.GetComponent<HorizontalLayoutGroup> ().padding.right = (int)(1f * Screen.width / Screen.height * 0.5625f * 440);
		Refresh ();
		RefreshSkinButtonNotif ();
	}

	/// <summary>
	/// Also chained from HidePopup to show the next queued item. The buttons are re-enabled because
	/// HidePopup and PopupUse disable them.
	/// </summary>
	public void ShowPopup() {
		popup.SetActive (true);
		popupUseButton.interactable = true;
		popupOkButton.interactable = true;
		popup.GetComponent<CanvasGroup> ().alpha = 0;
		popup.GetComponent<CanvasGroup> ().DOFade (1, 0.2f);
		// With an empty queue the popup still fades in, showing whatever content it had last.
		if (justCompletedUnlockables.Count > 0) {
			Unlockable unlock = justCompletedUnlockables [0];
			popupTitleText.font = LocalizationManager.instance.GetCurrentFont ();
			if (unlock.rewardType == Unlockable.Reward.Road) {
				popupTitleText.text = LocalizationManager.instance.GetLocalizedValue("new_road_unlocked");
			} else if (unlock.rewardType == Unlockable.Reward.Glass) {
				popupTitleText.text = LocalizationManager.instance.GetLocalizedValue("new_gate_unlocked");
			} else {
				popupTitleText.text = LocalizationManager.instance.GetLocalizedValue("new_ball_unlocked");
			}


			popupImg.sprite = unlock.unlockImage;
			popupChallengeText.text = unlock.description;

			// Recorded as seen as soon as it is shown, before any button is pressed.
			ChallengeManager.SetUnlockPopupSeen (unlock.ID, true);

			string eventName = "ChallengeComplete";
			var eventData = new Dictionary<string, System.Object>();
			eventData.Add ("id", unlock.ID);
			eventData.Add ("num_sessions", DataManager.GetSessions());
			eventData.Add ("num_games", DataManager.GetGamesPlayed());
			eventData.Add ("days_since_install", GetDaysSinceInstall());
			Analytics.CustomEvent (eventName, eventData);
		}
	}

	/// <summary>
	/// FirstLogin is read as a DateTime.ToBinary value. A null value, or one that fails to parse or
	/// convert, gives 0. A login 36 hours ago gives 1.5.
	/// </summary>
	private float GetDaysSinceInstall() {
		if (ChallengeManager.FirstLogin != null) {
			DateTime installDate = DateTime.Now;
			try {
				installDate = DateTime.FromBinary (Int64.Parse (ChallengeManager.FirstLogin));
			} catch {
				return 0;
			}

			TimeSpan timeSinceInstall = DateTime.Now.Subtract (installDate);
			return (float) timeSinceInstall.TotalDays;
		}

		return 0;
	}

	public void HidePopup() {
		// Both buttons are disabled during the fade so a second tap cannot remove another queue
		// entry.
		popupUseButton.interactable = false;
		popupOkButton.interactable = false;

		if (justCompletedUnlockables.Count > 0) {
			justCompletedUnlockables.RemoveAt (0);
		}
		RefreshSkinButtonNotif ();

		// The next popup, or deactivation, waits until the fade-out finishes.
		Sequence uiSequence = DOTween.Sequence();
		uiSequence.Append (popup.GetComponent<CanvasGroup> ().DOFade (0, 0.2f));
		if (justCompletedUnlockables.Count > 0) {
			uiSequence.AppendCallback(() => { ShowPopup (); });
		} else {
			uiSequence.AppendCallback(() => { popup.SetActive (false); });
		}
	}

	/// <summary>
	/// Marks the unlock seen, equips it in its slot and applies it in the scene, then closes
	/// through HidePopup, which dequeues it.
	/// </summary>
	public void PopupUse() {
		popupUseButton.interactable = false;
		popupOkButton.interactable = false;

		if (justCompletedUnlockables.Count > 0) {
			var unlockable = justCompletedUnlockables [0];
			ChallengeManager.SetUnlockNotifySeen (unlockable.ID, true);
			if (unlockable.rewardType == Unlockable.Reward.Road) {
				ChallengeManager.SetCurrentRoad (unlockable.ID);
			} else if (unlockable.rewardType == Unlockable.Reward.Glass) {
				ChallengeManager.SetCurrentGlass (unlockable.ID);
			} else if (unlockable.rewardType == Unlockable.Reward.Ball) {
				ChallengeManager.SetCurrentBall (unlockable.ID);
			}

			GameManager.instance.UpdateSkins ();
		}
		HidePopup();
	}

	/// <summary>
	/// Appends only; Refresh clears the list before calling this.
	/// </summary>
	private void SetCurrentUnlocks(List<Unlockable> unlockables) {
		print(unlockables.Count);
		foreach (var item in unlockables) {
			currentUnlockables.Add (item);
		}
	}

	public void Refresh() {
		// All tab highlights are cleared, then the active tab's is set to white.
		ballButton.image.color = Color.clear;
		roadButton.image.color = Color.clear;
		gateButton.image.color = Color.clear;
		// Destroy takes effect at the end of the frame, but the list is emptied now so Update
		// never targets old tiles.
		foreach (var item in skinButtons) {
			Destroy (item.gameObject);
		}
		skinButtons.Clear();
		currentUnlockables.Clear ();

		print(currentSkinType);

		if (currentSkinType == SkinType.ROAD) {
			roadButton.image.color = Color.white;
			SetCurrentUnlocks (ChallengeManager.GetRoadUnlockables());
		} else if (currentSkinType == SkinType.GATE) {
			gateButton.image.color = Color.white;
			SetCurrentUnlocks (ChallengeManager.GetGlassUnlockables());
		} else {
			ballButton.image.color = Color.white;
			SetCurrentUnlocks(ChallengeManager.GetBallUnlockables());
		}

		foreach (var item in currentUnlockables) {
			var skinBtn = Instantiate (skinButtonPrefab);
			skinBtn.GetComponent<SkinButton> ().Setup (item);
			// Assigning transform.parent keeps the world scale, so localScale is reset to one
			// afterwards.
			skinBtn.transform.parent = scrollContent.transform;
			skinBtn.transform.localScale = Vector3.one;
			skinButtons.Add (skinBtn.GetComponent<SkinButton>());
		}

		// Returns the strip to world x 0, the start of the scroll.
		scrollContent.transform.position = new Vector3 (0, scrollContent.transform.position.y, scrollContent.transform.position.z);
	}

	public void ChangeToBallsMenu() {
		currentSkinType = SkinType.BALL;
		Refresh ();
	}

	public void ChangeToGateMenu() {
		currentSkinType = SkinType.GATE;
		Refresh ();
	}

	public void ChangeToRoadMenu() {
		currentSkinType = SkinType.ROAD;
		Refresh ();
	}
		
	/// <summary>
	/// The menu deactivates only after the fade ends. UpdateSkins applies any choice made with Use.
	/// </summary>
	public void Hide() {
		Sequence uiSequence = DOTween.Sequence();
		uiSequence.Append (menuGroup.DOFade (0, 0.25f));
		uiSequence.AppendCallback(() => { menuGroup.gameObject.SetActive (false); });
		RefreshSkinButtonNotif ();

		GameManager.instance.UpdateSkins ();
	}

	/// <summary>
	/// Assumes a tile is selected. UpdateSelectedButton then reruns so the buy button can give way
	/// to the use button.
	/// </summary>
	public void Buy ()
	{
		if (GameManager.Currency >= selectedSkinButton.GetValue ()) {
			ChallengeManager.UnlockCurrencyChallenge (selectedSkinButton.GetUnlockable ());
			UpdateSelectedButton ();
			if (ABTestManager.TestingCurrency) {
				coinText.text = GameManager.Currency.ToString ();
			}
			selectedSkinButton.RefreshIsUnlocked ();
		}
	}

	/// <summary>
	/// Each dot is on only while its list of pending notifications is non-empty; the call without a
	/// type drives the main skin button's dot.
	/// </summary>
	void RefreshSkinButtonNotif() {
		if (ChallengeManager.GetListOfShouldNotify ().Count > 0) {
			skinButtonNotification.SetActive (true);
		} else {
			skinButtonNotification.SetActive (false);
		}

		if (ChallengeManager.GetListOfShouldNotify (Unlockable.Reward.Ball).Count > 0) {
			ballNotif.SetActive (true);
		} else {
			ballNotif.SetActive (false);
		}
		if (ChallengeManager.GetListOfShouldNotify (Unlockable.Reward.Road).Count > 0) {
			roadNotif.SetActive (true);
		} else {
			roadNotif.SetActive (false);
		}
		if (ChallengeManager.GetListOfShouldNotify (Unlockable.Reward.Glass).Count > 0) {
			gateNotif.SetActive (true);
		} else {
			gateNotif.SetActive (false);
		}
	}

	/// <summary>
	/// The buy button stays hidden unless the tile is a locked Currency challenge. It is then
	/// disabled when coins fall short, for example 120 coins against a price of 150. Selection also
	/// grows the tile to 1.3× and clears its notification. Focus then hides the tile's icon, and
	/// the dots are recomputed.
	/// </summary>
	void UpdateSelectedButton() {
		if (selectedSkinButton != null) {
			buyButton.SetActive (false);

			// Text with an empty description leaves the label blank rather than showing bare
			// progress.
			if (selectedSkinButton.GetDescription () != string.Empty) {
				descriptionText.text = selectedSkinButton.GetDescription () + "  " + selectedSkinButton.GetFormattedProgress ();
			} else {
				descriptionText.text = string.Empty;
			}
			if (selectedSkinButton.IsUnlocked ()) {
				useButton.SetActive (true);
			} else {
				useButton.SetActive (false);
				if (selectedSkinButton.GetChallengeType () == Unlockable.Challenge.Currency) {
					buyButton.SetActive (true);
					buyButtonText.text = selectedSkinButton.GetValue ().ToString ();
					if (GameManager.Currency >= selectedSkinButton.GetValue ()) {
						buyButton.GetComponent<Button> ().interactable = true;
					} else {
						buyButton.GetComponent<Button> ().interactable = false;
					}
				}
			}
			selectedSkinButton.transform.DOScale (1.3f, 0.2f);
			if (ChallengeManager.GetUnlockShouldNotify (selectedSkinButton.GetId ())) {
				ChallengeManager.SetUnlockNotifySeen (selectedSkinButton.GetId (), true);
			}
			selectedSkinButton.Focus ();
			RefreshSkinButtonNotif();
		}
	}

	/// <summary>
	/// Clears every marker before setting the current one, so only one tile in the strip shows as
	/// selected.
	/// </summary>
	public void Use() {
		foreach (var item in skinButtons) {
			item.UnSelect ();
		}
		if (selectedSkinButton != null) {
			selectedSkinButton.Select ();
		}
	}

	void Update () {
		if (menuGroup.gameObject.activeSelf) {
			// Any tile within 10000 px of the centre can win. On ties the earlier tile stays,
			// because the comparison is strict.
			float minDist = 10000f;
			SkinButton closest = null;
			foreach (var item in skinButtons) {
				float dist = Mathf.Abs (item.transform.position.x - Screen.width / 2);
				if (dist < minDist) {
					minDist = dist;
					closest = item;
				}
			}
			// Acts only when the nearest tile changes, so the selection side effects do not repeat
			// every frame.
			if (closest != null && closest != selectedSkinButton) {
				if (selectedSkinButton != null) {
					// Stops the scale-up tween on the old tile before it snaps back to normal
					// size.
					selectedSkinButton.transform.DOKill ();
					selectedSkinButton.transform.localScale = Vector3.one;
				}
				selectedSkinButton = closest;
				UpdateSelectedButton ();
			}
		}

	}
}
