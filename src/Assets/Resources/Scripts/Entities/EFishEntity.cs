/*
 * Fish entity that swims forward along its own facing and steers toward TargetPosition on each
 * update. MoveSpeed and the base move speed are one field. Setting it to zero or below stops
 * forward motion, halts the animation found in UpdateVisuals, and only turns the fish in place.
 */
using UnityEngine;

public class EFishEntity : GameEntity
{
    private Vector3 _targetPosition;
    private float _baseMoveSpeed;
    private float _baseRotationSpeed;

    // Animation
    private Animation _animation;


    public EFishEntity() :
        base()
    {
        _updateFrequency = Enums.CUpdateFrequency.High;
        _baseMoveSpeed = 0.1f;
        _baseRotationSpeed = 4f;
    }

    public override bool UpdateVisuals()
    {
        base.UpdateVisuals();

        _animation = GameObjectComp.transform.GetComponent<Animation>();

        return true;
    }

    public override void Update(float deltaTime)
    {
        Vector3 posDiff;
        Vector3 newPos;
        
        base.Update(deltaTime);

        // Update can run before the game object exists; nothing moves until it does.
        if (_gameObject == null || _gameObject.transform == null)
            return;

        posDiff = _targetPosition - _gameObject.transform.position;

        if(MoveSpeed <= 0)
        {
            // Stop Animating
            if (_animation != null && _animation.isPlaying)
                _animation.Stop();

            // Turning while stationary uses a fixed factor of 20 times deltaTime and Vector3.right
            // as the up axis.
            SetRotation(Quaternion.Slerp(_gameObject.transform.rotation, Quaternion.LookRotation(posDiff, Vector3.right), 20f * deltaTime));
            return;
        }

        // Move Forward
        newPos = _gameObject.transform.position + _gameObject.transform.forward * _baseMoveSpeed * deltaTime;
        // Movement uses the forward direction from before this update's turn. The turn then blends
        // by 4 times deltaTime, so at 0.25 seconds the Slerp factor reaches 1 and the fish faces
        // the target at once.
        SetPosition(newPos, false);

        // Rotation
        SetRotation(Quaternion.Slerp(_gameObject.transform.rotation, Quaternion.LookRotation(posDiff), _baseRotationSpeed * deltaTime));

        // Update the game object
        _gameObject.SetTransform(_transform);
    }

    // Target Position
    public Vector3 TargetPosition
    {
        get
        {
            return _targetPosition;
        }
        set
        {
            _targetPosition = value;
        }
    }

    // Move Speed
    public float MoveSpeed
    {
        get
        {
            return _baseMoveSpeed;
        }
        set
        {
            _baseMoveSpeed = value;
        }
    }
}
