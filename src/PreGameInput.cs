/*
 * Runs one team's pre-match coin placement: the player buys a coin size from the point budget, the
 * coin is requested at the touched screen point, Update drags it over "PreGameArea" surfaces, and
 * DropCurrent or DiscardCurrent releases it. Shared state is remainingPoints (pushed in through
 * UpdateRemainingPoints), currentTeam (set by Initialize(TeamManager)), currentCoin (set by
 * CoinSpawned or Select) and interfaceLocked. Coin purchases go through currentTeam, so
 * Initialize(TeamManager) has to run before any size button is used. Ready locks the interface and
 * hands control to the team's ready request.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

public class PreGameInput : Singleton<PreGameInput> {

	[SerializeField] Selectable selectSmall;
	[SerializeField] Selectable selectMedium;
	[SerializeField] Selectable selectLarge;

	[SerializeField] Button startGameButton;
	[SerializeField] Button discardAllButton;

	[SerializeField] Text warning;

	[SerializeField] CanvasGroup preGameUI;
	[SerializeField] Text remainingPointsText;

	public GameObject currentCoin;

	public TeamManager currentTeam {get; private set;}

	/// <summary>
	/// Budget mirrored from UpdateRemainingPoints; each size button and each purchase is gated by
	/// comparing it with that coin's value.
	/// </summary>
	int remainingPoints = 0;

	/// <summary>
	/// While true, Update, ValidateCoinValueAndAdd and Select all ignore input; only
	/// ToggleInterfaceLock changes it.
	/// </summary>
	bool interfaceLocked = false;

	/// <summary>
	/// Raised by DropCurrent only for a coin that is still visible after being placed.
	/// </summary>
	public OnCoinAddedHandler OnCoinAdded;

	/// <summary>
	/// Position used whenever no raycast point is found for a new or dragged coin.
	/// </summary>
	static readonly Vector3 FALLBACK_POSITION = Vector3.up * Mathf.PI;

	/// <summary>
	/// The pre-game canvas starts hidden; the static Initialize(TeamManager) overload is the
	/// separate per-team setup.
	/// </summary>
	protected override void Initialize(){

		Toggle(false);
	}

	/// <summary>
	/// The text pulses up to 1.2 when points rise and down to 0.8 when they fall; going from 10 to
	/// 7 gives change = -3, so it shrinks.
	/// </summary>
	public static void UpdateRemainingPoints(int _remainingPoints, int currentPoints){
		
		if(!instance) return;

		float change = _remainingPoints - instance.remainingPoints;
	
		instance.remainingPoints = _remainingPoints;

		// The new budget is stored even when there is no canvas, so affordability checks stay
		// correct.
		if(!instance.preGameUI) return;

		instance.remainingPointsText.text = instance.remainingPoints.ToString();

		if(change != 0)
			instance.remainingPointsText.InterpolateScale(Vector3.one * (change > 0? 1.2f : 0.8f), 0.25f);

		RefreshSelectables(true);

		if(instance.remainingPoints >= Coin.GetCoinOfSize(Coin.Size.Small).value) instance.warning.text = "You can use more Coins.";
		else instance.warning.text = "This will start the match.";

		ToggleDiscardButton(currentPoints > 0);

		// On level 1, play is enabled only once no further Small coin is affordable; on other
		// levels, as soon as any points are placed.
		if(GameManager.instance.levelId != 1)
			TogglePlayButton(currentPoints > 0);
		else
			TogglePlayButton(instance.remainingPoints < Coin.GetCoinOfSize(Coin.Size.Small).value);

	}

	/// <summary>
	/// Each size button is interactable only when on is true and its coin is affordable.
	/// </summary>
	public static void RefreshSelectables(bool on){
		
		if(!instance) return;

		instance.selectSmall.interactable = on && HaveEnoughPoints(Coin.Size.Small);
		instance.selectMedium.interactable = on && HaveEnoughPoints(Coin.Size.Medium);
		instance.selectLarge.interactable = on && HaveEnoughPoints(Coin.Size.Large);
		
		// The hint arrows are driven only on level 1.
		if(GameManager.instance.levelId != 1) return;
		TryToggleMagicArrows(instance.selectSmall);
		TryToggleMagicArrows(instance.selectMedium);
		TryToggleMagicArrows(instance.selectLarge);


	}

	/// <summary>
	/// The arrows under a button follow that button's interactable state, so they point only at
	/// coins the player can buy.
	/// </summary>
	static void TryToggleMagicArrows(Selectable s){

		if(!s) return;

		MagicArrows m = s.GetComponentInChildren<MagicArrows>();

		if(!m) return;


		if(!GameManager.instance) return;

		m.Toggle(s.interactable);
		
	}

	/// <summary>
	/// While a coin is held and the interface is unlocked, the coin follows the first finger, but
	/// only on frames where that finger has moved.
	/// </summary>
	void Update(){
		
		if(!currentTeam || !currentCoin || interfaceLocked) return;

		if(Lean.LeanTouch.Fingers.Count > 0){

			if(Lean.LeanTouch.ScaledSoloDragDelta.magnitude == 0) return;

			Vector2 pos = Lean.LeanTouch.Fingers[0].ScreenPosition;

			RaycastHit[] hits = ((Vector3)pos).ScreenRaycastAll();

			// The first collider tagged "PreGameArea" among the hits becomes the target surface.
			Collider[] colliders = hits.GetAllColliders(true).FilterByTag(KeepOrRemove.Keep, "PreGameArea").ToArray();

			if(colliders.Length == 0) return;

			Vector3 newPos = FALLBACK_POSITION;

			bool found = false;

			// Takes the hit point on that surface; if it appears more than once, the last matching
			// hit wins.
			foreach(RaycastHit hit in hits){

				if(hit.collider == colliders[0]){

					newPos = hit.point;

					found = true;
				}

			}

			if(!found) return;


			// Overlap radius is half the coin's world z scale; the listed layers and the coin's
			// own collider are left out.
			Collider[] othersNear = newPos.GetAllObjectsNear(currentCoin.transform.lossyScale.z / 2f, ~LayerMask.GetMask("Ignore Raycast", "TransparentFX", "CoinSelect"), currentCoin.GetComponent<Collider>());

			// Anything near the point other than area, floor or boundary blocks the move, so the
			// coin stays at its last valid spot.
			if(othersNear.FilterByTags(KeepOrRemove.Remove, "PreGameArea", "Floor", "Boundary").Count > 0) return;

			// While dragging, the coin is visible but its collider stays off.
			MoveTo(newPos, true, false);

		}

	}

	void MoveTo(Vector3 pos, bool visibilityOn, bool colliderOn){

		if(!currentTeam || !currentCoin) return;

		currentTeam.RqsMoveCoin(currentCoin.GetComponent<CoinManager>(), pos, visibilityOn, colliderOn);

	}

	/// <summary>
	/// ToggleInterfaceLock(false) enables play and discard, so both are switched off afterwards
	/// until a coin is placed; each size button's child image is then tinted with the team colour.
	/// </summary>
	public static void Initialize(TeamManager teamManager){

		if(!instance) return;

		instance.ToggleInterfaceLock(false);

		TogglePlayButton(false);
		ToggleDiscardButton(false);

		instance.currentTeam = teamManager;

		instance.selectSmall.GetComponentInChildren_ExcludeSelf<Image>(true).color = teamManager.teamColor;
		instance.selectMedium.GetComponentInChildren_ExcludeSelf<Image>(true).color = teamManager.teamColor;
		instance.selectLarge.GetComponentInChildren_ExcludeSelf<Image>(true).color = teamManager.teamColor;

	}

	public static void Toggle(bool on){

		if(!instance) return;

		if(instance.preGameUI) instance.preGameUI.Toggle(on);

	}

	public void CoinSelectedSmall(){

		ValidateCoinValueAndAdd(Coin.GetCoinOfSize(Coin.Size.Small));

	}

	public void CoinSelectedMedium(){

		ValidateCoinValueAndAdd(Coin.GetCoinOfSize(Coin.Size.Medium));

	}

	public void CoinSelectedLarge(){

		ValidateCoinValueAndAdd(Coin.GetCoinOfSize(Coin.Size.Large));

	}

	/// <summary>
	/// An unaffordable or locked request plays the cancel sound and pulses the points text.
	/// Otherwise the screen point is finger 0, else the mouse; a zero point becomes top-centre,
	/// e.g. (960, 1080) on 1920x1080. It then raycasts there and uses FALLBACK_POSITION on a miss.
	/// </summary>
	void ValidateCoinValueAndAdd(Coin coin){

		if(remainingPoints < coin.value || interfaceLocked){

			AudioManager.PlayClip(AudioManager.AudioClips.Cancel, 1f);

			instance.remainingPointsText.InterpolateScale(Vector3.one * 1.2f, 0.25f);

			return;

		}


		AudioManager.PlayClip(AudioManager.AudioClips.Click, 1f);

		Vector3 _pos = FALLBACK_POSITION;
		Vector2 screenPos = Input.mousePosition;

		if(Lean.LeanTouch.Fingers.Count >= 1) screenPos = Lean.LeanTouch.Fingers[0].ScreenPosition;

		if(screenPos == Vector2.zero) screenPos = new Vector2(Screen.width / 2, Screen.height);

		RaycastHit hit = ((Vector3)screenPos).ScreenRaycast();

		if(!hit.IsNull()) _pos = hit.point;

		currentTeam.RqsAddCoin(coin.size, _pos);

	}

	/// <summary>
	/// The spawned coin becomes current, which makes Update start dragging it.
	/// </summary>
	public static void CoinSpawned(GameObject newCoin){

		if(!instance) return;

		instance.currentCoin = newCoin;

	}

	/// <summary>
	/// Unlocking enables play and discard whatever the points are; callers such as
	/// UpdateRemainingPoints narrow this afterwards.
	/// </summary>
	public void ToggleInterfaceLock(bool on){

		interfaceLocked = on;

		ToggleDiscardButton(!on);
		TogglePlayButton(!on);

		RefreshSelectables(!on);


	}


	/// <summary>
	/// Selection is only accepted during the PreGame phase and while unlocked.
	/// </summary>
	public static void Select(GameObject obj){

		if(!instance || instance.interfaceLocked) return;

		if(GameManager.gamePhase != GameManager.Phase.PreGame) return;

		instance.currentCoin = obj;

	}

	public static void TogglePlayButton(bool v){

		if(!instance) return;

		if(instance.startGameButton)
			instance.startGameButton.interactable = v;


	}

	public static void ToggleDiscardButton(bool v){

		if(!instance) return;

		if(instance.discardAllButton)
			instance.discardAllButton.interactable = v;


	}

	public void DiscardCurrent(){

		if(!currentCoin) return;

		AudioManager.PlayClip(AudioManager.AudioClips.Cancel, 1f);
		
		CoinManager coinManager = currentCoin.GetComponent<CoinManager>();

		currentTeam.RqsDestroyCoin(coinManager);

		currentCoin = null;

	}

	/// <summary>
	/// A coin that is already hidden is discarded. Otherwise it is placed where it is with its
	/// collider on, and its renderer is read again. If it is hidden now, it is discarded; if
	/// visible, discard is enabled, play too unless the Intermediate tutorial runs, and OnCoinAdded
	/// fires. Either way nothing stays held.
	/// </summary>
	public void DropCurrent(){

		if(!currentCoin) return;

		if(!currentCoin.GetComponent<Renderer>().enabled){

			DiscardCurrent();

			return;

		}


		MoveTo(currentCoin.transform.position, true, true);

		if(!currentCoin.GetComponent<Renderer>().enabled){

			DiscardCurrent();

		} else {

			ToggleDiscardButton(true);

			if(TutorialManager.CURRENT_TUTORIAL != TutorialManager.Tutorial.Intermediate)
				TogglePlayButton(true);


			if(OnCoinAdded != null)
				OnCoinAdded(currentCoin.GetComponent<CoinManager>());
		}

		currentCoin = null;

	}

	public static void _DropCurrent(){
		if(!instance) return;

		if(GameManager.gamePhase != GameManager.Phase.PreGame) return;

		instance.DropCurrent();

	}

	/// <summary>
	/// Iterates a copy, so the loop never enumerates currentTeam.coins while destroy requests are
	/// issued against it.
	/// </summary>
	public void DiscardAll(){

		AudioManager.PlayClip(AudioManager.AudioClips.PowerUpClose, 2f);


		List<CoinManager> coins = new List<CoinManager>();

		currentTeam.coins.CopyTo(coins);

		foreach(CoinManager coinManager in coins)
			currentTeam.RqsDestroyCoin(coinManager);

	}

	/// <summary>
	/// Requires a team with at least one coin; the interface is locked before the ready request so
	/// no further edits slip in.
	/// </summary>
	public void Ready(){

		if(!currentTeam) return;

		if(currentTeam.coins.Count == 0) return;

		ToggleInterfaceLock(true);
		
		currentTeam.RqsOnPlayerReady();

	}

	public delegate void OnCoinAddedHandler(CoinManager cM);

	List<Selectable> available = new List<Selectable>();

	/// <summary>
	/// Rebuilt on every read into the same reused list, so a list kept by a caller changes on the
	/// next read; null when there is no instance.
	/// </summary>
	public static List<Selectable> AVAILABLE_COINS {

		get {

			if(!instance) return null;

			instance.available.Clear();

			if(HaveEnoughPoints(Coin.Size.Small)) 	instance.available.Add(instance.selectSmall);
			if(HaveEnoughPoints(Coin.Size.Medium)) 	instance.available.Add(instance.selectMedium);
			if(HaveEnoughPoints(Coin.Size.Large)) 	instance.available.Add(instance.selectLarge);

			return instance.available;
		}
	}

	static bool HaveEnoughPoints(Coin.Size size){

		if(!instance) return false;

		return instance.remainingPoints >= Coin.GetCoinOfSize(size).value;

	}

}
