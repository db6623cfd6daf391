/*
 * Runs scripted tutorials as coroutines on a singleton: a basic firing lesson, a menu walkthrough
 * and an intermediate match lesson. Each lesson coroutine writes the step it needs into the shared
 * waitForInput field and spins until it is back to None. Long-running watcher coroutines wake on
 * their step, unlock the matching controls, detect the player's action and clear the step. Paired
 * visual-aid coroutines animate the hand and arrows for the same step. Input events from
 * InGameInput, PreGameInput and TeamManager set flags such as FIRED and ALL_POINTS_SPENT that the
 * watchers read. StartTutorial begins a lesson, and Reset or TutorialComplete stops the coroutines
 * and restores coin layers, arrows and skip state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Lean;

public class TutorialManager : Singleton<TutorialManager>
{
	/// <summary>
	/// Same parameters as IGI_OnChargeUpdated, the handler this class attaches to InGameInput's
	/// charge event.
	/// </summary>
	public delegate void OnChargeUpdatedHandler (InGameInput.FiringState state, float currentCharge);

	/// <summary>
	/// In the shown code only MassCoinCharge and MassCoinFire raise this event, replaying a
	/// scripted charge and fire for subscribers during the huge-coin demonstration instead of
	/// reading real input.
	/// </summary>
	public event OnChargeUpdatedHandler OnChargeUpdated;
	
	/// <summary>
	/// Set inside the callback StartTutorial passes to The_Helper.StartTimer, so it stays None
	/// until that callback runs; Reset does nothing while it is None.
	/// </summary>
	public static Tutorial CURRENT_TUTORIAL { get; private set; }

	public CoinManager mainCoin;
	/// <summary>
	/// Screen targets that the visual-aid coroutines pass to MagicHand.Request_MoveTo.
	/// </summary>
	[SerializeField] RectTransform coinPosition;
	[SerializeField] RectTransform powerUpStrength;
	[SerializeField] RectTransform fireButton;
	[SerializeField] RectTransform playButton;
	[SerializeField] RectTransform confirmButton;

	/// <summary>
	/// Point the main coin must face during the Aim step: the crack in the Basics lesson, the best
	/// move's target coin in the Intermediate lesson.
	/// </summary>
	Transform target;
	Renderer crack;
	/// <summary>
	/// Set by IGI_OnChargeUpdated on a Fired event and cleared by WaitForChargeAndFire when its
	/// step begins.
	/// </summary>
	bool FIRED;
	/// <summary>
	/// Latest charge reported by InGameInput, compared with wantedPlayerCharge every frame of the
	/// charge step.
	/// </summary>
	float currentCharge;
	float wantedPlayerCharge;
	/// <summary>
	/// Set by PGI_OnCoinAddedHandler and cleared by WaitForFullCoinAddition each time the
	/// CoinAddition step begins.
	/// </summary>
	bool ALL_POINTS_SPENT;
	/// <summary>
	/// Shared step flag. A lesson writes the step it waits for, and the matching watcher or event
	/// handler writes None once the player has done it.
	/// </summary>
	InputState waitForInput;
	/// <summary>
	/// Prompt shown while the charge is still below wantedPlayerCharge; fireMessage replaces it
	/// once the threshold is met.
	/// </summary>
	string chargeMessage;
	string fireMessage;
	DialogueManager.Personas chargeAndFirePersona;
	/// <summary>
	/// True while a cinematic runs (see ToggleCinematic); it gates both the tap that reveals the
	/// skip control and the skip itself.
	/// </summary>
	bool isSkippable;
	/// <summary>
	/// Set by OnSkip, then polled and cleared by the skippable timed waits in the lessons.
	/// </summary>
	bool SKIP_DIALOGUE_TRIGGER;
	/// <summary>
	/// Seconds left before ShutDownSkipOption hides the skip control. The starting value of -1
	/// makes the first pass clamp it to 0 and hide the control at once.
	/// </summary>
	float skipTimer = -1;

	/// <summary>
	/// Arrow canvas that ReparentVisualArrows attaches to the main coin during the Aim step.
	/// </summary>
	public Canvas pointingArrows;

	/// <summary>
	/// When above 0, MassCoinFire replays a fire at this charge and then sets it back to 0.
	/// </summary>
	float massCoinFire_Charge;
	/// <summary>
	/// When above 0, MassCoinCharge replays a charge lasting this many seconds; setting it to 0
	/// ends that replay early.
	/// </summary>
	float massCoinCharge_Time;

	public enum Tutorial
	{
		None,
		Basics,
		Menu,
		Intermediate
	}

	/// <summary>
	/// Steps a lesson can wait on through waitForInput. Each value other than None wakes at least
	/// one watcher or visual-aid coroutine.
	/// </summary>
	enum InputState
	{
		None,
		Aim,
		ChargeAndFire,
		EnablePowerUp,
		CoinAddition,
		StartGame,
		CoinSelection
	}

	/// <summary>
	/// The finger-up and skip subscriptions last for the object's lifetime, and DeInitialize
	/// removes them. The Reset call returns at its first check unless a tutorial is already marked
	/// as running.
	/// </summary>
	protected override void Initialize ()
	{
		LeanTouch.OnFingerUp += LT_OnFingerUp;

		DialogueManager.instance.OnSkip += OnSkip;

		Reset (false);
	}

	/// <summary>
	/// Static, so it can be called without the instance. CURRENT_TUTORIAL is cleared first, so a
	/// second call returns at the guard. A soft reset keeps coroutines and event subscriptions but
	/// still hides the guides, ends the cinematic, detaches the arrows and restores coin layers.
	/// </summary>
	public static void Reset (bool soft = false)
	{
		if (CURRENT_TUTORIAL == Tutorial.None)
			return;

		CURRENT_TUTORIAL = Tutorial.None;
		
		MagicHand.Toggle (false);
		MagicArrowsHelperMethods.Toggle (MagicArrows.DOWN, false);
		MagicArrowsHelperMethods.Toggle (MagicArrows.LEFT, false);
		MagicArrowsHelperMethods.Toggle (MagicArrows.RIGHT, false);

		if (TutorialManager.instance)
		{
			// A hard reset stops every coroutine on this object, including the watcher loops, the
			// skip timer and the mass-coin playback, with the state and handlers they use.
			// StartTutorial starts them again.
			if (!soft)
			{
				TutorialManager.instance.StopAllCoroutines ();
				TutorialManager.instance.waitForInput = InputState.None;
				TutorialManager.instance.massCoinFire_Charge = 0;
				TutorialManager.instance.massCoinCharge_Time = 0;
				if (InGameInput.instance)
					InGameInput.instance.OnChargeUpdated -= TutorialManager.instance.IGI_OnChargeUpdated;
				if (PreGameInput.instance)
					PreGameInput.instance.OnCoinAdded -= TutorialManager.instance.PGI_OnCoinAddedHandler;
				if (TeamManager.PLAYER)
				{
					TeamManager.PLAYER.OnCoinSelected -= TutorialManager.instance.TM_OnCoinSelected;
					TeamManager.PLAYER.OnCoinDestroyed -= TutorialManager.instance.TM_OnCoinDestroyed;
				}
			}
			
			TutorialManager.instance.SKIP_DIALOGUE_TRIGGER = false;
			TutorialManager.instance.ToggleCinematic (false);
			TutorialManager.instance.ReparentVisualArrows (null);
		}

		// Undoes the layer change made by EnablePowerUp_VisualAid, which moves other coins to
		// Ignore Raycast, by putting every coin back on Coin and its pick helper on CoinSelect.
		foreach (CoinManager cM in The_Helper.GetComponentsInScene<CoinManager> (false))
		{
			cM.gameObject.layer = LayerMask.NameToLayer ("Coin");
			if (cM.GetComponentInChildren<EasierSelection> ())
				cM.GetComponentInChildren<EasierSelection> ().gameObject.layer = LayerMask.NameToLayer ("CoinSelect");
		}				
	}

	/// <summary>
	/// Loading a scene ends any running tutorial with a hard reset.
	/// </summary>
	void OnLevelWasLoaded ()
	{
		Reset (false);
	}

	protected override void DeInitialize ()
	{
		LeanTouch.OnFingerUp -= LT_OnFingerUp;

		if (DialogueManager.instance)
			DialogueManager.instance.OnSkip -= OnSkip;
	}

	/// <summary>
	/// Hard-resets any running lesson, starts the skip-timer loop, then starts the lesson's
	/// coroutine through The_Helper.StartTimer with a Time.deltaTime delay. CURRENT_TUTORIAL is set
	/// only inside that callback. The method returns without doing anything when there is no
	/// instance.
	/// </summary>
	public static void StartTutorial (Tutorial tutorialToStart)
	{
		if (!TutorialManager.instance)
			return;
		
		Reset (false);

		TutorialManager.instance.StartCoroutine (TutorialManager.instance.ShutDownSkipOption ());
		
		The_Helper.StartTimer (Time.deltaTime, delegate (bool a)
		                       {
		
		switch (tutorialToStart)
		{			
		case Tutorial.Basics:
			TutorialManager.instance.StartCoroutine (TutorialManager.instance.Tutorial_0 ());
			
			// Tutorial_0 runs up to its first yield inside StartCoroutine, so crack and target are
			// set here before it reads them. The scene must contain an object named Crack with a
			// Renderer. Its emission starts at 0.8 and rises after each scored round (1.15, 2,
			// then 5).
			TutorialManager.instance.
				crack = GameObject.Find ("Crack").GetComponent <Renderer> ();

			TutorialManager.instance.
				crack.sharedMaterial.SetEmissionColor (StaticValues.crackColor, 0.8f);
			
			TutorialManager.instance.crack.enabled = true;
			
			TutorialManager.instance.target = TutorialManager.instance.crack.transform;
			
			break;
		case Tutorial.Menu:
			TutorialManager.instance.StartCoroutine (TutorialManager.instance.Tutorial_Menu ());
			break;
		case Tutorial.Intermediate:
			TutorialManager.instance.StartCoroutine (TutorialManager.instance.Tutorial_1 ());
			break;
		}
		
		CURRENT_TUTORIAL = tutorialToStart;
		
		          }, 1);		
	}

	void OnSkip ()
	{
		// Only a skip the tutorial offered: the intro's skips reach this event too.
		if (isSkippable)
			SKIP_DIALOGUE_TRIGGER = true;
	}

	/// <summary>
	/// During a cinematic, any finger lift shows the skip control and gives it 3 seconds; each
	/// further tap restarts those 3 seconds.
	/// </summary>
	void LT_OnFingerUp (LeanFinger finger)
	{
		if (isSkippable)
		{
			DialogueManager.ToggleSkippable (true);
			skipTimer = 3f;
		}
	}

	/// <summary>
	/// Runs every frame until a hard reset stops it. It counts skipTimer down, clamps it at 0, and
	/// hides the skip control on every frame the timer sits at 0. For example, a tap sets the timer
	/// to 3, and about 3 seconds later the control is hidden unless another tap came first.
	/// </summary>
	IEnumerator ShutDownSkipOption ()
	{
		while (true)
		{
			if (skipTimer >= 0)
				skipTimer -= Time.deltaTime;

			if (skipTimer < 0)
				skipTimer = 0;

			if (skipTimer == 0)
				DialogueManager.ToggleSkippable (false);

			yield return new WaitForEndOfFrame ();
		}
	}

	/// <summary>
	/// Switching the cinematic on only marks it skippable. Switching it off also hides the skip
	/// control and sets CameraManager.isLocked to true.
	/// </summary>
	void ToggleCinematic (bool on)
	{
		isSkippable = on;

		if (!on)
		{
			DialogueManager.ToggleSkippable (false);
			CameraManager.isLocked = true;
		}
	}

	/// <summary>
	/// Menu walkthrough. It locks every menu control except Improvements, waits for that button,
	/// then waits for the upgrade container to open and its button to be pressed, and finally
	/// unlocks the menu. Each button wait uses the local flag hit, set by a listener that is added
	/// before the wait and removed after it.
	/// </summary>
	IEnumerator Tutorial_Menu ()
	{
		yield return new WaitForEndOfFrame ();
		
		The_Helper.Log 
			(this, "Tutorial Menu", LogType.Log);

		// None and Improvements are skipped, so Improvements stays clickable as the element the
		// player must press.
		foreach (MenuElement mE in The_Helper.EnumGetValues<MenuElement>())
		{
			if (mE != MenuElement.None && 
			    mE != MenuElement.Improvements)
			{
				MenuManager.instance.menuElements [mE].button.interactable = false;
			}
		}

		MenuManager.instance.playButton
			.GetComponent <Button> ().interactable = false;
		
		MenuManager.TogglePreviewIcon (false);

		InfoIconManager[] iIMs = The_Helper.GetComponentsInScene <InfoIconManager>(false);

		for (int i = 0; i < iIMs.Length; i++)
		{
			InfoIconManager iIM = iIMs [i];
			iIM.GetComponent <Button> ().interactable = false;
		}

		bool hit = false;

		// The same delegate and captured flag serve both button waits; hit is set back to false
		// before the second wait.
		UnityEngine.Events.UnityAction localListen = delegate
		{
			hit = true;
		};
		
		MenuManager.instance.menuElements [MenuElement.Improvements].button
			.onClick.AddListener (localListen);

		DialogueManager.NewDialogue (DialogueManager.Personas.Inscribed, 
		                             TextManager.GetString ("Tutorial.Menu.0"), 
		                             StaticValues.royalGuardColor, -1);

		PointingHand.TOP_HAND_UPGRADES.Toggle (true);
		
		while (!hit)
			yield return new WaitForEndOfFrame ();

		{
			// Of the info icons, only Improvements icons with an id of 2 or less can be pressed
			// from here on.
			InfoIconManager[] iIMs2 = The_Helper.GetComponentsInScene <InfoIconManager>(false);
			
			for (int i = 0; i < iIMs2.Length; i++)
			{
				InfoIconManager iIM = iIMs2 [i];

				iIM.GetComponent <Button> ().interactable = 
					(iIM.element == MenuElement.Improvements) && 
						 (iIM.id <= 2);
			}
		}
		
		MenuManager.instance.menuElements [MenuElement.Improvements].button
			.onClick.RemoveListener (localListen);

		PointingHand.TOP_HAND_UPGRADES.Toggle (false);

		MenuManager.TogglePreviewIcon (true);

		foreach (PointingHand pH in PointingHand.CONTAINER_HANDS_UPGRADES)
			pH.Toggle (true);

		DialogueManager.NewDialogue (DialogueManager.Personas.Inscribed, 
		                             TextManager.GetString ("Tutorial.Menu.1"), 
		                             StaticValues.royalGuardColor, -1);

		// The hands point at the upgrade containers until MenuManager's upgradeButtonContainer
		// becomes active.
		while (!The_Helper.IsActive (MenuManager.instance.upgradeButtonContainer))
			yield return new WaitForEndOfFrame ();

		foreach (PointingHand pH in PointingHand.CONTAINER_HANDS_UPGRADES)
			pH.Toggle(false);
		
		PointingHand.BUTTON_HAND_UPGRADES.Toggle (true);

		hit = false;
		
		MenuManager.instance.upgradeButtonContainer
			.GetComponentInChildren <Button> ().onClick.AddListener (localListen);
		
		while (!hit)
			yield return new WaitForEndOfFrame ();

		MenuManager.instance.upgradeButtonContainer
			.GetComponentInChildren <Button> ().onClick.RemoveListener (localListen);

		PointingHand.BUTTON_HAND_UPGRADES.Toggle (false);

		foreach (MenuElement mE in The_Helper.EnumGetValues<MenuElement>())
		{
			if (mE != MenuElement.None && 
			    mE != MenuElement.Improvements)
			{
				MenuManager.instance.menuElements [mE].button.interactable = true;
			}
		}
		
		MenuManager.instance.playButton
			.GetComponent <Button> ().interactable = true;

		// Cleared before the closing line, so a Reset during the final 5 seconds returns at its
		// guard and this coroutine runs to the end.
		CURRENT_TUTORIAL = Tutorial.None;

		DialogueManager.NewDialogue (DialogueManager.Personas.Inscribed, 
		                             TextManager.GetString ("Tutorial.Menu.2"), 
		                             StaticValues.royalGuardColor, -1);

		InfoIconManager[] iIMs3 = The_Helper.GetComponentsInScene <InfoIconManager>(false);
		
		for (int i = 0; i < iIMs3.Length; i++)
		{
			InfoIconManager iIM = iIMs3 [i];
			
			// Every info icon except Levels is unlocked.
			iIM.GetComponent <Button> ().interactable = (iIM.element != MenuElement.Levels);
		}

		// The last line stays on screen for 5 seconds before the window is hidden.
		float t = 0f;

		while (t < 5)
		{
			yield return new WaitForEndOfFrame ();
			t += Time.deltaTime;
		}

		DialogueManager.HideDialogueWindow ();
	}

	/// <summary>
	/// Basics lesson. It sets the ChargeAndFire step four times, with wanted charges of 0.5, 0.65,
	/// 0.85 and 0.85. An Aim step comes before each of the first three. A power-up must be enabled
	/// before the third. The fourth is a scripted demonstration in which the other player coins
	/// turn to the crack and the shot breaks it.
	/// </summary>
	IEnumerator Tutorial_0 ()
	{
		#region Global Setup
		// Each watcher and visual aid loops forever and sleeps until waitForInput names its step;
		// only StopAllCoroutines in a hard reset ends them.
		StartCoroutine (WaitForAim ());
		StartCoroutine (Aim_VisualAid ());
		
		StartCoroutine (WaitForChargeAndFire ());
		StartCoroutine (ChargeAndFire_VisualAid ());
		
		StartCoroutine (WaitForEnablePowerUp ());
		StartCoroutine (EnablePowerUp_VisualAid ());
		
		// These stay idle until the demonstration sets massCoinCharge_Time or massCoinFire_Charge.
		StartCoroutine (MassCoinCharge ());
		StartCoroutine (MassCoinFire ());

		// Feeds FIRED and currentCharge to WaitForChargeAndFire; a hard reset removes this
		// handler.
		InGameInput.instance.OnChargeUpdated += IGI_OnChargeUpdated;

		// Every control starts locked, and each watcher unlocks only what its step needs.
		InGameInput.ToggleStrafeLock (true);
		InGameInput.ToggleChargeLock (true);
		InGameInput.ToggleFireLock (true);
		InGameInput.TogglePowerUpLock (true);		
		InGameInput.FireButtonToggle (false);
		InGameInput.ALLOW_COIN_SELECTION = false;

		CameraManager.isLocked = true;
		
		MagicHand.Toggle (false);

		yield return new WaitForEndOfFrame ();
		#endregion
		
		// Removing the EasierSelection child from every other player coin leaves the main coin as
		// the only one with that pick helper.
		foreach (CoinManager cM in TeamManager.PLAYER.coins)
		{
			if (cM != mainCoin && cM.GetComponentInChildren<EasierSelection>())
				Destroy (cM.GetComponentInChildren <EasierSelection> ().gameObject);
		}

		#region Pause all in-game

		ToggleCinematic (true);
		
		DialogueManager.NewDialogue (DialogueManager.Personas.UnInscribed, 
		                             TextManager.GetString ("Tutorial.Basics.00"), 
		                             StaticValues.royalGuardColor, -1);
				
		TeamManager.PLAYER.RqsSelect (mainCoin, true);
		mainCoin.ToggleEasySelection (true);

		{
			float t = 0;
			// Wait a fixed number of seconds, but stop early when DialogueManager
			// reports a skip, and clear the flag so it does not skip the next wait.
			while (t < 5)
			{
				if (SKIP_DIALOGUE_TRIGGER)
				{
					SKIP_DIALOGUE_TRIGGER = false;

					break;
				}
					
				yield return new WaitForEndOfFrame ();
				t += Time.deltaTime;
			}
		}

		ToggleCinematic(false);

		DialogueManager.NewDialogue (DialogueManager.Personas.UnInscribed, 
		                             TextManager.GetString ("Tutorial.Basics.01"), 
		                             StaticValues.royalGuardColor, -1);
		
		{
			float t = 0;
			// Unskippable one-second pause; the cinematic is already off here.
			while (t < 1)
			{
				yield return new WaitForEndOfFrame ();
				t += Time.deltaTime;
			}
		}
		#endregion

		#region Guiding Player towards target and Charging level 1
		// WaitForAim unlocks strafing and sets waitForInput back to None once the coin faces the
		// crack within 5 degrees.
		waitForInput = InputState.Aim;

		while (waitForInput != InputState.None)
			yield return new WaitForEndOfFrame ();

		InGameInput.FireButtonToggle (true);

		waitForInput = InputState.ChargeAndFire;
		// With a wanted charge of 0.5, fire unlocks once the charge is above 0.499, because of the
		// 0.001 margin in WaitForChargeAndFire.
		wantedPlayerCharge = 0.5f;
		chargeMessage = TextManager.GetString ("Tutorial.Basics.02");
		// The fire prompt is the charge prompt plus one more sentence, so the text only grows when
		// the threshold is met.
		fireMessage = chargeMessage + " " + TextManager.GetString ("Tutorial.Basics.03");
		chargeAndFirePersona = DialogueManager.Personas.UnInscribed;

		while (waitForInput != InputState.None)
			yield return new WaitForEndOfFrame ();

		InGameInput.FireButtonToggle (false);

		{
			float t = 0;
			// A pause of about 0.07 seconds after the shot before the crack's emission is raised.
			while (t < 0.07f)
			{
				yield return new WaitForEndOfFrame ();
				t += Time.deltaTime;
			}
		}

		crack.sharedMaterial.SetEmissionColor (StaticValues.crackColor, 1.15f);

		{
			float t = 0;
			// The next step starts only after GameManager.timeBetweenTurns seconds have passed.
			while (t < GameManager.timeBetweenTurns)
			{
				yield return new WaitForEndOfFrame ();
				t += Time.deltaTime;
			}
		}
		#endregion

		#region Guiding Player and Charging level 2
		DialogueManager.NewDialogue (DialogueManager.Personas.UnInscribed, 
		                             TextManager.GetString ("Tutorial.Basics.04"), 
		                             StaticValues.royalGuardColor, -1);

		waitForInput = InputState.Aim;

		while (waitForInput != InputState.None)
			yield return new WaitForEndOfFrame ();

		InGameInput.FireButtonToggle (true);

		waitForInput = InputState.ChargeAndFire;
		wantedPlayerCharge = 0.65f;
		chargeMessage = TextManager.GetString ("Tutorial.Basics.05");
		fireMessage = chargeMessage + " " + TextManager.GetString ("Tutorial.Basics.06");
		chargeAndFirePersona = DialogueManager.Personas.UnInscribed;

		while (waitForInput != InputState.None)
			yield return new WaitForEndOfFrame ();

		InGameInput.FireButtonToggle (false);

		{
			float t = 0;
			while (t < 0.07f)
			{
				yield return new WaitForEndOfFrame ();
				t += Time.deltaTime;
			}
		}

		crack.sharedMaterial.SetEmissionColor (StaticValues.crackColor, 2f);

		{
			float t = 0;
			while (t < GameManager.timeBetweenTurns)
			{
				yield return new WaitForEndOfFrame ();
				t += Time.deltaTime;
			}
		}

		ToggleCinematic (true);

		// The camera tour uses enemy coins at indexes 0 and 1 here and at index 2 later, so the
		// enemy team needs at least three coins.
		CameraManager.SetTarget (TeamManager.ENEMY.coins [0].transform);

		DialogueManager.NewDialogue (DialogueManager.Personas.UnInscribed, 
		                             TextManager.GetString ("Tutorial.Basics.07"),
		                             StaticValues.enemyColor, -1);

		{
			float t = 0;
			while (t < 7.66f)
			{
				if (SKIP_DIALOGUE_TRIGGER)
				{
					SKIP_DIALOGUE_TRIGGER = false;

					break;
				}

				yield return new WaitForEndOfFrame ();
				t += Time.deltaTime;
			}
		}

		CameraManager.SetTarget (TeamManager.ENEMY.coins [1].transform);

		DialogueManager.NewDialogue (DialogueManager.Personas.UnInscribed, 
		                             TextManager.GetString ("Tutorial.Basics.08"),
		                             StaticValues.enemyColor, -1);

		{
			float t = 0;
			while (t < 6.66f)
			{
				if (SKIP_DIALOGUE_TRIGGER)
				{
					SKIP_DIALOGUE_TRIGGER = false;
					
					break;
				}
				
				yield return new WaitForEndOfFrame ();
				t += Time.deltaTime;
			}
		}
		
		// The main coin is selected again after the camera tour.
		TeamManager.PLAYER.RqsSelect (mainCoin, true);

		ToggleCinematic (false);

		{
			float t = 0;
			while (t < 1.5f)
			{
				yield return new WaitForEndOfFrame ();
				t += Time.deltaTime;
			}
		}
		#endregion

		#region Power Ups
		waitForInput = InputState.Aim;
		while (waitForInput != InputState.None)
			yield return new WaitForEndOfFrame ();

		// The energy bar is shown only for the power-up rounds and hidden after each one.
		The_Helper.Toggle (InGameInput.instance.energyContainer, true);
		InGameInput.FireButtonToggle (true);

		string stringToDisplay_PowerUp = TextManager.GetString ("Tutorial.Basics.09");
		{
			DialogueManager.NewDialogue (DialogueManager.Personas.UnInscribed, 
			                             stringToDisplay_PowerUp, 
			                             StaticValues.royalGuardColor, -1);

			// The prompt grows by one sentence at each stage; this longer text is the one re-sent
			// while the power-up container is open.
			stringToDisplay_PowerUp = stringToDisplay_PowerUp + " " + TextManager.GetString ("Tutorial.Basics.10");
		}

		waitForInput = InputState.EnablePowerUp;
		while (waitForInput != InputState.None)
		{
			// Until a power-up is active, the longer prompt is re-sent on every frame that the
			// power-up container is open.
			if (The_Helper.IsActive (InGameInput.instance.powerUpButtonContainer))
				DialogueManager.NewDialogue (DialogueManager.Personas.UnInscribed, 
				                             stringToDisplay_PowerUp, 
				                             StaticValues.royalGuardColor, -1);
			
			yield return new WaitForEndOfFrame ();
		}

		InGameInput.TogglePowerUpLock (true);
		TeamManager.PLAYER.Tutorial0_InscribeActiveCoin ();

		stringToDisplay_PowerUp = stringToDisplay_PowerUp + " " + TextManager.GetString ("Tutorial.Basics.11");
		DialogueManager.NewDialogue (DialogueManager.Personas.Inscribed, 
		                             stringToDisplay_PowerUp, 
		                             StaticValues.royalGuardColor, -1);

		waitForInput = InputState.ChargeAndFire;
		wantedPlayerCharge = 0.85f;
		chargeMessage = stringToDisplay_PowerUp;
		fireMessage = chargeMessage + " " + TextManager.GetString ("Tutorial.Basics.12");
		chargeAndFirePersona = DialogueManager.Personas.Inscribed;

		while (waitForInput != InputState.None)
			yield return new WaitForEndOfFrame ();

		The_Helper.Toggle (InGameInput.instance.energyContainer, false);
		InGameInput.FireButtonToggle (false);

		{
			float t = 0;
			while (t < 0.07f)
			{
				yield return new WaitForEndOfFrame ();
				t += Time.deltaTime;
			}
		}

		crack.sharedMaterial.SetEmissionColor (StaticValues.crackColor, 5f);

		{
			float t = 0;
			while (t < GameManager.timeBetweenTurns)
			{
				yield return new WaitForEndOfFrame ();
				t += Time.deltaTime;
			}
		}
		#endregion

		#region HUGE COIN DEMONSTRATION
		// Starts a 25-second scripted charge in MassCoinCharge, whose subscribers receive Charging
		// values of t / 25, for example 0.5 after 12.5 seconds. It runs until massCoinCharge_Time
		// is set to 0 after the player's shot.
		massCoinCharge_Time = 25;
		The_Helper.SmoothLookAt (mainCoin.transform, 
		                         The_Helper.XZ (target.position) + Vector3.up * mainCoin.transform.position.y, 
		                         GameManager.instance.transform.up, turnSpeed: 12);

		// Each player coin from index 1 onward gets the main coin's emission map and slowly turns
		// to the crack. Dialogue keys exist only for indexes 1 to 3, and any later coin gets an
		// empty line.
		for (int i = 1; i < TeamManager.PLAYER.coins.Count; i++)
		{
			string str = string.Empty;
			if (i == 1)
				str = TextManager.GetString ("Tutorial.Basics.13");
			else if (i == 2)
				str = TextManager.GetString ("Tutorial.Basics.14");
			else if (i == 3)
				str = TextManager.GetString ("Tutorial.Basics.15");

			DialogueManager.HideDialogueWindow ();
			ToggleCinematic (false);
			CameraManager.SetTarget (TeamManager.PLAYER.coins [i].transform);

			{
				float t = 0;
				while (t < 0.75f)
				{
					yield return new WaitForEndOfFrame ();
					t += Time.deltaTime;
				}
			}

			// The main coin's emission map is copied onto this coin's material through
			// Renderer.material.
			TeamManager.PLAYER.coins [i].GetComponent <Renderer> ().material.SetTexture ("_EmissionMap", 
			                                                                             mainCoin.GetComponent <Renderer> ().material.
			                                                                             GetTexture ("_EmissionMap"));
			{
				float t = 0;
				while (t < 0.75f)
				{
					yield return new WaitForEndOfFrame ();
					t += Time.deltaTime;
				}
			}

			DialogueManager.NewDialogue (DialogueManager.Personas.Inscribed, str, 
			                             StaticValues.royalGuardColor, 0);
			ToggleCinematic (true);
			The_Helper.SmoothLookAt (TeamManager.PLAYER.coins [i].transform, 
			                         The_Helper.XZ (target.position) + Vector3.up * TeamManager.PLAYER.coins [i].transform.position.y, 
			                         GameManager.instance.transform.up, turnSpeed: 2.5f);

			{
				float t = 0;
				// Skippable wait lasting the reading time that The_Helper estimates for the line.
				while (t < The_Helper.GetAverageReadingTime (str))
				{
					if (SKIP_DIALOGUE_TRIGGER)
					{
						SKIP_DIALOGUE_TRIGGER = false;
						
						break;
					}
					
					yield return new WaitForEndOfFrame ();
					t += Time.deltaTime;
				}
			}
		}

		ToggleCinematic (false);
		CameraManager.SetTarget (mainCoin.transform);

		{
			float t = 0;
			while (t < 1)
			{
				yield return new WaitForEndOfFrame ();
				t += Time.deltaTime;
			}
		}

		The_Helper.Toggle (InGameInput.instance.energyContainer, true);
		InGameInput.FireButtonToggle (true);

		waitForInput = InputState.ChargeAndFire;
		wantedPlayerCharge = 0.85f;
		chargeMessage = TextManager.GetString ("Tutorial.Basics.16");
		fireMessage = chargeMessage + " " + TextManager.GetString ("Tutorial.Basics.17");
		chargeAndFirePersona = DialogueManager.Personas.Inscribed;

		while (waitForInput != InputState.None)
			yield return new WaitForEndOfFrame ();

		// Setting massCoinCharge_Time to 0 ends the scripted charge, after which MassCoinCharge
		// sends Charging 1. Setting massCoinFire_Charge to 1 starts a full-charge scripted fire
		// with power-down in MassCoinFire.
		CrateHandler.Break ();

		massCoinCharge_Time = 0;
		massCoinFire_Charge = 1f;

		{
			float t = 0;
			while (t < 0.07f)
			{
				yield return new WaitForEndOfFrame ();
				t += Time.deltaTime;
			}
		}

		// After the final shot, the main coin turns slowly toward the crack, and then the crack is
		// hidden.
		The_Helper.SmoothLookAt (mainCoin.transform, crack.transform.position, Vector3.up, turnSpeed: 0.5f);

		crack.enabled = false;
		
		The_Helper.Toggle (InGameInput.instance.energyContainer, false);
		InGameInput.FireButtonToggle (false);

		{
			float t = 0;
			while (t < GameManager.timeBetweenTurns)
			{
				yield return new WaitForEndOfFrame ();
				t += Time.deltaTime;
			}
		}

		ToggleCinematic (true);
		CameraManager.SetTarget (TeamManager.ENEMY.coins [0].transform);

		DialogueManager.NewDialogue (DialogueManager.Personas.UnInscribed, 
		                             TextManager.GetString ("Tutorial.Basics.18"), 
		                             StaticValues.enemyColor, -1);
		
		{
			float t = 0;
			while (t < 6.66f)
			{
				if (SKIP_DIALOGUE_TRIGGER)
				{
					SKIP_DIALOGUE_TRIGGER = false;
					
					break;
				}
				
				yield return new WaitForEndOfFrame ();
				t += Time.deltaTime;
			}
		}

		CameraManager.SetTarget (TeamManager.ENEMY.coins [2].transform);

		DialogueManager.NewDialogue (DialogueManager.Personas.UnInscribed, 
		                             TextManager.GetString ("Tutorial.Basics.19"), 
		                             StaticValues.enemyColor, -1);
		
		{
			float t = 0;
			while (t < 7.66f)
			{
				if (SKIP_DIALOGUE_TRIGGER)
				{
					SKIP_DIALOGUE_TRIGGER = false;
					
					break;
				}
				
				yield return new WaitForEndOfFrame ();
				t += Time.deltaTime;
			}
		}

		CameraManager.SetTarget (TeamManager.ENEMY.coins [1].transform);

		DialogueManager.NewDialogue (DialogueManager.Personas.UnInscribed, 
		                             TextManager.GetString ("Tutorial.Basics.20"), 
		                             StaticValues.enemyColor, -1);
		
		{
			float t = 0;
			while (t < 1.66f)
			{
				if (SKIP_DIALOGUE_TRIGGER)
				{
					SKIP_DIALOGUE_TRIGGER = false;
					
					break;
				}
				
				yield return new WaitForEndOfFrame ();
				t += Time.deltaTime;
			}
		}

		// GameManager is told the lesson is over, then a hard reset stops every coroutine started
		// here, this one included.
		TutorialComplete ();
		#endregion
	}
	
	/// <summary>
	/// CURRENT_TUTORIAL is still set for Basics and Intermediate when this runs, so the Reset goes
	/// past its guard and performs the full hard reset.
	/// </summary>
	void TutorialComplete ()
	{
		GameManager.TutorialComplete ();
		Reset (false);
	}

	/// <summary>
	/// Attaches the arrow canvas to a coin at unit scale, 3 units along the coin's local forward,
	/// turned 90 degrees about X, and shows its arrows. Passing null detaches the canvas with
	/// worldPositionStays false and hides the arrows. Nothing happens when pointingArrows is unset.
	/// </summary>
	void ReparentVisualArrows (CoinManager cM)
	{
		if (!pointingArrows)
			return;
		
		if (cM)
		{
			pointingArrows.transform.SetParent (cM.transform, false);

			pointingArrows.transform.localScale = Vector3.one;
			pointingArrows.transform.localPosition = Vector3.forward * 3;
			pointingArrows.transform.localRotation = Quaternion.Euler (Vector3.right * 90);

			pointingArrows.GetComponentInChildren <MagicArrows> ().Toggle (true);
		}
		else
		{
			pointingArrows.transform.SetParent (null, false);

			pointingArrows.GetComponentInChildren <MagicArrows> ().Toggle (false);
		}
	}

	/// <summary>
	/// Intermediate lesson. It guides pre-game coin buying and the start of the match. In game, the
	/// player selects the coin MoveEvaluator picks, aims at its target and fires at a charge of
	/// 0.715. After the turn ends, the player enables a power-up on a later turn and fires once
	/// more at 0.2.
	/// </summary>
	IEnumerator Tutorial_1 ()
	{
		StartCoroutine (WaitForFullCoinAddition ());
		StartCoroutine (CoinAddition_VisualAid ());

		StartCoroutine (WaitForAim ());
		StartCoroutine (Aim_VisualAid ());
		
		StartCoroutine (WaitForChargeAndFire ());
		StartCoroutine (ChargeAndFire_VisualAid ());
		
		StartCoroutine (WaitForEnablePowerUp ());
		StartCoroutine (EnablePowerUp_VisualAid ());

		StartCoroutine (StartGame_VisualAid ());
		StartCoroutine (CoinSelection_VisualAid ());

		InGameInput.ToggleChargeLock (true);
		InGameInput.ToggleFireLock (true);

		PreGameInput.TogglePlayButton (false);
		
		yield return new WaitForEndOfFrame ();
		
		// The PreGameInput handler sets ALL_POINTS_SPENT and can clear the CoinAddition step by
		// itself.
		PreGameInput.instance.OnCoinAdded += PGI_OnCoinAddedHandler;
		InGameInput.instance.OnChargeUpdated += IGI_OnChargeUpdated;
		
		DialogueManager.NewDialogue (DialogueManager.Personas.Inscribed, 
		                             TextManager.GetString ("Tutorial.Intermediate.00"), 
		                             StaticValues.royalGuardColor, -1);

		// Pre-game loop: the player adds coins until none are available or the points are spent,
		// and then Play is unlocked. If coins become available again before the match starts, the
		// loop repeats.
		while (GameManager.gamePhase != GameManager.Phase.InGame)
		{
			waitForInput = InputState.CoinAddition;
			
			while (waitForInput == InputState.CoinAddition)
				yield return new WaitForEndOfFrame ();
			
			DialogueManager.NewDialogue (DialogueManager.Personas.Inscribed, 
			                             TextManager.GetString ("Tutorial.Intermediate.01"), 
			                             StaticValues.royalGuardColor, -1);

			// While PreGameInput.AVAILABLE_COINS is non-empty, Play stays disabled and the
			// CoinAddition step is re-armed every frame.
			while (PreGameInput.AVAILABLE_COINS.Count > 0)
			{
				PreGameInput.TogglePlayButton (false);
				waitForInput = InputState.CoinAddition;

				yield return new WaitForEndOfFrame ();
			}

			DialogueManager.NewDialogue (DialogueManager.Personas.Inscribed, 
			                             TextManager.GetString ("Tutorial.Intermediate.02"), 
			                             StaticValues.royalGuardColor, -1);

			PreGameInput.TogglePlayButton (true);
			waitForInput = InputState.StartGame;

			// Waits until either coins become available again or the match begins.
			while (PreGameInput.AVAILABLE_COINS.Count == 0 && GameManager.gamePhase != GameManager.Phase.InGame)
				yield return new WaitForEndOfFrame ();
		
			waitForInput = InputState.None;
			PreGameInput.TogglePlayButton (false);

			yield return new WaitForEndOfFrame ();
		}

		#region Disable Secondary Controls and Wait for Tutorial Trigger Here
		The_Helper.Toggle (InGameInput.instance.secondaryControls, false);
		
		TeamManager.PLAYER.OnCoinSelected += TM_OnCoinSelected;
		TeamManager.PLAYER.OnCoinDestroyed += TM_OnCoinDestroyed;
		
		// Picks the coin and target the lesson teaches with; if either is missing, a random coin
		// from the player's or the enemy team is used instead.
		Move bestMove = MoveEvaluator.GetBestMove (TeamManager.PLAYER, GameManager.GetOpposingTeams (TeamManager.PLAYER), 0);
		
		if (!bestMove.coinToUse)
			bestMove.coinToUse = TeamManager.PLAYER.coins.GetRandom ();
			
		if (!bestMove.coinToTarget)
			bestMove.coinToTarget = TeamManager.ENEMY.coins.GetRandom ();
			
		mainCoin = bestMove.coinToUse;

		// The first player coin other than mainCoin is selected, so the next step has the player
		// switch to mainCoin. With only one player coin, nothing is selected here.
		foreach (CoinManager cM in TeamManager.PLAYER.coins)
		{
			if (cM != mainCoin)
			{
				TeamManager.PLAYER.RqsSelect (cM, true);
				
				break;
			}
		}

		InGameInput.ALLOW_COIN_SELECTION = false;
		InGameInput.ToggleChargeLock (true);
		InGameInput.ToggleFireLock (true);
		InGameInput.ToggleStrafeLock (true);
		InGameInput.TogglePowerUpLock (true);

		The_Helper.Toggle (InGameInput.instance.energyContainer, false);
		InGameInput.FireButtonToggle (false);

		waitForInput = InputState.None;
		ToggleCinematic (true);
		
		DialogueManager.NewDialogue (DialogueManager.Personas.Inscribed, 
		                             TextManager.GetString ("Tutorial.Intermediate.03"), 
		                             StaticValues.royalGuardColor, -1);

		{
			float t = 0;
			while (t < 5.66f)
			{
				if (SKIP_DIALOGUE_TRIGGER)
				{
					SKIP_DIALOGUE_TRIGGER = false;
			
					break;
				}
		
				yield return new WaitForEndOfFrame ();
				t += Time.deltaTime;
			}
		}

		ToggleCinematic (false);
		CameraManager.isLocked = false;
		#endregion

		#region Enable Coin Selection Here
		DialogueManager.NewDialogue (DialogueManager.Personas.Inscribed, 
		                             TextManager.GetString ("Tutorial.Intermediate.04"), 
		                             StaticValues.royalGuardColor, -1);

		// Only the main coin's pick collider stays enabled, and its pick area is doubled; after
		// the selection every collider is enabled again.
		foreach (CoinManager cM in TeamManager.PLAYER.coins)
		{
			cM.GetComponentInChildren <EasierSelection> ().GetComponent <Collider> ().enabled = 
				cM == mainCoin;
		}

		mainCoin.ToggleEasySelection (true);
		mainCoin.GetComponentInChildren <EasierSelection> ().transform.localScale *= 2;

		// TM_OnCoinSelected clears this step as soon as mainCoin is selected.
		waitForInput = InputState.CoinSelection;

		while (waitForInput != InputState.None)
			yield return new WaitForEndOfFrame ();

		InGameInput.ALLOW_COIN_SELECTION = false;
		
		mainCoin.ToggleEasySelection (false);
		
		foreach (CoinManager cM in TeamManager.PLAYER.coins)
		{
			cM.GetComponentInChildren <EasierSelection> ().GetComponent <Collider> ().enabled = true;
		}
		#endregion

		#region Get main Coin to face target here and Charge a little above half before Firing (hint energy container)
		DialogueManager.NewDialogue (DialogueManager.Personas.Inscribed, 
		                             TextManager.GetString ("Tutorial.Intermediate.05"), 
		                             StaticValues.royalGuardColor, -1);

		target = bestMove.coinToTarget.transform;
		
		waitForInput = InputState.Aim;

		while (waitForInput != InputState.None)
			yield return new WaitForEndOfFrame ();

		InGameInput.ToggleStrafeLock (true);
		InGameInput.ToggleChargeLock (false);

		chargeMessage = TextManager.GetString ("Tutorial.Intermediate.06");
		fireMessage = chargeMessage;

		chargeAndFirePersona = DialogueManager.Personas.Inscribed;
		waitForInput = InputState.ChargeAndFire;
		// A wanted charge of 0.715 means fire unlocks once the charge is above 0.714, because of
		// the 0.001 margin.
		wantedPlayerCharge = 0.715f;

		The_Helper.Toggle (InGameInput.instance.energyContainer, true);

		while (waitForInput != InputState.None)
			yield return new WaitForEndOfFrame ();
		#endregion

		#region Turn Mechanics
		InGameInput.ToggleStrafeLock (false);
		InGameInput.ALLOW_COIN_SELECTION = true;
		InGameInput.ToggleCycleArrowsLock (false);

		The_Helper.Toggle (InGameInput.instance.secondaryControls, true);
		// Ending the player's turn early lets the opponent play before the next step.
		TeamManager.PLAYER.RqsEndTurnEarly ();

		{
			float t = 0;
			while (t < GameManager.timeBetweenTurns)
			{
				yield return new WaitForEndOfFrame ();
				t += Time.deltaTime;
			}
		}

		DialogueManager.NewDialogue (DialogueManager.Personas.Inscribed, 
		                             TextManager.GetString ("Tutorial.Intermediate.07"), 
		                             StaticValues.royalGuardColor, 0);
		
		// Waits for whichever is longer: the time DialogueManager reports left on the line, or 5
		// seconds.
		float displayDuration = Mathf.Max (DialogueManager.DURATION_LEFT, 5);
		
		{
			float t = 0;
			while (t < displayDuration)
			{
				yield return new WaitForEndOfFrame ();
				t += Time.deltaTime;
			}
		}
		#endregion

		#region Non-modal enable Powerup section
		// The power-up step starts without blocking; WaitForEnablePowerUp watches in the
		// background while the loop below runs.
		InGameInput.TogglePowerUpLock (false);

		waitForInput = InputState.EnablePowerUp;
		#endregion

		#region Modal Tutorial Telling PLayer to try enabling powerup section
		// Modal loop. It sets the step to None and waits for the player's turn to end and then
		// come back. It then locks input, charge, fire, arrow cycling and the camera, and asks for
		// a power-up. If the turn ends before one is enabled, the step is still EnablePowerUp and
		// the loop repeats.
		while (waitForInput != InputState.None)
		{
			DialogueManager.HideDialogueWindow ();
			waitForInput = InputState.None;

			while (GameManager.currentTeam == TeamManager.PLAYER)
				yield return new WaitForEndOfFrame ();

			while (GameManager.currentTeam != TeamManager.PLAYER)
				yield return new WaitForEndOfFrame ();
			
			InGameInput.ToggleInterractable (false);
			InGameInput.ToggleChargeLock (true);
			InGameInput.ToggleFireLock (true);
			InGameInput.ToggleCycleArrowsLock (true);
			InGameInput.ToggleCameraLock (true);

			CameraManager.SetMode (CameraMode.ThirdPerson, 0.5f);
			
			DialogueManager.NewDialogue (DialogueManager.Personas.Inscribed, 
			                             TextManager.GetString ("Tutorial.Intermediate.08"), 
			                             StaticValues.royalGuardColor, duration: -1);

			waitForInput = InputState.EnablePowerUp;

			while (waitForInput != InputState.None && GameManager.currentTeam == TeamManager.PLAYER)
				yield return new WaitForEndOfFrame ();
		}
		
		InGameInput.ToggleInterractable (true);
		InGameInput.ToggleCycleArrowsLock (false);
		InGameInput.ToggleCameraLock (false);

		InGameInput.ALLOW_COIN_SELECTION = true;
		
		chargeMessage = TextManager.GetString ("Tutorial.Intermediate.09");
		fireMessage = chargeMessage;
		chargeAndFirePersona = DialogueManager.Personas.Inscribed;

		yield return new WaitForEndOfFrame ();

		waitForInput = InputState.ChargeAndFire;
		// Low threshold: fire unlocks once the charge is above 0.199.
		wantedPlayerCharge = 0.2f;
		InGameInput.ToggleChargeLock (false);

		while (waitForInput != InputState.None)
			yield return new WaitForEndOfFrame ();

		DialogueManager.HideDialogueWindow ();

		TutorialComplete ();
		#endregion

	}

	/// <summary>
	/// Aim watcher. It unlocks strafing and, each frame, measures the angle between the coin's
	/// forward and the direction to target, both flattened to XZ. It stops when that angle is 5
	/// degrees or less, when the step changes, or when the coin or target is gone. It then stops
	/// the player's turning, locks strafing, snaps the coin onto the target and clears the step.
	/// </summary>
	IEnumerator WaitForAim ()
	{
		while (true)
		{
			while (waitForInput != InputState.Aim)
				yield return new WaitForEndOfFrame ();

			InGameInput.ToggleStrafeLock(false);

			ReparentVisualArrows (mainCoin);

			float angle = 0;
			do
			{
				if (!mainCoin || !target)
					break;
				angle = Vector3.Angle (The_Helper.XZ(mainCoin.transform.forward), The_Helper.XZ (target.position - mainCoin.transform.position));
				yield return new WaitForEndOfFrame ();
			}
			while (angle > 5 && waitForInput == InputState.Aim);

			TeamManager.PLAYER.degreesPerSecond = 0;
			InGameInput.ToggleStrafeLock (true);

			if (mainCoin && target)
			{
				// Spin is zeroed and the body is kept kinematic across one physics step while the
				// exact facing is written to both the Rigidbody and the transform. The body is
				// then made dynamic again and given a SmoothLookAt toward the target at the coin's
				// own height.
				mainCoin.GetComponent <Rigidbody> ().angularVelocity = Vector3.zero;
				mainCoin.GetComponent <Rigidbody> ().isKinematic = true;

				yield return new WaitForFixedUpdate ();

				Quaternion rot = Quaternion.LookRotation (The_Helper.XZ (target.position) - The_Helper.XZ (mainCoin.transform.position), Vector3.up);
				mainCoin.GetComponent <Rigidbody> ().MoveRotation (rot);
				mainCoin.transform.rotation = rot;

				mainCoin.GetComponent <Rigidbody> ().isKinematic = false;

				The_Helper.SmoothLookAt (mainCoin.transform, 
				                         The_Helper.XZ (target.position) + Vector3.up * mainCoin.transform.position.y, 
				                         Vector3.up, 
				                         turnSpeed: 0.25f);
			}

			// The step is cleared only if it is still Aim, so a step the lesson has already moved
			// on to is not overwritten; the other watchers follow the same rule.
			if (waitForInput == InputState.Aim)
				waitForInput = InputState.None;
		}
	}

	/// <summary>
	/// Charge-and-fire watcher. It shows the fire button, unlocks charging and resets FIRED. Each
	/// frame until IGI_OnChargeUpdated reports a Fired event, it unlocks or locks fire against
	/// wantedPlayerCharge. Afterwards it locks both charging and fire again.
	/// </summary>
	IEnumerator WaitForChargeAndFire ()
	{
		while (true)
		{
			while (waitForInput != InputState.ChargeAndFire)
				yield return new WaitForEndOfFrame ();

			InGameInput.FireButtonToggle (true);
			InGameInput.ToggleChargeLock (false);
			InGameInput.ToggleFireLock (true);

			FIRED = false;

			float diff = 0;
			do
			{
				// Fire unlocks when diff is under 0.001, which includes any overcharge. For
				// example, with a wanted charge of 0.5, a charge of 0.4995 gives 0.0005 and
				// unlocks fire, while 0.49 gives 0.01 and keeps it locked. The matching prompt is
				// re-sent every frame.
				diff = wantedPlayerCharge - currentCharge;

				if (diff < 0.001f)
				{
					DialogueManager.NewDialogue (chargeAndFirePersona, fireMessage, StaticValues.royalGuardColor, -1);
					InGameInput.ToggleFireLock (false);
				}
				else
				{
					DialogueManager.NewDialogue (chargeAndFirePersona, chargeMessage, StaticValues.royalGuardColor, -1);
					InGameInput.ToggleFireLock (true);
				}

				yield return new WaitForEndOfFrame ();
			}
			while (!FIRED);
			
			InGameInput.ToggleChargeLock (true);
			InGameInput.ToggleFireLock (true);
			
			if (waitForInput == InputState.ChargeAndFire)
				waitForInput = InputState.None;
		}
	}

	/// <summary>
	/// Unlocks power-ups and waits until any of Strength, Return, Fellowship or Darkening is
	/// active. Each frame, the player's energy is raised to at least the cost of Strength.
	/// </summary>
	IEnumerator WaitForEnablePowerUp ()
	{
		while (true)
		{
			while (waitForInput != InputState.EnablePowerUp)
				yield return new WaitForEndOfFrame ();

			InGameInput.TogglePowerUpLock (false);
			
			while (!TeamManager.PLAYER.IsPowerUpActive (PowerUp.Strength) && 
			       !TeamManager.PLAYER.IsPowerUpActive (PowerUp.Return) &&
			       !TeamManager.PLAYER.IsPowerUpActive (PowerUp.Fellowship) &&
			       !TeamManager.PLAYER.IsPowerUpActive (PowerUp.Darkening))
			{
				TeamManager.PLAYER.energy = Mathf.Max (TeamManager.PLAYER.energy, StaticValues.PowerUpCost (PowerUp.Strength));

				yield return new WaitForEndOfFrame();
			}

			if (waitForInput == InputState.EnablePowerUp)
				waitForInput = InputState.None;

			yield return new WaitForEndOfFrame ();
		}
	}

	/// <summary>
	/// Resets ALL_POINTS_SPENT each time the CoinAddition step starts, then clears the step once
	/// PGI_OnCoinAddedHandler sets the flag.
	/// </summary>
	IEnumerator WaitForFullCoinAddition ()
	{
		while (true)
		{
			while (waitForInput != InputState.CoinAddition)
				yield return new WaitForEndOfFrame ();

			ALL_POINTS_SPENT = false;

			while (!ALL_POINTS_SPENT)
				yield return new WaitForEndOfFrame ();
			
			if (waitForInput == InputState.CoinAddition)
				waitForInput = InputState.None;

			yield return new WaitForEndOfFrame ();
		}
	}

	/// <summary>
	/// While the Aim step lasts, it shows the right arrow when the signed angle around world up
	/// from the coin's forward to the target is positive, and the left arrow when it is negative;
	/// at exactly 0 the arrows stay as they were. On leaving the step it hides both arrows, plays
	/// the Play clip and detaches the canvas.
	/// </summary>
	IEnumerator Aim_VisualAid ()
	{
		while (true)
		{
			while (waitForInput != InputState.Aim)
				yield return new WaitForEndOfFrame ();

			ReparentVisualArrows (mainCoin);

			while (waitForInput == InputState.Aim)
			{
				if (!mainCoin || !target)
					break;

				if (The_Helper.AngleSigned (mainCoin.transform.forward, target.position - mainCoin.transform.position, Vector3.up) > 0)
				{
					MagicArrowsHelperMethods.Toggle (MagicArrows.RIGHT, true);
					MagicArrowsHelperMethods.Toggle (MagicArrows.LEFT, false);
				}
				else if (The_Helper.AngleSigned (mainCoin.transform.forward, target.position - mainCoin.transform.position, Vector3.up) < 0)
				{
					MagicArrowsHelperMethods.Toggle (MagicArrows.RIGHT, false);
					MagicArrowsHelperMethods.Toggle (MagicArrows.LEFT, true);
				}

				yield return new WaitForEndOfFrame ();
			}

			MagicArrowsHelperMethods.Toggle (MagicArrows.RIGHT, false);
			MagicArrowsHelperMethods.Toggle (MagicArrows.LEFT, false);

			AudioManager.PlayClip (AudioManager.AudioClips.Play, 1f);

			ReparentVisualArrows (null);

			yield return new WaitForEndOfFrame ();
		}
	}

	/// <summary>
	/// The hand first goes to the screen point at fractions (0.65, 0.3), then onto fireButton with
	/// a value of 0.7, and the drag animation starts only after that move calls back. While the
	/// step lasts it repeats: drag begin, a hold of up to 1.5 seconds, drag end.
	/// </summary>
	IEnumerator ChargeAndFire_VisualAid ()
	{
		while (true)
		{
			while (waitForInput != InputState.ChargeAndFire)
				yield return new WaitForEndOfFrame ();

			MagicHand.Request_MoveTo (0.65f, 0.3f);
			MagicHand.Toggle (true);
			bool done = false;
			MagicHand.Request_MoveTo (fireButton, 0.7f, delegate
			                          {
				done = true;
			});
			while (!done)
				yield return new WaitForEndOfFrame ();

			while (waitForInput == InputState.ChargeAndFire)
			{
				MagicHand.Request_Action (MagicHand.Actions.DragBegin);

				float t = 0;
				while (t < 1.5f)
				{
					if (waitForInput != InputState.ChargeAndFire)
						break;
					yield return new WaitForEndOfFrame ();
					t += Time.deltaTime;
				}

				MagicHand.Request_Action (MagicHand.Actions.DragEnd);
				yield return new WaitForEndOfFrame ();
			}
			MagicHand.Toggle (false);

			yield return new WaitForEndOfFrame ();
		}
	}

	IEnumerator EnablePowerUp_VisualAid ()
	{
		while (true)
		{
			while (waitForInput != InputState.EnablePowerUp)
				yield return new WaitForEndOfFrame ();

			// The player's last selected coin becomes mainCoin, which also changes the coin that
			// the later steps use.
			mainCoin = TeamManager.PLAYER.lastSelectedCoin;

			// The pick area is set to scale 2 and restored from initScale at the end.
			Vector3 initScale = mainCoin.GetComponentInChildren <EasierSelection> ().transform.localScale;
			mainCoin.GetComponentInChildren <EasierSelection> ().transform.localScale = Vector3.one * 2;

			// Other coins move to Ignore Raycast so that taps can only hit the main coin; the end
			// of this method and Reset put them back on Coin and CoinSelect.
			foreach (CoinManager cM in The_Helper.GetComponentsInScene <CoinManager> (false))
			{
				if (cM != mainCoin)
				{
					cM.gameObject.layer = LayerMask.NameToLayer ("Ignore Raycast");
					
					if (cM.GetComponentInChildren <EasierSelection> ())
						cM.GetComponentInChildren <EasierSelection> ().gameObject.layer = LayerMask.NameToLayer ("Ignore Raycast");
				}
			}

			MagicHand.Request_MoveTo (0.6f, 0.6f);
			MagicHand.Toggle (true);
			bool done = false;
			MagicHand.Request_MoveTo (coinPosition, 0.5f, delegate
			                          {
				done = true;
			});
			while (!done)
				yield return new WaitForEndOfFrame ();

			// The hand clicks the coin about every half second until the power-up container opens
			// or the step ends.
			while (!The_Helper.IsActive (InGameInput.instance.powerUpButtonContainer) && waitForInput == InputState.EnablePowerUp)
			{
				done = false;
				MagicHand.Request_Action (MagicHand.Actions.Click, delegate
				                          {
					done = true;
				});
				while (!done)
					yield return new WaitForEndOfFrame ();

				float t = 0;
				while (t < 0.5f)
				{
					if (The_Helper.IsActive (InGameInput.instance.powerUpButtonContainer))
						break;
					yield return new WaitForEndOfFrame ();
					t += Time.deltaTime;
				}

				yield return new WaitForEndOfFrame ();
			}

			done = false;
			yield return new WaitForEndOfFrame ();
			yield return new WaitForEndOfFrame ();
			MagicHand.Request_MoveTo (powerUpStrength, 0.5f, delegate
			                          {
				done = true;
			});
			while (!done)

				yield return new WaitForEndOfFrame ();

			// Then the hand clicks the Strength button until the container closes; this loop does
			// not check waitForInput.
			while (The_Helper.IsActive (InGameInput.instance.powerUpButtonContainer))
			{
				done = false;
				MagicHand.Request_Action (MagicHand.Actions.Click, delegate
				                          {
					done = true;
				});
				while (!done)
					yield return new WaitForEndOfFrame ();

				float t = 0;
				while (t < 0.5f)
				{
					if (!The_Helper.IsActive (InGameInput.instance.powerUpButtonContainer))
						break;
					yield return new WaitForEndOfFrame ();
					t += Time.deltaTime;
				}

				yield return new WaitForEndOfFrame ();
			}

			mainCoin.GetComponentInChildren <EasierSelection> ().transform.localScale = initScale;
			
			foreach (CoinManager cM in The_Helper.GetComponentsInScene <CoinManager> (false))
			{
				cM.gameObject.layer = LayerMask.NameToLayer ("Coin");
					
				if (cM.GetComponentInChildren <EasierSelection> ())
					cM.GetComponentInChildren <EasierSelection> ().gameObject.layer = LayerMask.NameToLayer ("CoinSelect");
			}		

			MagicHand.Toggle (false);
			yield return new WaitForEndOfFrame ();
		}
	}

	/// <summary>
	/// Turns PreGameInput's selectable highlighting on for the CoinAddition step and off when it
	/// ends.
	/// </summary>
	IEnumerator CoinAddition_VisualAid ()
	{
		while (true)
		{
			while (waitForInput != InputState.CoinAddition)
				yield return new WaitForEndOfFrame ();

			PreGameInput.RefreshSelectables (true);

			while (waitForInput == InputState.CoinAddition)
				yield return new WaitForEndOfFrame ();

			// The hand is hidden only when the step ended in None.
			if (waitForInput == InputState.None)
				MagicHand.Toggle (false);

			PreGameInput.RefreshSelectables (false);

			yield return new WaitForEndOfFrame ();
		}
	}

	/// <summary>
	/// While the StartGame step lasts and the match has not begun, the hand clicks the confirm
	/// button whenever it is active in the hierarchy and the play button otherwise, about once per
	/// second.
	/// </summary>
	IEnumerator StartGame_VisualAid ()
	{
		while (true)
		{
			while (waitForInput != InputState.StartGame)
				yield return new WaitForEndOfFrame ();

			MagicHand.Request_MoveTo (0.65f, 0.35f);
			
			while (GameManager.gamePhase != GameManager.Phase.InGame && waitForInput == InputState.StartGame)
			{
				while (confirmButton.gameObject.activeInHierarchy && waitForInput == InputState.StartGame)
				{
					if (GameManager.gamePhase == GameManager.Phase.InGame)
						break;

					MagicHand.Toggle (true);
					bool done = false;
					MagicHand.Request_MoveTo (confirmButton, 0.5f, delegate
					                          {
						done = true;
					});
					while (!done && waitForInput == InputState.StartGame)
						yield return new WaitForEndOfFrame ();
					MagicHand.Toggle (true);
					MagicHand.Request_Action (MagicHand.Actions.Click);

					float t = 0;
					while (t < 1)
					{
						if (waitForInput != InputState.StartGame ||
						    !confirmButton.gameObject.activeInHierarchy)
							break;
						yield return new WaitForEndOfFrame ();
						t += Time.deltaTime;
					}
				}

				while (!confirmButton.gameObject.activeInHierarchy && waitForInput == InputState.StartGame)
				{
					if (GameManager.gamePhase == GameManager.Phase.InGame)
						break;
					
					MagicHand.Toggle (true);
					bool done = false;
					MagicHand.Request_MoveTo (playButton, 0.5f, delegate
					                          {
						done = true;
					});
					while (!done && waitForInput == InputState.StartGame)
						yield return new WaitForEndOfFrame ();
					MagicHand.Toggle (true);
					MagicHand.Request_Action (MagicHand.Actions.Click);
					
					float t = 0;
					while (t < 1)
					{
						if (waitForInput != InputState.StartGame)
							break;
						yield return new WaitForEndOfFrame ();
						t += Time.deltaTime;
					}
				}

				yield return new WaitForEndOfFrame ();
			}

			MagicHand.Toggle (false);

			yield return new WaitForEndOfFrame ();
		}
	}

	IEnumerator CoinSelection_VisualAid ()
	{
		while (true)
		{
			while (waitForInput != InputState.CoinSelection)
				yield return new WaitForEndOfFrame ();

			// Without a main coin, it retries on the next frame.
			if (!mainCoin)
			{
				yield return new WaitForEndOfFrame ();

				continue;
			}

			MagicHand.Request_MoveTo (0.5f, 0.5f);
			MagicHand.Toggle (true);
			bool done = false;
			{
				Vector2 screenSpace = Camera.main.WorldToScreenPoint (mainCoin.transform.position);
				// Here Request_MoveTo takes screen fractions, the pixel position divided by the
				// screen size; for example, x = 960 on a 1920-wide screen gives 0.5.
				MagicHand.Request_MoveTo (screenSpace.x / Screen.width, screenSpace.y / Screen.height, 0.5f, delegate
				                          {
					done = true;
				});
			}
			while (!done)
				yield return new WaitForEndOfFrame ();

			while (waitForInput == InputState.CoinSelection)
			{
				if (!mainCoin)
				{
					yield return new WaitForEndOfFrame ();
					continue;
				}
				MagicHand.Request_Action (MagicHand.Actions.Click);

				float t = 0;
				while (t < 1)
				{
					// Strafing and coin selection are re-enabled on every frame of this step,
					// while the hand follows the coin.
					InGameInput.ToggleStrafeLock (false);
					InGameInput.ALLOW_COIN_SELECTION = true;

					Vector2 screenSpace = Camera.main.WorldToScreenPoint (mainCoin.transform.position).DivideBy (new Vector2 (Screen.width, Screen.height));
					MagicHand.Request_MoveTo (screenSpace.x, screenSpace.y);

					// A fraction outside 0 to 1 means the coin is off screen; for example, x =
					// 2304 on a 1920-wide screen gives 1.2. The arrows then show which way to turn
					// from the last selected coin.
					if (screenSpace.x < 0 || 
					    screenSpace.x > 1 ||
					    screenSpace.y < 0 ||
					    screenSpace.y > 1)
					{
						if (The_Helper.AngleSigned (TeamManager.PLAYER.lastSelectedCoin.transform.forward,
						                            mainCoin.transform.position - TeamManager.PLAYER.lastSelectedCoin.transform.position,
						                            Vector3.up) > 0)
			           			    {
							MagicArrowsHelperMethods.Toggle (MagicArrows.RIGHT, true);
							MagicArrowsHelperMethods.Toggle (MagicArrows.LEFT, false);
						}
						else if (The_Helper.AngleSigned (TeamManager.PLAYER.lastSelectedCoin.transform.forward,
						                                 mainCoin.transform.position - TeamManager.PLAYER.lastSelectedCoin.transform.position,
						                                 Vector3.up) < 0)
						{
							MagicArrowsHelperMethods.Toggle (MagicArrows.RIGHT, false);
							MagicArrowsHelperMethods.Toggle (MagicArrows.LEFT, true);
						}
					}
					else
					{
						MagicArrowsHelperMethods.Toggle (MagicArrows.LEFT, false);
						MagicArrowsHelperMethods.Toggle (MagicArrows.RIGHT, false);
					}

					if (waitForInput != InputState.CoinSelection)
						break;

					yield return new WaitForEndOfFrame ();
					t += Time.deltaTime;
				}

				yield return new WaitForEndOfFrame ();
			}

			MagicHand.Toggle (false);
			MagicArrowsHelperMethods.Toggle (MagicArrows.LEFT, false);
			MagicArrowsHelperMethods.Toggle (MagicArrows.RIGHT, false);

			yield return new WaitForEndOfFrame ();
		}
	}

	/// <summary>
	/// Scripted fire. It sends Fired with the stored charge and waits
	/// InGameInput.POWERING_DOWN_DELAY. It then counts the charge down by deltaTime ×
	/// POWERING_DOWN_SPEED per frame, sending PoweringDown each frame and then a final 0, and
	/// clears massCoinFire_Charge. With a charge of 1 and a speed of 2, the countdown would last
	/// about half a second.
	/// </summary>
	IEnumerator MassCoinFire ()
	{
		while (true)
		{
			while (massCoinFire_Charge <= 0)
				yield return new WaitForEndOfFrame ();

			float coinCharge = massCoinFire_Charge;

			if (OnChargeUpdated != null)
				OnChargeUpdated.Invoke (InGameInput.FiringState.Fired, coinCharge);
			
			{
				float t = 0;
				while (t < InGameInput.POWERING_DOWN_DELAY)
				{
					yield return new WaitForEndOfFrame ();
					t += Time.deltaTime;
				}
			}

			for (float t = coinCharge; t > 0; t -= Time.deltaTime * InGameInput.POWERING_DOWN_SPEED)
			{
				if (OnChargeUpdated != null)
					OnChargeUpdated.Invoke (InGameInput.FiringState.PoweringDown, t);

				yield return new WaitForEndOfFrame ();
			}

			if (OnChargeUpdated != null)
				OnChargeUpdated.Invoke (InGameInput.FiringState.PoweringDown, 0);

			massCoinFire_Charge = 0;
		}
	}

	/// <summary>
	/// Scripted charge. It sends Charging with t / chargeTime every frame, for example 0.5 after
	/// 12.5 of 25 seconds. It stops early once massCoinCharge_Time is 0 or below, then sends
	/// Charging 1 and clears the time. The duration is copied at the start, so a new positive value
	/// does not change a running charge.
	/// </summary>
	IEnumerator MassCoinCharge ()
	{
		while (true)
		{
			while (massCoinCharge_Time <= 0)
				yield return new WaitForEndOfFrame ();

			float chargeTime = massCoinCharge_Time;

			for (float t = 0; t < chargeTime; t += Time.deltaTime)
			{
				if (OnChargeUpdated != null)
					OnChargeUpdated.Invoke (InGameInput.FiringState.Charging, t / chargeTime);

				yield return new WaitForEndOfFrame ();

				if (massCoinCharge_Time <= 0)
					break;
			}

			if (OnChargeUpdated != null)
				OnChargeUpdated.Invoke (InGameInput.FiringState.Charging, 1);

			massCoinCharge_Time = 0;
		}
	}

	/// <summary>
	/// Feeds WaitForChargeAndFire: a Fired event sets FIRED, and every event updates currentCharge.
	/// </summary>
	void IGI_OnChargeUpdated (InGameInput.FiringState firingState, float currentCharge)
	{
		if (firingState == InGameInput.FiringState.Fired)
			FIRED = true;

		this.currentCharge = currentCharge;
	}
	
	/// <summary>
	/// Runs after each pre-game coin addition. Points count as spent when no coins remain available
	/// or the player's points reach StaticValues.BASE_STARTING_POINTS. In that case the
	/// CoinAddition step is cleared; otherwise the buy prompt is shown again.
	/// </summary>
	void PGI_OnCoinAddedHandler (CoinManager cM)
	{
		ALL_POINTS_SPENT = PreGameInput.AVAILABLE_COINS.Count == 0 || TeamManager.PLAYER.currentPoints >= StaticValues.BASE_STARTING_POINTS;
		
		if (ALL_POINTS_SPENT && waitForInput == InputState.CoinAddition)
			waitForInput = InputState.None;
		
		if (!ALL_POINTS_SPENT)
		{
			DialogueManager.NewDialogue (DialogueManager.Personas.Inscribed, 
			                             TextManager.GetString ("Tutorial.Intermediate.01"), 
			                             StaticValues.royalGuardColor,
			                             -1);
		}
	}

	/// <summary>
	/// Only a selection of mainCoin during the CoinSelection step clears it.
	/// </summary>
	void TM_OnCoinSelected (CoinManager cM)
	{
		if (cM == mainCoin)
		{
			if (waitForInput == InputState.CoinSelection)
				waitForInput = InputState.None;
		}
	}

	/// <summary>
	/// Detaches the arrow canvas when the main coin, which it may be attached to, is destroyed;
	/// other coins are ignored.
	/// </summary>
	void TM_OnCoinDestroyed (TeamManager owner, CoinManager cM, CoinManager.DestroyedReason reason)
	{
		if (cM == mainCoin)
		{
			ReparentVisualArrows (null);
		}
	}
}
