/*
 * Drives a planet map test panel that shows a 3D map through a camera rendered into a UI image.
 * Show wires the "PlanetMapCamera" camera to a render texture sized like the image and spawns
 * hover and selection cursor objects. Every update, the mouse position over the image is turned
 * into camera pixels and raycast into the scene; the hit tile becomes the hover tile, which moves
 * the hover cursor and updates the tile section. Drag handlers pan the camera over the ground
 * plane. Click handlers select the hover tile and mark it and its neighbors explored. BuildMap
 * creates the map once and regenerates it on later calls.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

    public class UIPlanetMapTest : UISectionPanel
    {
        public RawImage CameraImage;

        public GameObject HexSelectPrefab;
        public GameObject HexHoverPrefab;

        /// <summary>
        /// Camera found by name in Show; OnUpdate and the drag handlers use it, so they need Show
        /// to have run first.
        /// </summary>
        private Camera _imageCamera;

        private UISectionPlanetMapInfoTest _generationSection;
        private UISectionPMTileInfo _tileSection;
        private UISectionSelectedTile _selectedTileInfo;

        private PlanetMapTile _hoverTile = null;
        private PlanetMapTile _selectedTile = null;
        private PlanetMap _map;

        private Vector3 _mouseProjectionCoords;
        private Vector3 _hitPoint;
        private GameObject _cursorGO;
        private GameObject _selectTileCursorGO;

        void Start()
        {
            Init();
            // Refresh waits in a coroutine until GameManager reports it is initialized, so the
            // panel does not read game state too early.
            StartCoroutine(DelayedShow());
        }

        IEnumerator DelayedShow()
        {
            while(!Singleton<GameManager>.Instance.Initialized)
            {
                yield return null;
            }

            Refresh();
        }

        public override void Show()
        {
            base.Show();

            // Setup image render
            var imageRect = CameraImage.GetComponent<RectTransform>();

            // Texture size matches the image's sizeDelta in pixels, rounded, with a 16-bit depth
            // buffer, so the camera renders at the image's own size.
            RenderTexture imageRenderTexture = new RenderTexture(Mathf.RoundToInt(imageRect.sizeDelta.x), Mathf.RoundToInt(imageRect.sizeDelta.y), 16, RenderTextureFormat.ARGB32);
            _imageCamera = GameObject.Find("PlanetMapCamera").GetComponent<Camera>();
            // The aspect ratio is set from the image size so the render isn't stretched when it is
            // shown in a non-square image.
            _imageCamera.aspect = imageRect.sizeDelta.x / imageRect.sizeDelta.y;
            _imageCamera.targetTexture = imageRenderTexture;
            CameraImage.texture = imageRenderTexture;

            _cursorGO = Instantiate(HexHoverPrefab);
            _cursorGO.layer = 17;

            _selectTileCursorGO = Instantiate(HexSelectPrefab);
            _selectTileCursorGO.layer = 17;
        }


        protected override void BuildSections()
        {
            base.BuildSections();
            // The generation and tile sections get this panel through SetData; the selected-tile
            // section only gets data later, on click.
            _generationSection = AddSection<UISectionPlanetMapInfoTest>("Generation", string.Empty, null, "UI/UISectionV2");
            _generationSection.SetData(this);

            _tileSection = AddSection<UISectionPMTileInfo>("Tile Info", string.Empty, null, "UI/UISectionV2");
            _tileSection.SetData(this);

            _selectedTileInfo = AddSection<UISectionSelectedTile>("Selected Tile", string.Empty, null, "UI/UISectionV2");
        }

        void OnDrawGizmos()
        {
            if (_hoverTile != null)
            {
                // The tile's 2D WorldCoords map to world x and z, with y flat at 0; TouchCell and
                // ImageClick use the same mapping.
                Gizmos.DrawCube(new Vector3(_hoverTile.WorldCoords.x, 0.0f, _hoverTile.WorldCoords.y), Vector3.one * 0.3f);
            }

            Gizmos.color = Color.green;
            Gizmos.DrawWireCube(_hitPoint, Vector3.one * 0.32f);
        }

        protected override void OnUpdate(float deltatime)
        {
            base.OnUpdate(deltatime);

            // Waits for the generation section because ImageMouseCoords writes the mouse
            // coordinates into it.
            if (_generationSection != null)
            {
                Ray ray = _imageCamera.ScreenPointToRay(ImageMouseCoords());

                RaycastHit hit;
                if (Physics.Raycast(ray, out hit))
                {
                    TouchCell(hit.point);
                }
            }
        }

        /// <summary>
        /// Converts the screen mouse position into pixel coordinates on the camera behind the
        /// image: the point local to the image rect is divided by the rect size, then scaled by the
        /// camera's pixel size. For example, local (150, 100) in a 300x200 image gives (0.5, 0.5),
        /// and on a 300x200 camera that is (150, 100).
        /// </summary>
        private Vector3 ImageMouseCoords()
        {
            var mousePos = Input.mousePosition;

            Vector3[] imageCorners = new Vector3[4];
            CameraImage.rectTransform.GetWorldCorners(imageCorners);
            
            Vector2 localPoint;
            // Passing a null camera treats the point as being in a screen-space overlay canvas.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(CameraImage.GetComponent<RectTransform>(), Input.mousePosition, null, out localPoint);

            mousePos -= imageCorners[0];

            mousePos.x = localPoint.x / CameraImage.GetComponent<RectTransform>().sizeDelta.x;
            mousePos.y = localPoint.y / CameraImage.GetComponent<RectTransform>().sizeDelta.y;

            _generationSection.SetMouseCoords(mousePos);

            mousePos.x *= _imageCamera.pixelWidth;
            mousePos.y *= _imageCamera.pixelHeight;

            return mousePos;
        }

        /// <summary>
        /// Records the raycast hit, converts it to hex coordinates and then to rounded array
        /// indices, and fetches that tile from the map.
        /// </summary>
        void TouchCell(Vector3 point)
        {
            _hitPoint = point;

            var hexCoords = HexCoords.FromPosition(point);

            var array = HexCoords.ToArrayIndex(hexCoords);
            var tile = _map.GetTile(Mathf.RoundToInt(array.x), Mathf.RoundToInt(array.y));

            // Only moves the cursor and updates the section when the tile changes; the cursor sits
            // at y 0.05, just above the ground.
            if (tile != _hoverTile)
            {
                _hoverTile = tile;
                _cursorGO.transform.position = new Vector3(_hoverTile.WorldCoords.x, 0.05f, _hoverTile.WorldCoords.y);
                _tileSection.SetHoverTile(_hoverTile);
            }
        }


        /// <summary>
        /// Allocates one 300x160 map on the first call and calls Generate on it every call, so
        /// MapData keeps returning the same instance.
        /// </summary>
        public PlanetMap BuildMap(int seed)
        {
            if (_map == null)
            {
                _map = new PlanetMap();
                _map.Init(300, 160);
            }

            _map.Generate();

            return _map;
        }

        public PlanetMap MapData
        {
            get
            {
                return _map;
            }
        }


        public void ImageBeginDrag(BaseEventData eventData)
        {
            Ray ray = _imageCamera.ScreenPointToRay(ImageMouseCoords());

            RaycastHit hit;
            if (Physics.Raycast(ray, out hit))
            {
                // If the raycast misses, the start point keeps whatever value it had from the last
                // drag.
                _dragStartPos = hit.point;   
            }

            _prevDragPos = _dragStartPos;

            ExtString.Log("Image Begin Drag");
        }

        private Vector3 _dragStartPos;
        private Vector3 _prevDragPos;
        public void ImageDrag(BaseEventData eventData)
        {
            Ray ray = _imageCamera.ScreenPointToRay(ImageMouseCoords());

            RaycastHit hit;
            if (Physics.Raycast(ray, out hit))
            {
                _prevDragPos = hit.point;

                // The offset is from the drag start, not from the last frame; the camera moves
                // against it on x and z only, so its height stays the same.
                var distance = _prevDragPos - _dragStartPos;
                var translate = new Vector3(-distance.x, 0.0f, -distance.z);

                _imageCamera.transform.Translate(translate, Space.World);
            }

            ExtString.Log("Image Drag");
        }

        public void ImageEndDrag(BaseEventData eventData)
        {
            ExtString.Log("Image End Drag");
        }

        public void ImageClick(BaseEventData eventData)
        {
            ExtString.Log("Image Click");
            // Selection copies the hover tile, so clicking where nothing is hovered clears the
            // selection and sends null to the section.
            _selectedTile = _hoverTile;
            _selectedTileInfo.SetTileData(_selectedTile);

            if (_selectedTile != null)
            {
                _selectTileCursorGO.transform.position = new Vector3(_selectedTile.WorldCoords.x, 0.05f, _selectedTile.WorldCoords.y);

                _selectedTile.Explored = true;
                // Neighbor entries can be null, so only the ones that exist are marked explored
                // and sent to the renderer.
                foreach (var neighbor in _selectedTile.Neighbors)
                {
                    if (neighbor != null)
                    {
                        neighbor.Explored = true;
                        _map.Renderer.SetTileExplored(neighbor, false);
                    }
                }
                _map.Renderer.SetTileExplored(_selectedTile, false);
            }
        }

        public void ImageScroll(BaseEventData eventData)
        {
            ExtString.Log("Image Scroll");
        }

    }
