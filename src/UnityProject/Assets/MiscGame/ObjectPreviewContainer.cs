/*
 * Manages an off-screen preview of one game entity, plus any static props, rendered by its own
 * camera into a render texture. PreviewEntity clears the old content, spawns the entity under the
 * container and puts it on layer 18. While dragging is on, Update turns the container about the
 * world Y axis by the horizontal mouse movement. The camera and reflection probe start disabled
 * and are switched together by SetEnable.
 */
using UnityEngine;

    public class ObjectPreviewContainer : MonoBehaviour
    {
        public GameObject containerGO;

        public GameObject StaticContentContainerGO;

        public RenderTexture renderTexture;

        public Camera previewCamera;

        public ReflectionProbe ReflectionProbe;

        private GameEntity _activeEntity;

        public float RotationSpeed = 2;
        Vector3 _prevMousePos;
        bool _dragging;

        void Start()
        {
            // Starts with the camera and reflection probe off, so nothing renders until
            // SetEnable(true) is called.
            SetEnable(false);
        }

        public void SetEnable(bool enabled)
        {
            previewCamera.enabled = enabled;
            ReflectionProbe.enabled = enabled;
        }


        /// <summary>
        /// Destroys the current entity and static content first, so only one preview exists at a
        /// time. An unknown ID leaves the preview empty.
        /// </summary>
        public void PreviewEntity(string EntityID)
        {
            DestroyPreviewContent();

            _activeEntity = Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf(EntityID) as GameEntity;
            if (_activeEntity != null)
            {
                _activeEntity.UpdateVisuals();
                // The entity is placed at the container's origin with no local rotation, so it
                // turns with the container when dragged.
                _activeEntity.GameObjectComp.GameObject.transform.SetParent(containerGO.transform);
                _activeEntity.GameObjectComp.GameObject.transform.localPosition = Vector3.zero;
                _activeEntity.GameObjectComp.GameObject.transform.localRotation = Quaternion.identity;
                _activeEntity.GameObjectComp.SetLayer(18);
            }
        }

        /// <summary>
        /// Null is ignored. Static content is placed under a separate parent, so it does not rotate
        /// with the entity.
        /// </summary>
        public void AddStaticContent(GameObject staticContent)
        {
            if (staticContent == null) return;
            staticContent.transform.SetParent(StaticContentContainerGO.transform);
            staticContent.transform.localPosition = Vector3.zero;
            staticContent.transform.localRotation = Quaternion.identity;
            staticContent.layer = 18;
        }

        public void DestroyPreviewContent()
        {
            if (_activeEntity != null)
            {
                _activeEntity.Destroy();
                _activeEntity = null;
            }

            GenUtil.DestroyChildren(StaticContentContainerGO.transform);
        }

        public void InitRenderTexture(int width, int height)
        {
            // Each call makes a new texture with a 16-bit depth buffer and points the camera at
            // it; the texture it replaces is not released here.
            renderTexture = new RenderTexture(width, height, 16);
            previewCamera.targetTexture = renderTexture;
        }


        public void SetDragging(bool drag)
        {
            _dragging = drag;
            if (_dragging)
            {
                // Takes the mouse position as the drag starts, so the first Update measures
                // movement from here and not from an old drag.
                _prevMousePos = Input.mousePosition;
            }
        }

        public void ResetRotation()
        {
            // Reset means a fixed 45-degree turn about Y, not the identity rotation.
            containerGO.transform.rotation = Quaternion.Euler(0, 45, 0);
        }


        void Update()
        {
            if (_dragging)
            {
                var delta = Input.mousePosition - _prevMousePos;
                // Uses unscaled time so rotation still works while game time is paused; a 10-pixel
                // move at speed 2 over 0.016 s turns 0.32 degrees.
                containerGO.transform.Rotate(new Vector3(0, delta.x * RotationSpeed * Time.unscaledDeltaTime, 0), Space.World);
                _prevMousePos = Input.mousePosition;
            }
        }
    }
