/*
 * Plays sounds by enum value. A sound gets its own AudioSource on its first play, and later plays
 * reuse it; every source sits on one shared object made on first need. Stopping only reaches
 * sources that have already played once.
 */
using System.Collections.Generic;
using UnityEngine;

public enum SOUND_TYPES
{
	ROUND_START, ROUND_WON, ROUND_LOST, CARD_PLACE, CLOCK_COUNTDOWN_2,
	CHAT_WAH_WAH, CHAT_HUM_KAREIN, CHAT_HIPOCRICY, CHAT_SORRY_SORRY, CHAT_TUMSE_NA
}

/// <summary>
/// One audio source for each sound, its clip from Resources/Sounds under the sound's name.
/// </summary>
public class SoundManager
{
	private readonly Dictionary<SOUND_TYPES, AudioSource> sources = new Dictionary<SOUND_TYPES, AudioSource>();
	private GameObject speaker;

	public void PlaySound(SOUND_TYPES sound)
	{
		if (!sources.TryGetValue(sound, out var source))
		{
			speaker = speaker ?? new GameObject("SoundManager");
			sources[sound] = source = speaker.AddComponent<AudioSource>();
			// The clip path is the enum name lower-cased: CARD_PLACE loads "Sounds/card_place"; a
			// missing or non-clip asset leaves the clip null.
			source.clip = Resources.Load("Sounds/" + sound.ToString().ToLower()) as AudioClip;
		}
		source.Play();
	}

	public void StopSound(SOUND_TYPES sound)
	{
		if (sources.TryGetValue(sound, out var source))
			source.Stop();
	}

	public void StopAllSounds()
	{
		foreach (var source in sources.Values)
			source.Stop();
	}
}
