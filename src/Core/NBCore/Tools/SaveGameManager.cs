using MF.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Lists and creates save files in the Saves folder, runs the autosave timer and drives the
/// step-by-step load of a chosen save.
/// </summary>
public class SaveGameManager : IManager, IManagerUpdate
{
	private List<SaveFileInfo> _saveGames;
	private string _savePath;
	private SaveFileInfo _saveFileToLoad;
	private bool _loading;
	private bool _saving;

	public System.Action<SaveGame> CBGameSaved;
	public System.Action<SaveGame> CBGameLoaded;

	private int _autoSaveMinutes = 10;
	private float _nextAutosaveTime = 0f;

	public SaveGameManager()
	{
		_saveGames = new List<SaveFileInfo>();

		// An empty FileName means no save is pending; HasFileToLoad relies on this.
		_saveFileToLoad.FileName = string.Empty;

		// The folder is created up front so the later GetFiles calls always find a directory.
		_savePath = Path.Combine(Singleton<GameManager>.Instance.FileDataPath, "Saves");

		if (!Directory.Exists(_savePath))
		{
			Directory.CreateDirectory(_savePath);
		}
	}

	public List<SaveFileInfo> SaveGameInfo { get { return _saveGames; } }

	public bool Loading { get { return _loading; } }
	public bool Saving { get { return _saving; } }

	public string SaveGameFolderPath { get { return _savePath; } }

	public bool HasFileToLoad { get { return !string.IsNullOrEmpty(_saveFileToLoad.FileName); } }

	public void SetFileToLoad(SaveFileInfo sfInfo)
	{
		_saveFileToLoad = sfInfo;
	}

	/// <summary>
	/// Minutes between autosaves; 0 turns autosave off, because UpdateRaw requires a positive
	/// value.
	/// </summary>
	public void SetAutoSaveTime(int time)
	{
		_autoSaveMinutes = time;
		UpdateNextAutosaveTime();
	}

	public void LoadSaveGameList()
	{
		_saveGames.Clear();
		DirectoryInfo di = new DirectoryInfo(_savePath);
		FileInfo[] fileInfo = di.GetFiles();

		foreach (FileInfo fi in fileInfo)
		{
			if (fi.Extension == ".sav")
			{
				SaveFileInfo sfInfo = LoadSaveFileInfo(fi);
				_saveGames.Add(sfInfo);
			}
		}

		// Newest first, since TimeStamp is seconds since 1970.
		_saveGames = _saveGames.OrderByDescending(s => s.TimeStamp).ToList();
	}

	/// <summary>
	/// Returns the name without ".sav". For example, CurrentDay 4 gives "&lt;facility&gt; - Day 5";
	/// if that file exists, the first free "&lt;facility&gt; - Day 5 (n)" is returned, starting at
	/// n = 1.
	/// </summary>
	public string GenerateValidFileName()
	{
		string name = MF.Core.GM.WorldMgr.GetFacility().FacilityName + " - Day " + (MF.Core.GM.TimeMgr.CurrentDay+1);
		name = Path.GetInvalidFileNameChars().Aggregate(name, (current, c) => current.Replace(c.ToString(), string.Empty));
		string fileName = name;

		string dateFileName = string.Format("{0}.sav", name);

		string validFileName = Path.GetInvalidFileNameChars().Aggregate(dateFileName, (current, c) => current.Replace(c.ToString(), string.Empty));

		//If filename exists, incrementally increase dayNum until we find a filename that's not in use (don't overwrite save game)
		string savePath = Path.Combine(_savePath, validFileName);
		if (File.Exists(savePath))
		{
			int increment = 1;

			while (File.Exists(savePath))
			{
				fileName = string.Format("{0} ({1})", name, increment);
				string newFileName = string.Format("{0} ({1}).sav", name, increment);
				savePath = Path.Combine(_savePath, newFileName);
				increment++;
			}
		}

		return fileName;
	}

	/// <summary>
	/// Autosaves rotate through _autosave1 to _autosave3, following the file written most recently.
	/// For example, a latest "_autosave2" gives 3, and a latest "_autosave3" wraps back to 1.
	/// </summary>
	int GetNextAutoSaveIndex()
	{
		string prefix = "_autosave";
		DirectoryInfo di = new DirectoryInfo(_savePath);
		FileInfo[] fileInfo = di.GetFiles(prefix + "*.sav");

		int nextAutoSaveIndex = 1;

		if(fileInfo.Length != 0)
		{
			// Assume that the most recently modified file isn't corrupted.
			// We can't assume that we can reliably load the largest index because
			// even though we (should) save chronologically the file order
			// isn't guaranteed to be chronological (see version migrator 7 for
			// one edge case where file order switches)
			FileInfo latestAutoSaveFileInfo = fileInfo.OrderByDescending(fi => fi.LastWriteTime).First();
			var saveFilename = Path.GetFileNameWithoutExtension(latestAutoSaveFileInfo.Name);
			// "_autosave2" leaves "2" after the prefix; any other suffix falls back to slot 1.
			if(!int.TryParse(saveFilename.Substring(prefix.Length), out nextAutoSaveIndex))
			{
				// Fail safe -- a user modified the save file or something went super wrong
				// Should overwrite the first autosave again
				return 1;
			}

			// Increment
			nextAutoSaveIndex += 1;

			// Restart at one if we're at the max
			if(nextAutoSaveIndex > 3)
			{
				nextAutoSaveIndex = 1;
			}
		}

		return nextAutoSaveIndex;
	}

	public SaveFileInfo LatestSaveGameFileInfo()
	{
		DirectoryInfo di = new DirectoryInfo(_savePath);
		FileInfo[] fileInfo = di.GetFiles();
		// With an empty folder the caller gets a default SaveFileInfo.
		if(fileInfo.Length == 0)
		{
			return new SaveFileInfo();
		}

		FileInfo latestSaveFileInfo = fileInfo.OrderByDescending(fi => fi.LastWriteTime).First();
		return LoadSaveFileInfo(latestSaveFileInfo);
	}

	SaveFileInfo LoadSaveFileInfo(FileInfo fileInfo)
	{
		SaveFileInfo sfInfo = new SaveFileInfo();
		sfInfo.Name = Path.GetFileNameWithoutExtension(fileInfo.Name);
		sfInfo.FileName = fileInfo.Name;
		sfInfo.FullPath = fileInfo.FullName;
		// Seconds since 1970, taken from the local write time; used only for ordering the list.
		sfInfo.TimeStamp = fileInfo.LastWriteTime.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;	// Convert to epoch
		sfInfo.DateStr = fileInfo.LastWriteTime.ToString();

		return sfInfo;
	}

	/// <summary>
	/// The old file is deleted first, so the new save never shares its path even when the name is
	/// unchanged.
	/// </summary>
	public void OverwriteSaveGame(SaveFileInfo original, string newName)
	{
		if (File.Exists(original.FullPath))
			File.Delete(original.FullPath);
		SaveGame(ESaveGameType.ManualSave, newName);
	}

	public void SaveGame(ESaveGameType saveType, string name = null)
	{
		switch (saveType)
		{
			case ESaveGameType.ManualSave:
				{
					if (name == null)
					{
						name = GenerateValidFileName();
					}
					else if(name.EndsWith(".sav"))
					{
						// Keeps manual names in the same extension-less form that
						// GenerateValidFileName returns.
						name = name.Substring(0, name.Length - ".sav".Length);
					}
				}
				break;
			case ESaveGameType.AutoSave:
				{
					name = string.Format("_autosave{0}", GetNextAutoSaveIndex());
                }
				break;
		}

		// Create SaveGame and save file
		SaveGame saveGame = new SaveGame(_savePath, name);
		saveGame.Save(Singleton<GameManager>.Instance.GetFacilityData());
        
        if (CBGameSaved != null)
			CBGameSaved(saveGame);
	}
	
	public SaveGame LoadActiveSavegame()
	{
		_loading = true;
		
		// Only FileName is cleared, so HasFileToLoad turns false while FullPath is kept.
		SaveGame saveGame = new SaveGame(_saveFileToLoad.FullPath, string.Empty);
		
		_saveFileToLoad.FileName = string.Empty;
		
		return saveGame;
	}

	public IEnumerator LoadActiveSaveAsync()
	{
        UnityEngine.Debug.Log(this + " :: Loading Save Game Document...");
        yield return new WaitForSecondsRealtime(0.1f); // Wait 0.1 seconds to ensure the demolish palette has time to "close"
        Stopwatch watch = Stopwatch.StartNew();
        SaveGame saveGame = LoadActiveSavegame();
        // Only LoadDocument sits inside the try, because C# forbids yield return inside a try that
        // has a catch.
        try
        {
            if (!saveGame.LoadDocument())
            {
                // A false result is turned into an exception so a missing file and a failed parse
                // share one error path.
                throw new FileNotFoundException("Missing save file");
            }
        }
        catch (Exception)
        {
            UnityEngine.Debug.Log(this + " :: Error Loading Saved Game");

            //Spawn a OK-CANCEL win that notifies player that an Outdated or Corrupt save game file was loaded, in which case we will load the main menu
            UIWinOKCancel win = MF.Core.GM.UIMgr.SpawnOKCancelWin("loadgame.error.win.label".Translate(), UIWinOKCancel.EWinOkCancelMode.OK);
            win.CBOkButtonClicked += OnSaveGameErrorWinConfirm;

            yield break;
        }
        watch.Stop();
        long elapsedMs = watch.ElapsedMilliseconds;

        UnityEngine.Debug.Log(this + " Document Load Complete. Time: " + elapsedMs);
        UnityEngine.Debug.Log(this + " :: Loading World Data...");

        yield return new WaitForSecondsRealtime(0.2f); // Wait 0.2 seconds to ensure the nav grid has time to "close"
        saveGame.LoadWorldData();

        UnityEngine.Debug.Log(this + " :: Loading Cells...");
        yield return new WaitForSecondsRealtime(.1f); // Wait 0.1 seconds to ensure save game world has deserialized
        // LoadCells returns false until it is done, and the loop resumes it once per frame.
        while (!saveGame.LoadCells())
        {
            yield return null;
        }

        if (saveGame.LoadedCameraPosition != ExtVector3.InvalidGridPos())
        {
        }

        // Build the visuals in batches
        UnityEngine.Debug.Log(this + " :: Calling WorldMgr :: Batch Build Visuals");
        while (!Singleton<GameManager>.Instance.WorldMgr.BatchBuildVisuals())
			yield return null;

		UnityEngine.Debug.Log(this + " :: Post Build World");
		Singleton<GameManager>.Instance.WorldMgr.PostBuildWorld();

		UnityEngine.Debug.Log(this + " :: Calling OnGameLoaded Callback");
        if (CBGameLoaded != null)
			CBGameLoaded(saveGame);

        // Migrations run after the world is built and CBGameLoaded has fired, but before the
        // load-complete notifications, so listeners see migrated data.
        ProcessVersionMigration(saveGame);

        // Notify IOnGameLoadComplete GameData instances
        List<IOnGameLoadComplete> gameDataToNotify = MF.Core.GM.DB.GameDataInstances.Values
													.Where(gd => gd is IOnGameLoadComplete)
													.Select(gd => gd as IOnGameLoadComplete)
													.ToList();

		foreach (var o in gameDataToNotify)
		{
			o.OnSaveGameLoadComplete();
		}

		// Notify IOnGameLoadComplete Managers
		var managersToNotify = MF.Core.GM.GameMgr.Managers
								.Where(m => m is IOnGameLoadComplete)
								.Select(m => m as IOnGameLoadComplete);

		foreach (var o in managersToNotify)
		{
			o.OnSaveGameLoadComplete();
		}

        UnityEngine.Debug.Log(this + " :: Setting Game Mode To " + GameMode.GameWorld.ToString());
        Singleton<GameManager>.Instance.SetGameMode(GameMode.GameWorld);

		saveGame.LoadComplete();
		saveGame = null;
	}

    /// <summary>
    /// Managers are reset before scene 0 is loaded.
    /// </summary>
    private void OnSaveGameErrorWinConfirm(UIWinOKCancel win)
    {
        //load the main menu after resetting all managers and loading a blank 'Base' scene
        MF.Core.GM.GameMgr.ResetManagers();
        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Runs every VersionMigrator subclass whose LessThan value is strictly above the save's build
    /// number. For example, build 120 runs a migrator marked 130, but build 130 does not. Each type
    /// needs a parameterless constructor for Activator.CreateInstance.
    /// </summary>
    void ProcessVersionMigration(SaveGame savegame)
    {
        UnityEngine.Debug.Log(this + " :: Processing Version Migrations");
        // Gather all types in current assembly which are a subclass of VersionMigrator
        // For each of these types, check if it has a valid VersionMigrator_LessThan
        // attribute (applied to the type) and determine if it should be migrated
        // by checking the loaded build number on the save game
        var migratorTypes = typeof(VersionMigrator).Assembly.GetTypes()
                                        .Where(t =>
                                            t.IsClass &&
                                            t.IsSubclassOf(typeof(VersionMigrator)) &&
                                            t.GetCustomAttributes(true).Any(a =>
                                                a is VersionMigrator_LessThan &&
                                                savegame.LoadedBuildNumber < ((VersionMigrator_LessThan)a).LessThanVersionNum)
                                        )
                                        .ToArray();

        if(migratorTypes == null)
        {
            return;
        }

        foreach (var type in migratorTypes)
        {
            // Create an instance of the migration class and fire it's Migrate() method
            var vm = Activator.CreateInstance(type) as VersionMigrator;
            vm.Migrate();
        }
    }

    /// <summary>
    /// A value of 0 means no autosave is scheduled. For example, at Time.time 100 with 10 minutes,
    /// the next autosave comes at 700.
    /// </summary>
    private void UpdateNextAutosaveTime()
    {
        if(MF.Core.GM.GameMgr.Mode != GameMode.GameWorld)
        {
            _nextAutosaveTime = 0;
            return;
        }

        _nextAutosaveTime = UnityEngine.Time.time + _autoSaveMinutes * 60.0f;
    }

	public void Reset() { }

    public void OnGameModeChange(GameMode mode)
    {
        // With autosave off, the schedule is left as it is; UpdateRaw still skips saving.
        if (_autoSaveMinutes == 0)
        {
            return;
        }

        if (mode == GameMode.GameWorld)
        {
            UpdateNextAutosaveTime();
        }
        else
        {
            _nextAutosaveTime = 0;
        }
	}

	public void Update(float deltaTime) { }

	public void UpdateRaw(float deltaTime) {
		// Time.time follows timeScale, so a paused game also holds back the autosave.
		if ((_nextAutosaveTime > 0) && (_autoSaveMinutes > 0) && (UnityEngine.Time.time > _nextAutosaveTime)) {
			SaveGame(ESaveGameType.AutoSave, null);
			UpdateNextAutosaveTime();
		}
	}
}
