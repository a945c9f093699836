/*
 * Drives a mining outpost's start, loop and end animation, dirt particles and looping laser audio
 * from whether its mining component can mine. UpdateState re-evaluates this on creation, after
 * each visuals rebuild and on every inventory change. Reaching the loop clip starts the particles
 * and audio, and finishing the sequence returns to the idle off loop. Placement adds one rule to
 * the outpost checks: a surface resource entity must sit on the target tile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EMiningPlatform : ESurfaceOutpost
{
    private CAnimation _animation;                          // Cached ref to base animation component.
    private CAudioOneShot _actionAudio;                     // Cached ref to action looping audio component.
    private AnimSequenceInLoopOut _animSequence;            // Cached ref to animation loopin/out sequence player.
    /// <summary>
    /// Set only in UpdateVisuals and left null if the child is missing, which is why every use
    /// checks it first.
    /// </summary>
    private ParticleSystem _dirtParticles;
    private CMiningPlatform _miningPlatform = null;

    /// <summary>
    /// In, loop and out clips for the sequence; the off loop is the idle state that UpdateState
    /// checks before starting mining.
    /// </summary>
    private const string AnimMineStartName  = "anim_MineOutpost_MineStart";
    private const string AnimMineLoopName   = "anim_MineOutpost_MineLoop";
    private const string AnimMineEndName    = "anim_MineOutpost_MineEnd";
    private const string AnimOffLoopName    = "anim_MineOutpost_MineOffLoop";

    public EMiningPlatform() : base()
    {

    }

    public override void OnCreated()
    {
        base.OnCreated();

        // Add animator
        _animation = AddComponent(new CAnimation(), true) as CAnimation;
        // The sequence drives the same CAnimation; its loop-start callback switches effects on and
        // its completion callback returns to the off loop.
        _animSequence = new AnimSequenceInLoopOut(_animation);
        _animSequence.CBLoopAnimationStarted += OnAnimSequenceLoopStarted;
        _animSequence.CBSequenceComplete += OnAnimSequenceComplete;
        
        // Must be cached before UpdateState runs, because UpdateState calls CanMine on it without
        // a null check.
        _miningPlatform = FindComponent<CMiningPlatform>();
        // Any inventory change can alter CanMine, so state is re-evaluated; Destroy unregisters
        // this callback.
        FindComponent<CInventory>().ItemInventory.RegisterChangedCallBack( OnInventoryItemsChanged );

        // Runs before UpdateVisuals, so the particles are still null here and only animation state
        // is set.
        UpdateState();
    }

    public override void Destroy()
    {
        base.Destroy();

        // Exceptions from the lookup or unregister are swallowed so teardown continues after the
        // base has already been destroyed.
        try
        {
            FindComponent<CInventory>().ItemInventory.UnregisterChangedCallBack(OnInventoryItemsChanged);
        }
        catch
        {
        }
    }

    // Inventory changed callback.
    void OnInventoryItemsChanged( Inventory arg1, string arg2 )
    {
        UpdateState();
    }

    public override bool UpdateVisuals()
    {
        if (!base.UpdateVisuals())
            return false;

        try
        {
            // If the child is missing, Find returns null and the exception is logged; the
            // particles then stay null and are skipped.
            _dirtParticles = _gameObject.GameObject.transform.Find("DirtChunkParticles").GetComponent<ParticleSystem>();
            _dirtParticles.Stop();
        }
        catch ( Exception ex )
        {
            UnityEngine.Debug.LogError(this + " :: Error Loading Dirt Particle Emitter. Details: " + ex.ToString());
        }

        // Re-sync so the newly found particle system matches the current mining state.
        UpdateState();

        return true;
    }

    void OnAnimSequenceLoopStarted(AnimSequenceInLoopOut obj)
    {
        // Dirt Particles
        if (_dirtParticles != null)
        {
            _dirtParticles.Play(true);
        }

        // Audio One Shot
        _actionAudio = (CAudioOneShot)AddComponent(new CAudioOneShot("Audio/FX/sndfx_loop_minelaser"), true);
        _actionAudio.SetProperties(1.0f,true,false);
    }

    void OnAnimSequenceComplete(AnimSequenceInLoopOut obj)
    {
        _animation.Play(AnimOffLoopName, 0.0f, 1);

        // Dirt Particles
        if (_dirtParticles != null)
        {
            _dirtParticles.Stop();
        }
    }

    void UpdateState()
    {
        if (_miningPlatform.CanMine())
        {
            // only play if we're paused.
            if (_animation.CurrentClip == AnimOffLoopName)
            {
                _animSequence.Play(AnimMineStartName, AnimMineLoopName, AnimMineEndName);
            }
        }
        else
        {
            // Stop if we're playing, otherwise just set the state.
            if (_animSequence != null && _animSequence.IsPlaying())
            {
                _animSequence.Stop();
            }
            else
            {
                _animation.Play(AnimOffLoopName, 0.0f, 1.0f);
            }

            // Dirt Particles
            if (_dirtParticles != null)
            {
                _dirtParticles.Stop();
            }

            // Audio One Shot
            if (_actionAudio != null) { RemoveComponent(_actionAudio); }
        }
    }

    // Determines if the current entity can be placed at the given world position.
    public override bool IsValidPosition(Vector3 position)
    {
        if (!base.IsValidPosition(position))
        {
            return false;
        }

        // The base check already rejects a null tile, so tile is non-null here.
        PlanetMapTile tile = MF.Core.GM.PlanetMap.GetTileAtWorldPos(position);

        // Mining platform which uses map tile one also requires a valid resource on that tile to mine.
        IEnumerable<ESurfaceResource> resources = MF.Core.GM.WorldMgr.FindFacilityEntities<ESurfaceResource>().Where( r => r.ActiveTile == tile );
        // True if any resource entity has this exact tile as its active tile; the amount left is
        // not checked.
        return resources.Any();
    }
}
