using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays a random clip from musicTracks, waits until it stops, then picks again, forever.
/// musicTracks must hold at least one clip.
/// </summary>
public class AmbientMusicController : MonoBehaviour
{
    // Public
    public AudioClip[] musicTracks;

    // Private
    AudioSource _audioSource;
    YieldRoutine _musicRoutine;

    // Start is called before the first frame update
    void Start()
    {
        _audioSource = GetComponent<AudioSource>();
        _musicRoutine = new YieldRoutine(MusicRoutine());
    }

    private void OnDestroy()
    {
        if (_musicRoutine != null)
        {
            // Cancel the routine so it stops driving the AudioSource after this object is gone.
            _musicRoutine.Cancel();
            _musicRoutine = null;
        }
    }

    IEnumerator MusicRoutine()
    {
        while (true)
        {
            // For now, just randomly play tracks on loop.
            _audioSource.clip = musicTracks[UnityEngine.Random.Range(0, musicTracks.Length)];
            _audioSource.Play();

            // If playback did not start, the outer loop would repeat without yielding, so wait
            // first.
            if ( !_audioSource.isPlaying )
            {
                yield return new YTWaitForSeconds( 30.0f, true );
            }

            while ( _audioSource.isPlaying )
            {
                // Polling means up to 30 s of silence can follow a track.
                yield return new YTWaitForSeconds( 30.0f, true );     // Check every 30s to see if we're done playing. Should never have audio track that are 30 sec of less.
            }
        }
    }
}
