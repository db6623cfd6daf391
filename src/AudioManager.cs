/*
 * Plays named sound effects through a fixed pool of 20 AudioSource children, and switches audio
 * mixer snapshots for the normal, story and paused states. Static calls such as PlayClip look up a
 * clip and its base volume, then queue a request. A single coroutine started by Initialize works
 * through that queue in order, handling at most one request per frame and waiting whenever every
 * pooled source is busy. Clips are indexed by the AudioClips enum, so audioClips needs one entry
 * per value before NUM_CLIPS; LoadResources fills it from resources named after each value.
 * ToggleStory sets the snapshot that TogglePause returns to.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using System;
using System.Collections.Generic;



public class AudioManager : Singleton<AudioManager> {

    /// <summary>
    /// Each value's integer is its index into audioClips, and its name is the resource name
    /// LoadResources loads. New values need a matching resource and must stay before NUM_CLIPS,
    /// which only sizes the array.
    /// </summary>
    public enum AudioClips {

        Click,
        Cancel,
        Play,
        Upgrade,
        TeamChange,
        Select,
        ChargeLoop,
        Fire,
        Crash,
        CoinInWater,
        Poof,
        TrophyAwarded,
        CrateBreak,
        PowerUpOpen,
        PowerUpClose,
        LightningOn,
        EarthOn,
        Return,
        NatureChannel,
        NatureBirth,
        DeathLoop,
        OnDeath,
        Hydra,
        NUM_CLIPS

    }



    #region External Editor Variables

    [SerializeField]
    private AudioMixerGroup _SFX_AudioMixerGroup;
    /// <summary>
    /// Returns null while no instance exists; Initialize routes every pooled source to this group.
    /// </summary>
    public static AudioMixerGroup SFX_AudioMixerGroup {
        get { return instance ? instance._SFX_AudioMixerGroup : null; }
    }

    [SerializeField]
    private AudioMixerGroup _MUSIC_AudioMixerGroup;
    public static AudioMixerGroup MUSIC_AudioMixerGroup {
        get { return instance ? instance._MUSIC_AudioMixerGroup : null; }
    }


    /// <summary>
    /// ToggleStory chooses between the normal and story snapshots; TogglePause applies the paused
    /// snapshot on top of whichever one is current.
    /// </summary>
    [SerializeField]
    private AudioMixerSnapshot normalSnapshot;
    [SerializeField]
    private AudioMixerSnapshot storySnapshot;
    [SerializeField]
    private AudioMixerSnapshot pausedSnapshot;



    public AudioClip[] audioClips;

    /// <summary>
    /// Filled by LoadResources with CoinInWater0, CoinInWater1 and so on; GetAudioClip picks one of
    /// these at random whenever CoinInWater is requested.
    /// </summary>
    public List<AudioClip> coinInWaterClips;

    #endregion

    /// <summary>
    /// Pool built by Initialize; a source counts as free whenever it is not playing.
    /// </summary>
    private List<AudioSource> audioSources;

    /// <summary>
    /// First-in first-out queue created by the buffer coroutine; AddAudioRequest runs Initialize
    /// when it is still null.
    /// </summary>
    private List<AudioRequest> audioRequests;

    /// <summary>
    /// Size of the pool, and so the most effects that can sound at once; any further requests wait
    /// in the queue.
    /// </summary>
    private static int NUM_CONCURRENT_EFFECTS = 20;


    /// <summary>
    /// One pending playback: the clip, its final volume, and where and how spatially to play it.
    /// </summary>
    private class AudioRequest {

        public AudioClip clip;
        public float volume;
        public Vector3 position;
        public float spatialBlend;

        /// <summary>
        /// Defaults spatialBlend to 0, which is fully 2D; the public constructor chains here and
        /// then overrides it.
        /// </summary>
        private AudioRequest(AudioClip clip, float volume) {

            this.clip = clip;
            this.volume = volume;
            this.spatialBlend = 0;

        }

        public AudioRequest(AudioClip clip, float volume, Vector3 position, float spatialBlend) : this(clip, volume) {

            this.position = position;
            this.spatialBlend = spatialBlend;

        }

    }

    #region Audio Utility Methods

    /// <summary>
    /// Queues the clip as a 2D sound at its base volume times volumeScale; for example, Click at
    /// .62 with a volumeScale of 0.5 plays at 0.31. Does nothing while no instance exists.
    /// </summary>
    public static void PlayClip(AudioClips clip, float volumeScale = 1) {

        if (!instance)
            return;

        instance.AddAudioRequest(GetAudioClip(clip), GetVolume(clip) * volumeScale, Vector3.zero, 0);

    }


    /// <summary>
    /// Same as PlayClip but with spatialBlend 1, so the sound is fully 3D and the pooled source is
    /// moved to position before it plays.
    /// </summary>
    public static void PlayClipAtPoint(AudioClips clip, Vector3 position, float volumeScale = 1) {

        if (!instance)
            return;

        instance.AddAudioRequest(GetAudioClip(clip), GetVolume(clip) * volumeScale, position, 1);

    }


    /// <summary>
    /// Pausing fades to the paused snapshot in 0.1 s. Unpausing, or pausing with no paused snapshot
    /// assigned, fades back over 3 s to the snapshot last chosen by ToggleStory.
    /// </summary>
    public static void TogglePause(bool on) {

        if (!instance)
            return;

        if (on && instance.pausedSnapshot) {

            instance.pausedSnapshot.TransitionTo(.1f);

        } else if (instance.currentSnapshot) {

            instance.currentSnapshot.TransitionTo(3);

        }



    }


    /// <summary>
    /// Records story or normal as the snapshot to return to after a pause and fades to it over 1 s;
    /// an unassigned snapshot is stored but not transitioned to.
    /// </summary>
    public static void ToggleStory(bool on) {

        if (!instance)
            return;

        if (on) {

            instance.currentSnapshot = instance.storySnapshot;

        } else {

            instance.currentSnapshot = instance.normalSnapshot;

        }

        if (instance.currentSnapshot) {

            instance.currentSnapshot.TransitionTo(1.0f);

        }

    }

    #endregion




    /// <summary>
    /// StartCoroutine inside Initialize runs the buffer up to its first yield, which creates
    /// audioRequests, so the Add below always has a list.
    /// </summary>
    private void AddAudioRequest(AudioClip clip, float volume, Vector3 position, float spatialBlend) {

        if (audioRequests == null)
            Initialize();

        audioRequests.Add(new AudioRequest(clip, volume, position, spatialBlend));

    }


    /// <summary>
    /// Linear scan returning the first source that is not playing, or null when all of them are
    /// busy.
    /// </summary>
    private AudioSource GetAvailableAudioSource() {

        for (int i = 0; i < audioSources.Count; i++) {

            if (!audioSources[i].isPlaying)
                return audioSources[i];

        }

        return null;

    }


    private AudioMixerSnapshot currentSnapshot;


    /// <summary>
    /// Each read of PRIORITY increments this counter and returns the new value, so the pooled
    /// sources get priorities 1 through 20 in creation order; in Unity a lower number means higher
    /// priority.
    /// </summary>
    private static int _PRIORITY;
    public static int PRIORITY { get { _PRIORITY++; return _PRIORITY; } }

    /// <summary>
    /// Resets the priority counter, selects the normal snapshot, builds the pool as children of
    /// this object, then restarts the queue coroutine. StopAllCoroutines keeps a repeated call from
    /// leaving two coroutines draining the same list.
    /// </summary>
    protected override void Initialize() {

        _PRIORITY = 0;

        ToggleStory(false);

        audioSources = new List<AudioSource>();

        for (int i = 0; i < NUM_CONCURRENT_EFFECTS; i++) {

            AudioSource toAdd = new GameObject("AudioSource" + i).AddComponent<AudioSource>();
            audioSources.Add(toAdd);
            toAdd.transform.parent = transform;

            toAdd.loop = false;
            toAdd.spatialBlend = 0;
            toAdd.priority = PRIORITY;
            toAdd.playOnAwake = false;
            toAdd.outputAudioMixerGroup = SFX_AudioMixerGroup;

        }

        StopAllCoroutines();
        StartCoroutine(AudioRequestBuffer());

    }

    /// <summary>
    /// Replaces the queue, so any requests still pending from an earlier run are dropped.
    /// </summary>
    System.Collections.IEnumerator AudioRequestBuffer() {

        audioRequests = new List<AudioRequest>();

        while (true) {

            // Idles until something is queued, checking once per frame.
            while (audioRequests.Count == 0) {
                yield return new WaitForEndOfFrame();
            }

            // The head request stays in the list until it is played, so requests keep their order
            // while they wait for a source.
            AudioRequest request = audioRequests[0];

            AudioSource audioSource = null;

            // Polls once per frame until a source is free; the yield also follows a successful
            // lookup, so each request waits for at least one frame end.
            do {
                audioSource = GetAvailableAudioSource();
                yield return new WaitForEndOfFrame();

            } while (audioSource == null);

            audioSource.clip = request.clip;
            audioSource.volume = request.volume;

            // Position matters only for spatial sounds; 2D requests leave the source wherever it
            // last was.
            if (request.spatialBlend > 0) {
                audioSource.transform.position = request.position;
            }

            audioSource.spatialBlend = request.spatialBlend;


            audioSource.Play();


            audioRequests.RemoveAt(0);

            // Limits playback to at most one new request per frame.
            yield return new WaitForEndOfFrame();

        }

    }


    /// <summary>
    /// Returns null when there is no instance, and reloads resources if the array is missing or
    /// empty. Clips other than CoinInWater are read by the enum's integer value; for example, Fire
    /// is index 7.
    /// </summary>
    public static AudioClip GetAudioClip(AudioClips clip) {

        if (!instance)
            return null;

        if (instance.audioClips == null || instance.audioClips.Length == 0) {

            instance.Log("Resources were missing", LogType.Error);

            instance.LoadResources();
        }

        if (clip == AudioClips.CoinInWater) {

            return instance.coinInWaterClips.GetRandom();

        }

        return instance.audioClips[(int)clip];
    }

    /// <summary>
    /// Base volume for each clip, multiplied by the caller's volumeScale in PlayClip and
    /// PlayClipAtPoint; unlisted values, including NUM_CLIPS, get 1.
    /// </summary>
    public static float GetVolume(AudioClips clip) {

        switch (clip) {

            case AudioClips.Click:
                return .62f;

            case AudioClips.Cancel:
                return 1f;

            case AudioClips.Play:
                return .25f;

            case AudioClips.Upgrade:
                return 1f;

            case AudioClips.TeamChange:
                return 1f;

            case AudioClips.Select:
                return .8f;

            case AudioClips.ChargeLoop:
                return 1f;

            case AudioClips.Fire:
                return 1f;

            case AudioClips.Crash:
                return 1f;

            case AudioClips.CoinInWater:
                return 1f;

            case AudioClips.Poof:
                return .5f;

            case AudioClips.CrateBreak:
                return 1f;

            case AudioClips.TrophyAwarded:
                return 1f;

            case AudioClips.PowerUpOpen:
                return .3f;

            case AudioClips.PowerUpClose:
                return .2f;
            case AudioClips.LightningOn:
                return .67f;
            case AudioClips.EarthOn:
                return 1f;
            case AudioClips.Return:
                return 1f;
            case AudioClips.NatureChannel:
                return 1f;
            case AudioClips.NatureBirth:
                return 1f;
            case AudioClips.DeathLoop:
                return .85f;
            case AudioClips.OnDeath:
                return 1f;
            case AudioClips.Hydra:
                return 1f;
            default:
                return 1f;

        }

    }



    /// <summary>
    /// Asks every live pooled source to interpolate its volume to 0. The callback checks the source
    /// again because it may have been destroyed in the meantime, then stops it and sets its volume
    /// back to 1. Queued requests are left in place.
    /// </summary>
    internal static void KillAll() {

        if (!instance)
            return;

        foreach (AudioSource aS in instance.audioSources) {

            if (aS)
                aS.InterpolateVolume(0, 1f, false, (bool a) => {

                    if (!aS)
                        return;

                    aS.Stop();
                    aS.volume = 1;

                });

        }

    }



    /// <summary>
    /// Rebuilds audioClips with one slot per enum value, loading each clip by the value's name and
    /// skipping NUM_CLIPS.
    /// </summary>
    public void LoadResources() {

        audioClips = new AudioClip[(int)(AudioClips.NUM_CLIPS)];

        foreach (AudioClips e in System.Enum.GetValues(typeof(AudioClips))) {
            if (e == AudioClips.NUM_CLIPS)
                continue;
            audioClips[(int)e] = The_Helper.ResourceLoad<AudioClip>(e.ToString());
        }

        coinInWaterClips = new List<AudioClip>();

        // Loads CoinInWater0, CoinInWater1 and so on up to the first missing index. For example,
        // with 0 and 1 present and 2 absent the list holds two clips, and any numbers after a gap
        // are never reached.
        int index = 0;
        while (true) {

            AudioClip test = The_Helper.ResourceLoad<AudioClip>("CoinInWater" + index);

            if (test == null)
                break;

            coinInWaterClips.Add(test);
            index++;

        }

    }

}
