/*
 * CAudioOneShot plays a clip through an FX audio GameObject taken from the audio manager. That
 * object is parented to the owning entity's GameObject at local zero. The first Update in which
 * the source is enabled starts playback. When auto-destroy is on, the component removes itself
 * from its parent once the accumulated deltaTime exceeds the clip length, and removal destroys the
 * spawned GameObject. A visuals-update callback on the parent re-attaches the audio object and
 * spawns a new one if it is gone.
 */
using UnityEngine;

public class CAudioOneShot : EntityComponent {

    private AudioClip _audioClip;
    private GameObject _audioGO;
    private AudioSource _audioSrc;
    private bool _playing, _autodestroy;
    private float _clipLength, _timer;
    private float _volume = 1f;
    private float _maxRange = 16f;
    private float _pitch = 1f;

    /// <summary>
    /// With a null or empty id there is no clip, and Update does nothing until SetClip supplies
    /// one.
    /// </summary>
    public CAudioOneShot(string clipResID = null) : base() {
        _playing = false;
        _clipLength = 0;
        _timer = 0;

        _updateFrequency = Enums.CUpdateFrequency.High;
        if(!string.IsNullOrEmpty(clipResID)) {
            _audioClip = Singleton<GameManager>.Instance.GameDataDB.GetResource<AudioClip>(clipResID);
        }
	}

    public override void OnAddedToEntity() {
        base.OnAddedToEntity();

        if (ParentAsEntity != null) {
            ParentAsEntity.RegisterUpdateVisualsCallback(OnParentUpdateVisuals);
        }

        // SetProperties, SetPitch, SetMaxDistance, SetClip, Pause and UnPause use _audioSrc
        // directly, so call them only after this spawn has run.
        SpawnAudioPrefab();
    }

    public override void OnRemovedFromEntity(GameData OldParent) {
        base.OnRemovedFromEntity(OldParent);

        if (OldParent is GameEntity) {
            ((GameEntity)OldParent).UnregisterUpdateVisualsCallback(OnParentUpdateVisuals);
        }

        _audioClip = null;
        _audioSrc = null;
        Object.Destroy(_audioGO);
    }

    private void OnParentUpdateVisuals(GameEntity obj) {
        // Spawns again when the audio GameObject has been destroyed.
        if (_audioGO == null) SpawnAudioPrefab();
        if (ParentAsEntity != null && ParentAsEntity.Transform != null) {
            _audioGO.transform.SetParent(ParentAsEntity.GameObjectComp.GameObject.transform);
            _audioSrc.gameObject.transform.localPosition = Vector3.zero;
        }
    }

    public void SetProperties(float volume, bool loop = false, bool autoDestroy = true) {
        _volume = volume;
        _audioSrc.volume = _volume;
        _audioSrc.loop = loop;
        _autodestroy = autoDestroy;
    }

    public void Pause() {
        _audioSrc.Pause();
    }

    public void UnPause() {
        _audioSrc.UnPause();
    }

    public void Play(bool startIfAlreadyPlaying = false) {
        if(MF.Core.GM.GameMgr.Mode == GameMode.LoadingMod)
            return;

        if(_audioSrc == null)
            return;

        if(!_audioSrc.enabled)
            _audioSrc.enabled = true;

        _audioSrc.UnPause();

        // A source that is already playing restarts only when startIfAlreadyPlaying is set.
        if((_audioSrc.isPlaying && startIfAlreadyPlaying) || !_audioSrc.isPlaying)
            _audioSrc.Play();
    }

    public void SetMaxDistance(float distance) {
        _maxRange = distance;
        _audioSrc.maxDistance = _maxRange;
    }

    public void SetPitch(float pitch) {
        _pitch = pitch;
        _audioSrc.pitch = _pitch;
    }

    public void SetClip(string clipPath) {
        if (!string.IsNullOrEmpty(clipPath)) {
            _audioClip = Singleton<GameManager>.Instance.GameDataDB.GetResource<AudioClip>(clipPath);
            _audioSrc.clip = _audioClip;
        }
    }

    private void SpawnAudioPrefab() {
        _audioGO = Singleton<GameManager>.Instance.AudioMgr.SpawnFXAudioGameObject();
        _audioGO.transform.localPosition = Vector3.zero;
        _audioSrc = _audioGO.GetComponent<AudioSource>();

        _audioSrc.clip = _audioClip;        
        _audioSrc.enabled = true;
        _audioSrc.volume = _volume;
        _audioSrc.maxDistance = _maxRange;
        _audioSrc.pitch = _pitch;

        if (ParentAsEntity != null && ParentAsEntity.GameObjectComp.GameObject != null) {
            _audioGO.transform.SetParent(ParentAsEntity.GameObjectComp.GameObject.transform);
            _audioSrc.gameObject.transform.localPosition = Vector3.zero;
        }
    }

    public override void Update(float deltaTime) {
        base.Update(deltaTime);

        if (_parent == null || _parent.Destroyed || _audioClip == null || _audioSrc == null)
            return;

        // _playing is set once, so Update never calls Play again, even after the clip ends.
        if(!_playing && _audioSrc.enabled) {
            _clipLength = _audioClip.length;
            _audioSrc.Play();
            _playing = true;
        }



        // _autodestroy is false by default and is turned on only through SetProperties.
        if(_audioSrc != null && _autodestroy) {
            _timer += deltaTime;

            // For example, a 2.5 second clip removes the component on the first update where the
            // summed deltaTime passes 2.5.
            if(_timer > _clipLength) {
                _parent.RemoveComponent(this);
            }
        }
    }

}
