// Stand-in for Unity's UnityEngine.EventSystems.UIBehaviour: the MonoBehaviour base of every UI component.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Unity's other virtuals, such as OnRectTransformDimensionsChange, are absent here.
    /// </summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        // Active in the hierarchy and enabled.
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }

        // True once the component has been destroyed (Unity's null comparison of a destroyed object).
        public bool IsDestroyed()
        {
            return this == null;
        }
    }
}
