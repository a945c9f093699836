/*
 * Wraps a Unity Animation found on the parent entity's GameObject, either on its root or at a
 * child path, and drives one named clip at a time. The Animation is looked up whenever the parent
 * rebuilds its visuals, and the component removes itself if none is found. Play records the clip,
 * fade and speed. Each Update reapplies that speed scaled by game speed, restarts the clip if it
 * is not playing, reports normalized time, and for non-looping clips raises CBAnimFinished once
 * the raw game clock passes the expected end. Mix animations layer a clip onto one bone path.
 */
using System;
using UnityEngine;

/// <summary>
/// Animation Component which references a Unity Animation Component
/// </summary>
public class CAnimation : EntityComponent
{
  /// <summary>
  /// Stopped makes Update skip all work until Play is called again.
  /// </summary>
  public enum EPlayMode { Stopped, Playing };

  private Animation _animation;
  private string _currAnimName;
  private float _animSpeed;
  private float _fadeTime;
  private EPlayMode _playMode;
  private string _pathToAnimationComp;
  /// <summary>
  /// Raw game seconds at which the current non-looping clip is expected to end, set by Play.
  /// </summary>
  private float _completeTime;

  public Action<CAnimation, string> CBAnimStarted;
  public Action<CAnimation, string, float> CBAnimPlaying;
  public Action<CAnimation, string> CBAnimStopped;
  public Action<CAnimation, string> CBAnimFinished;

	public CAnimation() : base()
  {
    _animation = null;
    _currAnimName = string.Empty;
    _animSpeed = 1.0f;
    _updateFrequency = Enums.CUpdateFrequency.High;
    _completeTime = 0;
  }

  public CAnimation(string pathToAnimComp) : base()
  {
    _animation = null;
    _currAnimName = string.Empty;
    _animSpeed = 1.0f;
    _updateFrequency = Enums.CUpdateFrequency.High;
    // Path under the GameObject's transform, resolved with transform.Find; an empty path means the
    // Animation sits on the root object.
    _pathToAnimationComp = pathToAnimComp;
    _completeTime = 0;
  }


  public override void OnAddedToEntity()
  {
    GameEntity ge = _parent as GameEntity;
    // Visuals may not exist yet when the component is added, so the lookup waits for the visuals
    // callback.
    ge.RegisterUpdateVisualsCallback(OnParentUpdatedVisuals);

    // Paired with the unsubscription in OnRemovedFromEntity.
    Singleton<GameManager>.Instance.TimeMgr.OnGameSpeedModeChanged += OnGameSpeedChanged;
  }

  public override void OnRemovedFromEntity(GameData OldParent)
  {
    base.OnRemovedFromEntity(OldParent);
    GameEntity ge = OldParent as GameEntity;
    ge.UnregisterUpdateVisualsCallback(OnParentUpdatedVisuals);

    Singleton<GameManager>.Instance.TimeMgr.OnGameSpeedModeChanged -= OnGameSpeedChanged;

    _animation = null;
    CBAnimStarted = null;
    CBAnimPlaying = null;
    CBAnimStopped = null;
    CBAnimFinished = null;
  }

  private void OnParentUpdatedVisuals(GameEntity entity)
  {
    // parent has created visuals
    CheckForAnimationComp();

    if (_animation == null)
    {
      Debug.LogError(this + " :: No Animation Component Found On GameObject. Removing CAnimation Component");
      GameEntity ge = _parent as GameEntity;
      ge.UnregisterUpdateVisualsCallback(OnParentUpdatedVisuals);
      _parent.RemoveComponent(this);
    }
  }

  /// <summary>
  /// Checks for the animation component of the game object.
  /// </summary>
  public void CheckForAnimationComp()
  {
    if (string.IsNullOrEmpty(_pathToAnimationComp))
    {
      _animation = ParentAsEntity.GameObjectComp.GameObject.GetComponent<Animation>();
    }
    else
    {
      // If Find returns null, GetComponent throws; the catch logs it and _animation keeps its
      // previous value.
      try
      {
        _animation = ParentAsEntity.GameObjectComp.GameObject.transform.Find(_pathToAnimationComp).GetComponent<Animation>();
      }
      catch (Exception e)
      {
        Debug.LogError(this + " :: Error Finding Animation Component At Specified Path: " + _pathToAnimationComp + ". Details: " + e);
      }
      
    }
  }

  private void OnGameSpeedChanged(EGameSpeedMode speedMode)
  {
    if (_animation == null || string.IsNullOrEmpty(_currAnimName))
    {
      return;
    }
    // Indexing _animation by a clip name it lacks would fail, so the clip is checked first.
    if (_animation.GetClipCount() == 0 || _animation.GetClip(_currAnimName) == null)
    {
      return;
    }

    // Example: a clip played at speed 1.5 with game speed 2 runs at 3.
    _animation[_currAnimName].speed = _animSpeed * Singleton<GameManager>.Instance.TimeMgr.GameSpeed;
  }

  public override void Update(float deltaTime)
  {
    base.Update(deltaTime);
    if (_playMode == EPlayMode.Stopped) return;
    if (_animation == null || string.IsNullOrEmpty(_currAnimName))
    {
      return;
    }
    if (_animation.GetClipCount() == 0 || _animation.GetClip(_currAnimName) == null)
    {
      return;
    }

    _animation[_currAnimName].speed = _animSpeed * Singleton<GameManager>.Instance.TimeMgr.GameSpeed;

    // Restarts the clip whenever it is not playing, which also replays a non-looping clip after it
    // ends; it crossfades when a fade time was given.
    if (!_animation.IsPlaying(_currAnimName))
    {
      if (_fadeTime > 0)
      {
        _animation.CrossFade(_currAnimName, _fadeTime);
      }
      else
      {
        _animation.Play(_currAnimName);
      }
    }

    if (CBAnimPlaying != null)
      CBAnimPlaying(this, _currAnimName, _animation[_currAnimName].normalizedTime);

    // Past _completeTime the finished callback fires on every Update while this clip stays
    // current, until Play switches clip or Stop is called.
    if (NotifyOnFinish(_currAnimName) && Singleton<GameManager>.Instance.TimeMgr.TotalTimeSecondsRaw > _completeTime)
    {
      if (CBAnimFinished != null) CBAnimFinished(this, _currAnimName);
    }
  }

  /// <summary>
  /// A missing clip or Animation gives false through HasClip.
  /// </summary>
  private bool NotifyOnFinish(string clipName)
  {
    if (!HasClip(clipName))
      return false;
    // only non-looping animations should notify when they have finished playing
    if (_animation[clipName].wrapMode == WrapMode.Clamp ||
        _animation[clipName].wrapMode == WrapMode.Once ||
        _animation[clipName].wrapMode == WrapMode.ClampForever)
      return true;
    return false;
  }

  public Animation AnimationComponent
  {
    get
    {
      return _animation;
    }
  }

  public bool HasClip(string clipName)
  {
    if (_animation == null)
      return false;
    return (_animation.GetClip(clipName) != null);
  }

  /// <summary>
  /// Returns the clip length in seconds, or 0 when the Animation or the clip is missing.
  /// </summary>
  public float ClipTime(string clipName)
  {
    if (_animation == null)
    {
      Debug.LogError(this + " :: Error Getting Clip Time. Unity Animation Component Is Missing");
      return 0;
    }
    if(_animation.GetClip(clipName) == null)
    {
      return 0;
    }
    return _animation[clipName].length;
  }

  public string CurrentClip { get { return _currAnimName; } }

  public void Play(string animName, float fadeTime = 0f, float speed = 1.0f)
  {
    // Replaying the current name does nothing, so fade and speed stay as they were; Stop clears
    // the name so the same clip can be started again.
    if (_currAnimName == animName)
      return;

    _currAnimName = animName;
    _fadeTime = fadeTime;
    _animSpeed = speed;
    _playMode = EPlayMode.Playing;

    if (CBAnimStarted != null) CBAnimStarted(this, _currAnimName);

    if (NotifyOnFinish(_currAnimName))
    {
      // Example: a 2 second clip started at raw time 10 is due to finish at 12.
      _completeTime = Singleton<GameManager>.Instance.TimeMgr.TotalTimeSecondsRaw + _animation[_currAnimName].length;
    }
  }

  public void Stop()
  {
    // Listeners get the clip name before it is cleared.
    if (CBAnimStopped != null) CBAnimStopped(this, _currAnimName);
    _currAnimName = string.Empty;
    if (_animation != null) _animation.Stop();
    _playMode = EPlayMode.Stopped;
  }

  // these are used for advanced animation triggers such as attack animations which mix with the walk animation
  public bool AddMixAnimation(string animName, string bonePath)
  {
    if (_animation.GetClip(animName) == null)
      return false;

    AnimationState attackAnimState = _animation[animName];
    attackAnimState.weight = 1.0f;
    attackAnimState.wrapMode = WrapMode.Loop;
    attackAnimState.blendMode = AnimationBlendMode.Blend;
    // Layer 10 with Blend mode lets this clip play over lower-layer clips, limited by the mixing
    // transform to the bone's hierarchy.
    attackAnimState.layer = 10;

    Transform boneTransform = ParentAsEntity.GameObjectComp.GameObject.transform.Find(bonePath);
    // A missing bone returns false after the state's settings were already changed.
    if (boneTransform == null) return false;

    attackAnimState.AddMixingTransform(boneTransform);

    attackAnimState.enabled = true;
    _animation.CrossFade(animName, 0.2f);
    return true;
  }

  public bool RemoveMixAnimation(string animName, string bonePath)
  {
    if (_animation.GetClip(animName) == null)
      return false;

    Transform boneTransform = ParentAsEntity.GameObjectComp.GameObject.transform.Find(bonePath);
    if (boneTransform == null) return false;

    _animation[animName].RemoveMixingTransform(boneTransform);
    // Stops only this clip, leaving clips on other layers playing.
    _animation.Stop(animName);
    return true;
  }
}
