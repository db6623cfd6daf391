/*
 * Runs the intro screen: a narrated slideshow story with music, plus the authenticate, play,
 * social and language controls around it. Initialize wires the touch, skip and language events,
 * then starts two coroutines that idle every frame until a trigger is set. Story is released by
 * START_INTRO_TRIGGER and steps through the texts, swapping sprites and audio clips. LoadMenu is
 * released by LOAD_MENU_TRIGGER, which both Play's shortcut and OnIntroFinished set; it fades the
 * audio and hands over to the menu. Each frame, Update turns the current left and right volume
 * into emission intensity on the three coin renderers.
 */
using UnityEngine;
using UnityEngine.UI;
using Lean;
using System.Collections;
using System.Collections.Generic;
using SmartLocalization;

public class IntroUIManager : Singleton<IntroUIManager>
{
	#region public fields
	public GameObject introBackground;
	public Renderer coinRendererLeft;
	public Renderer coinRendererRight;
	public Renderer coinRendererBoth;

	/// <summary>
	/// Set true by LoadMenu; Initialize passes its negation to Toggle, so once the menu has been
	/// reached the intro UI starts hidden.
	/// </summary>
	public static bool WAS_IN_GAME= false;

	public CanvasGroup introUIParent;
	public CanvasGroup authenticateButton;
	public CanvasGroup playButton;
	public CanvasGroup upgradeToFullVersion_CG;

	public Image cinema;
	public Dropdown languageSelector;

	public Sprite black;
	public Sprite faerul;
	public Sprite royalGuard;
	public Sprite advisor;
	public Sprite advisorMetamorphosis;
	public Sprite royalGuardCoin;
	public Sprite men;
	public Sprite menCoins;

	public AudioClip prePlay;
	public AudioClip loop;
	public AudioClip part1;
	public AudioClip part2;
	public AudioClip part3;

	public bool skipIntroInEditor= true;
	#endregion

	#region private fields
	/// <summary>
	/// SKIP_TRIGGER is set by Skip through DialogueManager.OnSkip and cleared after each story text
	/// is handled.
	/// </summary>
	private bool SKIP_TRIGGER= false;
	private bool START_INTRO_TRIGGER= false;
	private bool LOAD_MENU_TRIGGER= false;

	private AudioSource aS;

	private List<LeanFinger> fingersDown;
	/// <summary>
	/// Story shows indices 0 to numTexts-1, so 16 gives string keys "IntroUIManager.Story.00"
	/// through "IntroUIManager.Story.15".
	/// </summary>
	private int numTexts = 16;
	public float volumePrePlay;
	public float volumeIntro;
	/// <summary>
	/// Sum of finger counts from multi-finger releases; reaching 10 turns on unlock mode and resets
	/// it to 0.
	/// </summary>
	private int sealsPerformed;

	/// <summary>
	/// Shared by all four social redirects, so a pending redirect to any site blocks the others
	/// until its one second timer fires.
	/// </summary>
	private bool redirectingToSocial= false;
	/// <summary>
	/// True from the moment Story allows skipping until OnIntroFinished; while set, every finger
	/// release re-enables dialogue skipping.
	/// </summary>
	private bool SKIPPABLE= false;
	#endregion

	void Update()
    {
    	// part2 is started non-looping at text 5, so when it ends this swaps in part3 as a loop,
    	// but only while the story is running.
    	if (START_INTRO_TRIGGER && aS.clip== part2 && !aS.isPlaying)
    	{
    		aS.loop= true;
    		aS.clip= part3;
    		aS.Play();
    	}

        // The current volume of each side is passed to Retargeted with 21 and 29 and 1.25 and 5,
        // and the result is used as that coin's emission intensity.
        float leftIntensity= The_Helper.Retargeted(The_Helper.GetCurrentVolume(Direction_1D.Left), 21.0f, 29.0f, 1.25f, 5.0f);
        float rightIntensity= The_Helper.Retargeted(The_Helper.GetCurrentVolume(Direction_1D.Right), 21.0f, 29.0f, 1.25f, 5.0f);
        
        The_Helper.SetEmissionColor(coinRendererLeft.material, coinRendererLeft.material.color, leftIntensity);
        The_Helper.SetEmissionColor(coinRendererRight.material, coinRendererRight.material.color, rightIntensity);
        // The shared coin glows with the sum of both sides' intensities.
        The_Helper.SetEmissionColor(coinRendererBoth.material, coinRendererBoth.material.color, leftIntensity+rightIntensity);
    }

    #region public interface
    #region Gameplay authentication
    /// <summary>
    /// Called by clicking the Authenticate button.
    /// </summary>
	public void Authenticate()
	{
		// Both buttons stay disabled until AuthenticateAttempted re-enables them.
		authenticateButton.GetComponent<Button>().interactable= false;
		playButton.GetComponent<Button>().interactable= false;
	}

	/// <summary>
	/// Toggles the authenticate and play buttons based on success.
	/// </summary>
	/// <param name="success">If set to <c>true</c> success.</param>
	public void AuthenticateAttempted(bool success)
	{
		// On success the authenticate button is hidden; on failure it becomes clickable again for
		// a retry. Play is re-enabled either way.
		if (success)
		{
			The_Helper.Toggle(authenticateButton, false);
		}
		else
		{
			authenticateButton.GetComponent<Button>().interactable= true;
		}
		playButton.GetComponent<Button>().interactable= true;
	}

	/// <summary>
	/// Redirects to Facebook.
	/// </summary>
    public void GoToFacebook()
    {
    	if (redirectingToSocial)
    		return;
    	
    	redirectingToSocial= true;

    	// The redirect runs after a one second timer; the flag is cleared inside the delegate, so
    	// taps before then return early.
    	The_Helper.StartTimer(1.0f, 
    		delegate { 
    			redirectingToSocial= false;
    			The_Helper.GoToFacebook();
    		},
    			1);
    }

	/// <summary>
	/// Redirects to Twitter.
	/// </summary>
    public void GoToTwitter()
    {
    	if (redirectingToSocial)
    		return;
    	
    	redirectingToSocial= true;

    	The_Helper.StartTimer(1.0f, 
    		delegate { 
    			redirectingToSocial= false;
    			The_Helper.GoToTwitter();
    		}, 
    			1);
    }

	/// <summary>
	/// Redirects to Google plus.
	/// </summary>
    public void GoToGooglePlus()
    {
    	if (redirectingToSocial)
    		return;
    	
    	redirectingToSocial= true;

    	The_Helper.StartTimer(1.0f, 
    		delegate { 
    			redirectingToSocial= false;
    			The_Helper.GoToGooglePlus();
    		}, 
    			1);
    }

	/// <summary>
	/// Redirects to the studio website.
	/// </summary>
    public void GoToGalvaRixProductions()
    {
    	if (redirectingToSocial)
    		return;
    	
    	redirectingToSocial= true;

    	The_Helper.StartTimer(1.0f, 
    		delegate { 
    			redirectingToSocial= false;
    			The_Helper.GoToGalvaRixProductions();
    		}, 
    			1);
    }
    #endregion
   	#endregion

    #region static
  	/// <summary>
  	/// Toggle the specified on. References from Player script, MenuManager script and GameplayManager script.
  	/// </summary>
  	/// <param name="on">If set to <c>true</c> on.</param>
    public static void Toggle(bool on)
    {
		// Returns quietly when no instance exists, so other scripts may call it at any time.
		if (!instance)
		{
			return;
		}

		// Clears the seal gesture state so a partial gesture does not carry over between showings.
		instance.sealsPerformed= 0;
    	instance.fingersDown.Clear();

    	The_Helper.Toggle(instance.introUIParent, on);
    	instance.introBackground.SetActive(on);

    	if (on)
    	{
    		// When shown, prePlay loops and its volume is interpolated toward volumePrePlay with a
    		// duration argument of 1.0.
    		instance.aS.clip= instance.prePlay;
    		instance.aS.Play();
    		instance.aS.loop= true;

    		The_Helper.InterpolateVolume(
    			instance.aS, 
    			instance.volumePrePlay, 1.0f, false);

    		SaveHelper.Load();
    	}
    	else
    	{
    		// Hiding stops the audio and hides the authenticate button.
    		instance.aS.Stop();
    		The_Helper.Toggle(instance.authenticateButton, false);
    	}
    }
    #endregion

    #region non-public interface
    public void Play()
    {
    	// && binds tighter than ||. In the editor with skipIntroInEditor the menu always loads;
    	// otherwise an already watched intro skips to the menu only outside debug builds and
    	// unlock mode, so a debug build replays the story.
    	if ((Application.isEditor && skipIntroInEditor) || SaveHelper.hasWatchedIntro && !(Debug.isDebugBuild || StaticValues.UNLOCK_MODE))
		{
			LOAD_MENU_TRIGGER= true;
    	}
    	else
    	{
			START_INTRO_TRIGGER= true;
    	}
    }

    /// <summary>
    /// Refresh the specified UI components. References from MenuManager script, Payment script and SaveHelper script.
    /// </summary>
	internal static void Refresh()
	{
		if (!instance)
		{
			return;
		}

		// The upgrade group is shown only while the game is not the full version.
		The_Helper.Toggle(instance.upgradeToFullVersion_CG, !SaveHelper.isFullVersion);
	}

	private void Skip()
	{
		SKIP_TRIGGER= true;
	}
    #endregion

    #region implementations
	protected override void Initialize()
    {
		// Samsung store builds are forced to the full version and debug builds are forced to the
		// limited one; otherwise the saved value stays.
		if (The_Helper.Android_getMarketPlace()== AndroidMarketPlace.SamsungStore)
		{
			SaveHelper.isFullVersion= true;
		}
		else if (Debug.isDebugBuild)
		{
			SaveHelper.isFullVersion= false;
		}

		aS= The_Helper.AddComponentIfNotExists<AudioSource>(gameObject);
		DialogueManager.instance.OnSkip+= Skip;
		fingersDown= new List<LeanFinger>();
		sealsPerformed= 0;

        LeanTouch.OnFingerUp+= LT_OnFingerUp;
        LeanTouch.OnFingerHeldDown+= LT_OnFingerHeldDown;

        LOAD_MENU_TRIGGER= false;
        SKIP_TRIGGER= false;
        START_INTRO_TRIGGER= false;
        SKIPPABLE= false;

		The_Helper.Toggle(authenticateButton, false);

		// Both coroutines start now and wait on their triggers, so Play only has to set a flag.
		StartCoroutine(Story());
		StartCoroutine(LoadMenu());

		cinema.enabled= false;

		#region language selector setup
		// language selector setup
		int defaultValue= 0;
		languageSelector.ClearOptions();

		List<Dropdown.OptionData> optionData= new List<Dropdown.OptionData>();
		int i= 0;
		// Each supported language becomes an option whose text is its language code; defaultValue
		// ends as the index of StaticValues.LANGUAGE_CHOSEN, or 0 when none matches.
		foreach (SmartCultureInfo c in TextManager.languageManager.GetSupportedLanguages())
		{
	    	optionData.Add
	    	(
	    		new Dropdown.OptionData
	    		(
	    			c.languageCode, 
	    			TextManager.GetLanguageFlag(c.languageCode)
	    		)
	    	);

	    	if (c.languageCode.CompareTo(StaticValues.LANGUAGE_CHOSEN)== 0)
	    		defaultValue= i;
	    	
	    	++i;
		}
		languageSelector.AddOptions(optionData);

		// The listener is attached before the value is set, so a default index differing from the
		// current one calls LS_OnValueChanged and changes the language.
		languageSelector.onValueChanged.RemoveAllListeners();
		languageSelector.onValueChanged.AddListener(LS_OnValueChanged);

		TextManager.languageManager.OnChangeLanguage+= TM_OnLanguageChanged;

		languageSelector.value= defaultValue;
		// Called directly so the flag sprite is set even when setting the value raised no change
		// event.
		TM_OnLanguageChanged(TextManager.languageManager);
		#endregion

    	// The congratulations appear once the OverAchiever achievement holds its maximum stars and
    	// the message has not been seen.
    	if (SaveHelper.GetStarsPerItem(MenuElement.Achievements, (int)Achievements.OverAchiever)>= SaveHelper.GetMaxStarsPerItem(MenuElement.Achievements, (int)Achievements.OverAchiever) &&
    		!SaveHelper.hasSeenCongratsMessage)
    	{
			ConfirmationManager.Display_Congrats();
    	}

    	Toggle(!WAS_IN_GAME);


		Refresh();
    }

    private void LS_OnValueChanged(int languageId)
    {
    	// Option text holds the language code, so it is passed straight to ChangeLanguage.
    	TextManager.ChangeLanguage(languageSelector.options[languageId].text);
    }

    private void TM_OnLanguageChanged(SmartLocalization.LanguageManager languageManager)
    {
    	// The dropdown's own image shows the flag of the culture now loaded.
    	languageSelector.GetComponent<Image>().sprite= TextManager.GetLanguageFlag(languageManager.CurrentlyLoadedCulture.languageCode);
    }

    public static void AuthenticateButtonRefresh(bool hasInternet)
    {
		if (!instance)
		{
			return;
		}
    	instance.authenticateButton.interactable= hasInternet;
    }

	protected override void DeInitialize()
    {
    	// Each handler is removed only from what still exists, since these objects may be torn
    	// down first.
    	if (DialogueManager.instance)
    	{
			DialogueManager.instance.OnSkip-= Skip;
    	}

		sealsPerformed= 0;
    	fingersDown.Clear();

        LeanTouch.OnFingerUp-= LT_OnFingerUp;
        LeanTouch.OnFingerHeldDown-= LT_OnFingerHeldDown;
        if (SmartLocalization.LanguageManager.HasInstance)
        	SmartLocalization.LanguageManager.Instance.OnChangeLanguage-= TM_OnLanguageChanged;
    }

    public void ChangeLanguage(string languageCode)
    {
    	TextManager.ChangeLanguage(languageCode);
    }

    private void ToggleDialogueSkipButton(bool on)
    {
    	DialogueManager.instance.dialogueSkipButton.GetComponent<Button>().interactable= on;
    }
	#region story coroutine
	/// <summary>
	/// Fades prePlay out, starts loop and fades it up over one clip length, then shows each text,
	/// waits for a skip and plays its music cue. Text 0 lets loop finish before part1, 5 crossfades
	/// to part2, 13 crossfades back to loop, and the last waits for the current clip to end.
	/// </summary>
	private IEnumerator Story()
	{
		DialogueManager.ToggleSkippable(false);

	    while (!START_INTRO_TRIGGER)
    	{
    		yield return new WaitForEndOfFrame();    		
    	}

    	bool crossFaded= false;

    	The_Helper.InterpolateVolume(aS, 0.0f, 1.0f, false,
    		delegate(bool a) { 
    			crossFaded= true; 
    		});

    	while (!crossFaded)
	    {        
    		yield return new WaitForEndOfFrame();    		
    	}

    	AudioManager.ToggleStory(true);
    	cinema.enabled= true;
    	cinema.sprite= black;
    	aS.clip= loop;
    	aS.loop= true;
    	aS.Play();

    	crossFaded= false;

    	The_Helper.InterpolateVolume(aS, volumeIntro, aS.clip.length, false,
    		delegate(bool a) { 
    			crossFaded= true; 
    		});

    	while (!crossFaded)
	    {        
    		yield return new WaitForEndOfFrame();    		
    	}

    	SKIPPABLE= true;
    	DialogueManager.ToggleSkippable(true);

    	for (int i= 0; i<numTexts; ++i)
    	{
			// A held-finger shortcut calls OnIntroFinished, which clears this trigger, so the
			// story stops at the next text without reaching OnIntroFinished again.
			if (!START_INTRO_TRIGGER)
			{
				yield break;
			}

    		if (i== 0)
    		{
    			cinema.sprite= faerul;
    		}
    		else if (i== 1)
    		{
    			cinema.sprite= royalGuard;
    		}
    		else if (i== 3)
    		{
    			cinema.sprite= advisor;
    		}
    		else if (i== 6)
    		{
    			// At text 6 the advisor sprite stays about 1.1 seconds before the metamorphosis
    			// sprite and the text appear.
    			float t= 0.0f;
    			while (t<1.1f)
    			{
					yield return new WaitForEndOfFrame();    		
    				t+= Time.deltaTime;
    			}

    			cinema.sprite= advisorMetamorphosis;
    		}
    		else if (i== 8)
    		{
    			cinema.sprite= royalGuardCoin;
    		}
    		else if (i== 10)
    		{
    			cinema.sprite= men;
    		}
    		else if (i== 12)
    		{
    			cinema.sprite= menCoins;
    		}
    		else if (i== 14)
    		{
    			cinema.sprite= black;
    		}

    		// i formatted with D2 builds the key, e.g. i = 3 gives "IntroUIManager.Story.03"; the
    		// text is wrapped in italic tags.
    		DialogueManager.NewDialogue(DialogueManager.Personas.Empty, 
    			"<i>" + TextManager.GetString("IntroUIManager.Story." + i.ToString("D2")) + "</i>", 
    			StaticValues.royalGuardColor);

    		// Skipping is blocked for 0.35 seconds after each text appears, so a tap cannot pass a
    		// line the moment it shows.
    		ToggleDialogueSkipButton(false);

	    	{
		    	float t= 0.0f;
	    		while (t < 0.35f)
	    		{
					yield return new WaitForEndOfFrame();    		
		    		t+= Time.deltaTime;
	    		}
	    	}

    		ToggleDialogueSkipButton(true);

	    	while (!SKIP_TRIGGER)
	    	{
    			yield return new WaitForEndOfFrame();    		
			}

			if (i== 0)
			{
				aS.loop= false;

				while (aS.isPlaying)
    			{
    				yield return new WaitForEndOfFrame();    		
				}

				aS.loop= true;
				aS.clip= part1;
				aS.Play();
			}
			else if (i== 5)
			{
				crossFaded= false;
				aS.loop= false;

				The_Helper.InterpolateVolume(aS, 0.0f, 1.0f, false,
		    		delegate(bool a) { 
		    			crossFaded= true; 
		    		});

		    	while (!crossFaded)
			    {        
    				yield return new WaitForEndOfFrame();    		
    			}

		    	aS.clip= part2;
		    	aS.Play();

		    	crossFaded= false;

		    	The_Helper.InterpolateVolume(aS, volumeIntro, 0.5f, false,
		    		delegate(bool a) { 
		    			crossFaded= true; 
		    		});

		    	while (!crossFaded)
			    {        
    				yield return new WaitForEndOfFrame();    		
    			}
			}
			else if (i== 13)
			{
				crossFaded= false;
				The_Helper.InterpolateVolume(aS, 0.0f, 1.0f, false,
		    		delegate(bool a) { 
		    			crossFaded= true; 
		    		});

		    	while (!crossFaded)
			    {        
    				yield return new WaitForEndOfFrame();    		
    			}

		    	aS.clip= loop;
		    	aS.loop= true;
		    	aS.Play();

		    	crossFaded= false;

		    	The_Helper.InterpolateVolume(aS, volumeIntro, 0.5f, false,
		    		delegate(bool a) { 
		    			crossFaded= true; 
		    		});

		    	while (!crossFaded)
			    {        
    				yield return new WaitForEndOfFrame();    		
    			}
			}
			else if (i== numTexts-1)
			{
				aS.loop= false;
				while (aS.isPlaying)
    			{
    				yield return new WaitForEndOfFrame();    		
				}
			}

	    	// Cleared after the cue so the next text waits for its own skip.
	    	SKIP_TRIGGER= false;
	    }

    	OnIntroFinished();
	}

	private void OnIntroFinished()
	{
		// Marking the intro watched lets Play go straight to the menu next time in release builds.
		SaveHelper.MarkIntroWatched();
    	START_INTRO_TRIGGER= false;
    	SKIPPABLE= false;
    	AudioManager.ToggleStory(false);
    	LOAD_MENU_TRIGGER= true;
    	SKIP_TRIGGER= false;
	}

	private void LT_OnFingerUp(LeanFinger finger)
	{
		// In unlock mode or debug builds, releasing while exactly one finger is counted as held
		// opens the rate app dialog.
		if (StaticValues.UNLOCK_MODE || Debug.isDebugBuild)
		{
			if (fingersDown.Count== 1)
			{
				ConfirmationManager.Display_RateApp();
			}
		}

		// Only fingers that reached held-down are counted. For example, releasing while three are
		// held adds 3; after four such releases the total is 12, which passes 10.
		if (fingersDown.Count>= 2)
		{
			sealsPerformed+= fingersDown.Count;
			fingersDown.Clear();

			if (sealsPerformed>= 10)
			{
				// alert the player on the secret unlock mode
				StaticValues.UNLOCK_MODE= true;
				AnalyticsHelper.SealBroken();

				DialogueManager.NewDialogue(DialogueManager.Personas.Inscribed, "  10-Pronged Seal broken!", 
					StaticValues.advisorColor, 5.0f);

				sealsPerformed= 0;
			}
		}

		if (fingersDown.Contains(finger))
		{
			fingersDown.Remove(finger);
		}

		if (SKIPPABLE)
		{
			DialogueManager.ToggleSkippable(true);
		}
	}

	private void LT_OnFingerHeldDown(LeanFinger finger)
	{
		// Held fingers are only tracked while the menu's current element is the intro.
		if (MenuManager.currentElement!= MenuElement.IntroUIManager)
			return;

		if (StaticValues.UNLOCK_MODE || Debug.isDebugBuild)
		{
			// In unlock mode or debug builds, holding a finger during the story ends it at once.
			if (START_INTRO_TRIGGER)
			{
				OnIntroFinished();
			}
		}

		if (!fingersDown.Contains(finger))
		{
			fingersDown.Add(finger);
		}
	}

	private IEnumerator LoadMenu()
	{
	    while (!LOAD_MENU_TRIGGER)
	    {        
    		yield return new WaitForEndOfFrame();    		
	    }
        // Only the finger-up handler is removed here, so the seal gesture stops counting once the
        // menu loads.
        LeanTouch.OnFingerUp-= LT_OnFingerUp;

    	bool crossFaded= false;

    	The_Helper.InterpolateVolume(aS, 0.0f, 1.0f, false,
    		delegate(bool a) { 
    			crossFaded= true; 
    		});

    	while (!crossFaded)
	    {        
    		yield return new WaitForEndOfFrame();    		
    	}

    	// After a one second fade-out the menu is shown, the intro hidden and WAS_IN_GAME set. The
    	// coroutine then ends, so it hands over once per component lifetime.
    	MenuManager.Toggle(true);
    	Toggle(false);
    	cinema.enabled= false;

    	DialogueManager.ToggleSkippable(false);

    	WAS_IN_GAME= true;

		The_Helper.Toggle(authenticateButton, false);
	}
	#endregion
	#endregion
	
}
