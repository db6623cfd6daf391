/*
 * Plays the game's outro sequence and then returns to the menu scene. Play sets STARTED, which
 * releases the Story coroutine: it silences game audio, fades in music, then steps through
 * numTexts entries, showing the first nine as dialogue lines over changing images and the rest as
 * fading credit text with timed waits. Dialogue entries advance when DialogueManager raises
 * OnSkip, which sets SKIP_TRIGGER; credit entries set that flag themselves. When the sequence
 * ends, OnOutroFinished sets LOAD_MENU_TRIGGER, releasing the LoadMenu coroutine, which was
 * started alongside Story and fades the audio before loading the "Base" scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Lean;

using static The_Helper;

public class OutroUIManager : Singleton<OutroUIManager>
{
    /// <summary>
    /// Set by Play and cleared by OnOutroFinished; Story checks it before each entry and stops as
    /// soon as it is false.
    /// </summary>
    public bool STARTED { get; private set; }
    public bool alwaysShowOutroInEditor;

    public CanvasGroup outroUIParent;
    public Image cinema;

    public Sprite black;
    public Sprite battle;
    public Sprite victory;
    public Sprite transformation;
    public AudioClip loop, part1, credits;

    public Text creditsText;

    /// <summary>
    /// Reset when Story begins and set once credits start; it lengthens waits, makes entries
    /// advance on their own, and stops LT_OnFingerUp from re-enabling skipping.
    /// </summary>
    static bool IS_CREDITS = false;

    /// <summary>
    /// SKIP_TRIGGER is raised by Skip or automatically during credits and cleared after each entry;
    /// LOAD_MENU_TRIGGER is raised by OnOutroFinished and cleared by LoadMenu.
    /// </summary>
    bool SKIP_TRIGGER, LOAD_MENU_TRIGGER;

    AudioSource aS;
    Color textColor;
    /// <summary>
    /// Entry indices 0 to 16 map to text keys "Outro.StoryCredits.00" through
    /// "Outro.StoryCredits.16"; the last two get extra timing.
    /// </summary>
    int numTexts = 17;

    /// <summary>
    /// Does nothing until the singleton exists; turning it on replays the audio source with
    /// looping.
    /// </summary>
    public static void Toggle(bool on)
    {
        if (!instance) return;

        The_Helper.Toggle(instance.outroUIParent, on);

        if (on)
        {
            instance.aS.Play();
            instance.aS.loop = true;
        }
        else
        {
            instance.aS.Stop();
        }
    }

    /// <summary>
    /// Idles once per frame until OnOutroFinished raises the trigger, so it can be started at
    /// initialization.
    /// </summary>
    IEnumerator LoadMenu()
    {
        while (!LOAD_MENU_TRIGGER)
        {
            yield return new WaitForEndOfFrame();
        }

        DialogueManager.HideDialogueWindow();
        DialogueManager.ToggleSkippable(false);

        // These static values are set before the scene load begins, so they are in place when
        // "Base" loads.
        LOAD_MENU_TRIGGER = false;
        IntroUIManager.WAS_IN_GAME = true;
        MenuManager.elementToLoad = MenuElement.Levels;

        bool crossFaded = false;
        // The scene load waits until the volume interpolation reports completion through its
        // callback.
        InterpolateVolume(aS, 0f, 1f, false, (a) =>
        {
            crossFaded = true;
        });
        while (!crossFaded)
        {
            yield return new WaitForEndOfFrame();
        }

        var async = SceneManager.LoadSceneAsync("Base");
        async.allowSceneActivation = true;
        while (!async.isDone)
        {
            yield return new WaitForEndOfFrame();
        }

        // Hides the outro UI and stops its audio only after the new scene has finished loading.
        Toggle(false);

        yield return new WaitForEndOfFrame();
    }

    public static void Play()
    {
        if (!instance) return;
        instance.STARTED = true;
    }

    void Skip()
    {
        SKIP_TRIGGER = true;
    }

    /// <summary>
    /// Both coroutines start here and wait on their flags; Toggle(false) keeps the UI hidden and
    /// silent until Play.
    /// </summary>
    protected override void Initialize()
    {
        aS = AddComponentIfNotExists<AudioSource>(gameObject);
        DialogueManager.instance.OnSkip += Skip;
        textColor = creditsText.color;
        LOAD_MENU_TRIGGER = false;
        SKIP_TRIGGER = false;
        STARTED = false;
        StartCoroutine(Story());
        StartCoroutine(LoadMenu());
        cinema.enabled = false;
        Toggle(false);
    }

    /// <summary>
    /// The touch handlers are only added partway through Story, but removing an unsubscribed
    /// handler from a C# event is harmless.
    /// </summary>
    protected override void DeInitialize()
    {
        if (DialogueManager.instance)
        {
            DialogueManager.instance.OnSkip -= Skip;
        }
        LeanTouch.OnFingerUp -= LT_OnFingerUp;
        LeanTouch.OnFingerHeldDown -= LT_OnFingerHeldDown;
    }

    void ToggleDialogueSkipButton(bool on)
    {
        DialogueManager.instance.dialogueSkipButton.GetComponent<Button>().interactable = on;
    }

    IEnumerator Story()
    {
        DialogueManager.ToggleSkippable(false);

        while (!STARTED)
        {
            yield return new WaitForEndOfFrame();
        }

        // Game audio is stopped first, then each coin's audio; teams may be null if no match
        // exists.
        AudioManager.KillAll();

        if (GameManager.teams != null)
        {
            foreach (var team in GameManager.teams)
            {
                foreach (var coin in team.coins)
                {
                    coin.KillAudio();
                }
            }
        }

        // Each STARTED check lets the story stop if OnOutroFinished ran while it was waiting.
        if (!STARTED) yield break;

        IS_CREDITS = false;

        Toggle(true);

        creditsText.text = string.Empty;

        bool crossFaded = false;
        InterpolateVolume(aS, 0f, 1f, false, (a) =>
        {
            crossFaded = true;
        });
        while (!crossFaded)
        {
            yield return new WaitForEndOfFrame();
        }

        if (!STARTED) yield break;

        AudioManager.ToggleStory(true);

        cinema.enabled = true;
        cinema.sprite = black;

        // The loop clip starts and its volume ramps over the clip's own length before any text
        // appears.
        aS.clip = loop;
        aS.loop = true;
        aS.Play();

        crossFaded = false;
        InterpolateVolume(aS, 1f, aS.clip.length, false, (a) =>
        {
            crossFaded = true;
        });
        while (!crossFaded)
        {
            yield return new WaitForEndOfFrame();
        }

        // Touch handlers are only subscribed once the music intro is done, so early touches have
        // no effect.
        LeanTouch.OnFingerUp += LT_OnFingerUp;
        LeanTouch.OnFingerHeldDown += LT_OnFingerHeldDown;

        DialogueManager.ToggleSkippable(true);

        // Copy of the credits color with zero alpha, used as the endpoint for fading in and out.
        Color transparent = creditsText.color;
        transparent.a = 0f;

        for (int i = 0; i < numTexts; i++)
        {
            if (!STARTED)
            {
                yield break;
            }

            // Only entries 0, 1, 3, 5 and 7 change the image, and other entries keep the previous
            // one; the pivot moves to the bottom edge for the battle image and the top edge for
            // the transformation image.
            switch (i)
            {
                case 0:
                    cinema.sprite = black;
                    break;
                case 1:
                    cinema.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0f);
                    cinema.sprite = battle;
                    break;
                case 3:
                    cinema.sprite = victory;
                    break;
                case 5:
                    cinema.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1f);
                    cinema.sprite = transformation;
                    break;
                case 7:
                    cinema.sprite = black;
                    break;
            }

            if (i < 9)
            {
                // The index is zero-padded, so entry 4 reads key "Outro.StoryCredits.04", shown in
                // italics.
                DialogueManager.NewDialogue(DialogueManager.Personas.Empty, "<i>" + TextManager.GetString("Outro.StoryCredits." + i.ToString("D2")) + "</i>", StaticValues.royalGuardColor, -1f);
            }
            else
            {
                DialogueManager.HideDialogueWindow();
                DialogueManager.ToggleSkippable(false);

                // Entries 15 and 16 wait an extra 3.25 s before their own delay.
                if (i >= numTexts - 2)
                {
                    Log(this, "Extra DELAY");

                    float timer = 0f;
                    while (timer < 3.25f)
                    {
                        timer += Time.deltaTime;
                        yield return new WaitForEndOfFrame();
                    }
                }

                // Worked values: entry 9 waits 1.1 s, entry 10 waits 2.5 s, entry 15 waits 0.5 s
                // after the extra 3.25 s, and every other credit entry waits 1.5 s.
                float delay = 1.5f;

                if (i == 9)
                {
                    delay -= 0.4f;
                }
                else if (i == 10)
                {
                    delay += 1f;
                }
                else if (i == numTexts - 2)
                {
                    delay -= 1f;
                }

                float temp = 0f;
                while (temp < delay)
                {
                    temp += Time.deltaTime;
                    yield return new WaitForEndOfFrame();
                }

                creditsText.text = TextManager.GetString("Outro.StoryCredits." + i.ToString("D2"));
                float duration = 0.5f;
                float acc = 0f;
                while (acc < duration)
                {
                    creditsText.color = InterpolateColor(transparent, textColor, acc / duration);
                    acc += Time.deltaTime;
                    yield return new WaitForEndOfFrame();
                }
                // The fade loop can stop just short of full opacity, so the final color is set
                // explicitly.
                creditsText.color = textColor;

                IS_CREDITS = true;
            }

            // The skip button stays disabled during the wait below and is re-enabled after it.
            ToggleDialogueSkipButton(false);

            // Dialogue entries wait 0.35 s. Credit entries wait from 8 s: entry 9 waits 7.87 s, 11
            // waits 10 s, 12 and 13 wait 8.5 s, 14 waits 7 s, 15 waits 9 s, and 16 waits 10 s.
            float wait = 0.35f;
            if (IS_CREDITS)
            {
                wait = 8f;
            }
            if (i == 9)
            {
                wait -= 0.13f;
            }
            else if (i == 10)
            {
                wait += 0f;
            }

            if (i == 11)
            {
                wait += 2f;
            }
            else if (i == 12)
            {
                wait += 0.5f;
            }
            else if (i == 13)
            {
                wait += 0.5f;
            }
            else if (i == 14)
            {
                wait -= 1f;
            }
            else if (i == numTexts - 2)
            {
                wait += 1f;
            }
            else if (i == numTexts - 1)
            {
                wait += 2f;
            }

            float elapsed = 0f;
            while (elapsed < wait)
            {
                elapsed += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            // Credits raise the trigger themselves, so the following wait passes at once; dialogue
            // entries wait for a player skip.
            if (IS_CREDITS)
            {
                SKIP_TRIGGER = true;
            }

            ToggleDialogueSkipButton(true);

            while (!SKIP_TRIGGER)
            {
                yield return new WaitForEndOfFrame();
            }

            float fadeOut = 0f;
            while (fadeOut < 1f)
            {
                creditsText.color = InterpolateColor(textColor, transparent, fadeOut);
                fadeOut += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            creditsText.color = transparent;

            // After the first line, looping is turned off so the current pass of the loop clip
            // finishes, then part1 plays on repeat.
            if (i == 0)
            {
                aS.loop = false;
                while (aS.isPlaying)
                {
                    yield return new WaitForEndOfFrame();
                }

                aS.loop = true;
                aS.clip = part1;

                aS.Play();
            }
            else if (i == 6)
            {
                // After entry 6, the music fades out over 1.5 s, switches back to the loop clip,
                // and fades back in.
                crossFaded = false;
                aS.loop = false;
                InterpolateVolume(aS, 0f, 1.5f, false, (a) =>
                {
                    crossFaded = true;
                });
                while (!crossFaded)
                {
                    yield return new WaitForEndOfFrame();
                }

                aS.loop = true;
                aS.clip = loop;
                aS.Play();

                crossFaded = false;
                InterpolateVolume(aS, 1f, 1, false, (a) =>
                {
                    crossFaded = true;
                });
                while (!crossFaded)
                {
                    yield return new WaitForEndOfFrame();
                }
            }
            else if (i == 8)
            {
                crossFaded = false;
                // This fade toward 0.2 is not awaited; the loop below waits for the clip itself to
                // finish.
                InterpolateVolume(aS, 0.2f, aS.clip.length / 2f, false, (a) =>
                {
                    crossFaded = true;
                });

                DialogueManager.HideDialogueWindow();
                DialogueManager.ToggleSkippable(false);
                // Set here so entry 9 onward is treated as credits.
                IS_CREDITS = true;

                aS.loop = false;
                while (aS.isPlaying)
                {
                    yield return new WaitForEndOfFrame();
                }

                aS.volume = 0f;
                aS.clip = credits;
                float temp = 0f;
                while (temp < 1.25f)
                {
                    temp += Time.deltaTime;
                    yield return new WaitForEndOfFrame();
                }
                // The credits clip starts after a 1.25 s silence, and its 30 s fade-in runs
                // without being awaited.
                aS.Play();

                crossFaded = false;
                InterpolateVolume(aS, 1f, 30f, false, (a) =>
                {
                    crossFaded = true;
                });
            }
            else if (i == numTexts - 1)
            {
                crossFaded = false;
                aS.loop = false;
                // On the last entry the music fades to silence over 5 s, then waits for playback
                // to end plus one more second.
                InterpolateVolume(aS, 0f, 5f, false, (a) =>
                {
                    crossFaded = true;
                });
                while (!crossFaded)
                {
                    yield return new WaitForEndOfFrame();
                }

                while (aS.isPlaying)
                {
                    yield return new WaitForEndOfFrame();
                }

                float temp = 0f;
                while (temp < 1f)
                {
                    temp += Time.deltaTime;
                    yield return new WaitForEndOfFrame();
                }
            }

            // Cleared so the next entry needs a fresh skip.
            SKIP_TRIGGER = false;
        }

        OnOutroFinished();
    }

    /// <summary>
    /// Clearing STARTED makes Story exit at the start of its next entry, and the raised trigger
    /// starts the menu load.
    /// </summary>
    void OnOutroFinished()
    {
        SaveHelper.MarkOutroWatched();

        STARTED = false;

        AudioManager.ToggleStory(false);

        LOAD_MENU_TRIGGER = true;

        LeanTouch.OnFingerUp -= LT_OnFingerUp;
        LeanTouch.OnFingerHeldDown -= LT_OnFingerHeldDown;
    }

    void LT_OnFingerUp(LeanFinger finger)
    {
        // During credits, lifting a finger never re-enables skipping.
        if (IS_CREDITS) return;
        DialogueManager.ToggleSkippable(true);
    }

    void LT_OnFingerHeldDown(LeanFinger finger)
    {
        // Holding a finger ends the outro early only in debug builds or when UNLOCK_MODE is set.
        if (!Debug.isDebugBuild && !StaticValues.UNLOCK_MODE)
        {
            return;
        }

        OnOutroFinished();
    }
}
