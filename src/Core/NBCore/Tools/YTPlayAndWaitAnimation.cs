using System.Collections;
using UnityEngine;

/// <summary>
/// Yield instruction: plays an animation clip on the entity's CAnimation and waits until it has played once
/// (in game time, as the animation speed follows the game speed). Ends at once when the entity has no such clip.
/// </summary>
public class YTPlayAndWaitAnimation : IEnumerator
{
    private const float FADE_TIME = 0.1f;

    private GameEntity _entity;
    private string _animName;
    private float _duration;
    private float _elapsed;
    private int _lastFrame;

    public YTPlayAndWaitAnimation(GameEntity entity, string animName)
    {
        _entity = entity;
        _animName = animName;
        _elapsed = 0f;
        _lastFrame = -1;
    }

    public object Current { get { return null; } }

    public bool MoveNext()
    {
        if (_entity == null || _entity.Destroyed)
        {
            return false;
        }

        int frame = Time.frameCount;
        if (_lastFrame < 0)
        {
            _lastFrame = frame;

            CAnimation anim = _entity.FindComponent<CAnimation>();
            if (anim == null || !anim.HasClip(_animName))
            {
                return false;
            }

            anim.Play(_animName, FADE_TIME);
            _duration = anim.ClipTime(_animName);
            return _duration > 0f;
        }

        if (frame != _lastFrame)
        {
            _lastFrame = frame;
            _elapsed += GameTime.DeltaTime(false);
        }
        return _elapsed < _duration;
    }

    public void Reset()
    {
        _elapsed = 0f;
        _lastFrame = -1;
    }
}
