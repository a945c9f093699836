using System;

/// <summary>
/// Plays an in / loop / out animation sequence on a CAnimation: the in clip once, then the loop clip until
/// Stop is called, then the out clip once. A clip the animation does not have is passed over at once.
/// </summary>
public class AnimSequenceInLoopOut
{
    private enum ESequenceState { None, In, Loop, Out }

    private CAnimation _animation;
    private ESequenceState _state;
    private string _inAnim;
    private string _loopAnim;
    private string _outAnim;

    public Action<AnimSequenceInLoopOut> CBLoopAnimationStarted;
    public Action<AnimSequenceInLoopOut> CBSequenceComplete;

    public AnimSequenceInLoopOut(CAnimation animation)
    {
        _animation = animation;
        _state = ESequenceState.None;
    }

    public bool IsPlaying()
    {
        return _state != ESequenceState.None;
    }

    public void Play(string inAnim, string loopAnim, string outAnim)
    {
        if (_animation == null)
        {
            return;
        }

        _inAnim = inAnim;
        _loopAnim = loopAnim;
        _outAnim = outAnim;

        _animation.CBAnimFinished -= OnAnimFinished;
        _animation.CBAnimFinished += OnAnimFinished;

        _state = ESequenceState.In;
        if (!PlayClip(_inAnim))
        {
            StartLoop();
        }
    }

    public void Stop()
    {
        if (_state == ESequenceState.None || _state == ESequenceState.Out)
        {
            return;
        }

        _state = ESequenceState.Out;
        if (!PlayClip(_outAnim))
        {
            Complete();
        }
    }

    private void StartLoop()
    {
        _state = ESequenceState.Loop;
        PlayClip(_loopAnim);

        if (CBLoopAnimationStarted != null)
        {
            CBLoopAnimationStarted(this);
        }
    }

    private void Complete()
    {
        _state = ESequenceState.None;
        _animation.CBAnimFinished -= OnAnimFinished;

        if (CBSequenceComplete != null)
        {
            CBSequenceComplete(this);
        }
    }

    // Plays clip when the animation has it; false when it has not (the step is passed over).
    private bool PlayClip(string clip)
    {
        if (string.IsNullOrEmpty(clip) || !_animation.HasClip(clip))
        {
            return false;
        }

        _animation.Play(clip, 0f, 1f);
        return true;
    }

    private void OnAnimFinished(CAnimation animation, string clip)
    {
        if (_state == ESequenceState.In && clip == _inAnim)
        {
            StartLoop();
        }
        else if (_state == ESequenceState.Out && clip == _outAnim)
        {
            Complete();
        }
    }
}
