using UnityEngine;

/// <summary>
/// Plays the game's UI and effect sounds and keeps the volume settings (master, UI, effects, music).
/// UI sounds play on an audio source of the manager's own GameObject; effect sounds on audio objects it spawns.
/// </summary>
public class AudioManager : IManager
{
    private GameObject _audioGO;
    private AudioSource _uiAudioSrc;

    private float _masterVolume = 1f;
    private float _uiVolume = 1f;
    private float _sfxVolume = 1f;
    private float _musicVolume = 1f;

    public AudioManager()
    {
        _audioGO = new GameObject("AudioManager");
        _audioGO.transform.SetParent(GameManager.Instance.transform, false);
        _uiAudioSrc = _audioGO.AddComponent<AudioSource>();
    }

    private AudioClip LoadClip(string clipPath)
    {
        if (string.IsNullOrEmpty(clipPath))
            return null;

        AudioClip clip = Resources.Load<AudioClip>(clipPath);
        if (clip == null)
            Debug.LogError(this + " :: Missing Audio Clip: " + clipPath);
        return clip;
    }

    public void PlayUIOneShot(string clipPath, float volume = 1f, float pitch = 1f)
    {
        PlayUIOneShot(LoadClip(clipPath), volume, pitch);
    }

    public void PlayUIOneShot(AudioClip clip, float volume = 1f, float pitch = 1f)
    {
        if (clip == null)
            return;

        _uiAudioSrc.pitch = pitch;
        _uiAudioSrc.volume = volume * _uiVolume * _masterVolume;
        _uiAudioSrc.PlayOneShot(clip);
    }

    /// <summary>
    /// Plays an effect sound at a world position; its audio object goes away when the clip has played.
    /// </summary>
    public void PlayFXOneShot(string clipPath, Vector3 position, float volume, float pitch, float maxDistance)
    {
        AudioClip clip = LoadClip(clipPath);
        if (clip == null)
            return;

        GameObject go = SpawnFXAudioGameObject();
        go.transform.position = position;

        AudioSource src = go.GetComponent<AudioSource>();
        src.clip = clip;
        src.volume = volume * _sfxVolume * _masterVolume;
        src.pitch = pitch;
        src.maxDistance = maxDistance;
        src.Play();

        Object.Destroy(go, clip.length / Mathf.Max(Mathf.Abs(pitch), 0.01f));
    }

    /// <summary>
    /// A new GameObject in the scene with an audio source for effect sounds.
    /// </summary>
    public GameObject SpawnFXAudioGameObject()
    {
        GameObject go = new GameObject("FXAudio");
        AudioSource src = go.AddComponent<AudioSource>();
        src.volume = _sfxVolume * _masterVolume;
        return go;
    }

    public void SetMasterVolume(float volume)
    {
        _masterVolume = Mathf.Clamp01(volume);
        ApplyMusicVolume();
    }

    public void SetUIVolume(float volume)
    {
        _uiVolume = Mathf.Clamp01(volume);
    }

    public void SetSFXVolume(float volume)
    {
        _sfxVolume = Mathf.Clamp01(volume);
    }

    public void SetMusicVolume(float volume)
    {
        _musicVolume = Mathf.Clamp01(volume);
        ApplyMusicVolume();
    }

    // the music plays on the audio sources of the scene's music controllers
    private void ApplyMusicVolume()
    {
        foreach (AmbientMusicController music in Object.FindObjectsOfType<AmbientMusicController>())
        {
            AudioSource src = music.GetComponent<AudioSource>();
            if (src != null)
                src.volume = _musicVolume * _masterVolume;
        }
    }

    public void OnGameModeChange(GameMode mode)
    {
        if (mode == GameMode.GameWorld)
            ApplyMusicVolume();
    }

    public void Reset()
    {
    }
}
