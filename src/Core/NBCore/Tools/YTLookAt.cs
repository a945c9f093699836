/*
 * Turns a GameEntity about the up axis towards a fixed point, as a yield instruction that
 * YieldRoutine can run nested. Each MoveNext turns the entity at most once per frame, snaps to the
 * exact heading within FACING_ANGLE degrees, and returns true while it is still not facing the
 * point.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Yield instruction: turns the entity (around the up axis) towards a position at the given turn speed, in game
/// time, and waits until it faces it.
/// </summary>
public class YTLookAt : IEnumerator
{
    private const float FACING_ANGLE = 1f;

    private GameEntity _entity;
    private Vector3 _lookPosition;
    private float _speed;
    private int _lastFrame;

    public YTLookAt(GameEntity entity, Vector3 lookPosition, float speed)
    {
        _entity = entity;
        _lookPosition = lookPosition;
        _speed = speed;
        _lastFrame = -1;
    }

    public object Current { get { return null; } }

    public bool MoveNext()
    {
        if (_entity == null || _entity.Destroyed || _entity.Transform == null)
        {
            return false;
        }

        Vector3 lookDir = _lookPosition - _entity.Transform.Position;
        lookDir.y = 0f;
        // A point straight above or below the entity has no heading, so the instruction ends at
        // once rather than building a rotation from a zero vector.
        if (lookDir.magnitude <= Mathf.Epsilon)
        {
            return false;
        }

        Quaternion targetRotation = Quaternion.LookRotation(lookDir, Vector3.up);

        int frame = Time.frameCount;
        if (frame != _lastFrame)
        {
            // The first step turns by nothing. Slerp moves speed times delta of the remaining
            // angle: with speed 5 and a delta of 0.02, each frame covers 10% of the gap. The turn
            // therefore eases out, and the snap ends it.
            float deltaTime = _lastFrame < 0 ? 0f : GameTime.DeltaTime(false);
            _lastFrame = frame;

            Quaternion rotation = Quaternion.Slerp(_entity.Transform.Rotation, targetRotation, _speed * deltaTime);
            if (Quaternion.Angle(rotation, targetRotation) < FACING_ANGLE)
            {
                rotation = targetRotation;
            }
            _entity.SetRotation(rotation);
        }

        return Quaternion.Angle(_entity.Transform.Rotation, targetRotation) >= FACING_ANGLE;
    }

    public void Reset()
    {
        _lastFrame = -1;
    }
}
