/*
 * Drives the startup screens. When the game manager is not yet initialized, it waits for its
 * initialized callback, shows the intro logo window one frame later, and, once the intro
 * completes, applies settings and opens the main menu. When the manager is already initialized,
 * the main menu opens at once.
 */
using System.Collections;
using UnityEngine;

public class GameInitializer : MonoBehaviour
{
    private YieldRoutine _startRoutine;

    private void Start()
    {
        if (!GameManager.Instance.Initialized)
        {
            Debug.Log("Initializing Game...");
            MF.Core.GM.GameMgr.CBInitialized += new System.Action<GameManager>(OnGameMgrInitialized);
        }
        else
        {
            MF.Core.GM.UIMgr.SpawnWindow("ui_mainmenu");
        }
    }

    private void OnGameMgrInitialized(GameManager GM)
    {
        _startRoutine = new YieldRoutine(StartGameRoutine(), false);
    }

    IEnumerator StartGameRoutine()
    {
        // Waits one frame before spawning the intro window.
        yield return null;
        var intro = MF.Core.GM.UIMgr.SpawnWindow("ui_nbintrologo").GetComponent<NBIntroController>();
        intro.CBComplete += new System.Action<NBIntroController>(OnIntroComplete);
    }

    private void OnIntroComplete(NBIntroController obj)
    {
        MF.Core.GM.SettingsMgr.ApplySettings(false);
        MF.Core.GM.UIMgr.SpawnWindow("ui_mainmenu");
    }
}
