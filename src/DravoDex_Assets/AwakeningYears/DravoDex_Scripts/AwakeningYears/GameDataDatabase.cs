/*
 * Holds every loaded game-data definition keyed by Name, with side indexes by exact runtime type
 * and by tag, a cache of Unity Resources assets and a registry of live cloned instances keyed by a
 * uint instance ID. AddGameData fills all the indexes: a later entry with the same name replaces
 * the earlier one, or is merged into it when both are GDGameLanguage. RemoveData takes an entry
 * out of the indexes again. GetInstanceOf clones a definition, gives the clone an instance ID when
 * it asks for one, and frees that ID when the clone reports it was destroyed. Reset clears only
 * the instance registry and the ID counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GameDataDatabase : IManager
{
    //name is the key for each game data entry
    //id is for instance of game data
    private Dictionary<string, GameData> _gameDataList;
    /// <summary>
    /// Keyed by the exact runtime type of each entry, so a subclass is not listed under its base
    /// type here.
    /// </summary>
    private Dictionary<Type, HashSet<GameData>> _gameDataByTypeList;
    private Dictionary<string, HashSet<GameData>> _gameDataByTag; 
    private Action<GameData> _cbLoadedGameData;
    private Dictionary<string, UnityEngine.Object> _loadedResources;

    public GameDataDatabase()
    {
        _gameDataList = new Dictionary<string, GameData>();
        _gameDataByTypeList = new Dictionary<Type, HashSet<GameData>>();
        _gameDataByTag = new Dictionary<string, HashSet<GameData>>();
        _loadedResources = new Dictionary<string, UnityEngine.Object>();
        _gameDataInstances = new Dictionary<uint, GameData>();
        // MF.Core.GM and its GameMgr must already exist when this database is constructed. When
        // loading ends, OnDatabaseLoaded runs on each stored definition.
        MF.Core.GM.GameMgr.CBDatabaseLoaded += OnDatabaseLoaded;
    }

    private void OnDatabaseLoaded(ModManager mm)
    {
        var data = _gameDataList.Values;
        foreach (GameData gd in data)
        {
            gd.OnDatabaseLoaded();
        }
    }

    public T GetResource<T>(string path) where T : UnityEngine.Object
    {
        if (string.IsNullOrEmpty(path))
            return null;
            
        // A cached asset of another type comes back as null through the as cast.
        if (_loadedResources.ContainsKey(path))
            return _loadedResources[path] as T;

        T loadedObj = Resources.Load<T>(path);
        // Failed loads aren't cached, so a missing path is looked up in Resources again on every
        // call.
        if (loadedObj != null)
        {
            _loadedResources.Add(path, loadedObj);
        }
        return loadedObj;
    }

    public void UnloadResource(string path)
    {
        if (!_loadedResources.ContainsKey(path))
            return;

        Resources.UnloadAsset(_loadedResources[path]);
        _loadedResources.Remove(path);
    }

    public int LoadedItemsCount { get { return _gameDataList.Count; } }
    
    Dictionary<uint, GameData> _gameDataInstances;
    uint _nextInstanceID;
    public uint NextInstanceID
    {
        get
        {
            // The counter is incremented before use, so the first ID after Reset is 1. If the new
            // value is taken, the lowest free ID is used and the counter carries on from there.
            // For example, with the counter at 4 and IDs 0, 1 and 5 in use, 5 is taken, the scan
            // returns 2, and the next call tries 3.
            _nextInstanceID++;

            if (!ValidInstanceID(_nextInstanceID))
            {
                _nextInstanceID = ResolveInstanceID();
            }
            return _nextInstanceID;
        }
    }

    public bool ValidInstanceID(uint instanceID)
    {
        if (_gameDataInstances.ContainsKey(instanceID))
        {
            return false;
        }

        return true;
    }

    public void AddGameData(GameData data, GameMod sourceMod)
    {
        if (data == null)
        {
            UnityEngine.Debug.LogError(this + " :: Error Adding Game Data to Database. Data is null.");
            return;
        }

        // A duplicate Name: when both the new and the stored entry are GDGameLanguage, the new
        // data is merged into the stored one and then dropped, so it is never indexed or
        // announced. When the new data isn't a GDGameLanguage, the old entry is removed so the new
        // one replaces it.
        if (_gameDataList.ContainsKey(data.Name))
        {
            if (data is GDGameLanguage)
            {
                GameData foundLang = FindGameData(data.Name);
                if (foundLang is GDGameLanguage)
                {
                    (foundLang as GDGameLanguage).MergeLanguageData(data as GDGameLanguage);
                    return;
                }
            }
            else
            {
                RemoveData(data.Name);
            }
        }

        // sourceMod must not be null, because its ID is read here.
        data.SetModId(sourceMod.ID);

        if (!_gameDataByTypeList.ContainsKey(data.GetType()))
        {
            _gameDataByTypeList.Add(data.GetType(), new HashSet<GameData>());
        }

        _gameDataByTypeList[data.GetType()].Add(data);
        _gameDataList.Add(data.Name, data);

        // Tags are read after OnLoaded has run, so any tags it sets are indexed too.
        data.OnLoaded();

        if (data.Tags != null)
        {
            foreach (string tag in data.Tags)
            {
                if (!_gameDataByTag.ContainsKey(tag))
                {
                    _gameDataByTag.Add(tag, new HashSet<GameData>());
                }

                _gameDataByTag[tag].Add(data);
            }
        }

        if (_cbLoadedGameData != null)
            _cbLoadedGameData(data);
    }

    public void RemoveData(string dataID)
    {
        // The name must be present, or the dictionary indexer throws. Type and tag sets left empty
        // stay in their indexes.
        GameData gdToRemove = _gameDataList[dataID];
        _gameDataList.Remove(dataID);

        if (_gameDataByTypeList.ContainsKey(gdToRemove.GetType()))
        {
            _gameDataByTypeList[gdToRemove.GetType()].Remove(gdToRemove);
        }

        if (gdToRemove.Tags != null)
        {
            foreach (string tag in gdToRemove.Tags)
            {
                if (_gameDataByTag.ContainsKey(tag))
                {
                    _gameDataByTag[tag].Remove(gdToRemove);
                }
            }
        }
    }

    public void ClearGameData()
    {
        // Instances and the ID counter are left alone. Cached assets are dropped from the cache
        // without UnloadAsset being called.
        _gameDataList.Clear();
        _gameDataByTypeList.Clear();
        _gameDataByTag.Clear();
        _loadedResources.Clear();
    }

    public void RegisterLoadedGameDataCallback(Action<GameData> action)
    {
        if (action == null)
            return;

        _cbLoadedGameData += action;
    }

    public void UnregisterLoadedGameDataCallback(Action<GameData> action)
    {
        if (action == null)
            return;

        _cbLoadedGameData -= action;
    }

    public bool HasGameData(string name)
    {
        return FindGameData(name) != null;
    }

    public Dictionary<uint, GameData> GameDataInstances { get { return _gameDataInstances; } }

    public GDRecipe FindRecipeFor(string name)
    {
        List<GDRecipe> recipes = this.FindAllOfType<GDRecipe>();
        if (recipes == null)
            return null;
        foreach (GDRecipe recipe in recipes)
        {
            if (recipe.OutputItemID == name)
            {
                return recipe;
            }
        }
        return null;
    }

    public GameData FindGameData(string name)
    {
        if (!_gameDataList.ContainsKey(name))
            return null;
        return _gameDataList[name];
    }

    public T FindDataByType<T>(string name, bool suppressError = false) where T : GameData
    {
        if (string.IsNullOrEmpty(name))
            return null;

        if (!_gameDataList.ContainsKey(name))
        {
            if (!suppressError)
                UnityEngine.Debug.LogError(this + " :: Error Finding Game Data. Nothing found in database by name '" + name + "'");
            return null;
        }

        GameData data = _gameDataList[name];
        return data as T;
    }

    public List<T> FindAllOfType<T>() where T : GameData
    {
        // Matches the exact type T only, unlike GetAllOfType. It returns null when no entry of
        // type T was ever added, but an empty list once all of them have been removed.
        if (!_gameDataByTypeList.ContainsKey(typeof(T)))
            return null;
        return _gameDataByTypeList[typeof(T)].Cast<T>().ToList();
    }

    public List<GameData> GetAllOfType(Type t)
    {
        List<GameData> allDataOfType = new List<GameData>();
        // Walks every entry on each call and also includes subclasses of t.
        foreach (GameData gd in _gameDataList.Values)
        {
            if (gd.GetType() == t || gd.GetType().IsSubclassOf(t))
            {
                allDataOfType.Add(gd);
            }
        }
        return allDataOfType;
    }

    public HashSet<GameData> FindGameDataByTag(string tag)
    {
        if (!_gameDataByTag.ContainsKey(tag))
            return null;

        // Returns the index's own set, so any change the caller makes to it alters the index.
        return _gameDataByTag[tag];
    }

    public List<T> FindGameDataByTag<T>(string tag) where T : GameData
    {
        if (!_gameDataByTag.ContainsKey(tag))
            return null;

        List<T> matches = new List<T>();
        foreach (GameData gd in _gameDataByTag[tag])
        {
            if (gd is T)
            {
                matches.Add(gd as T);
            }
        }

        return matches;
    }

    public GameData GetGameDataWithComponent<T>() where T : EntityComponent
    {
        // Returns the first match in dictionary enumeration order, which the code does not define.
        foreach (GameData gd in _gameDataList.Values)
        {
            EntityComponent component = gd.FindComponent<T>() as EntityComponent;
            if (component != null)
            {
                return gd;
            }
        }
        return null;
    }

    public List<GameData> GetGameDatasWithComponent<T>() where T : EntityComponent
    {
        List<GameData> matches = new List<GameData>();
        foreach (GameData gd in _gameDataList.Values)
        {
            EntityComponent component = gd.FindComponent<T>() as EntityComponent;
            if (component != null)
            {
                matches.Add(gd);
            }
        }
        return matches;
    }

    public T GetInstanceOf<T>(string name, int instanceID = -1, bool AddToWorld = true) where T : GameData
    {
        // Logs and returns null when the name is unknown, and returns null without logging when
        // the entry isn't a T.
        T retData = FindDataByType<T>(name);
        if (retData == null)
            return null;
    
        GameData gd = GetInstanceOf(retData.Name, instanceID, AddToWorld);
        return gd as T;
    }

    public GameData GetInstanceOf(string name, int instanceID = -1, bool AddToWorld = true)
    {
        if (!_gameDataList.ContainsKey(name))
        {
            UnityEngine.Debug.LogError(this + " :: Error Getting Instance Of Game Data. Nothing found in database by name " + name);
            return null;
        }

        GameData gd = _gameDataList[name];
        GameData newGD = gd.Clone();

        if (newGD.GenerateInstanceID)
        {
            // A negative instanceID takes the next counter value. A non-negative one is used if it
            // is free; otherwise the lowest free ID is used, so asking for 7 while 7 is in use
            // scans upward from 0.
            if (instanceID < 0)
            {
                newGD.InstanceID = this.NextInstanceID;
            }
            else
            {
                newGD.InstanceID = ResolveInstanceID((uint)instanceID);
            }

            _gameDataInstances.Add(newGD.InstanceID, newGD);
            // This subscription lets OnGameInstanceDestroyed remove the ID from the registry once
            // the clone is destroyed.
            newGD.CBDestroyed += OnGameInstanceDestroyed;
        }

        if (AddToWorld && newGD is GameEntity)
        {
            // Only GameEntity clones are added to the world, and only when AddToWorld is true.
            Singleton<GameManager>.Instance.WorldMgr.AddFacilityEntity(newGD as GameEntity);
        }

        return newGD;
    }

    private void OnGameInstanceDestroyed(GameData gd)
    {
        if (_gameDataInstances.ContainsKey(gd.InstanceID))
        {
            _gameDataInstances.Remove(gd.InstanceID);
        }
    }

    //checks if given ID is unused and returns it. Otherwise returns next available id
    public uint ResolveInstanceID(uint instanceId)
    {
        if (!_gameDataInstances.ContainsKey(instanceId))
        {
            return instanceId;
        }

        return ResolveInstanceID();
    }

    private uint ResolveInstanceID()
    {
        // Scans upward from 0 for the lowest ID not in the registry, so the cost grows with the
        // number of live instances.
        uint newID = 0;
        while (true)
        {
            if (ValidInstanceID(newID))
            {
                return newID;
            }
            newID++;
        }
    }

    #region IManager
    
    public void OnGameModeChange(GameMode mode)
    {
    }
    
    public void Reset()
    {
        // Definitions stay loaded; only the live instances and the counter are dropped.
        _nextInstanceID = 0;
        _gameDataInstances.Clear();
    }

    #endregion
}
