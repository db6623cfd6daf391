/*
 * Shows and hides the game's modal panels over one shared background image, and reacts to the Menu
 * and Escape keys every frame. The panels cover exit prompts, game-over results, reset data,
 * preferences, rating, the full-version purchase and congratulations. Most Display_ methods call
 * HideMenus first, so only one panel is up, and then pause audio through AudioManager; because
 * HideMenus unpauses audio, that pause call has to come after it. Purchase results arrive through
 * IAPManager events subscribed in Initialize and removed in DeInitialize. Returning to the menu
 * sets a flag that the LoadMenu coroutine polls each frame before it loads the Base scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;
using System;
using System.Collections;



public class ConfirmationManager : Singleton<ConfirmationManager> {

    #region External Editor Variables

    [SerializeField]
    private CanvasGroup exitLevel;

    [SerializeField]
    private CanvasGroup gameOverWon;

    [SerializeField]
    private CanvasGroup gameOverLost;

    [SerializeField]
    private CanvasGroup gameOverDC;

    [SerializeField]
    private CanvasGroup resetData;

    [SerializeField]
    private CanvasGroup preferences;

    [SerializeField]
    private CanvasGroup exitGame;

    [SerializeField]
    private CanvasGroup rateApp;

    [SerializeField]
    private CanvasGroup congrats;

    [SerializeField]
    private CanvasGroup fullVersion;

    [SerializeField]
    private CanvasGroup purchaseSuccess;

    [SerializeField]
    private CanvasGroup purchaseFailure;

    [SerializeField]
    private CanvasGroup restoreButton;

    [SerializeField]
    private InfoStarManager starManagerTime;

    [SerializeField]
    private InfoStarManager starManagerLosses;

    [SerializeField]
    private InfoStarManager starManagerOverall;

    [SerializeField]
    private Text rewardsVictoryText;

    [SerializeField]
    private Text rewardsDefeatText;

    [SerializeField]
    private Text rewardsDCText;

    [SerializeField]
    private Text purchaseDisplayText;

    [SerializeField]
    private Text onPurchaseResponseText;

    [SerializeField]
    private Text victoryNormalText;

    [SerializeField]
    private Text victoryMultiplayerText;

    [SerializeField]
    private Image background;

    #endregion



    /// <summary>
    /// Set by the return and reset buttons, and cleared by LoadMenu before it loads the menu scene.
    /// Setting it again while that load is running queues one more load.
    /// </summary>
    private bool LOAD_MENU_TRIGGER;


    /// <summary>
    /// Receives a running log of IAP steps and results, with each entry appended on a new line.
    /// </summary>
    public Text debugText;

    /// <summary>
    /// Hides every panel, including the game-over ones that HideMenus leaves alone, starts the
    /// menu-loading coroutine and subscribes to IAPManager. The restore-purchases button is shown
    /// only on iPhone and macOS players.
    /// </summary>
    protected override void Initialize() {

        HideMenus();

        gameOverWon.Toggle(false);
        gameOverLost.Toggle(false);
        gameOverDC.Toggle(false);

        StartCoroutine(LoadMenu());

        IAPManager.onResponseReceived += IAPManager_OnResponseReceived;
        IAPManager.onInitializationAttempted += IAPManager_OnInitializationAttempted;

        restoreButton.Toggle(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer);

    }

    private void IAPManager_OnInitializationAttempted(object sender, InitializationResponseEventArgs e) {

        debugText.text += "\n" + e.message;

    }

    /// <summary>
    /// Removes the handlers added in Initialize so IAPManager stops calling into this object.
    /// </summary>
    protected override void DeInitialize() {

        IAPManager.onResponseReceived -= IAPManager_OnResponseReceived;
        IAPManager.onInitializationAttempted -= IAPManager_OnInitializationAttempted;

    }

    /// <summary>
    /// True from a rate-app click until its delayed callback runs; while it is set, repeated clicks
    /// and the cancel path are ignored.
    /// </summary>
    private bool onTheWayToRate = false;

    /// <summary>
    /// Key handling is skipped entirely while the outro is playing.
    /// </summary>
    private void Update() {

        if (OutroUIManager.instance && OutroUIManager.instance.STARTED) {
      
            return;
        }

        // The Menu key acts only when no modal panel is up. Outside a game it tries reset data,
        // which returns at once unless in unlock mode or a debug build; otherwise it opens
        // preferences.
        if (Input.GetKeyUp(KeyCode.Menu)) {

            if (!exitLevel.IsActive() &&
                !resetData.IsActive() &&
                !preferences.IsActive() && !exitGame.IsActive() &&
                !gameOverLost.IsActive() &&
                !gameOverWon.IsActive() &&
                !gameOverDC.IsActive()) {

                if (GameManager.gamePhase == GameManager.Phase.NoGame) {
                    Display_ResetData();
                }

                // With no game running, reset data may have just opened, and this check then keeps
                // preferences from replacing it.
                if (!exitLevel.IsActive() && !resetData.IsActive() &&
                    !preferences.IsActive() &&
                    !gameOverLost.IsActive() &&
                    !gameOverWon.IsActive() &&
                    !gameOverDC.IsActive()) {

                    Display_Preferences();

                }

            }

        } else if (Input.GetKeyUp(KeyCode.Escape)) {

            // With nothing open, Escape offers to leave the level during a game or to quit outside
            // one, unless the menu's return button is showing. With any of these panels open it
            // calls HideMenus instead.
            if (!exitLevel.IsActive() && !resetData.IsActive() &&
                !preferences.IsActive() && !exitGame.IsActive() &&
                !gameOverLost.IsActive() &&
                !gameOverWon.IsActive() &&
                !gameOverDC.IsActive() &&
                !congrats.IsActive()) {

                if (MenuManager.instance && MenuManager.instance.returnButton.IsActive())
                    return;

                if (GameManager.gamePhase != GameManager.Phase.NoGame) {

                    Display_ExitLevel();

                } else {

                    Display_ExitGame();
                }

            } else {

                HideMenus();

            }

        }

    }

    /// <summary>
    /// Shows the quit prompt after hiding the other panels, then pauses audio.
    /// </summary>
    private void Display_ExitGame() {

        HideMenus();

        exitGame.Toggle(true);
        background.enabled = true;

        AudioManager.TogglePause(true);

    }

    /// <summary>
    /// Confirmed quit; Application.Quit has no effect inside the editor.
    /// </summary>
    public void ExitGame() {

        exitGame.Toggle(false);

        this.Log("Exited Game", LogType.Log);

        Application.Quit();

    }

    /// <summary>
    /// Static entry point that does nothing without an instance, so callers need no null check of
    /// their own.
    /// </summary>
    public static void HideMenus() {

        if (!instance)
            return;

        instance._HideMenus();

    }

    /// <summary>
    /// Hides the prompt, preference, rating and purchase panels and the background, notifies
    /// InGameInput, and unpauses audio. The game-over panels and congrats are not touched here;
    /// Initialize and the outro path hide those directly.
    /// </summary>
    public void _HideMenus() {

        exitLevel.Toggle(false);
        exitGame.Toggle(false);
        resetData.Toggle(false);
        background.enabled = false;

        InGameInput.OnHideMenus();

        preferences.Toggle(false);

        rateApp.Toggle(false);
        fullVersion.Toggle(false);

        purchaseSuccess.Toggle(false);
        purchaseFailure.Toggle(false);

        AudioManager.TogglePause(false);

    }

    #region Preferences UI
    /// <summary>
    /// Sound and vibration settings captured when the preferences panel opens, so that Cancel can
    /// put them back.
    /// </summary>
    private static bool TEMP_SOUND, TEMP_VIBRATION;
    /// <summary>
    /// Saves the setting at once and gives a short vibration as feedback when turning it on.
    /// </summary>
    public void OnPreferenceButtonClicked_Vibration(bool on) {

        SaveHelper.VIBRATION_ON = on;

        if (on) {

            The_Helper.Vibrate(25);

        }

        PreferencesUI.Refresh();

    }

    public void OnPreferenceButtonClicked_Sound(bool on) {

        SaveHelper.SOUND_ON = on;

        PreferencesUI.Refresh();
    }

    /// <summary>
    /// Restores the values captured by Display_Preferences, undoing any toggles made since the
    /// panel opened.
    /// </summary>
    public void OnPreferenceButtonClicked_Cancel() {

        SaveHelper.SOUND_ON = TEMP_SOUND;
        SaveHelper.VIBRATION_ON = TEMP_VIBRATION;

    }

    #endregion

    #region Full Version IAP Methods



    /// <summary>
    /// The result arrives later through IAPManager_OnResponseReceived.
    /// </summary>
    public void OnFullVersionButtonClicked() {

        debugText.text += "\nPurchasing Full Version";
        IAPManager.BuyProductByID(ProductName.VersionFull);

    }

    public void OnRestorePurchasesButtonClicked() {

        debugText.text += "\nRestoring Purchases";
        IAPManager.RestorePurchases();

    }

    /// <summary>
    /// On success, marks the full version as owned and refreshes the menu and intro UI before
    /// showing the success panel. On failure, the reason becomes a text key: a reason named X gives
    /// the key IAP.FailureReason.X, and that localized text fills the failure panel.
    /// </summary>
    private void IAPManager_OnResponseReceived(object sender, PurchaseResponseEventArgs e) {

        if (e.wasSuccessful) {

            SaveHelper.isFullVersion = true;

            MenuManager.Refresh();
            IntroUIManager.Refresh();

            Display_PurchaseSuccess();

            debugText.text += "\nSuccess";

        } else {

            string reason = "IAP.FailureReason." + e.failureReason;

            Display_PurchaseFailure(TextManager.GetString(reason));

            debugText.text += "\nFailure";

        }

        debugText.text += "\n" + e.message;
    }

    private void Display_PurchaseFailure(string failureReason) {

        HideMenus();

        // The description text holds a _0_ placeholder, which is replaced by the reason text.
        onPurchaseResponseText.text = TextManager.GetString("Confirmation.Purchase.Failure.Description").Replace("_0_",failureReason);

        purchaseFailure.Toggle(true);
        background.enabled = true;

    }

    private void Display_PurchaseSuccess() {

        HideMenus();

        purchaseSuccess.Toggle(true);
        background.enabled = true;

    }

    #endregion



    #region Rate App Message Methods

    /// <summary>
    /// Waits on a timer of 1 before acting, ignoring further clicks and cancels in the meantime.
    /// The callback then opens the store rating page, records a positive response and shows the
    /// RateGame.Positive dialogue line.
    /// </summary>
    public void OnRateAppClicked() {

        if (onTheWayToRate)
            return;

        onTheWayToRate = true;

        The_Helper.StartTimer(1, (bool a) => {

            HideMenus();

            The_Helper.OpenAppRateURL();

            SaveHelper.MarkRespondedToRating();

            SaveHelper.hasRespondedPositively = true;

            DialogueManager.NewDialogue(DialogueManager.Personas.Inscribed, TextManager.GetString("Confirmation.RateGame.Positive"), StaticValues.royalGuardColor, 7);

            onTheWayToRate = false;

        });

    }

    /// <summary>
    /// The first decline records the response with hasRespondedPositively set to false and shows
    /// the NegativeFirst line. Any later decline, once a response is already recorded, sets it to
    /// true and shows NegativeFinal.
    /// </summary>
    public void OnRateAppCancelled() {

        if (onTheWayToRate)
            return;

        HideMenus();


        if (!SaveHelper.hasRespondedToRating) {

            SaveHelper.hasRespondedPositively = false;

            SaveHelper.MarkRespondedToRating();

            DialogueManager.NewDialogue(DialogueManager.Personas.Inscribed, TextManager.GetString("Confirmation.RateGame.NegativeFirst"), StaticValues.royalGuardColor, 0);

        } else {

            SaveHelper.hasRespondedPositively = true;
            DialogueManager.NewDialogue(DialogueManager.Personas.Inscribed, TextManager.GetString("Confirmation.RateGame.NegativeFinal"), StaticValues.royalGuardColor, 0);

        }

    }
    #endregion

    #region LevelSelect Options
    
    /// <summary>
    /// In games that are not single-player, level 9 is stopped in place instead of returning to the
    /// menu.
    /// </summary>
    public void OnReturnToMenuButtonClicked() {

        if (GameManager.instance.levelId == 9 && !GameManager.IS_SINGLE_PLAYER) {

            GameManager.instance.StopGame();
            return;
        }

        // The outro condition is fewer than two actual players, level 8, and a winner that is a
        // player. forceOutro replays the outro even when it has been watched; because && binds
        // tighter than ||, unlock mode forces it in any build.
        bool hasWon = GameManager.numActualPlayers < 2 && GameManager.instance.levelId == 8 && GameManager.winner && GameManager.winner.isPlayer;

        bool forceOutro = Application.isEditor && OutroUIManager.instance.alwaysShowOutroInEditor || StaticValues.UNLOCK_MODE;

        bool hasSeenOutro = SaveHelper.hasWatchedOutro && !forceOutro;

        if (hasWon && !hasSeenOutro) {


            // Fades this object's own AudioSource first. The callback then hides every panel,
            // including the game-over ones, and hands over to the outro instead of loading the
            // menu.
            instance.GetComponent<AudioSource>().InterpolateVolume(0, 1, false, (bool a) => {

                HideMenus();


                gameOverLost.Toggle(false);
                gameOverWon.Toggle(false);
                gameOverDC.Toggle(false);

                DialogueManager.HideDialogueWindow();
                OutroUIManager.Play();

            });


        } else {

            // Picked up by LoadMenu at its next end-of-frame check.
            LOAD_MENU_TRIGGER = true;

        }
    }

    /// <summary>
    /// Clears saved data, then returns to the level menu through the same flag.
    /// </summary>
    public void OnResetDataClicked() {

        SaveHelper.Reset();

        LOAD_MENU_TRIGGER = true;

    }
    
    /// <summary>
    /// Runs for the life of this object. It waits for the flag and clears it before loading, so one
    /// request gives one load. It marks that the intro is coming from a game and asks the menu to
    /// open on the level list, then loads Base and waits for the load to finish plus one more
    /// frame.
    /// </summary>
    IEnumerator LoadMenu() {

        while (true) {

            while (!LOAD_MENU_TRIGGER) {

                yield return new WaitForEndOfFrame();

            }

            DialogueManager.HideDialogueWindow();

            LOAD_MENU_TRIGGER = false;

            IntroUIManager.WAS_IN_GAME = true;

            MenuManager.elementToLoad = MenuElement.Levels;

            AsyncOperation async = SceneManager.LoadSceneAsync("Base");
            async.allowSceneActivation = true;

            while (!async.isDone) {

                yield return new WaitForEndOfFrame();
            }

            yield return new WaitForEndOfFrame();

        }

    }

    /// <summary>
    /// Level 9 is stopped rather than reloaded. Other levels are scenes named by their id: levelId
    /// 3 unloads scene "3" and loads it again additively, leaving other loaded scenes in place.
    /// Tutorial state is reset first.
    /// </summary>
    public void OnRetryLevelButtonClicked() {

        HideMenus();
        gameOverLost.Toggle(false);

        if (GameManager.instance.levelId == 9) {

            GameManager.instance.StopGame();

            return;

        }


        TutorialManager.Reset();

        string sceneName = GameManager.instance.levelId.ToString();

        SceneManager.UnloadScene(sceneName);

        AsyncOperation async = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

        async.allowSceneActivation = true;

    }

    /// <summary>
    /// Records that the message was seen and hides only the congrats panel.
    /// </summary>
    public void OnCongratsCheck() {

        SaveHelper.hasSeenCongratsMessage = true;
        instance.congrats.Toggle(false);


    }


    #endregion


    #region Popup Methods
    /// <summary>
    /// Shows congrats over whatever is open, without calling HideMenus or pausing, and plays the
    /// trophy sound.
    /// </summary>
    public static void Display_Congrats() {

        instance.congrats.Toggle(true);
        instance.background.enabled = true;

        AudioManager.PlayClip(AudioManager.AudioClips.TrophyAwarded);

    }


    /// <summary>
    /// Reset data opens only in unlock mode or debug builds; otherwise nothing opens, and Update
    /// then falls through to preferences.
    /// </summary>
    private void Display_ResetData() {

        if (!StaticValues.UNLOCK_MODE && !Debug.isDebugBuild)
            return;

        HideMenus();

        resetData.Toggle(true);
        background.enabled = true;

        AudioManager.TogglePause(true);

    }


    /// <summary>
    /// Besides showing the panel, tells InGameInput that the exit prompt is up.
    /// </summary>
    public static void Display_ExitLevel() {

        if (!instance)
            return;

        HideMenus();

        instance.exitLevel.Toggle(true);
        instance.background.enabled = true;

        AudioManager.TogglePause(true);

        InGameInput.OnShowExit();

    }

    /// <summary>
    /// Outside the editor, checks the store marketplace and, in debug or unlock mode, shows the
    /// result on screen; a result of NOK cancels the prompt. Does not call HideMenus, so the prompt
    /// appears over any open panel.
    /// </summary>
    public static void Display_RateApp() {

        if (!instance)
            return;

        if (!Application.isEditor) {

            AndroidMarketPlace marketPlace = The_Helper.Android_getMarketPlace();

            if (Debug.isDebugBuild || StaticValues.UNLOCK_MODE) {

                The_Helper.Debug_OnGUI_AddMessage(marketPlace.ToString(), 10, true);

            }

            if (marketPlace == AndroidMarketPlace.NOK)
                return;

        }

        instance.rateApp.Toggle(true);
        instance.background.enabled = true;

        AudioManager.TogglePause(true);

    }

    /// <summary>
    /// Refreshes the preference controls, then snapshots the saved sound and vibration values for
    /// Cancel to restore.
    /// </summary>
    public static void Display_Preferences() {

        if (!instance)
            return;

        HideMenus();

        instance.preferences.Toggle(true);
        instance.background.enabled = true;

        PreferencesUI.Refresh();

        TEMP_SOUND = SaveHelper.SOUND_ON;
        TEMP_VIBRATION = SaveHelper.VIBRATION_ON;

        AudioManager.TogglePause(true);

        InGameInput.OnShowPreferences();

    }

    /// <summary>
    /// True while an internet check for the full-version prompt is in flight; any extra requests
    /// during that time are dropped.
    /// </summary>
    private bool isChecking;

    /// <summary>
    /// Checks connectivity asynchronously, and the callback clears isChecking. It shows a failure
    /// when there is no connection or when IAPManager has no full-version product. Otherwise it
    /// puts the store's localized price in place of _0_ in the prompt and shows it.
    /// </summary>
    public static void Display_FullVersion() {

        if (!instance || instance.isChecking)
            return;

        instance.isChecking = true;

        The_Helper.CheckInternetConnection((bool hasInternet) => {

            instance.isChecking = false;

            if (!hasInternet) {

                string reason = "IAP.FailureReason.NoInternet";

                instance.Display_PurchaseFailure(TextManager.GetString(reason));

                return;

            }

            Product fullVersion = IAPManager.GetProductByID(ProductName.VersionFull);

            if (fullVersion == null) {

                string reason = "IAP.FailureReason.InitializationFailure";

                instance.Display_PurchaseFailure(TextManager.GetString(reason));

                return;
            }

            string price = TextManager.GetString("Confirmation.FullVersionPrompt.Description").Replace("_0_", fullVersion.metadata.localizedPriceString);

            instance.purchaseDisplayText.text = price; 

            HideMenus();

            instance.fullVersion.Toggle(true);
            instance.background.enabled = true;

            AudioManager.TogglePause(true);

        });

    }

    /// <summary>
    /// Fades GameManager's AudioSource to 0 and fades this object's AudioSource in from 0 toward
    /// its previous volume; a volume of 0.8, for example, restarts at 0 and rises back to 0.8. The
    /// multiplayer title with victorName shows only when there is more than one actual player.
    /// Unlike the defeat panels, audio is not paused here, so it stays unpaused after HideMenus.
    /// </summary>
    public static void Display_GameOver_Won(GameManager.MatchEvaluation victoryEvaluation, string victorName = "") {

        if (!instance)
            return;


        HideMenus();
        instance.gameOverWon.Toggle(true);
        instance.background.enabled = true;

        GameManager.instance.GetComponent<AudioSource>().InterpolateVolume(0, 1);

        AudioSource audioSource = instance.GetComponent<AudioSource>();

        float volume = audioSource.volume;
        audioSource.volume = 0;
        audioSource.InterpolateVolume(volume, 1);

        audioSource.Play();

        instance.victoryMultiplayerText.text = TextManager.GetString("Confirmation.GameOverWon.Title.Multiplayer").Replace("_0_", victorName);

        instance.victoryMultiplayerText.enabled = GameManager.numActualPlayers > 1;
        instance.victoryNormalText.enabled = GameManager.numActualPlayers <= 1;

        instance.starManagerTime.Refresh(victoryEvaluation.timeStars);
        instance.starManagerLosses.Refresh(victoryEvaluation.lossesStars);
        instance.starManagerOverall.Refresh(victoryEvaluation.overallStars);

        // The reward count is shown as "x " plus the improvement, so an improvement of 3 reads x
        // 3.
        instance.rewardsVictoryText.text = "x " + victoryEvaluation.improvement;

    }

    /// <summary>
    /// Shows the defeat panel with its reward count, and pauses audio only after HideMenus has
    /// unpaused it.
    /// </summary>
    public static void Display_GameOver_Lost(GameManager.MatchEvaluation defeatEvaluation) {

        if (!instance)
            return;


        HideMenus();
        instance.gameOverLost.Toggle(true);
        instance.background.enabled = true;

        instance.rewardsDefeatText.text = "x " + defeatEvaluation.improvement;

        AudioManager.TogglePause(true);
    }

    /// <summary>
    /// Same as the defeat case but for a disconnection, with its own panel and reward text.
    /// </summary>
    public static void Display_GameOver_Disconnected(GameManager.MatchEvaluation dcEvaluation) {

        if (!instance)
            return;


        HideMenus();
        instance.gameOverDC.Toggle(true);
        instance.background.enabled = true;

        instance.rewardsDCText.text = "x " + dcEvaluation.improvement;

        AudioManager.TogglePause(true);
    }
    #endregion

}
