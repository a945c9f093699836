/*
 * Provides a test window that rolls loot from every game-data item and lists how many of each item
 * came up. Pressing the button lazily builds a cache that groups items by their item type, then
 * draws 15 times. Each draw makes two weighted picks: first an item type, then an item within that
 * type. Weights come from ILootable.Probability() on types and items that implement it. The
 * tallies are kept in a dictionary that OnGUI lists every frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

    public class UILootTest : MonoBehaviour
    {
        /// <summary>
        /// Counts per item from the last roll, keyed by item; cleared at the start of each roll and
        /// created in Start, so OnGUI expects Start to have run.
        /// </summary>
        Dictionary<GDItem, int> _lootResult;

        Rect winRect = new Rect(0f, 0f, 300f, 400f);
        Vector2 _scrollCoords = Vector2.zero;

        /// <summary>
        /// Cache of all items grouped by their GDItemType; built once on the first roll and reused
        /// afterwards.
        /// </summary>
        Dictionary<GDItemType, List<GDItem>> _lootList;

        void Start()
        {
            _lootResult = new Dictionary<GDItem, int>();
        }

        void OnGUI()
        {
            GUI.Box(winRect, String.Empty);
            GUILayout.BeginArea(winRect);
            GUILayout.BeginVertical();

            if (GUILayout.Button("Roll Loot"))
            {
                RunLoot();
            }

            _scrollCoords = GUILayout.BeginScrollView(_scrollCoords);
            foreach(var kvp in _lootResult)
            {
                if (kvp.Key != null)
                    GUILayout.Label(string.Format("{0}x {1}", kvp.Value, kvp.Key.DisplayName));
                else
                    GUILayout.Label("NULL TYPE");
            }
            GUILayout.EndScrollView();

            GUILayout.EndVertical();
            GUILayout.EndArea();
        }


        void RunLoot()
        {
            // Cheap after the first call, because InitLootList returns at once when the cache
            // exists.
            InitLootList();
            _lootResult.Clear();

            for (int i = 0; i < 15; i++)
            {
                var item = RollLootItem();
                // A draw can yield null, so the counts can add up to fewer than 15.
                if (item != null)
                {
                    // First sight of an item adds it at 0 so the increment below works the same
                    // for new and known items.
                    if (!_lootResult.ContainsKey(item))
                    {
                        _lootResult.Add(item, 0);
                    }

                    _lootResult[item]++;
                }
            }
        }

        void InitLootList()
        {
            if (_lootList != null)
                return;

            _lootList = new Dictionary<GDItemType, List<GDItem>>();

            var items = Singleton<GameManager>.Instance.GameDataDB.FindAllOfType<GDItem>();

            foreach(var item in items)
            {
                // Items whose ItemType is not a GDItemType are left out of the cache and can never
                // be rolled.
                GDItemType type = item.ItemType as GDItemType;
                if (type != null)
                {
                    if (!_lootList.ContainsKey(type))
                    {
                        _lootList.Add(type, new List<GDItem>());
                    }

                    _lootList[type].Add(item);
                }
            }
        }

        GDItemType RollLootItemType()
        {
            float total = 0.0f;

            // Only types that implement ILootable add to the total, and only those can be picked
            // below.
            foreach(var t in _lootList.Keys)
            {
                ILootable lootable = t as ILootable;
                if (lootable != null)
                {
                    total += lootable.Probability();
                }
            }

            float rand = UnityEngine.Random.Range(0.0f, total);
            float running = 0.0f;

            // Weighted pick: walks the same keys in the same order and returns the first type
            // whose running sum reaches rand; with weights 1 and 3, total is 4, so rand 2.5 passes
            // 1 and stops at the second type (1 + 3 = 4).
            foreach (var t in _lootList.Keys)
            {
                ILootable lootable = t as ILootable;
                if (lootable != null)
                {
                    running += lootable.Probability();
                    if (running >= rand)
                    {
                        return t;
                    }
                }
            }

            // Reached when no key is ILootable, because running is only raised inside that branch
            // and so never reaches rand.
            return null;
        }


        GDItem RollLootItem()
        {
            GDItemType itemType = RollLootItemType();

            if (!_lootList.ContainsKey(itemType))
            {
                return null;
            }

            float total = 0.0f;

            foreach (var t in _lootList[itemType])
            {
                ILootable lootable = t as ILootable;
                if (lootable != null)
                {
                    total += lootable.Probability();
                }
            }

            float rand = UnityEngine.Random.Range(0.0f, total);
            float running = 0.0f;

            // Same running-sum pick as RollLootItemType, but over the items of the chosen type;
            // items that are not ILootable carry no weight.
            foreach (var t in _lootList[itemType])
            {
                ILootable lootable = t as ILootable;
                if (lootable != null)
                {
                    running += lootable.Probability();
                    if (running >= rand)
                    {
                        return t;
                    }
                }
            }

            return null;
        }

    }
