/*
 * Finds, orders, enables and loads game mods. The core mod comes from a Mods/Core folder; user
 * mods come from a UserMods folder and, when Steam is enabled, from Steam Workshop items. Each mod
 * folder needs a valid modinfo.xml. The XML files in its subfolders are parsed into GEInfo and
 * GDInfo elements, whose class attribute names a type that is created by reflection and filled
 * through SetFromXml. Enabled state and order come from a mods.cfg file of id=bool lines. Init and
 * ReloadMods switch the game mode to LoadingMod while loading, restore it afterwards, call
 * OnGameModsLoaded and raise CBDataLoaded.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

public class ModManager : IManager, IManagerSaveLoad {

    List<GameMod> _userMods;
    /// <summary>
    /// Maps a mod id to its enabled flag as read from mods.cfg. AddUserMod takes a key's position
    /// from Keys.ElementAt as that mod's Index.
    /// </summary>
    Dictionary<string, bool> _enabledMods;
    /// <summary>
    /// Maps id to display name for the mods listed in the last loaded save game.
    /// </summary>
    Dictionary<string, string> _modsFromSaveGame;
    GameMod _coreMod;
    string _coreModPath;
    string _userModPath;
    string _modDefFilePath;

    public System.Action<ModManager> CBDataLoaded;

    public ModManager() {
        _userMods = new List<GameMod>();
        _enabledMods = new Dictionary<string, bool>();

        // In the editor the core path is built from the current working directory; in a build it
        // is built under Application.dataPath. Both end in Mods/Core.
        if (Application.isEditor)
        {
            _coreModPath = Path.Combine(Path.GetFullPath("."), "Mods");
            _coreModPath = Path.Combine(_coreModPath, "Core");
        } else {
            _coreModPath = Path.Combine(Application.dataPath, "Mods");
            _coreModPath = Path.Combine(_coreModPath, "Core");
        }

        // The user paths are set only in a build or in editor play mode; in editor edit mode they
        // stay null. The UserMods folder is created if it is missing.
        if (!Application.isEditor || Application.isPlaying) {  
            _userModPath = Path.Combine(MF.Core.GM.GameMgr.FileDataPath, "UserMods");
            DirectoryInfo dirInfo = new DirectoryInfo(_userModPath);
            if (!dirInfo.Exists)
                dirInfo.Create();
            _modDefFilePath = Path.Combine(MF.Core.GM.GameMgr.FileDataPath, "mods.cfg");
        } 
    }

    /// <summary>
    /// The config file must be read before user mods are added, because AddUserMod copies enabled
    /// state and Index from it. LoadUserMods(true) holds back its own CBDataLoaded, so listeners
    /// get a single call at the end. Enabled user mods are activated after the core mod, in Index
    /// order.
    /// </summary>
    public void Init() {
        LoadModConfigFile();

        GameMode oldMode = MF.Core.GM.GameMgr.Mode;
        MF.Core.GM.GameMgr.SetGameMode(GameMode.LoadingMod);

        LoadAndEnableCoreMod();
        LoadUserMods(true);
        ActivateEnabledUserMods();
        MF.Core.GM.GameMgr.SetGameMode(oldMode);
        MF.Core.GM.GameMgr.OnGameModsLoaded();

        if (CBDataLoaded != null)
            CBDataLoaded(this);
    }

    /// <summary>
    /// Parses the core folder's XML data every time. Passing activate as false loads that data
    /// without activating the mod.
    /// </summary>
    public void LoadAndEnableCoreMod(bool activate = true) {
        DirectoryInfo modDirInfo = new DirectoryInfo(_coreModPath);
        _coreMod = ModFromFolder(modDirInfo);
        LoadXmlFiles(_coreMod);

        if (activate)
            _coreMod.Activate();
    }

    /// <summary>
    /// Rebuilds the list from scratch. Each local folder mod is tagged LocalFolder, and a folder
    /// whose id is already in the list is logged as an error and dropped.
    /// </summary>
    public void LoadUserMods(bool ignoreCallback = false) {
        _userMods.Clear();

        // Load Mods Sideloaded Into Mod Folder
        DirectoryInfo baseDir = new DirectoryInfo(_userModPath);
        DirectoryInfo[] modDirs = baseDir.GetDirectories();
        foreach (DirectoryInfo modDir in modDirs) {
            GameMod loadedMod = ModFromFolder(modDir);
            if (loadedMod == null) continue;

            loadedMod.Source = GameModSource.LocalFolder;
            if(!AddUserMod(loadedMod)) {
                Debug.LogError(string.Format("{0} :: Error Loading User Mod Folder '{1}'", this, modDir.Name));
            }
        }

        // Load Mods From Steam Workshop
        if (MF.Core.GM.SteamMgr.SteamEnabled) {
            // Workshop items with SteamId 0 or no folder are skipped. A listed mod with the same
            // SteamId is removed first, so the workshop copy replaces it. AddUserMod still rejects
            // the workshop copy if another mod has the same ID.
            var steamMods = MF.Core.GM.SteamMgr.GetUserMods();
            if (steamMods != null && steamMods.Length > 0) {
                foreach (var item in steamMods) {
                    if (item.SteamId == 0 || string.IsNullOrEmpty(item.FolderPath))
                        continue;
                    GameMod workshopMod = GetUserModBySteamId(item.SteamId);
                    if (workshopMod != null)
                        _userMods.Remove(workshopMod);

                    workshopMod = ModFromFolder(new DirectoryInfo(item.FolderPath));
                    if (workshopMod == null) continue;
                    workshopMod.Source = GameModSource.SteamWorkshop;

                    if (!AddUserMod(workshopMod))
                        Debug.LogError(string.Format("{0} :: Error Loading Mod With ID '{1}'", this, workshopMod.ID));
                }
            }
        }

        // OrderBy is stable, so mods with equal Index keep the order in which they were found.
        _userMods = _userMods.OrderBy(gm => gm.Index).ToList();

        if (!ignoreCallback && CBDataLoaded != null)
            CBDataLoaded(this);
    }

    /// <summary>
    /// Rejects null and any ID already present. For an id listed in mods.cfg, it copies the enabled
    /// flag and sets Index to the key's position. Example: with the lines a=true and b=false, mod b
    /// gets Enabled false and Index 1.
    /// </summary>
    bool AddUserMod(GameMod gm) {
        if (gm == null || HasUserModById(gm.ID))
            return false;

        for (int i = 0; i < _enabledMods.Count; i++) {
            if(gm.ID == _enabledMods.Keys.ElementAt(i)) {
                gm.Enabled = _enabledMods[gm.ID];
                gm.Index = i;
            }
        }

        _userMods.Add(gm);
        return true;
    }

    /// <summary>
    /// Only enabled mods have their XML parsed and are activated, in current list order.
    /// </summary>
    void ActivateEnabledUserMods() {
        foreach (GameMod m in _userMods) {
            if(m.Enabled) {
                LoadXmlFiles(m);
                m.Activate();
            }
        }
    }

    /// <summary>
    /// A missing file leaves _enabledMods untouched. Each non-blank line is split on '='. For
    /// example, "mymod = True" stores mymod as true. A value that is not a bool logs an error and
    /// stores false. A line without exactly two parts is logged and skipped.
    /// </summary>
    void LoadModConfigFile() {
        FileInfo fileInfo = new FileInfo(_modDefFilePath);
        if (!fileInfo.Exists)
            return;

        _enabledMods.Clear();
        StreamReader sr = File.OpenText(_modDefFilePath);
        string line = sr.ReadLine();
        while (!string.IsNullOrEmpty(line)) {
            string tline = line.Trim();
            if (tline != string.Empty) {
                string[] values = tline.Split('=');
                if (values.Length == 2) {
                    string name = values[0].Trim();
                    bool enabled = false;
                    if (bool.TryParse(values[1].Trim(), out enabled)) {
                        _enabledMods.Add(name, enabled);
                    } else {
                        Debug.LogError(this + " :: Error Loading Enabled State For Mod: " + name);
                        _enabledMods.Add(name, false);
                    }
                } else {
                    Debug.LogError(this + " :: Error Loading Enabled Mod Line '" + tline + "' in mod config file.");
                }
            }
            line = sr.ReadLine();
        }

        sr.Close();
    }

    /// <summary>
    /// Overwrites mods.cfg with one line per user mod in list order, for example "mymod=False".
    /// bool.ToString gives True or False, which bool.TryParse in LoadModConfigFile reads back.
    /// </summary>
    void SaveModsFile() {
        StreamWriter sw = File.CreateText(_modDefFilePath);
        foreach (GameMod m in _userMods)
            sw.WriteLine(m.ID + "=" + m.Enabled.ToString());
        sw.Close();
    }

    /// <summary>
    /// Matches modinfo.xml case-insensitively, but only among the folder's own files. It
    /// deserializes with DTD processing prohibited and no resolver. The result is null on a parse
    /// error (which is logged), on an info that fails IsValid, or when the file is absent.
    /// </summary>
    GameMod ModFromFolder(DirectoryInfo dirInfo) {
        FileInfo[] files = dirInfo.GetFiles();
        foreach (FileInfo file in files) {
            if (file.Name.ToLower() == "modinfo.xml") {
                using (FileStream fsin = new FileStream(file.FullName, FileMode.Open)) {
                    XmlSerializer serializer = new XmlSerializer(typeof(ModInfo));
                    ModInfo info = null;
                    try {
                        XmlReaderSettings infoSettings = new XmlReaderSettings();
                        infoSettings.DtdProcessing = DtdProcessing.Prohibit;
                        infoSettings.XmlResolver = null;
                        info = (ModInfo)serializer.Deserialize(XmlReader.Create(fsin, infoSettings));
                    } catch (Exception e) {
                        Debug.LogError(this + " :: Error Loading ModInfo In Mod Directory '" + dirInfo.Name + "'. Skipping load.\n Details: " + e.ToString());
                    }

                    if (info != null && info.IsValid()) {
                        GameMod newMod = new GameMod(dirInfo.FullName, info);
                        return newMod;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// newIndex must be between 0 and Count-1, because List.Insert throws beyond the shortened
    /// list. Example: for [a,b,c], SetModOrderIndex(0,2) gives [b,c,a] with Index values 0, 1 and
    /// 2.
    /// </summary>
    public void SetModOrderIndex(int listIndex, int newIndex) {
        if(listIndex < 0 || listIndex >= _userMods.Count) {
            Debug.LogError(this + " :: SetModOrderIndex Error. Index Out Of Range");
            return;
        }

        GameMod m = _userMods.ElementAt(listIndex);
        _userMods.RemoveAt(listIndex);
        _userMods.Insert(newIndex, m);
        AssignOrderIndexToUserMods();
    }

    /// <summary>
    /// While the world is loading, the Index values are left unchanged.
    /// </summary>
    void AssignOrderIndexToUserMods() {
        if (MF.Core.GM.GameMgr.Mode == GameMode.LoadingWorld)
            return;
        for (int i = 0; i < _userMods.Count; i++)
            _userMods[i].Index = i;
    }

    /// <summary>
    /// Sorts by Index and clears the DB game data. The core mod is loaded if it is missing,
    /// otherwise only activated again. Each user mod's flag is then written into _enabledMods, and
    /// enabled mods are parsed and activated. Finally the mode is restored, mods.cfg is written and
    /// read back so _enabledMods matches the file, and the listeners are notified.
    /// </summary>
    public void ReloadMods() {
        _userMods = _userMods.OrderBy(gm => gm.Index).ToList();
        MF.Core.GM.DB.ClearGameData();
        GameMode oldMode = MF.Core.GM.GameMgr.Mode;
        MF.Core.GM.GameMgr.SetGameMode(GameMode.LoadingMod);

        if (_coreMod == null)
            LoadAndEnableCoreMod();
        else
            _coreMod.Activate();

        foreach (GameMod m in _userMods) {
            if (_enabledMods.ContainsKey(m.ID))
                _enabledMods[m.ID] = m.Enabled;
            else
                _enabledMods.Add(m.ID, m.Enabled);
            
            if (m.Enabled) {
                LoadXmlFiles(m);
                m.Activate();
            }
        }

        MF.Core.GM.GameMgr.SetGameMode(oldMode);
        SaveModsFile();
        LoadModConfigFile();
        MF.Core.GM.GameMgr.OnGameModsLoaded();

        if (CBDataLoaded != null)
            CBDataLoaded(this);
    }

    public GameMod CoreMod {
        get { return _coreMod; }
    }

    public List<GameMod> UserMods {
        get { return _userMods; }
    }

    /// <summary>
    /// Linear search by ID; returns false if the list is null.
    /// </summary>
    public bool HasUserModById(string id) {
        if (_userMods == null)
            return false;

        foreach (GameMod m in _userMods) {
            if (m.ID == id)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the first mod with that SteamId, or null.
    /// </summary>
    public GameMod GetUserModBySteamId(ulong steamId) {
        if (_userMods == null)
            return null;
        foreach(GameMod m in _userMods) {
            if (m.SteamId == steamId)
                return m;
        }
        return null;
    }

    public bool HasUserModBySteamId(ulong steamId) {
        if (_userMods == null)
            return false;
        foreach (GameMod m in _userMods) {
            if (m.SteamId == steamId)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Clears the mod's previous data. It then reads *.xml files only from the direct subfolders of
    /// the mod folder; files in the root or deeper are not read. A file that fails is logged, and
    /// the remaining files still load.
    /// </summary>
    void LoadXmlFiles(GameMod gm) {
        if (gm == null)
            return;

        gm.ClearData();

        DirectoryInfo modDir = new DirectoryInfo(gm.ModFolderPath);
        DirectoryInfo[] dirInfo = modDir.GetDirectories();

        XmlReaderSettings readerSettings = new XmlReaderSettings();
        readerSettings.IgnoreComments = true;
        readerSettings.IgnoreWhitespace = true;

        foreach (DirectoryInfo d in dirInfo) {
            FileInfo[] files = d.GetFiles("*.xml");
            foreach (FileInfo f in files) {
                try {
                    System.Xml.XmlReader xml = System.Xml.XmlReader.Create(f.FullName, readerSettings);
                    XmlDocument doc = new XmlDocument();
                    doc.Load(xml);
                    ParseXml(gm, doc);
                    xml.Close();
                    xml = null;
                } catch(Exception e) {
                    Debug.LogError(string.Format("Error Loading XML File {0}. Exception Info: {1}", f.Name, e.ToString()));
                }
            }
        }
    }


    /// <summary>
    /// GEInfo and GDInfo elements are found at any depth. An instance is added only if its class
    /// resolves to the expected base type and SetFromXml returns true. Otherwise the error log
    /// shows the instance's Name, or the class attribute when no instance was made.
    /// </summary>
    void ParseXml(GameMod gm, XmlDocument doc) {
        XmlNodeList entityNodes = doc.SelectNodes("descendant::GEInfo");
        foreach(XmlNode node in entityNodes) {
            XmlElement geElement = node as XmlElement;
            if(geElement != null) {
                string className = geElement.GetAttribute("class");
                GameEntity entityInstance = CreateFromClassName(className) as GameEntity;
                if (entityInstance != null && entityInstance.SetFromXml(geElement)) {
                    gm.AddData(entityInstance);
                } else {
                    Debug.LogError(string.Format("{0} :: Error Loading Game Entity '{1}' From Xml", this, entityInstance != null ? entityInstance.Name : className));
                    entityInstance = null;
                }
            }
        }

        XmlNodeList dataNodes = doc.SelectNodes("descendant::GDInfo");
        foreach (XmlNode node in dataNodes) {
            XmlElement geDataElement = node as XmlElement;
            if (geDataElement != null) {
                string className = geDataElement.GetAttribute("class");
                GameData dataInstance = CreateFromClassName(className) as GameData;
                if (dataInstance != null && dataInstance.SetFromXml(geDataElement)) {
                    gm.AddData(dataInstance);
                } else {
                    Debug.LogError(string.Format("{0} :: Error Loading Game Entity '{1}' From Xml", this, dataInstance != null ? dataInstance.Name : className));
                    dataInstance = null;
                }
            }
        }
    }

    /// <summary>
    /// Type.GetType with a name that is not assembly-qualified searches only the calling assembly
    /// and the core library. An unknown type or a failing constructor gives null.
    /// </summary>
    object CreateFromClassName(string className) {
        System.Type type = System.Type.GetType(className);
        if (type == null)
            return null;
        try {
            return System.Activator.CreateInstance(type);
        } catch (Exception) {
            return null;
        }
    }

    public void OnGameModeChange(GameMode mode) {
        
    }

    /// <summary>
    /// Forgets only the save game's mod list; the loaded mods stay as they are.
    /// </summary>
    public void Reset() {
        if(_modsFromSaveGame != null)
            _modsFromSaveGame.Clear();
    }

    public string XmlId() {
        return "modmgr";
    }

    /// <summary>
    /// Writes one mod element per enabled user mod, with the id as an attribute and the display
    /// name as text. The core mod is not written.
    /// </summary>
    public void OnSaveGame(XmlWriter writer) {
        writer.WriteStartElement("enabled_mods");
        foreach(GameMod m in _userMods) {
            if(m.Enabled) {
                writer.WriteStartElement("mod");
                writer.WriteAttributeString("id", m.ID);
                writer.WriteString(m.DisplayName);
                writer.WriteEndElement();
            }
        }
        writer.WriteEndElement();
    }

    /// <summary>
    /// The table is rebuilt only when at least one mod element exists; otherwise its earlier
    /// contents stay. When the id attribute is missing, GetNamedItem gives null and reading Value
    /// throws. The catch then takes the id from the element text and leaves the display name empty.
    /// </summary>
    public void OnLoadGame(XmlNode node) {
        XmlNode modsNode = node.SelectSingleNode("enabled_mods");
        if (modsNode != null) {
            XmlNodeList modNodes = modsNode.SelectNodes("descendant::mod");
            if(modNodes != null && modNodes.Count > 0) {
                _modsFromSaveGame = new Dictionary<string, string>();
                foreach(XmlNode modNode in modNodes) {
                    string id = string.Empty;
                    string displayName = string.Empty;

                    try {
                        id = modNode.Attributes.GetNamedItem("id").Value;
                        displayName = modNode.InnerXml.CleanXmlStr();
                    } catch {
                        id = modNode.InnerXml.CleanXmlStr();
                    }

                    _modsFromSaveGame.Add(id, displayName);
                }
            }
        }
    }
}
