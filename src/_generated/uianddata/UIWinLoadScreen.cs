/*
 * Load screen shown while the world is prepared. Start picks one of two coroutines: one loads the
 * pending save asynchronously. The other steps world loading and visual building in batches, one
 * batch call per frame, then runs post-build, switches to game mode and spawns the intro text
 * window. Every frame, Update shows load progress and destroys the window once the world manager
 * reports the build and load done. It also pulses the brightness of the load text.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIWinLoadScreen : UIWindowPanel
{
    public Slider LoadProgress;
    public Text LoadText;
    private SaveGame _saveGame;
    private float _fadeValue;
    private bool _fadeUp;

    // Use this for initialization
    void Start()
    {
        GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        Show();
        if (Singleton<GameManager>.Instance.SaveGameMgr.HasFileToLoad)
        {
            StartCoroutine("LoadSavedGame");
        }
        else
        {
            StartCoroutine("LoadWorldBatch");
        }

        _fadeValue = 0.2f;
        _fadeUp = true;
    }

    void Update()
    {
        if (_saveGame == null)
        {
            LoadProgress.value = Singleton<GameManager>.Instance.WorldMgr.WorldGenProgress;
        }
        else
        {
            LoadProgress.value = _saveGame.LoadProgress;
        }

        if (Singleton<GameManager>.Instance.WorldMgr.WorldBuildLoadDone)
        {
            Destroy();
        }

        if (_fadeUp)
        {
            // Lerp with a factor of 1.8 × deltaTime eases toward the target and slows near it, so
            // the 0.99 and 0.21 thresholds flip direction, not the targets themselves. At 60 fps
            // each step covers about 3% of the remaining gap.
            _fadeValue = Mathf.Lerp(_fadeValue, 1.0f, 1.8f * Time.deltaTime);

            if(_fadeValue > 0.99f)
            {
                _fadeUp = false;
            }
        }
        else
        {
            _fadeValue = Mathf.Lerp(_fadeValue, 0.2f, 1.8f * Time.deltaTime);

            if (_fadeValue < 0.21f)
            {
                _fadeUp = true;
            }
        }
        LoadText.color = ExtColor.Multiply(Color.white, _fadeValue);
    }

    IEnumerator LoadSavedGame()
    {
        yield return Singleton<GameManager>.Instance.SaveGameMgr.LoadActiveSaveAsync();
        // so that world gen looks complete before destroying
        yield return new WaitForSecondsRealtime(0.5f);
    }

    IEnumerator LoadWorldBatch()
    {
        if (Singleton<GameManager>.Instance.WorldMgr.WorldLoadComplete == false)
        {
            while (Singleton<GameManager>.Instance.WorldMgr.BatchLoad() == false)
            {
                yield return null;
            }
        }

        if (Singleton<GameManager>.Instance.WorldMgr.WorldBuildComplete == false)
        {
            while (Singleton<GameManager>.Instance.WorldMgr.BatchBuildVisuals() == false)
            {
                yield return null;
            }
        }
        Singleton<GameManager>.Instance.WorldMgr.PostBuildWorld();
        Singleton<GameManager>.Instance.SetGameMode(GameMode.GameWorld);
        Singleton<GameManager>.Instance.UIMgr.SpawnWindow("ui_gameintrotext");
    }
}
