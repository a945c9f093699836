/*
 * Runs the new-game window. A side-panel section supplies the seed, map size, world settings and
 * an optional map generator. A change of size or settings, the generate button and the random
 * button all call GenerateMap. GenerateMap runs a facility generator, shows its texture as a
 * preview and places a start marker over it. The random button steps through a fixed list of seed
 * words, starting from a randomly picked word. Starting a game passes the settings and generator
 * to the world manager and loads scene 1. Destroy returns to the main menu unless a game is being
 * started.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UIWinNewGame : UIWindowPanel {
    public RawImage MapImage;
    public UISectionPanelGeneric _sidePanel;
    public UISectionItemButton CloseButton;
    public UISectionItemButton StartGameButton;
    public GameObject StartPositionMarker;

    private UISectionNewGame _newGameSection;
    private GDFacilityGen _facilityGenerator;
    private GDWorldSettings _worldSettings;
    private List<GDFacilityGen> _facilityGenerators;
    /// <summary>
    /// Built in Start with 38 words. The random button cycles through these words.
    /// </summary>
    private List<string> _rndSeeds;
    /// <summary>
    /// Index of the current seed word in _rndSeeds. It starts random and advances with wrap-around.
    /// </summary>
    private int _startSeedIdx;
    /// <summary>
    /// Set by StartGame so that Destroy skips opening the main menu.
    /// </summary>
    private bool _startingGame;

    public UIWinNewGame() {
        _facilityGenerator = null;
        _facilityGenerators = null;
    }

    private void Start() {
        GameManager gm = GameManager.Instance;
        GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

        _rndSeeds = new List<string>();
        _rndSeeds.Add("spoon");
        _rndSeeds.Add("lighter");
        _rndSeeds.Add("tape");
        _rndSeeds.Add("space");
        _rndSeeds.Add("planet");
        _rndSeeds.Add("sphere");
        _rndSeeds.Add("alien");
        _rndSeeds.Add("world");
        _rndSeeds.Add("tough");
        _rndSeeds.Add("duck");
        _rndSeeds.Add("oxygen");
        _rndSeeds.Add("stuff");
        _rndSeeds.Add("colonize");
        _rndSeeds.Add("ONI");
        _rndSeeds.Add("power");
        _rndSeeds.Add("struggle");
        _rndSeeds.Add("iron");
        _rndSeeds.Add("copper");
        _rndSeeds.Add("george");
        _rndSeeds.Add("planet bob");
        _rndSeeds.Add("morris");
        _rndSeeds.Add("cube");
        _rndSeeds.Add("banished");
        _rndSeeds.Add("42");
        _rndSeeds.Add("dolphins");
        _rndSeeds.Add("bunny");
        _rndSeeds.Add("stress");
        _rndSeeds.Add("fuel");
        _rndSeeds.Add("artifact");
        _rndSeeds.Add("mercury");
        _rndSeeds.Add("stone");
        _rndSeeds.Add("dna");
        _rndSeeds.Add("infinity");
        _rndSeeds.Add("fred");
        _rndSeeds.Add("flerka");
        _rndSeeds.Add("alex");
        _rndSeeds.Add("ancient");
        _rndSeeds.Add("16 16 16");

        _sidePanel.Init();
        _newGameSection = _sidePanel.AddSection<UISectionNewGame>("", "", null, "UI/UISectionV2");
        _newGameSection.CBMapSizeChanged += this.OnMapSizeChanged;
        _newGameSection.CBGenerateBtnClicked += this.OnGenerateBtnClicked;
        _newGameSection.CBRandomBtnClicked += this.OnRandomBtnClicked;
        _newGameSection.CBWorldSettingsChanged += this.OnWorldSettingsChanged;

        // The RNG is seeded from the current millisecond, 0 to 999. Range with int bounds excludes
        // the upper bound, so for 38 words the start index is 0 to 37.
        UnityEngine.Random.InitState((int) DateTime.Now.Millisecond);
        _startSeedIdx = UnityEngine.Random.Range(0, _rndSeeds.Count);
        _newGameSection.SeedValue = _rndSeeds[_startSeedIdx];
        SetHeaderText(ExtString.Translate("newgame.header"));

        // The settings must be read before the first GenerateMap, because GenerateMap reads
        // _worldSettings.WorldGenerator.
        _worldSettings = _newGameSection.GetWorldSettings();
        GenerateMap();

        CloseButton.SetDescriptor(ExtString.Translate("uigen.close"));
        CloseButton.OnButtonClick += this.CloseBtnClicked;
        CloseButton.Init();

        StartGameButton.SetDescriptor(ExtString.Translate("newgame.startgame.btn"));
        StartGameButton.OnButtonClick += this.StartGame;
        StartGameButton.Init();

        Show();
    }

    private void OnWorldSettingsChanged(GDWorldSettings settings) {
        _worldSettings = settings;
        GenerateMap();
    }

    private void OnGenerateBtnClicked(UISectionNewGame newGameSection) {
        GenerateMap();
    }

    private void OnRandomBtnClicked(UISectionNewGame newGameSection) {
        // Wraps around: index 37 becomes 38, which is at least Count (38), so it resets to 0.
        _startSeedIdx++;
        if(_startSeedIdx >= _rndSeeds.Count) {
            _startSeedIdx = 0;
        }
        newGameSection.SeedValue = _rndSeeds[_startSeedIdx];
        GenerateMap();
    }

    private void OnMapSizeChanged(string mapSizeString) {
        GenerateMap();
    }

    /// <summary>
    /// The section's chosen generator is used first. If it returns null, an instance is looked up
    /// in GameDataDB by the settings' WorldGenerator id. Generate must run before the texture, the
    /// section details and the marker are read from the generator.
    /// </summary>
    public void GenerateMap() {

        IntVec2 newMapSize = _newGameSection.MapSizeValue;

        string worldGenerator = _worldSettings.WorldGenerator;
        
        _facilityGenerator = _newGameSection.GetMapGenerator();
        if(_facilityGenerator == null) {
            _facilityGenerator = Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf(worldGenerator, -1, true) as GDFacilityGen;
        }

        _facilityGenerator.Generate(newMapSize.x, newMapSize.y, _newGameSection.SeedValue, _worldSettings);
        
        MapImage.texture = _facilityGenerator.GetTexture();
        _newGameSection.UpdateMapDetails(_facilityGenerator);
        UpdateStartMarker();
    }

    private void UpdateStartMarker() {
        // Need to convert world position to screen percentage basically because the map image is 
        // being scaled before being rendered so we can't just draw them the same
        Vector3 worldPos = _facilityGenerator.CameraStartPosition;
        // World x is divided by map width, and world z by map height. Example: map 100x50, start
        // (25, 0, 40), gives (0.25, 0.8). On a 400x200 image that becomes (100, 160).
        Vector3 percentPos = new Vector3(worldPos.x / _newGameSection.MapSizeValue.x, worldPos.z / _newGameSection.MapSizeValue.y, 0);
        percentPos.x = MapImage.rectTransform.sizeDelta.x * percentPos.x;
        percentPos.y = MapImage.rectTransform.sizeDelta.y * percentPos.y;
        
        StartPositionMarker.GetComponent<RectTransform>().localPosition = percentPos;
        StartPositionMarker.SetActive(true);

    }

    public void StartGame(UISectionItemButton btn) {
        if(_facilityGenerator == null) {
            return;
        }
        // If the seed text was edited without regenerating, the map is rebuilt so the game starts
        // from the seed shown.
        if(_facilityGenerator.SeedStr != _newGameSection.SeedValue) {
            GenerateMap();
        }
        // Set before the scene load so that any Destroy call skips spawning the main menu.
        _startingGame = true;
        MF.Core.GM.WorldMgr.SetNewWorldDataForLoad(_worldSettings, _facilityGenerator);
        // Loads the scene with build index 1. Loading a single scene replaces the current one.
        SceneManager.LoadScene(1);
    }

    public void CloseBtnClicked(UISectionItemButton btn) {
        Destroy();
    }

    public override void Destroy() {
        // The Singleton check avoids spawning the main menu when no GameManager instance exists.
        if(!_startingGame && Singleton<GameManager>.Instance != null) {
            Singleton<GameManager>.Instance.UIMgr.SpawnWindow("ui_mainmenu");
        }
        _sidePanel.Destroy();
        base.Destroy();
    }
}
