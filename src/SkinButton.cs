/*
 * Drives one tile in the skin menu for a single Unlockable. Setup stores the unlockable and then
 * shows its image, dimmed while locked. It also shows the selection marker if the ID matches
 * ChallengeManager's selected item of the same reward type, and shows the notification icon. The
 * other members read from or act on that stored unlockable, so Setup must run first. Select writes
 * the choice back to ChallengeManager.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkinButton : MonoBehaviour {

	public string id;
	public GameObject selectedImg;
	public GameObject notificationIcon;

	private Unlockable unlockable;

	void Start () {

	}

	public void Setup(Unlockable unlockable) {
		this.unlockable = unlockable;
		GetComponent<Button> ().image.sprite = unlockable.unlockImage;
		if (unlockable.isUnlocked) {
			GetComponent<Image> ().color = Color.white;
		} else {
			// Locked tiles keep their colours but drop to 15% opacity; RefreshIsUnlocked applies
			// the same rule.
			GetComponent<Image> ().color = new Color (1, 1, 1, 0.15f);
		}
		// Hidden first so that at most one of the branches below turns it back on.
		selectedImg.SetActive(false);
		

		// Each reward type is compared only against its own selected slot, so a road and a ball
		// sharing an ID do not both light up.
		if (unlockable.rewardType == Unlockable.Reward.Road && unlockable.ID == ChallengeManager.SelectedRoad) {
			selectedImg.SetActive (true);
		} else if (unlockable.rewardType == Unlockable.Reward.Glass && unlockable.ID == ChallengeManager.SelectedGlass) {
			selectedImg.SetActive (true);
		} else if (unlockable.rewardType == Unlockable.Reward.Ball && unlockable.ID == ChallengeManager.SelectedBall) {
			selectedImg.SetActive (true);
		}

		RefreshNotif ();
	}

	/// <summary>
	/// Recomputes only the tint, so a purchase can show the unlocked look without rebuilding the
	/// tile.
	/// </summary>
	public void RefreshIsUnlocked() {
		
		if (unlockable.isUnlocked) {
			GetComponent<Image> ().color = Color.white;
		} else {
			GetComponent<Image> ().color = new Color (1, 1, 1, 0.15f);
		}
		
	}

	private void RefreshNotif() {
		if (ChallengeManager.GetUnlockShouldNotify(unlockable.ID)) {
			notificationIcon.SetActive (true);
		} else {
			notificationIcon.SetActive (false);
		}
	}

	public string GetId() {
		return unlockable.ID;
	}

	/// <summary>
	/// Only refreshes the icon; the caller clears the notify flag beforehand, so the icon hides.
	/// </summary>
	public void Focus ()
	{
		RefreshNotif ();
	}

	public Unlockable GetUnlockable() {
		return unlockable;
	}

	/// <summary>
	/// For a current value of 3 and a target of 10, this yields "(3/10)".
	/// </summary>
	public string GetFormattedProgress() {
		return "(" + unlockable.GetCurrentValue () + "/" + unlockable.targetValue + ")";
	}

	public Unlockable.Challenge GetChallengeType() {
		return unlockable.type;
	}

	/// <summary>
	/// For Currency challenges the menu treats the target value as the coin price.
	/// </summary>
	public int GetValue() {
		return unlockable.targetValue; 
	}

	public string GetDescription() {
		return unlockable.description;
	}

	public bool IsUnlocked() {
		return unlockable.isUnlocked;
	}

	public void UnSelect() {
		selectedImg.SetActive (false);
	}

	/// <summary>
	/// Turns on only this marker; the caller unselects the other tiles first. Rewards other than
	/// Road, Glass or Ball show the marker but store nothing.
	/// </summary>
	public void Select() {
		
		selectedImg.SetActive (true);

		if (unlockable.rewardType == Unlockable.Reward.Road) {
			ChallengeManager.SetCurrentRoad (unlockable.ID);
		} else if (unlockable.rewardType == Unlockable.Reward.Glass) {
			ChallengeManager.SetCurrentGlass (unlockable.ID);
		} else if (unlockable.rewardType == Unlockable.Reward.Ball) {
			ChallengeManager.SetCurrentBall (unlockable.ID);
		}
	}

	void Update () {
	
	}
}
