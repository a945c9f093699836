using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// A mod: a folder with a ModInfo.xml and data XML files. Its id is its folder name. The game data read from
/// its files is kept here and added to the database when the mod is activated. A mod uploaded to the Steam
/// Workshop keeps its Workshop id in a file of its folder (so the uploaded copy carries it too).
/// </summary>
public class GameMod
{
    /// <summary>
    /// The mod's Workshop id is read from and written to this file in the mod folder. 0 means the
    /// mod has no Workshop id.
    /// </summary>
    private const string STEAM_ID_FILE = "steam_id.txt";
    private const string PREVIEW_IMAGE_FILE = "preview.png";

    private string _folderPath;
    private ModInfo _info;
    private string _id;
    private string _displayName;
    private string _author;
    private string _summary;
    private List<GameData> _data;

    private ulong _steamId;
    private ulong _steamOwnerId;

    private Texture2D _previewImage;
    private bool _previewImageLoaded;

    public System.Action<GameMod> CBModDetailsChanged;

    public GameMod(string folderPath, ModInfo info)
    {
        _folderPath = folderPath;
        _info = info;
        // The id comes from the folder name, not from ModInfo, so renaming the folder changes the
        // id.
        _id = new DirectoryInfo(folderPath).Name;
        _displayName = info.Name;
        _author = info.Author;
        _summary = info.Summary;
        _data = new List<GameData>();

        Enabled = false;
        Index = int.MaxValue; // mods not in the mods config go after the known ones
        Source = GameModSource.LocalFolder;

        // This runs last. A missing file leaves SteamId at 0.
        LoadSteamId();
    }

    public string ID { get { return _id; } }
    public string DisplayName { get { return _displayName; } }
    public string Author { get { return _author; } }
    public string Summary { get { return _summary; } }
    public string URL { get { return _info.URL; } }
    public string Version { get { return _info.Version; } }
    public int BuildNumber { get { return _info.BuildNumber; } }
    public string ModFolderPath { get { return _folderPath; } }

    public bool Enabled { get; set; }
    public int Index { get; set; }
    public GameModSource Source { get; set; }

    public ulong SteamId
    {
        get { return _steamId; }
        set { _steamId = value; }
    }

    public ulong SteamOwnerId { get { return _steamOwnerId; } }

    public string PreviewImagePath { get { return Path.Combine(_folderPath, PREVIEW_IMAGE_FILE); } }

    /// <summary>
    /// The mod's preview picture (preview.png in its folder, sized as the picture), or null when it has none.
    /// </summary>
    public Texture2D PreviewImage
    {
        get
        {
            if (!_previewImageLoaded)
            {
                // The flag is set before loading, so a missing or unreadable picture gives null
                // once and is not retried on each access.
                _previewImageLoaded = true;
                _previewImage = LoadPreviewImage();
            }
            return _previewImage;
        }
    }

    private Texture2D LoadPreviewImage()
    {
        if (!File.Exists(PreviewImagePath))
            return null;

        // the size from the PNG header (IHDR): width and height as big-endian ints at bytes 16 and 20
        byte[] header = new byte[24];
        using (FileStream fs = File.OpenRead(PreviewImagePath))
        {
            // A file shorter than the 24 header bytes has no size to read, so no texture is made.
            if (fs.Read(header, 0, header.Length) < header.Length)
                return null;
        }
        // Only the first four signature bytes are checked.
        if (header[0] != 0x89 || header[1] != (byte)'P' || header[2] != (byte)'N' || header[3] != (byte)'G')
        {
            Debug.LogError(this + " :: Preview Image Is Not A PNG: " + PreviewImagePath);
            return null;
        }

        int width = (header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19];
        int height = (header[20] << 24) | (header[21] << 16) | (header[22] << 8) | header[23];
        Texture2D tex = new Texture2D(width, height);
        tex.name = _id + "_preview";
        tex.LoadImage(File.ReadAllBytes(PreviewImagePath));
        return tex;
    }

    public void AddData(GameData data)
    {
        _data.Add(data);
    }

    public void ClearData()
    {
        _data.Clear();
    }

    /// <summary>
    /// Adds the mod's game data to the database.
    /// </summary>
    public void Activate()
    {
        foreach (GameData data in _data)
        {
            MF.Core.GM.DB.AddGameData(data, this);
        }
    }

    private string SteamIdFilePath { get { return Path.Combine(_folderPath, STEAM_ID_FILE); } }

    private void LoadSteamId()
    {
        if (!File.Exists(SteamIdFilePath))
            return;

        // Text that is not a whole unsigned number is logged and treated as no id (0).
        if (!ulong.TryParse(File.ReadAllText(SteamIdFilePath).Trim(), out _steamId))
        {
            Debug.LogError(this + " :: Error Reading Steam Id Of Mod '" + _id + "'");
            _steamId = 0;
        }
    }

    public void SaveSteamId()
    {
        // Writes the current id even when it is 0.
        File.WriteAllText(SteamIdFilePath, _steamId.ToString());
    }

    /// <summary>
    /// The Workshop item is gone: forget its id.
    /// </summary>
    public void DeleteLocalSteamId()
    {
        // The file is removed and both ids are zeroed before listeners are told.
        if (File.Exists(SteamIdFilePath))
            File.Delete(SteamIdFilePath);

        _steamId = 0;
        _steamOwnerId = 0;

        if (CBModDetailsChanged != null)
            CBModDetailsChanged(this);
    }

    /// <summary>
    /// Details of the mod's Workshop item.
    /// </summary>
    public void SetDataFromUGCQuery(ulong ownerId, string authorName, string title, string description)
    {
        // The owner id is always replaced. Author, title and description keep their local values
        // when the query gives them empty.
        _steamOwnerId = ownerId;
        if (!string.IsNullOrEmpty(authorName))
            _author = authorName;
        if (!string.IsNullOrEmpty(title))
            _displayName = title;
        if (!string.IsNullOrEmpty(description))
            _summary = description;

        if (CBModDetailsChanged != null)
            CBModDetailsChanged(this);
    }
}
