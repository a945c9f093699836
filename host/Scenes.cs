// The game's scenes, built in code as the objects the game finds in them (Unity's scene files are not written).
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MercuryFallen.Host
{
    public static class Scenes
    {
        // Scene 0 (boot, main menu): a main camera, the event system, the canvas with its window container, and the game's initializer.
        public static void BuildBoot()
        {
            BuildCamera("Main Camera");
            BuildEventSystem();
            BuildCanvas();
            new GameObject("GameInitializer").AddComponent<GameInitializer>();
        }

        // Scene 1 (the world): the UI with the game HUD, the facility camera rig, the planet map camera, fog of war,
        // ambient music and the navigation graphs (graph 0 the facility, graph 1 the planet surface).
        public static void BuildWorld()
        {
            BuildEventSystem();
            Canvas canvas = BuildCanvas();
            Object.Instantiate(Resources.Load<GameObject>("UI/HUD/ui_gamehud"), canvas.transform, false);

            var rig = new GameObject("FacilityCamera").AddComponent<CameraController>();
            rig.MainCamera = BuildCamera("Main Camera");
            rig.MainCamera.gameObject.AddComponent<CameraMetrics>();
            rig.PowerCamera = new GameObject("PowerCamera").AddComponent<Camera>();
            rig.WaterCamera = new GameObject("WaterCamera").AddComponent<Camera>();
            foreach (Camera cam in new[] { rig.MainCamera, rig.PowerCamera, rig.WaterCamera })
            {
                cam.transform.SetParent(rig.transform, false);
                cam.cullingMask &= ~(1 << PlanetLayer);
            }
            rig.PowerCamera.gameObject.SetActive(false);
            rig.WaterCamera.gameObject.SetActive(false);

            var planet = new GameObject("PlanetMapCamera");
            var planetCamera = new GameObject("Camera").AddComponent<Camera>();
            planetCamera.transform.SetParent(planet.transform, false);
            planetCamera.cullingMask = 1 << PlanetLayer;
            planetCamera.enabled = false;
            planetCamera.gameObject.AddComponent<CameraMetrics>();
            planet.AddComponent<PlanetMapCameraController>();

            var fog = new GameObject("FogOfWar");
            fog.AddComponent<MeshFilter>();
            fog.AddComponent<MeshRenderer>();
            fog.AddComponent(typeof(CameraController).Assembly.GetType("FogOfWar"));  // FogOfWar is internal to the game

            var music = new GameObject("AmbientMusic");
            music.AddComponent<AudioSource>();
            music.AddComponent<AmbientMusicController>().musicTracks = new[] { Resources.Load<AudioClip>("Audio/Music/mus_ambient_01"), Resources.Load<AudioClip>("Audio/Music/mus_ambient_02") };

            var astar = new GameObject("AstarPath").AddComponent<AstarPath>();
            astar.data.AddGraph(typeof(FacilityGridGraph));
            astar.data.AddGraph(typeof(PlanetMapGridGraph));
        }

        private const int PlanetLayer = 17;

        private static Camera BuildCamera(string name)
        {
            var go = new GameObject(name);
            go.tag = "MainCamera";
            return go.AddComponent<Camera>();
        }

        private static void BuildEventSystem()
        {
            var go = new GameObject("EventSystem");
            go.AddComponent<EventSystem>();
            go.AddComponent<CustomStandaloneInputModule>();
        }

        private static Canvas BuildCanvas()
        {
            var go = new GameObject("Canvas");
            go.layer = 5;
            var canvas = go.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            go.AddComponent<CanvasScaler>();
            var container = new GameObject("UIWinContainer");
            container.layer = 5;
            var rect = container.AddComponent<RectTransform>();
            rect.SetParent(go.transform, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            return canvas;
        }
    }
}
