/*
 * Plays the game's audio from one persistent object that owns every AudioSource it uses. These are
 * a BGM source, a one-shot effect source, one looping source per environment clip, a growing pool
 * of stoppable clip sources, and one looping source per named loop. Clips load on demand and are
 * cached by AttachedSoundData. SetVolume records each source's own level so that total and
 * environment volume changes can rescale every source later. Update advances the fades in
 * m_listFade, and ApplyOptions turns the saved switches into mute flags.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays every sound: the BGM, environment loops (one per clip), effect one-shots, clips that can
/// be stopped, and named loops. Attached sounds come from Resources/Sound/<AttachedSoundData name>.
/// The option switches of LocalData mute the effects, and the lobby or in-game music by state.
/// </summary>
public class SoundManager : MonoSingleton<SoundManager>
{
	private const string SOUND_PATH = "Sound/";

	/// <summary>
	/// One running volume ramp. Update lerps from from to to over time seconds, then drops the
	/// ramp, and also destroys the environment source when stop is set.
	/// </summary>
	private class FadeData
	{
		public AudioSource source;
		public float from;
		public float to;
		public float time;
		public float elapsed;
		public bool stop;
	}

	private AudioSource m_sourceBGM;
	private AudioSource m_sourceSE;
	/// <summary>
	/// Keyed by clip, so playing the same environment clip again reuses its one source rather than
	/// layering a second.
	/// </summary>
	private Dictionary<AudioClip, AudioSource> m_dicEnvSource = new Dictionary<AudioClip, AudioSource>();
	private Dictionary<AttachedSoundData, AudioSource> m_dicLoopSource = new Dictionary<AttachedSoundData, AudioSource>();
	/// <summary>
	/// Pool for PlayClip: a source is reused once it stops playing, and the pool never shrinks.
	/// </summary>
	private List<AudioSource> m_listClipSource = new List<AudioSource>();
	/// <summary>
	/// A failed load is cached as null. GetAudioClip treats that null as a miss and loads again on
	/// the next call.
	/// </summary>
	private Dictionary<AttachedSoundData, AudioClip> m_dicClip = new Dictionary<AttachedSoundData, AudioClip>();
	// Each source's own volume; it plays at own * total (* environment for environment sounds).
	private Dictionary<AudioSource, float> m_dicVolume = new Dictionary<AudioSource, float>();
	private List<FadeData> m_listFade = new List<FadeData>();

	private float m_totalVolume = 1f;
	private float m_envVolume = 1f;
	private bool m_isEffectOn = true;
	private bool m_isInGameMusicOn = true;
	private bool m_isLobbyMusicOn = true;
	private bool m_isInGameState = false;

	public AudioSource GetSourceBGM { get { return m_sourceBGM; } }

	/// <summary>
	/// In game the in-game music switch governs the BGM and environment sounds, else the lobby one.
	/// </summary>
	public bool IsInGameState {
		get { return m_isInGameState; }
		set { m_isInGameState = value; ApplyOptions(); }
	}

	protected override void OnAwake() {
		base.OnAwake();
		// Keeps this object, and every AudioSource added to it, alive across scene loads.
		DontDestroyOnLoad(this);

		m_sourceBGM = gameObject.AddComponent<AudioSource>();
		m_sourceBGM.loop = true;
		m_sourceSE = gameObject.AddComponent<AudioSource>();

		// An unsaved switch is on, as PanelPopupOption reads it.
		m_isEffectOn = Singleton<LocalData>.Instance.LoadBool(LocalData.DataType.SoundVoiceEffects, true);
		m_isInGameMusicOn = Singleton<LocalData>.Instance.LoadBool(LocalData.DataType.InGameMusic, true);
		m_isLobbyMusicOn = Singleton<LocalData>.Instance.LoadBool(LocalData.DataType.LobbyMusic, true);
		// Later-made sources copy the current mute state when they are created, because this runs
		// only on option changes.
		ApplyOptions();
	}

	void Update() {
		// Walking from the end lets RemoveAt drop the current entry without skipping the next one.
		for (int i = m_listFade.Count - 1; i >= 0; --i) {
			FadeData fade = m_listFade[i];
			// Unscaled time keeps fades at real speed while Time.timeScale is changed or zero.
			fade.elapsed += Time.unscaledDeltaTime;
			// A time of zero or less ends the fade at the to volume on its first frame. Example: a
			// fade from 0 to 1 over 2 seconds gives rate 0.25 and volume 0.25 at 0.5 seconds.
			float rate = (fade.time > 0f) ? Mathf.Clamp01(fade.elapsed / fade.time) : 1f;
			SetVolume(fade.source, Mathf.Lerp(fade.from, fade.to, rate));
			if (rate < 1f) {
				continue;
			}
			m_listFade.RemoveAt(i);
			if (fade.stop) {
				RemoveEnvSource(fade.source);
			}
		}
	}

	#region options

	public void SetOptionValue(LocalData.DataType key, bool flag) {
		switch (key) {
		case LocalData.DataType.SoundVoiceEffects:	m_isEffectOn = flag;		break;
		case LocalData.DataType.InGameMusic:		m_isInGameMusicOn = flag;	break;
		case LocalData.DataType.LobbyMusic:			m_isLobbyMusicOn = flag;	break;
		}
		ApplyOptions();
	}

	public void SetTotalVolume(float volume) {
		m_totalVolume = volume;
		UpdateVolumes();
	}

	public void SetEvnBGMVolume(float volume) {
		m_envVolume = volume;
		UpdateVolumes();
	}

	private void ApplyOptions() {
		// Before OnAwake has made the sources this returns early, so setting IsInGameState that
		// early only stores the flag. OnAwake applies it afterwards.
		if (m_sourceBGM == null) {
			return;
		}
		bool music_on = m_isInGameState ? m_isInGameMusicOn : m_isLobbyMusicOn;
		m_sourceBGM.mute = !music_on;
		foreach (var source in m_dicEnvSource.Values) source.mute = !music_on;
		m_sourceSE.mute = !m_isEffectOn;
		foreach (var source in m_listClipSource) source.mute = !m_isEffectOn;
		foreach (var source in m_dicLoopSource.Values) source.mute = !m_isEffectOn;
	}

	private void SetVolume(AudioSource source, float volume) {
		m_dicVolume[source] = volume;
		// Only the own level is stored; the multiplied result goes only to the AudioSource.
		// Example: own 0.5, total 0.8 and environment 0.5 give 0.2 for an environment source and
		// 0.4 for any other source.
		source.volume = volume * m_totalVolume * (m_dicEnvSource.ContainsValue(source) ? m_envVolume : 1f);
	}

	private void UpdateVolumes() {
		// The entries are copied first because SetVolume writes into m_dicVolume while this loop
		// runs. Destroyed sources compare equal to null in Unity and are skipped.
		foreach (var pair in new List<KeyValuePair<AudioSource, float>>(m_dicVolume)) {
			if (pair.Key != null) SetVolume(pair.Key, pair.Value);
		}
	}

	private AudioSource AddSource(bool loop) {
		AudioSource source = gameObject.AddComponent<AudioSource>();
		source.loop = loop;
		return source;
	}

	#endregion options

	#region clips

	public AudioClip GetAudioClip(AttachedSoundData data) {
		if (data == AttachedSoundData.None) {
			return null;
		}
		AudioClip clip;
		if (!m_dicClip.TryGetValue(data, out clip) || clip == null) {
			clip = Resources.Load<AudioClip>(SOUND_PATH + data.ToString());
			m_dicClip[data] = clip;
		}
		return clip;
	}

	public void PlayBtnSE(GameObject btn = null) {
		PlaySE(AttachedSoundData.UI_BUTTON);
	}

	public void PlaySE(AttachedSoundData data) {
		PlaySE(GetAudioClip(data));
	}

	public void PlaySE(AttachedSoundData data, float volume) {
		AudioClip clip = GetAudioClip(data);
		if (clip != null) {
			// One-shots take the total volume at the moment they start. They are not kept in
			// m_dicVolume, so later SetTotalVolume calls don't reach them, and the environment
			// volume never applies to them.
			m_sourceSE.PlayOneShot(clip, volume * m_totalVolume);
		}
	}

	public void PlaySE(AudioClip clip) {
		if (clip != null) {
			m_sourceSE.PlayOneShot(clip, m_totalVolume);
		}
	}

	public void PlayClip(AttachedSoundData data) {
		PlayClip(GetAudioClip(data), 1f);
	}

	/// <summary>
	/// Unlike PlaySE, a clip played here can be stopped by StopClip.
	/// </summary>
	public void PlayClip(AudioClip clip, float volume) {
		if (clip == null) {
			return;
		}
		// Reuses the first idle source. Only when every source is busy is a new one made, muted to
		// match the effects switch.
		AudioSource source = m_listClipSource.Find(r => !r.isPlaying);
		if (source == null) {
			source = AddSource(false);
			source.mute = !m_isEffectOn;
			m_listClipSource.Add(source);
		}
		source.clip = clip;
		SetVolume(source, volume);
		source.Play();
	}

	public void StopClip(AttachedSoundData[] datas) {
		for (int i = 0; i < datas.Length; ++i) {
			// Loads the clip if needed, then stops every pooled source that still holds it,
			// whether or not it is playing.
			AudioClip clip = GetAudioClip(datas[i]);
			if (clip == null) {
				continue;
			}
			foreach (var source in m_listClipSource) {
				if (source.clip == clip) source.Stop();
			}
		}
	}

	public void PlayLoopClip(AttachedSoundData data, float volume = 1f) {
		AudioClip clip = GetAudioClip(data);
		if (clip == null) {
			return;
		}
		AudioSource source;
		// Each data value keeps its own looping source. Calling again restarts that source from
		// the beginning at the new volume.
		if (!m_dicLoopSource.TryGetValue(data, out source)) {
			source = AddSource(true);
			source.mute = !m_isEffectOn;
			m_dicLoopSource.Add(data, source);
		}
		source.clip = clip;
		SetVolume(source, volume);
		source.Play();
	}

	public void StopLoopClip(AttachedSoundData data) {
		AudioSource source;
		if (m_dicLoopSource.TryGetValue(data, out source)) {
			source.Stop();
		}
	}

	public bool IsPlayingLoopClip(AttachedSoundData data) {
		AudioSource source;
		return m_dicLoopSource.TryGetValue(data, out source) && source.isPlaying;
	}

	#endregion clips

	#region bgm

	/// <summary>
	/// The BGM already playing only takes the new volume; another one starts from the top, looping.
	/// </summary>
	public void PlayBGM(AttachedSoundData data, float volume) {
		AudioClip clip = GetAudioClip(data);
		if (clip == null) {
			return;
		}
		// Any running BGM fade is dropped first, or it would overwrite the volume set next.
		m_listFade.RemoveAll(r => r.source == m_sourceBGM);
		SetVolume(m_sourceBGM, volume);
		if (m_sourceBGM.clip == clip && m_sourceBGM.isPlaying) {
			return;
		}
		m_sourceBGM.clip = clip;
		m_sourceBGM.Play();
	}

	public void FadeInBGM(AudioClip clip, float from, float to, float time) {
		if (clip == null) {
			return;
		}
		// Unlike PlayBGM, this always restarts from the top, even when the same clip is already
		// playing.
		m_listFade.RemoveAll(r => r.source == m_sourceBGM);
		m_sourceBGM.clip = clip;
		SetVolume(m_sourceBGM, from);
		m_sourceBGM.Play();
		m_listFade.Add(new FadeData { source = m_sourceBGM, from = from, to = to, time = time });
	}

	/// <summary>
	/// Stops the BGM; its clip stays set, so GetCurrentBGMClip still names it.
	/// </summary>
	public void StopBGM() {
		// Dropping the fade stops a pending ramp from changing the stopped source's volume.
		m_listFade.RemoveAll(r => r.source == m_sourceBGM);
		m_sourceBGM.Stop();
	}

	public bool IsPlayBGM() {
		return m_sourceBGM.isPlaying;
	}

	public AudioClip GetCurrentBGMClip() {
		return m_sourceBGM.clip;
	}

	#endregion bgm

	#region environment

	public void PlayEnvBGM(AudioClip clip) {
		PlayEnv(clip, 1f);
	}

	public void FadeInEnvBGM(AudioClip clip, float from, float to, float time) {
		AudioSource source = PlayEnv(clip, from);
		if (source != null) {
			m_listFade.Add(new FadeData { source = source, from = from, to = to, time = time });
		}
	}

	/// <summary>
	/// Fades the clip's environment sound to the volume over the time, then stops it.
	/// </summary>
	public void FadeOutEnvBGM(AudioClip clip, float to, float time) {
		AudioSource source;
		if (clip == null || !m_dicEnvSource.TryGetValue(clip, out source)) {
			return;
		}
		m_listFade.RemoveAll(r => r.source == source);
		// The ramp starts from the source's stored own volume. PlayEnv always records that volume,
		// so the lookup finds it.
		m_listFade.Add(new FadeData { source = source, from = m_dicVolume[source], to = to, time = time, stop = true });
	}

	public void StopEnvBGM(AudioClip clip) {
		AudioSource source;
		if (clip != null && m_dicEnvSource.TryGetValue(clip, out source)) {
			RemoveEnvSource(source);
		}
	}

	private AudioSource PlayEnv(AudioClip clip, float volume) {
		if (clip == null) {
			return null;
		}
		AudioSource source;
		if (!m_dicEnvSource.TryGetValue(clip, out source)) {
			source = AddSource(true);
			// Copies the BGM mute flag, so the new source follows the music switch at once.
			source.mute = m_sourceBGM.mute;
			source.clip = clip;
			m_dicEnvSource.Add(clip, source);
		}
		// This also cancels a fade-out in progress. Replaying a clip while it fades out therefore
		// keeps its source, instead of the source being destroyed when the fade ends.
		m_listFade.RemoveAll(r => r.source == source);
		SetVolume(source, volume);
		source.Play();
		return source;
	}

	private void RemoveEnvSource(AudioSource source) {
		m_listFade.RemoveAll(r => r.source == source);
		// The entries are cleared before Destroy, so UpdateVolumes and later plays of the clip
		// never reach the destroyed component. The next PlayEnv of this clip makes a fresh source.
		m_dicVolume.Remove(source);
		if (source.clip != null) {
			m_dicEnvSource.Remove(source.clip);
		}
		source.Stop();
		// Destroys only this AudioSource component, not the persistent GameObject.
		Destroy(source);
	}

	#endregion environment

	public void StopAll() {
		StopBGM();
		// Copied because RemoveEnvSource removes entries from m_dicEnvSource during the loop.
		// Environment sources are destroyed here, while clip and loop sources are only stopped and
		// kept for reuse.
		foreach (var source in new List<AudioSource>(m_dicEnvSource.Values)) RemoveEnvSource(source);
		foreach (var source in m_listClipSource) source.Stop();
		foreach (var source in m_dicLoopSource.Values) source.Stop();
		m_sourceSE.Stop();
		m_listFade.Clear();
	}
}
