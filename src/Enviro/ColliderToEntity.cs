/*
 * Stores one game entity reference on a Unity GameObject for later lookup through Entity.
 */
using UnityEngine;

public class ColliderToEntity : MonoBehaviour
{
  private GameEntity _entity;

  public GameEntity Entity
  {
    get
    {
      return _entity;
    }
  }

  public void SetEntity(GameEntity entity)
  {
    _entity = entity;
  }
}
