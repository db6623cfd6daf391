	/*
	 * Turns button, axis and touch input into game actions while the game phase is InGame, and
	 * drives the in-game HUD. A shot is charged through the FiringState cycle Idle, Charging, then
	 * Fired or PoweringDown, and back to Idle. Each charge change is sent through OnChargeUpdated,
	 * and power-up clicks are sent through OnPowerUpRequested. The static methods act on the
	 * singleton instance and return quietly when there is none. This lets other code toggle locks,
	 * turns and menus at any time. Every frame, Update also derives strafe from drags, drains
	 * leftover charge and refreshes the fill bars and power-up gems.
	 */
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	using Lean;

	public class InGameInput : Singleton<InGameInput>
	{
		#region VARIABLES

		/// <summary>
		/// It has no initializer, so it is 0, and Fire's PowerDown call switches to PoweringDown at
		/// once instead of scheduling it.
		/// </summary>
		public static readonly float POWERING_DOWN_DELAY;
		public static readonly float POWERING_DOWN_SPEED_MULTIPLIER = 2;
		/// <summary>
		/// Drain rate per second as a fraction of full charge. With MAX_CHARGE_TIME 2, charging
		/// adds 0.5 per second and draining removes 2/2 = 1 per second, so a full bar empties in
		/// half the charge time.
		/// </summary>
		public static float POWERING_DOWN_SPEED { get { return POWERING_DOWN_SPEED_MULTIPLIER / GameManager.MAX_CHARGE_TIME; } }
		public static readonly float POWER_UP_TRANSITION_DURATION = .375f;
		/// <summary>
		/// Fire with less charge than this is turned into Cancel.
		/// </summary>
		public static readonly float MIN_CHARGE_TO_FIRE = .1f;
		public static float currentTime = 0;
		public static float strafeLeftRight { get; private set; }
		public static float currentCharge { get; private set; }
		/// <summary>
		/// Written by other code and read only by Visualize, which scales it against 18.
		/// </summary>
		public static float currentEnergy { private get; set; }
		public static bool ALLOW_COIN_SELECTION = true;
		private float sensitivity = 5;

		public event OnChargeUpdatedHandler OnChargeUpdated;
		public delegate void OnChargeUpdatedHandler(FiringState state, float currentCharge);

		public event OnPowerUpRequestedHandler OnPowerUpRequested;
		public delegate void OnPowerUpRequestedHandler(PowerUp pU);

		public enum FiringState { Idle, Charging, PoweringDown, Fired };

		public Image chargeVisualizer;
		public Image energyVisualizer, timeVisualizer;
		public float chargeMaxFill;
		public float energyMaxFill, timeMaxFill;
		public Color chargeNormal, chargePoweredUp;

		public CanvasGroup powerUpButtonContainer, secondaryControls, energyContainer, fireButton;
		public CanvasGroup timeContainer;
		public CanvasGroup preferencesButton,exitButton;
		public Image[] powerUpGems;
		public float brightnessActive, brightnessInactive;

		public Sprite buttonFirePoweredUp;
		public Sprite buttonFireNormal;
		public Button buttonNext, buttonPrevious, buttonInfo, buttonCamera;

		private FiringState _state;
		private bool chargedByJoystick;

		public FiringState state
		{
			get { return _state; }
			// The checks read the old state through the getter, so _state must be assigned last.
			// Leaving Charging for PoweringDown or Fired disables the fire button. Only the move
			// from PoweringDown to Idle enables it again, on the player's turn and without a fire
			// lock.
			set
			{
				// pressed another key while charging
				if (state == FiringState.Charging)
					if (value == FiringState.PoweringDown || value == FiringState.Fired)
						buttonFire.interactable = false;

				if (state == FiringState.PoweringDown && value == FiringState.Idle)
					if (isPlayerTurn && !fireLocked)
						buttonFire.interactable = true;

				_state = value;
			}
		}

		public Button[] powerUpButtons;
		public Button buttonFire;
		public CanvasGroup inGameUI;

		private bool isPlayerTurn;
		private bool strafeLocked;
		private bool chargeLocked;
		private bool arrowsLocked;
		private bool cameraLocked;
		private bool fireLocked;
		private bool powerUpLocked;

        #endregion

        void OnApplicationPause(bool pause) {
        }

		/// <summary>
		/// Arrow and camera locks are left as they are.
		/// </summary>
		public static void ClearRestrictions()
		{
            ALLOW_COIN_SELECTION = true;
			TogglePowerUpLock(false);
			ToggleFireLock(false);
			ToggleChargeLock(false);
			ToggleStrafeLock(false);
		}

		#region OVERRIDE

		/// <summary>
		/// The loop below assumes powerUpGems and powerUpButtons each hold at least NUM_POWERUPS
		/// entries.
		/// </summary>
		protected override void Initialize()
		{
			PowerUpButtonsHide();
			Toggle(false);
			PowerUpFireButton(false);

			chargeVisualizer.fillAmount = 0;
			energyVisualizer.fillAmount = 0;

            PowerUpButtonsHide();

			The_Helper.Toggle(powerUpButtonContainer,false);
			
			ToggleCycleArrowsLock(false);
			ToggleCameraLock(false);

			ToggleFireLock(false);
			ToggleChargeLock(false);
			TogglePowerUpLock(false);
			ToggleStrafeLock(false);

			// A zero scale lets the first open grow the panel from nothing.
			powerUpButtonContainer.transform.localScale = Vector3.zero;

			LeanTouch.OnFingerUp += OnFingerUp;
			for (int i = 0; i < (int)PowerUp.NUM_POWERUPS; i++)
			{
				powerUpGems[i].color = The_Helper.AdjustBrightness(powerUpGems[i].color, brightnessInactive);
				powerUpGems[i].transform.localScale = Vector3.one;
				powerUpButtons[i].interactable = false;
			}

			FireButtonToggle(true);
		}

		protected override void DeInitialize()
		{
			LeanTouch.OnFingerUp -= OnFingerUp;
		}

		/// <summary>
		/// Lifting any finger during play closes an open power-up panel. PowerUpButtonsHide does
		/// nothing when the panel is already hidden.
		/// </summary>
		private void OnFingerUp(LeanFinger obj)
		{
			if (GameManager.gamePhase != GameManager.Phase.InGame) return;
			PowerUpButtonsHide();
		}

		#endregion

		#region MENU

		public void ShowInfo()
		{
			MenuManager.ShowInGameInfo();
		}

		public void ShowPreferences()
		{
			ConfirmationManager.Display_Preferences();
		}

		public static void OnShowPreferences()
		{
			if (!instance) return;
			// Stays disabled until OnHideMenus enables both menu buttons again.
			instance.preferencesButton.interactable = false;
		}

		public void ShowExit()
		{
			ConfirmationManager.Display_ExitLevel();
		}

		public static void OnShowExit()
		{
			if (!instance) return;
			instance.exitButton.interactable = false;
		}

		public static void OnHideMenus()
		{
			if (!instance) return;
			instance.preferencesButton.interactable = true;
			instance.exitButton.interactable = true;
		}

		#endregion

		#region UPDATE

		void Update()
		{
			if (GameManager.gamePhase != GameManager.Phase.InGame) return;

			if (Input.GetButtonUp("Camera")) ChangeCamera();

			if (isPlayerTurn)
			{
				// The else-if chain allows one action per frame, and Cancel has priority. Charge
				// runs every frame the axis is held but returns unless the state is Idle, so the
				// coroutine is not restarted.
				if (Input.GetButtonUp("Cancel") || Input.GetAxis("Cancel") > 0) Cancel();
				else if (Input.GetButtonDown("Fire") || Input.GetAxis("Fire") > 0)
				{
					chargedByJoystick = true;
					Charge();
				}
				else if (Input.GetButtonUp("Fire") || (chargedByJoystick && Input.GetAxis("Fire") == 0 && (currentCharge > 0 || state == FiringState.PoweringDown))) Fire();
				else if (Input.GetButtonUp("Previous")) PreviousCoin();
				else if (Input.GetButtonUp("Next")) NextCoin();
			}

			Vector2 screenDelta = Vector2.zero;
			if (isPlayerTurn && !strafeLocked)
					screenDelta = LeanTouch.ScaledSoloDragDelta * sensitivity / (Time.deltaTime * Screen.width);

			// Strafe needs a mostly horizontal drag. A delta of (3, 1) strafes at 3, but (3, 2.5)
			// gives 0. Strafe is also zero while charging.
			if (Mathf.Abs(screenDelta.x) > 1.5f * Mathf.Abs(screenDelta.y) && state != FiringState.Charging)
				strafeLeftRight = screenDelta.x;
			else strafeLeftRight = 0;

			// Drains after a cancel or fire, and also drains any charge left over in Idle. At a
			// drain rate of 1, a charge of 0.6 takes 0.6 s. On reaching 0 it reports Idle, and the
			// setter re-enables the fire button.
			if (state == FiringState.PoweringDown || (state == FiringState.Idle && currentCharge > 0))
			{
				currentCharge = Mathf.Clamp01(currentCharge - POWERING_DOWN_SPEED * Time.deltaTime);
				if (OnChargeUpdated != null) OnChargeUpdated(FiringState.PoweringDown, currentCharge);
				if (currentCharge == 0)
				{
					if (OnChargeUpdated != null) OnChargeUpdated(FiringState.Idle, 0);
					state = FiringState.Idle;
				}
			}

			Visualize();
		}

		#endregion

		#region GENERIC

		public static void Toggle(bool on)
		{
			if (!instance || !instance.inGameUI) return;
			The_Helper.Toggle(instance.inGameUI, on);

			if (on)
			{
				// Level 0 hides the secondary controls, the power-up panel and the energy bar, and
				// locks strafe, charge and fire. The turn timer shows unless the game is single
				// player with one actual player.
				The_Helper.Toggle(instance.secondaryControls,GameManager.instance.levelId != 0);
				The_Helper.Toggle(instance.powerUpButtonContainer,GameManager.instance.levelId != 0);
				The_Helper.Toggle(instance.energyContainer, GameManager.instance.levelId != 0);
				The_Helper.Toggle(instance.timeContainer, !GameManager.IS_SINGLE_PLAYER || GameManager.numActualPlayers > 1);

				ToggleStrafeLock(GameManager.instance.levelId == 0);
				ToggleChargeLock(GameManager.instance.levelId == 0);
				ToggleFireLock(GameManager.instance.levelId == 0);
			}
		}

		public static void TogglePlayerTurn(bool on)
		{ 
			if (!instance) return;
			// Cancel runs before the turn flag is cleared, so a charge in progress moves to
			// PoweringDown.
			if (!on) instance.Cancel();
			ToggleInterractable(on);
			instance.isPlayerTurn = on;
		}

		public static void ToggleInterractable(bool on)
		{
			if (!instance) return;
			instance.buttonFire.interactable = on && !instance.fireLocked;
			instance.buttonNext.interactable = on && !instance.arrowsLocked;
			instance.buttonPrevious.interactable = on && !instance.arrowsLocked;
			// The camera button ignores on and follows only its lock.
			instance.buttonCamera.interactable = !instance.cameraLocked;
			instance.buttonInfo.interactable = on;
		}

        #endregion

        #region POWER UPS

        public void PowerUpClicked(int powerUpID)
		{
			if (OnPowerUpRequested != null) OnPowerUpRequested((PowerUp)powerUpID);
			// A pending auto-close is dropped first. _PowerUpShowHide(false) toggles without
			// sound, so an open panel closes.
			CancelInvoke("_PowerUpShowHide");
			_PowerUpShowHide(false);

		}

		public static void PowerUpButtonsHide()
		{
			if (!instance) return;
			if (The_Helper.IsActive(instance.powerUpButtonContainer))
				PowerUpButtonsToggle();
		}

		public static void PowerUpButtonsToggle()
		{
			if (!instance) return;
			instance._PowerUpShowHide();
		}

		#endregion

		#region CHARGE AND FIRE

		public void Charge()
		{
			// Charging needs an interactable fire button and an Idle state. The camera stays
			// locked until Cancel or Fire, and those unlock it only outside level 0.
			if (!buttonFire.interactable) return;
			if (state != FiringState.Idle) return;
			PowerUpButtonsHide();
			state = FiringState.Charging;

			CameraManager.isLocked = true;

			// StopCoroutine with a name stops only coroutines started with that name, which is how
			// this one is started.
			StopCoroutine("_Charge");
			StartCoroutine("_Charge");
		}

		/// <summary>
		/// Charge rises by deltaTime / MAX_CHARGE_TIME each frame and holds at 1, with events sent
		/// only while below 1. The loop never ends, so Cancel or Fire must stop it.
		/// </summary>
		IEnumerator _Charge()
		{
			currentCharge = 0;
			while (true)
			{
				if (currentCharge < 1)
				{
					currentCharge = Mathf.Clamp01(currentCharge + Time.deltaTime / GameManager.MAX_CHARGE_TIME);
					if (OnChargeUpdated != null) OnChargeUpdated(FiringState.Charging, currentCharge);
				}
				yield return new WaitForEndOfFrame();
			}
		}

		public void Cancel()
		{
			// Only a Charging state can be cancelled. currentCharge is kept so that Update can
			// drain it visibly.
			if (state != FiringState.Charging) return;
			state = FiringState.PoweringDown;
			if (OnChargeUpdated != null) OnChargeUpdated(FiringState.PoweringDown, currentCharge);
			StopCoroutine("_Charge");
			if (GameManager.instance.levelId != 0) CameraManager.isLocked = false;
			chargedByJoystick = false;
		}

		public void Fire()
		{
			// Every failed check turns the release into a cancel.
			if (!buttonFire.interactable || fireLocked || state != FiringState.Charging || currentCharge < MIN_CHARGE_TO_FIRE)
			{
				Cancel();
				return;
			}

			chargedByJoystick = false;
			if (GameManager.instance.levelId != 0) CameraManager.isLocked = false;
			// Listeners get Fired with the final charge. Setting Fired disables the fire button,
			// and PowerDown then moves to PoweringDown so Update drains the bar.
			if (OnChargeUpdated != null) OnChargeUpdated(FiringState.Fired, currentCharge);
			state = FiringState.Fired;
			PowerDown(POWERING_DOWN_DELAY);
			StopCoroutine("_Charge");
		}

		public static void PowerDown(float delay = 0)
		{
			if (!instance) return;
			// Any pending call is cancelled, so only the latest delay applies.
			if (instance.IsInvoking("_PowerDown")) instance.CancelInvoke("_PowerDown");
			if (delay > 0) instance.Invoke("_PowerDown", delay);
			else instance._PowerDown();
		}

		void _PowerDown()
		{
			state = FiringState.PoweringDown;
		}

		#endregion

		#region LOCKS

		public static void ToggleStrafeLock(bool on)
		{
			if (!instance) return;
			instance.strafeLocked = on;
		}

		public static void ToggleFireLock(bool on)
		{
			if (!instance) return;
			instance.fireLocked = on;
			// On the player's turn, the button is disabled only when the fire and charge locks are
			// both on.
			instance.buttonFire.interactable = instance.isPlayerTurn && (!instance.fireLocked || !instance.chargeLocked);
		}

		public static void ToggleChargeLock(bool on)
		{
			if (!instance) return;
			instance.chargeLocked = on;
			instance.buttonFire.interactable = instance.isPlayerTurn && (!instance.fireLocked || !instance.chargeLocked);
		}

		public static void ToggleCycleArrowsLock(bool on)
		{
			if (!instance) return;
			instance.arrowsLocked = on;
			// Both arrows follow the lock, whatever the turn.
			instance.buttonNext.interactable = instance.buttonPrevious.interactable = !on;
		}

		public static void ToggleCameraLock(bool on)
		{
			if (!instance) return;
			instance.cameraLocked = on;
			instance.buttonCamera.interactable = !on;
		}

		#endregion

		#region CAMERA AND CYCLE INPUT

		/// <summary>
		/// Switching only toggles between Overview and ThirdPerson. Easy selection is on only in
		/// Overview, and any other camera mode is left unchanged. A locked camera does not switch.
		/// </summary>
		public void ChangeCamera()
		{
			if (cameraLocked) return;
			if (CameraManager.instance.cameraMode == CameraMode.Overview)
			{
				CameraManager.SetMode(CameraMode.ThirdPerson, .5f);
				TeamManager.PLAYER.ToggleEasySelection(false);
			}
			else if (CameraManager.instance.cameraMode == CameraMode.ThirdPerson)
			{
				CameraManager.SetMode(CameraMode.Overview, .5f);
				TeamManager.PLAYER.ToggleEasySelection(true);
			}
		}

		public void PreviousCoin()
		{
			// Coins can be cycled only when not charging or just fired, and only when selection is
			// allowed and the arrows are unlocked. PreviousCoin steps by -1 and NextCoin by +1.
			if (state != FiringState.PoweringDown && state != FiringState.Idle) return;
			if (!ALLOW_COIN_SELECTION || arrowsLocked) return;
			if (isPlayerTurn) GameManager.currentTeam.CycleCoin(-1);
		}

		public void NextCoin()
		{
			if (state != FiringState.PoweringDown && state != FiringState.Idle) return;
			if (!ALLOW_COIN_SELECTION || arrowsLocked) return;
			if (isPlayerTurn) GameManager.currentTeam.CycleCoin(1);
		}

		#endregion

		#region Exit

		public void ShowExitConfirmation()
		{
			ConfirmationManager.Display_ExitLevel();
		}

		#endregion

		#region CHARGE VISUALIZATION

		public static void PowerUpFireButton(bool on)
		{
			if (!instance) return;
			instance.chargeVisualizer.color = on ? instance.chargePoweredUp : instance.chargeNormal;
			// The fire button's Image is looked up on every call.
			instance.buttonFire.GetComponent<Image>().sprite = on ? instance.buttonFirePoweredUp : instance.buttonFireNormal;
		}

        #endregion

        #region VISUALIZATION

        void Visualize()
		{
			The_Helper.Lerp_Fill(chargeVisualizer, currentCharge, 1, chargeMaxFill);
			The_Helper.Lerp_Fill(timeVisualizer, currentTime / GameManager.timePerTurn, 1, timeMaxFill);

			// Energy is divided by 18 here and scaled back by 18 below to compare against costs.
			float percentage = The_Helper.Lerp_Fill(energyVisualizer, (currentEnergy / 18f) ,.5f, energyMaxFill);

			for (int i = 0; i < (int)PowerUp.NUM_POWERUPS; i++)
			{
				bool lastState = powerUpButtons[i].interactable;
				// For example, a returned fraction of 0.5 gives energy 9, which unlocks every
				// power-up costing 9 or less.
				int energy = Mathf.FloorToInt(percentage * 18f);
				// The button also needs the power-up to be inactive, while brightness depends on
				// cost alone. An affordable active power-up therefore looks bright but cannot be
				// clicked.
				powerUpButtons[i].interactable = StaticValues.PowerUpCost((PowerUp)i) <= energy && !TeamManager.LOCAL_PLAYER.IsPowerUpActive((PowerUp)i);
                float brightness = StaticValues.PowerUpCost((PowerUp)i) <= energy ? brightnessActive : brightnessInactive;
				// This local is captured by the callback, which skips the second scale if the gem
				// was destroyed.
				Image pU_Gem = powerUpGems[i];
				
				powerUpGems[i].color = The_Helper.AdjustBrightness(powerUpGems[i].color, brightness);
			// A gem that has just become available pops to 1.7 and then settles at 1.35. One that
			// has just become unavailable shrinks back to 1.
			if (lastState == false && powerUpButtons[i].interactable == true)
				{
					The_Helper.InterpolateScale(powerUpGems[i], Vector3.one * 1.7f, .5f, false, delegate (bool a)
					{
						if (pU_Gem) The_Helper.InterpolateScale(pU_Gem, Vector3.one * 1.35f, .25f, false, null);
					});
					if (GameManager.instance.levelId != 0) AudioManager.PlayClip(AudioManager.AudioClips.PowerUpOpen, .5f);
				}
				else if (lastState == true && powerUpButtons[i].interactable == false)
				{
					The_Helper.InterpolateScale(powerUpGems[i], Vector3.one, .5f);
				}
			}
		}

		#endregion

		#region POWER UPS

		/// <summary>
		/// Shows/hides power up buttons
		/// </summary>
		private void _PowerUpShowHide()
		{
			_PowerUpShowHide(true);
		}

		/// <summary>
		/// Shows/hides power up buttons
		/// </summary>
		/// <param name="playAudio">If set to <c>true</c> play audio.</param>
		private void _PowerUpShowHide(bool playAudio)
		{
			// A hidden panel opens only when unlocked, and a hidden, locked panel stays as it is.
			// Outside level 0, it closes itself 7 s after the grow animation ends. Closing cancels
			// that timer and deactivates the panel once the shrink animation finishes.
			if (!The_Helper.IsActive(instance.powerUpButtonContainer)
				&& !powerUpLocked)
			{
				The_Helper.Toggle(powerUpButtonContainer, true);
				The_Helper.InterpolateScale(powerUpButtonContainer, Vector3.one, POWER_UP_TRANSITION_DURATION, false, delegate (bool result)
				{
					if (GameManager.instance.levelId != 0) 
						Invoke("_PowerUpShowHide", 7);
				});
				if (GameManager.gamePhase == GameManager.Phase.InGame && playAudio) AudioManager.PlayClip(AudioManager.AudioClips.PowerUpOpen);
			}
			else if (The_Helper.IsActive(instance.powerUpButtonContainer))
			{
				CancelInvoke("_PowerUpShowHide");
				The_Helper.InterpolateScale(powerUpButtonContainer, Vector3.zero, POWER_UP_TRANSITION_DURATION, false, delegate (bool result) { The_Helper.Toggle(powerUpButtonContainer, false); });
				if (GameManager.gamePhase == GameManager.Phase.InGame && playAudio) AudioManager.PlayClip(AudioManager.AudioClips.PowerUpClose);
			}
        }

		/// <summary>
		/// Toggle power up lock
		/// </summary>
		public static void TogglePowerUpLock(bool on)
		{
			if (!instance) return;
			instance.powerUpLocked = on;
		}

        /// <summary>
        /// Toggle fire button
        /// </summary>
        public static void FireButtonToggle(bool on)
        {
            if (!instance) return;
            // This shows or hides the whole fire button group, separately from its interactable
            // flag.
            The_Helper.Toggle(instance.fireButton, on);
        }

        #endregion
    }
