// Stand-in for Unity's audio (AudioClip, AudioSource, AudioListener, UnityEngine.Audio mixer groups and
// snapshots): plain, for running the game's scripts outside Unity. Nothing is played; a source is "playing"
// for its clip's length.
using System;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		// host: a clip of the given length in seconds (Unity loads or creates clips)
		public AudioClip(string name, float length) { this.name = name; this.length = length; }
		public float length { get; }
	}

	public sealed class AudioSource : Behaviour
	{
		bool playing, looping;
		float end;
		public AudioClip clip { get; set; }
		// Playing from Play for the clip's length in scaled time, or until Stop; a looping clip goes on. A source
		// that is disabled or on an inactive object plays nothing.
		public bool isPlaying { get { return playing && isActiveAndEnabled && (looping || Time.time < end); } }
		public bool loop
		{
			get { return looping; }
			set
			{
				// Looping switched off: the current round of the clip still plays to its end.
				if (looping && !value && playing && clip != null && clip.length > 0 && Time.time >= end)
					end += (float)Math.Ceiling((Time.time - end) / clip.length) * clip.length;
				looping = value;
			}
		}
		public float volume { get; set; } = 1f;
		public float spatialBlend { get; set; }
		public int priority { get; set; } = 128;
		public bool playOnAwake { get; set; } = true;
		public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

		public void Play()
		{
			playing = clip != null;
			end = Time.time + (clip != null ? clip.length : 0);
		}
		public void Stop() { playing = false; }
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		// Nothing is played, so the output is silence.
		public static void GetOutputData(float[] samples, int channel) { Array.Clear(samples, 0, samples.Length); }
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object { }

	public class AudioMixerSnapshot : Object
	{
		// The snapshot last transitioned to (for tests).
		public static AudioMixerSnapshot current { get; internal set; }
		public void TransitionTo(float timeToReach) { current = this; }
	}
}
