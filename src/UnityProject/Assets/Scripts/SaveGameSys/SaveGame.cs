/*
 * Saves and loads a game as XML. Save serializes this object with XmlSerializer, which calls
 * WriteXml to write header attributes and hand the writer to GameMgr. Loading is done in steps in
 * order: LoadDocument reads the file and the build number, LoadWorldData rebuilds the world
 * settings from the "world" element, and LoadCells is called repeatedly, placing at most 100 cells
 * per call and updating LoadProgress. The parsed XDocument and the list of cells still to load are
 * kept in fields between these calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnityEngine;

    public class SaveGame : IXmlSerializable
    {
        //properties
        private string _saveFileName;
        /// <summary>
        /// Written as the "ts" attribute on save.
        /// </summary>
        public long Timestamp;

        private int _currentLoadAmount;
        private int _loadedBuildNumber;

        /// <summary>
        /// Cells still waiting to load; null means the list has not been read yet, or loading has
        /// finished.
        /// </summary>
        private List<XElement> _cellsToLoadList;
        private int _totalCellsToLoad;

        private XDocument _XDocToLoad;
        private float _loadProgress;

        private string _saveFilePath;

        //savegame public variaables
        public Vector3 LoadedCameraPosition;

        /// <summary>
        /// Parameterless constructor, which XmlSerializer needs. It takes the folder from the save
        /// manager and marks the camera position as invalid.
        /// </summary>
        public SaveGame()
        {
            LoadedCameraPosition = ExtVector3.InvalidGridPos();
            _saveFilePath = Singleton<GameManager>.Instance.SaveGameMgr.SaveGameFolderPath;
            _cellsToLoadList = null;
            _loadProgress = 0.0f;
        }

        /// <summary>
        /// Here _saveFilePath is used as given. LoadDocument opens that exact path, while Save
        /// combines it with the file name. LoadedCameraPosition keeps its default here.
        /// </summary>
        public SaveGame(string path, string name)
        {
            _saveFilePath = path;
            _cellsToLoadList = null;
            _saveFileName = name;
            _loadProgress = 0.0f;
        }

        public XDocument Document
        {
            get { return _XDocToLoad; }
        }

        public int LoadedBuildNumber
        {
            get { return _loadedBuildNumber; }
        }

        public void Save(FaciltyData w)
        {
            if (w == null)
            {
                Debug.LogError(this + " :: Error Saving Game. World is null!");
                return;
            }

            // The path is worked out before anything is written; the stream is opened with append
            // false, so an existing file is overwritten.
            var filePath = GenFilePath();

            _w = w;

            var xmlSerializer = new XmlSerializer(typeof(SaveGame));

            var sw = new StreamWriter(filePath, false);
            xmlSerializer.Serialize(sw, this);
            sw.Close();
        }

        /// <summary>
        /// Strips every invalid file-name character from "&lt;name&gt;.sav" and puts the result
        /// under the save folder; a name "a/b" becomes "ab.sav".
        /// </summary>
        private string GenFilePath()
        {
            //file check
            var fileName = Path.GetInvalidFileNameChars().
                Aggregate(
                    string.Format("{0}.sav", _saveFileName),
                    (current, c) => current.Replace(c.ToString(), string.Empty)
                );

            var outputPath = Path.Combine(_saveFilePath, fileName);

            return outputPath;
        }

        public float LoadProgress
        {
            get { return _loadProgress; }
        }

        public bool LoadDocument()
        {
            if (!File.Exists(_saveFilePath))
            {
                Debug.LogError(this + " :: Missing Load File: " + _saveFilePath);
                return false;
            }

            var rdr = new StreamReader(_saveFilePath);

            _XDocToLoad = XDocument.Load(rdr);
            rdr.Close();

            // First() throws if there is no SaveGame element; only the build-number parse is
            // inside the try.
            var saveGameN = Document.Descendants("SaveGame").First();
            try
            {
                // A missing or non-numeric "bnum" attribute lands in the catch and sets the build
                // number to 0.
                _loadedBuildNumber = int.Parse(saveGameN.Attribute("bnum").Value);
            }
            catch (Exception e)
            {
                _loadedBuildNumber = 0;
                Debug.LogError(this + " :: Error Loading Save Game Attributes. Build Number Reset. Details: " + e);
            }

            return true;
        }

        public void LoadWorldData()
        {
            // GameMgr is notified before the legacy world data is read.
            MF.Core.GM.GameMgr.OnGameLoaded(this);
            LegacyLoadWorld();
        }

        public void LoadComplete()
        {
            _loadProgress = 0.0f;
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        static readonly string SL_PROP_CELL_X = "x";
        static readonly string SL_PROP_CELL_Y = "y";
        static readonly string SL_PROP_CELL_EXPLORED = "ex";


        /// <summary>
        /// Returns without changes if there is no "world" element; after that, "seed", "cam_pos"
        /// and "time" must be present, because First() throws when they are missing. The world name
        /// falls back to "Mercury Facility".
        /// </summary>
        public void LegacyLoadWorld()
        {
            int w = 0;
            int h = 0;

            string worldName = "Mercury Facility";

            var world = _XDocToLoad.Descendants("world");
            if (world == null || world.Count() == 0)
            {
                return;
            }

            var worldNode = world.First();
            w = int.Parse(worldNode.Attribute("w").Value);
            h = int.Parse(worldNode.Attribute("h").Value);

            var worldNameXml = worldNode.Descendants("name");
            if (worldNameXml != null && worldNameXml.Count() > 0)
            {
                worldName = worldNameXml.First().Value;
            }

            Singleton<GameManager>.Instance.WorldMgr.SetSeed(worldNode.Descendants("seed").First().Value);

            Vector3 initPos = ExtVector3.InvalidGridPos();

            // load world data
            LoadedCameraPosition = ExtVector3.FromXml(initPos, worldNode.Descendants("cam_pos").First().Value);

            var xmlNode = worldNode.ToXmlNode().SelectSingleNode("tuts_comp");
            if (xmlNode != null)
            {
                // Completed tutorial tasks are stored as one '/'-separated string.
                var parts = xmlNode.InnerXml.Split(new char[] { '/' });
                Singleton<GameManager>.Instance.TutorialController.OnLoadedCompletedTasks(parts);
            }

            var totalTimeSeconds = float.Parse(worldNode.Descendants("time").First().Value);

            // The world is created before its facility name and total time are set.
            Singleton<GameManager>.Instance.WorldMgr.InitWorld(w, h);
            Singleton<GameManager>.Instance.WorldMgr.GetFacility().FacilityName = worldName;

            Singleton<GameManager>.Instance.TimeMgr.TotalTimeSeconds = totalTimeSeconds;

            // Research data is optional; it is loaded only if an element with the research
            // manager's XML id exists.
            var researchMgrXml = _XDocToLoad.Descendants(Singleton<GameManager>.Instance.ResearchMgr.XmlId());
            if (researchMgrXml.Count() > 0)
            {
                Singleton<GameManager>.Instance.ResearchMgr.OnLoadGame(researchMgrXml.First().ToXmlNode());
            }
        }

        /// <summary>
        /// Loads up to 100 cells per call and returns true once none are left. With 250 cells, the
        /// first call leaves 150, so progress is 100/250 = 0.4. An empty save returns true before
        /// any division.
        /// </summary>
        public bool LoadCells()
        {
            int loadCount = 0;
            int iterationCount = 100;

            if (_cellsToLoadList == null)
            {
                _cellsToLoadList = _XDocToLoad.Descendants("cell").ToList();
                _totalCellsToLoad = _cellsToLoadList.Count;
            }

            while (loadCount < iterationCount)
            {
                if (_cellsToLoadList.Count == 0)
                {
                    // Cleared so that a later load reads the document's cells again.
                    _cellsToLoadList = null;
                    return true;
                }

                LoadCell(_cellsToLoadList[0]);
                _cellsToLoadList.RemoveAt(0);
                loadCount++;

                _loadProgress = (float)(_totalCellsToLoad - _cellsToLoadList.Count) / (float)_totalCellsToLoad;
            }

            return false;
        }

        /// <summary>
        /// Reads the x, y and "ex" attributes; a missing coordinate stays -1. Cells the facility
        /// returns as null are skipped, and each nested "e" element is loaded as an entity.
        /// </summary>
        private void LoadCell(XElement cellElement)
        {
            int i = -1;
            int j = -1;
            bool explored = false;

            foreach (var attr in cellElement.Attributes())
            {
                if (attr.Name == SL_PROP_CELL_X)
                {
                    i = int.Parse(attr.Value);
                }

                if (attr.Name == SL_PROP_CELL_Y)
                {
                    j = int.Parse(attr.Value);
                }

                if (attr.Name == SL_PROP_CELL_EXPLORED)
                {
                    explored = bool.Parse(attr.Value);
                }
            }
            var cell = Singleton<GameManager>.Instance.WorldMgr.GetFacility()[i, j];

            if (cell == null)
            {
                return;
            }

            if (explored)
            {
                Singleton<GameManager>.Instance.WorldMgr.AddExploredCell(cell);
            }

            var entities = cellElement.Descendants("e");

            foreach (var eleEnt in entities)
            {
                LoadEntity(eleEnt, cell);
            }

        }

        /// <summary>
        /// An entity is built from its "id" and "iid" attributes, given its cell, loaded from XML,
        /// and then placed.
        /// </summary>
        private void LoadEntity(XElement eNode, Cell c)
        {
            string name = string.Empty;
            int instanceID = -1;

            foreach (var attr in eNode.Attributes())
            {
                if (attr.Name == "id")
                {
                    name = attr.Value;
                }

                if (attr.Name == "iid")
                {
                    // TryParse sets the value to 0 when parsing fails, so the -1 check below only
                    // catches a missing "iid".
                    int.TryParse(attr.Value, out instanceID);
                }
            }

            if (instanceID == -1)
            {
                Debug.Log("Error Loading Instance ID For: " + name);
            }

            if (!string.IsNullOrEmpty(name))
            {
                GameEntity entity = Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf(name, instanceID, false) as GameEntity;
                if (entity == null)
                {
                    Debug.LogError(this + " :: Unknown Entity Id In Save: " + name);
                    return;
                }

                // The primary cell is set before OnLoadGame, and placement happens after it.
                entity.SetPrimaryCell(c);

                entity.OnLoadGame(eNode.ToXmlNode());

                entity.PlaceEntity(c);
            }
        }


        /// <summary>
        /// Holds the world passed to Save.
        /// </summary>
        private FaciltyData _w;




        #region IXmlSerializable

        /// <summary>
        /// Left empty; loading goes through LoadDocument and the steps after it, not through
        /// XmlSerializer.Deserialize.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {}

        public void WriteXml(XmlWriter writer)
        {
            // These header attributes match what LoadDocument reads back; "bnum" is the core mod's
            // build number.
            writer.WriteAttributeString("name", _saveFileName);
            writer.WriteAttributeString("ts", Timestamp.ToString());
            writer.WriteAttributeString("ver", MF.Core.GM.GameMgr.GameVersionStr);
            writer.WriteAttributeString("bnum", MF.Core.GM.ModMgr.CoreMod.BuildNumber.ToString());

            MF.Core.GM.GameMgr.OnGameSaved(writer);
        }

        #endregion
    }
