using System.Collections;
using UnityEngine;

/// <summary>
/// Yield instruction: waits the given seconds of game time (following the game speed, standing still while
/// paused), or of real time when realTime is true.
/// </summary>
public class YTWaitForSeconds : IEnumerator
{
    private float _waitTime;
    private bool _realTime;
    private float _elapsed;
    private int _lastFrame;

    public YTWaitForSeconds(float seconds) : this(seconds, false)
    {
    }

    public YTWaitForSeconds(float seconds, bool realTime)
    {
        _waitTime = seconds;
        _realTime = realTime;
        _elapsed = 0f;
        _lastFrame = -1;
    }

    public object Current { get { return null; } }

    public bool MoveNext()
    {
        int frame = Time.frameCount;
        if (_lastFrame < 0)
        {
            // the frame it was yielded in does not count: it waits at least until the next frame
            _lastFrame = frame;
            return true;
        }
        if (frame != _lastFrame)
        {
            _lastFrame = frame;
            _elapsed += GameTime.DeltaTime(_realTime);
        }
        return _elapsed < _waitTime;
    }

    public void Reset()
    {
        _elapsed = 0f;
        _lastFrame = -1;
    }
}
