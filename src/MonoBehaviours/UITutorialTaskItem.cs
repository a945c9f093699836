/*
 * Shows one tutorial task with a header, description and status icon, and tracks completion
 * through a private task instance taken from the game-data database. Init builds a YieldRoutine
 * that eases the row's height toward _targetHeight and the description's alpha toward _targetAlpha
 * each frame until the task reports completion, then marks the row complete. CompleteTask does the
 * same from outside after cancelling the routine. Destroy cancels the routine and destroys both
 * the GameObject and the task instance.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UITutorialTaskItem : UIElementBase
{
    public Text HeaderText;
    public Text DescriptionText;
    public CanvasGroup DescriptionGroup;
    public Image StatusIcon;
    public Sprite ActiveIcon;
    public Sprite CompletedIcon;

    private float _baseHeight;
    private float _descTextHeight;
    private float _targetHeight;
    private float _targetAlpha;
    private float _currentHeight;
    private RectTransform _rectTransform;
    private GDTutorialTask _task;
    private YieldRoutine _updateRoutine;

    public void Init(GDTutorialTask task, bool complete)
    {
        HeaderText.text = task.DisplayName;
        HeaderText.color = Color.white;
        HeaderText.fontStyle = FontStyle.Bold;
        DescriptionText.text = task.Description;
        _rectTransform = GetComponent<RectTransform>();
        _task = Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf(task.Name, -1, true) as GDTutorialTask;
        _baseHeight = 22f;
        // Height starts at 10 and eases toward _baseHeight of 22; with a target alpha of 0 the
        // description fades and is hidden once the height settles.
        _currentHeight = 10f;
        _descTextHeight = 0;
        _targetHeight = _baseHeight;
        _targetAlpha = 0f;
        _descTextHeight = 0;
        TooltipData.Type = ToolTipType.WordWrapWide;
        TooltipData.Text = string.Format("<b>{0}</b>\n{1}", _task.DisplayName, _task.Description);
        _updateRoutine = new YieldRoutine(YieldUpdate(), false);
    }

    public void Destroy()
    {
        if (_updateRoutine != null)
        {
            _updateRoutine.Cancel();
            _updateRoutine = null;
        }
        GameObject.Destroy(gameObject);
        if (_task != null)
        {
            _task.Destroy(); // destroy our special instance
            _task = null;
        }
    }

    public GDTutorialTask Task
    {
        get
        {
            return _task;
        }
    }

    private IEnumerator YieldUpdate()
    {
        // Each step covers 10 times the frame time of the remaining gap, e.g. a 0.016 frame moves
        // height from 10 to 11.92 first; within 0.0001 of the target it snaps and stops animating.
        while (!_task.TaskCompleted())
        {
            if (_currentHeight != _targetHeight)
            {
                _currentHeight = Mathf.Lerp(_currentHeight, _targetHeight, 10f * Singleton<GameManager>.Instance.TimeMgr.DeltaTimeRaw);
                DescriptionGroup.alpha = Mathf.Lerp(DescriptionGroup.alpha, _targetAlpha, 10f * Singleton<GameManager>.Instance.TimeMgr.DeltaTimeRaw);
                if (Mathf.Abs(_currentHeight - _targetHeight) < 0.0001f)
                {
                    _currentHeight = _targetHeight;
                    DescriptionGroup.alpha = _targetAlpha;
                    if (_targetAlpha == 0)
                    {
                        DescriptionGroup.gameObject.SetActive(false);
                    }
                    else
                    {
                        DescriptionGroup.gameObject.SetActive(true);
                    }
                }
                Vector2 v = _rectTransform.sizeDelta;
                v.y = _currentHeight;
                _rectTransform.sizeDelta = v;
            }
            yield return null;
        }
        // The task instance is released here, so after natural completion Task returns null and
        // Destroy skips it.
        ShowAsComplete();
        _task.Destroy(); // destroy our special instance
        _task = null;
    }

    private void ShowAsComplete()
    {
        _currentHeight = _baseHeight;
        DescriptionGroup.alpha = 0;
        Vector2 v = _rectTransform.sizeDelta;
        v.y = _currentHeight;
        _rectTransform.sizeDelta = v;
        StatusIcon.sprite = CompletedIcon;
        HeaderText.color = Color.grey;
        HeaderText.fontStyle = FontStyle.Normal;
    }

    public void CompleteTask()
    {
        // Cancelling first keeps YieldUpdate from also running its completion path; _task is kept
        // here, so Destroy later releases it.
        if (_updateRoutine != null)
        {
            _updateRoutine.Cancel();
            _updateRoutine = null;
        }
        if (_task != null)
        {
            _task.SetComplete(true);
        }
        ShowAsComplete();
    }
}
