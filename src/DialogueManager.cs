/*
 * Shows a single dialogue window with an optional speaker portrait and text, then hides it after a
 * reading-time countdown that Update runs. Lines are given directly or picked from localized keys
 * by persona and feeling. ACTIVE_SPEAKER records who is shown and returns to Empty when the window
 * closes. A skip button, shown together with a circular loading bar by ToggleSkippable, forwards
 * clicks to the OnSkip delegate. Static calls that touch the scene return early when no instance
 * exists.
 */
using UnityEngine;
using SmartLocalization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class DialogueManager : Singleton<DialogueManager> {
	public enum Personas {Empty, Inscribed, UnInscribed, Trophy};
	/// <summary>
	/// Reset to Empty whenever the window is hidden, so callers can tell whether anyone is still
	/// speaking.
	/// </summary>
	public static Personas ACTIVE_SPEAKER { get; private set; }
	public enum Feeling { Winning_Confident, Winning_Worried, Derby_Optimistic, Derby_Pesimistic, Losing_Hopeful, Losing_Desperate };

	public CanvasGroup window;
	public Image portraitImage;
	public Text dialogueText;
	public CanvasGroup dialogueSkipButton, dialogueLoadingBar;

	public DictionaryOfPortraits portraits = new DictionaryOfPortraits();
	public delegate void SkipEventHandler();
	public SkipEventHandler OnSkip;

	void Start() {
		ToggleDialogueWindow(false);
	}

	protected override void Initialize() {
		if (dialogueSkipButton) dialogueSkipButton.GetComponent<Button>().onClick.AddListener(SkipDialogue);
	}

	protected override void DeInitialize() {
		if (dialogueSkipButton) dialogueSkipButton.GetComponent<Button>().onClick.RemoveListener(SkipDialogue);
	}

	/// <summary>
	/// Seconds left until auto-hide. It starts at -1, which Update ignores. It counts down only
	/// while positive, and Infinity keeps the window open until another call hides it.
	/// </summary>
	public static float DURATION_LEFT = -1;

	void Update() {
		if (DURATION_LEFT > 0) DURATION_LEFT = Mathf.Max(0, DURATION_LEFT - Time.deltaTime);
		// Reaching exactly 0 hides the window once; switching to Infinity then stops any further
		// counting or hiding.
		if (DURATION_LEFT == 0){
			DURATION_LEFT = Mathf.Infinity;
			ToggleDialogueWindow(false);
		}
	}

	public static void NewDialogue(Personas speaker, string message, Color color, float duration = 0) {
		if (!instance) return;
		ToggleDialogueWindow(true);
		// An Empty speaker hides the portrait, drops it from the layout and lets the text fill the
		// width.
		instance.portraitImage.enabled = (speaker != Personas.Empty);
		instance.portraitImage.GetComponent<LayoutElement>().ignoreLayout = (speaker == Personas.Empty);
		instance.GetComponentInChildren<HorizontalOrVerticalLayoutGroup>().childForceExpandWidth = (speaker == Personas.Empty);
		if (speaker != Personas.Empty) {instance.portraitImage.sprite = instance.portraits[speaker]; instance.portraitImage.color = color;}
		instance.dialogueText.text = message;

		// Only the sign of duration matters. A negative value keeps the window open indefinitely,
		// while any other value, including the default 0, uses the text's reading time, tripled
		// for Trophy.
		if (duration < 0) DURATION_LEFT = Mathf.Infinity;
		else if (speaker == Personas.Trophy) DURATION_LEFT = The_Helper.GetAverageReadingTime(instance.dialogueText.text) * 3f;
		else DURATION_LEFT = The_Helper.GetAverageReadingTime(instance.dialogueText.text);

		ACTIVE_SPEAKER = speaker;

		if (speaker == Personas.Trophy) AudioManager.PlayClip(AudioManager.AudioClips.TrophyAwarded);
	}

	/// <summary>
	/// Resolves a random line for the persona and feeling, then shows it the same way as the string
	/// overload.
	/// </summary>
	public static void NewDialogue(Personas speaker, Feeling feeling, Color color, float duration = 0) {
		NewDialogue(speaker, GetMessage_PerFeeling_PerPersona(speaker, feeling), color, duration);
	}

	public static void HideDialogueWindow() {
		ToggleDialogueWindow(false);
	}

	static void ToggleDialogueWindow(bool on) {
		if (!instance) return;
		if (!on) ACTIVE_SPEAKER = Personas.Empty;
		instance.window.Toggle(on);
		// Cleared after Toggle so the window does not catch pointer input, even while shown.
		instance.window.blocksRaycasts = false;
	}

	public static void Test() {
		if (!instance) return;
		// Stops any earlier run by name first. StopCoroutine with a string only affects coroutines
		// started by name, as this one is.
		instance.StopCoroutine("_Test");
		instance.StartCoroutine("_Test");
	}

	/// <summary>
	/// Steps through every Feeling with line IDs 0 and 1, alternating UnInscribed and Inscribed
	/// lines. The right arrow advances to the Inscribed line and the left arrow to the next pair.
	/// </summary>
	IEnumerator _Test() {
		foreach (Feeling f in The_Helper.EnumGetValues<Feeling>()) {
			for (int i = 0; i < 2; i++) {
				NewDialogue(Personas.UnInscribed, GetMessage_PerFeeling_PerPersona(Personas.UnInscribed, f, i), StaticValues.advisorColor, 0);
				while (!Input.GetKey(KeyCode.RightArrow)) yield return new WaitForEndOfFrame();
				NewDialogue(Personas.Inscribed, GetMessage_PerFeeling_PerPersona(Personas.Inscribed, f, i), StaticValues.royalGuardColor, 0);
				while (!Input.GetKey(KeyCode.LeftArrow)) yield return new WaitForEndOfFrame();
			}
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Inscribed reads the Player keys and UnInscribed the Enemy keys, three per feeling; other
	/// personas leave the array empty. A lineID of -1 or outside 0..2 picks a random line, so
	/// lineID 3 on a three-line set returns any of the three.
	/// </summary>
	static string GetMessage_PerFeeling_PerPersona(Personas speaker, Feeling feeling, int lineID = -1) {
		string[] lines = new string[0];
		switch (feeling) {
			case Feeling.Winning_Confident: if (speaker == Personas.Inscribed) lines = new string[] { TextManager.GetString("Dialogue.InGame.WinningConfident.Player.0"), TextManager.GetString("Dialogue.InGame.WinningConfident.Player.1"), TextManager.GetString("Dialogue.InGame.WinningConfident.Player.2") }; else if (speaker == Personas.UnInscribed) lines = new string[] { TextManager.GetString("Dialogue.InGame.WinningConfident.Enemy.0"), TextManager.GetString("Dialogue.InGame.WinningConfident.Enemy.1"), TextManager.GetString("Dialogue.InGame.WinningConfident.Enemy.2") }; break;
			case Feeling.Winning_Worried: if (speaker == Personas.Inscribed) lines = new string[] { TextManager.GetString("Dialogue.InGame.WinningWorried.Player.0"), TextManager.GetString("Dialogue.InGame.WinningWorried.Player.1"), TextManager.GetString("Dialogue.InGame.WinningWorried.Player.2") }; else if (speaker == Personas.UnInscribed) lines = new string[] { TextManager.GetString("Dialogue.InGame.WinningWorried.Enemy.0"), TextManager.GetString("Dialogue.InGame.WinningWorried.Enemy.1"), TextManager.GetString("Dialogue.InGame.WinningWorried.Enemy.2") }; break;
			case Feeling.Derby_Optimistic: if (speaker == Personas.Inscribed) lines = new string[] { TextManager.GetString("Dialogue.InGame.DerbyOptimistic.Player.0"), TextManager.GetString("Dialogue.InGame.DerbyOptimistic.Player.1"), TextManager.GetString("Dialogue.InGame.DerbyOptimistic.Player.2") }; else if (speaker == Personas.UnInscribed) lines = new string[] { TextManager.GetString("Dialogue.InGame.DerbyOptimistic.Enemy.0"), TextManager.GetString("Dialogue.InGame.DerbyOptimistic.Enemy.1"), TextManager.GetString("Dialogue.InGame.DerbyOptimistic.Enemy.2") }; break;
			case Feeling.Derby_Pesimistic: if (speaker == Personas.Inscribed) lines = new string[] { TextManager.GetString("Dialogue.InGame.DerbyPesimistic.Player.0"), TextManager.GetString("Dialogue.InGame.DerbyPesimistic.Player.1"), TextManager.GetString("Dialogue.InGame.DerbyPesimistic.Player.2") }; else if (speaker == Personas.UnInscribed) lines = new string[] { TextManager.GetString("Dialogue.InGame.DerbyPesimistic.Enemy.0"), TextManager.GetString("Dialogue.InGame.DerbyPesimistic.Enemy.1"), TextManager.GetString("Dialogue.InGame.DerbyPesimistic.Enemy.2") }; break;
			case Feeling.Losing_Hopeful: if (speaker == Personas.Inscribed) lines = new string[] { TextManager.GetString("Dialogue.InGame.LosingHopeful.Player.0"), TextManager.GetString("Dialogue.InGame.LosingHopeful.Player.1"), TextManager.GetString("Dialogue.InGame.LosingHopeful.Player.2") }; else if (speaker == Personas.UnInscribed) lines = new string[] { TextManager.GetString("Dialogue.InGame.LosingHopeful.Enemy.0"), TextManager.GetString("Dialogue.InGame.LosingHopeful.Enemy.1"), TextManager.GetString("Dialogue.InGame.LosingHopeful.Enemy.2") }; break;
			case Feeling.Losing_Desperate: if (speaker == Personas.Inscribed) lines = new string[] { TextManager.GetString("Dialogue.InGame.LosingDesperate.Player.0"), TextManager.GetString("Dialogue.InGame.LosingDesperate.Player.1"), TextManager.GetString("Dialogue.InGame.LosingDesperate.Player.2") }; else if (speaker == Personas.UnInscribed) lines = new string[] { TextManager.GetString("Dialogue.InGame.LosingDesperate.Enemy.0"), TextManager.GetString("Dialogue.InGame.LosingDesperate.Enemy.1"), TextManager.GetString("Dialogue.InGame.LosingDesperate.Enemy.2") }; break;
		}
		if (lines != null) {
			if (lineID < 0 || lineID >= lines.Length) return The_Helper.GetRandom(lines);
			else return lines[lineID];
		}
		return string.Empty;
	}

	/// <summary>
	/// Invokes every OnSkip subscriber. It is wired to the skip button's click in Initialize and
	/// removed in DeInitialize.
	/// </summary>
	public void SkipDialogue() {
		if (instance.OnSkip != null) instance.OnSkip();
	}

	internal static void ToggleSkippable(bool on) {
		if (!instance) return;
		// The fill restarts only when turning on from an inactive bar, so repeated calls to turn
		// it on don't reset a fill in progress.
		if (on && !instance.dialogueLoadingBar.IsActive()) instance.dialogueLoadingBar.GetComponent<UICircularFill>().Restart();
		instance.dialogueSkipButton.Toggle(on);
		instance.dialogueLoadingBar.Toggle(on);
	}
}

/// <summary>
/// Gives the generic dictionary a concrete serializable type for the portraits field.
/// </summary>
[System.Serializable]
public class DictionaryOfPortraits : SerializableDictionary<DialogueManager.Personas, Sprite> {
	public DictionaryOfPortraits() { }
	/// <summary>
	/// Builds the dictionary from an existing one through the base constructor.
	/// </summary>
	public DictionaryOfPortraits(Dictionary<DialogueManager.Personas, Sprite> dictionary) : base(dictionary) { }
}
