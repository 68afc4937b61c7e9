/*
 * Holds a clip, its alternates, volume, pitch and music flags, and hands playback to AudioManager.
 * Execute picks one distinct non-null clip at random and plays it as a sound or as music. It runs
 * at Start when executeOnStart is set, on clicks of the attached buttons, or when called.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AudioComponent : MonoBehaviour
{
	[Header("Общее")]
	public AudioType type;

	public AudioClip clip;
	[Tooltip("Дополнительные варианты клипа")]
	public AudioClip[] altClips;

	public float pitch = 1;
	[Range(0,1)]
	public float volume;

	[Header("Для музыки")]
	public bool executeOnStart;
	public bool loop;
	public bool stopOtherMusic;
	public bool muteWithSounds;

	[Header("Для звуков")]
	public Button[] onClickAttachment;
	private AudioClip[] AllClips {
		get {
			List<AudioClip> tmpList = new List<AudioClip>();
			tmpList.Add(clip);
			tmpList.AddRange(altClips);
			// Distinct drops a clip listed twice, so each clip has one equal chance; altClips must
			// be non-null or AddRange throws.
			return tmpList.Distinct().Where(c => c != null).ToArray();
		}
	}

	private void Start()
	{
		if (executeOnStart) { Execute(); }

		foreach (var b in onClickAttachment)
		{
			b?.onClick.AddListener(Execute);
		}
	}

	public AudioClip ReferenceClip { get; private set; }

	public void Execute()
	{
		DefineReferenceClip();
		ExecuteReferenceClip();
	}

	public void Stop()
	{
		AudioManager.Instance.StopMusic(AllClips);
	}

	public void DefineReferenceClip()
	{
		// Sorting by a fresh random key per clip shuffles them; First throws if no clip is set at
		// all.
		ReferenceClip = AllClips.OrderBy(_ => Random.value).First();
	}

	public void ExecuteReferenceClip()
	{
		if (stopOtherMusic) { AudioManager.Instance.StopAllMusic(AllClips); }

		switch(type)
		{
			case AudioType.Sound:
				AudioManager.Instance.PlaySound(ReferenceClip, volume);
			break;
			case AudioType.Music:
				AudioManager.Instance.PlayMusic(ReferenceClip, volume, loop, pitch, muteWithSounds);
			break;
		}
	}

	[System.Serializable]
	public enum AudioType { Sound, Music }
}
