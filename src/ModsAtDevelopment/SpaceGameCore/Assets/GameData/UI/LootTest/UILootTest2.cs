/*
 * Provides a test window that rolls a single loot table, looked up by the ID set in the inspector,
 * and lists the items and counts it returns. The table's own Result method does the rolling; this
 * component only stores and displays the dictionary it gets back.
 */
using System.Collections.Generic;
using UnityEngine;

    class UILootTest2 : MonoBehaviour
    {
        /// <summary>
        /// ID of the GDLootTable to look up in the game-data database on each roll.
        /// </summary>
        public string LootTableID;

        Rect _winRect = new Rect(0f, 0f, 300f, 400f);
        Dictionary<GameData, int> _result;

        Vector2 _scrollCoords = Vector2.zero;

        void OnGUI()
        {
            GUI.Box(_winRect, string.Empty);
            GUILayout.BeginArea(_winRect);
            GUILayout.BeginVertical();

            if (GUILayout.Button("Roll Loot"))
            {
                RunLoot();
            }

            // Shows "No Result" both before the first roll and when the table returns an empty or
            // null dictionary.
            if (_result != null && _result.Count > 0)
            {
                _scrollCoords = GUILayout.BeginScrollView(_scrollCoords);
                foreach (var kvp in _result)
                {
                    if (kvp.Key != null)
                        GUILayout.Label(string.Format("{0}x {1}", kvp.Value, kvp.Key.DisplayName));
                    else
                        GUILayout.Label("NULL TYPE");
                }
                GUILayout.EndScrollView();
            }
            else
            {
                GUILayout.Label("No Result");
            }


            GUILayout.EndVertical();
            GUILayout.EndArea();
        }

        void RunLoot()
        {
            var lootTable = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDLootTable>(LootTableID);
            // If no table is found, the previous result stays on screen unchanged.
            if (lootTable == null)
                return;

            // Replaces the whole previous result with the table's new dictionary.
            _result = lootTable.Result(1.0f);
        }
    }
