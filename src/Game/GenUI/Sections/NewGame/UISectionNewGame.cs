/*
 * Builds the new-game panel: a seed field with a random button, a map size dropdown, a scenario
 * dropdown with its description text, and a generate button. Only when debug mode is on, it also
 * adds a generator dropdown and a per-resource tally of the generated map. The section does no
 * generation itself. Button presses and selection changes go out through the public CB actions,
 * and the owner reads the choices back through MapSizeValue, SeedValue, GetWorldSettings and
 * GetMapGenerator. Build must run before any of those readers, since they dereference the items it
 * creates.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using WorldGen;
using UnityEngine.Events;
using MF.Core;

public class UISectionNewGame : UISectionContainer
{
    UISectionItemInput _seedInput;
    UISectionItemDropdown _mapSizeDropdown;
    UISectionItemDropdown _worldSettingsDropdown;
    UISectionItemDropdown _mapGeneratorDropdown;
    UISectionItemText _scenarioDesc;

    /// <summary>
    /// Rows added by UpdateMapDetails, kept so the next call can remove them before adding fresh
    /// ones.
    /// </summary>
    List<UISectionItemIconText> _resourceDetailItems;

    /// <summary>
    /// Callbacks set by the owner; each is checked for null before it is raised, and all are
    /// cleared in Destroy.
    /// </summary>
    public Action<string> CBMapSizeChanged;
    public Action<UISectionNewGame> CBGenerateBtnClicked;
    public Action<UISectionNewGame> CBRandomBtnClicked;
    public Action<GDWorldSettings> CBWorldSettingsChanged;

    public UISectionNewGame()
    {

    }

    public override void Build()
    {
        base.Build();

        this.HideHeader();

        _resourceDetailItems = new List<UISectionItemIconText>();

        // The seed field and random button share this row; with forced width expansion off,
        // children are not stretched, so the button keeps the 65 preferred width set below.
        UISectionItemHGroup hGroup = _parentWin.AddItem(UISectionItemType.HorizontalGroup, this) as UISectionItemHGroup;
        ((HorizontalOrVerticalLayoutGroup)hGroup.LayoutGroup).childForceExpandWidth = false;
        // Added with a null section and then placed into the row, so it sits inside the horizontal
        // group rather than directly in the section.
        _seedInput = _parentWin.AddItem(UISectionItemType.InputText, null) as UISectionItemInput;
        _seedInput.SetDescriptor(GM.LanguageMgr.GameString("newgame.worldseed"));
        _seedInput.TooltipData.Type = ToolTipType.WordWrap;
        _seedInput.TooltipData.Text = GM.LanguageMgr.GameString("newgame.worldseed.tt");
        hGroup.AddItem(_seedInput);

        UISectionItemButton randSeedBtn = _parentWin.AddItem(UISectionItemType.Button, null) as UISectionItemButton;
        randSeedBtn.SetDescriptor(ExtString.Translate("uigen.random"));
        randSeedBtn.GetComponent<LayoutElement>().preferredWidth = 65.0f;
        randSeedBtn.OnButtonClick += OnRandomBtnClicked;
        hGroup.AddItem(randSeedBtn);

        _mapSizeDropdown = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;
        _mapSizeDropdown.SetDescriptor(GM.LanguageMgr.GameString("newgame.mapsize"));
        // Each option carries its size as WIDTHxHEIGHT text, which MapSizeValue later splits on
        // 'x' and parses.
        _mapSizeDropdown.AddOption(ExtString.Translate("newgame.size.small"), null, "80x80");
        _mapSizeDropdown.AddOption(ExtString.Translate("newgame.size.normal"), null, "100x100");
        _mapSizeDropdown.AddOption(ExtString.Translate("newgame.size.large"), null, "150x150");
        _mapSizeDropdown.DropDown.onValueChanged.AddListener(OnMapSizeChanged);

        // The generator choice exists only in debug mode; otherwise _mapGeneratorDropdown stays
        // null and GetMapGenerator returns null.
        if (GM.DebugMgr.DebugOn)
        {
            _mapGeneratorDropdown = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;
            _mapGeneratorDropdown.SetDescriptor("Generator");

            List<GameData> allFacilityGens = GM.DB.GetAllOfType(typeof(GDFacilityGen));
            foreach (GDFacilityGen generator in allFacilityGens)
            {                
                // The option data is the generator's Name, which GetMapGenerator later looks up in
                // GM.DB.
                _mapGeneratorDropdown.AddOption(generator.DisplayName, null, generator.Name);
            }

            // A change of generator regenerates straight away, unlike the other controls, which
            // wait for the generate button.
            _mapGeneratorDropdown.CBValueChanged += OnMapGeneratorTypeChanged;
        }

        _worldSettingsDropdown = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;
        _worldSettingsDropdown.SetDescriptor(ExtString.Translate("newgame.label.scenario"));

        List<GDWorldSettings> worldSettings = GM.DB.FindAllOfType<GDWorldSettings>();
        foreach (GDWorldSettings setting in worldSettings)
        {
            _worldSettingsDropdown.AddOption(setting.DisplayName, null, setting.Name);
        }

        // The handler is attached and the description item created before the default is selected,
        // so if that selection raises the handler, it has a text item to write into.
        _worldSettingsDropdown.DropDown.onValueChanged.AddListener(OnStartingConditionValueChanged);
        _scenarioDesc = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;

        _worldSettingsDropdown.SetSelectedOptionFromData("wsettings_default", false);

        UISectionItemButton _generateBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
        _generateBtn.SetDescriptor(GM.LanguageMgr.GameString("newgame.btn.generate"));
        _generateBtn.OnButtonClick += OnGenerateClicked;
    }

    /// <summary>
    /// Passes null as the button because OnGenerateClicked never reads its argument.
    /// </summary>
    void OnMapGeneratorTypeChanged(UISectionItemDropdown dropdown, int index)
    {
        // Generate the map again, this can be expensive, being done on the main thread.
        OnGenerateClicked(null);
    }

    public override void Destroy()
    {
        base.Destroy();

        // With the callbacks cleared, any later event from the controls finds them null and raises
        // nothing.
        CBMapSizeChanged = null;
        CBGenerateBtnClicked = null;
        CBRandomBtnClicked = null;
        CBWorldSettingsChanged = null;
    }

    public GDWorldSettings GetWorldSettings()
    {  
        // Looks up the scenario by the selected option's data, the setting Name stored in Build.
        return GM.DB.FindDataByType<GDWorldSettings>(_worldSettingsDropdown.GetSelectedOption().data);
    }

    public GDFacilityGen GetMapGenerator()
    {
        if (_mapGeneratorDropdown == null)
        {
            return null;
        }

        return GM.DB.FindDataByType<GDFacilityGen>(_mapGeneratorDropdown.GetSelectedOption().data);
    }

    /// <summary>
    /// Shows the chosen scenario's description, clearing it when the lookup fails, and forwards the
    /// result to CBWorldSettingsChanged even when it is null.
    /// </summary>
    void OnStartingConditionValueChanged(int option)
    {
        GDWorldSettings settings = GM.DB.FindDataByType<GDWorldSettings>(_worldSettingsDropdown.GetSelectedOption().data);
        if (settings != null)
        {
            _scenarioDesc.SetDescriptor(settings.Description);
        }
        else
        {
            _scenarioDesc.SetDescriptor(string.Empty);
        }
        
        if (CBWorldSettingsChanged != null)
        {
            CBWorldSettingsChanged(settings);
        }
    }

    void OnRandomBtnClicked(UISectionItemButton btn)
    {
        if (CBRandomBtnClicked != null)
        {
            CBRandomBtnClicked(this);
        }
    }

    void OnGenerateClicked(UISectionItemButton btn)
    {
        if (CBGenerateBtnClicked != null)
        {
            CBGenerateBtnClicked(this);
        }
    }

    public IntVec2 MapSizeValue
    {
        get
        {           
            // Example: "100x100" splits into "100" and "100", giving (100, 100); a half that fails
            // to parse becomes 60.
            string[] sizeValues = _mapSizeDropdown.GetSelectedOption().data.Split('x');

            int width;
            if (!int.TryParse(sizeValues[0], out width))
            {
                width = 60;
            }

            int height;
            if (!int.TryParse(sizeValues[1], out height))
            {
                height = 60;
            }

            return new IntVec2(width, height);
        }
    }

    public string SeedValue
    {
        // Reads and writes the input field text directly, so a value set here shows in the field
        // at once.
        get { return _seedInput.inputField.text; }
        set { _seedInput.inputField.text = value; }
    }

    /// <summary>
    /// Forwards the raw option data, such as "150x150", rather than the parsed size.
    /// </summary>
    void OnMapSizeChanged(int idx)
    {
        if (CBMapSizeChanged != null)
        {
            CBMapSizeChanged(_mapSizeDropdown.GetOption(idx).data);
        }
    }

    /// <summary>
    /// Debug-only tally of the resources on a generated map, shown as one icon row per item;
    /// outside debug mode it returns before touching anything.
    /// </summary>
    public void UpdateMapDetails(GDFacilityGen generator)
    {
        if (!GM.DebugMgr.DebugOn)
        {
            return;
        }

        // Removes the rows from the previous call so repeated generations don't pile them up.
        foreach (UISectionItemIconText item in _resourceDetailItems)
        {
            RemoveItem(item, true);
        }
        _resourceDetailItems.Clear();

        // The inventory serves only as a counter keyed by item ID.
        Inventory inventory = new Inventory();

        WorldGenTile tile;

        WorldGenTile[,] array = generator.MapData.Tiles;
        int width = array.GetLength(0);
        int height = array.GetLength(1);

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                tile = array[x, y];

                // Mineables add their total for the resource they drop, and buildables add the
                // resources needed to build them; for example, two tiles each holding a mineable
                // with ResourceTotal 50 of the same ID give that ID a count of 100.
                foreach (WorldGenEntity entity in tile.CellEntities)
                {
                    CMineable mineable = entity.Entity.FindComponent<CMineable>();
                    if (mineable != null)
                    {
                        inventory.IncrementItem(mineable.ResourceDroppedID, mineable.ResourceTotal);
                    }

                    CBuildable buildable = entity.Entity.FindComponent<CBuildable>();
                    if (buildable != null)
                    {
                        inventory.IncrementItems(buildable.RequiredResources);
                    }
                }
            }
        }

        foreach(KeyValuePair<string, int> pair in inventory.Items)
        {
            // IDs with no item data in the game database are skipped and get no row.
            GDItem itemData = GM.GameDataDB.FindDataByType<GDItem>(pair.Key);
            if (itemData == null)
            {
                continue;
            }

            UISectionItemIconText section = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
            // The count, shortened by ExtNumber, comes first, then the item's display name.
            section.SetDescriptor(string.Format("{0} {1}", ExtNumber.ToShortenedString(pair.Value), itemData.DisplayName));
            section.SetLeftIcon(itemData.SpriteIcon);
            _resourceDetailItems.Add(section);
        }
    }
}
