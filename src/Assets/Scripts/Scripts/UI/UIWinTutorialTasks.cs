/*
 * Shows the getting-started tutorial tasks as a list that closes itself once every task is
 * complete. Start hides the template and shows the window, which builds one item per tutorial task
 * from the game data. It then waits for the tutorial controller to report which tasks were
 * completed earlier, and that report marks the matching items done. Each later task completion
 * plays a sound in the game world and rechecks the whole list. The player can also skip the
 * tutorial after an OK/Cancel confirmation, which completes all tasks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIWinTutorialTasks : UIWindowPanel, IPointerEnterHandler, IPointerExitHandler
{
    public GameObject TaskItemTemplate;
    public Image BackgroundImage;
    public Color BackgroundInactiveColor;
    public Color BackgroundActiveColor;

    private List<UITutorialTaskItem> _taskItems;

    #region Unity Functions

    private void Start()
    {
        TaskItemTemplate.SetActive(false);
        SetHeaderText(ExtString.Translate("uisecheader.getstartedtutorial"));
        Show();

        Singleton<GameManager>.Instance.TutorialController.CBCompletedTutorialTasksLoaded +=
            OnCompletedTutorialsLoaded;
    }

    public override void Show()
    {
        // Items are rebuilt before the base Show, so the list is already filled when the window
        // becomes visible.
        LoadTaskItems();
        base.Show();
    }

    #endregion

    #region Private Functions

    public void OnDestroy()
    {
        // Destroy can run twice, once from CheckForOverallCompletion and again from Unity's
        // OnDestroy. The null check on _taskItems skips item cleanup on the second call.
        Destroy();
    }

    public override void Destroy()
    {
        if (_taskItems != null)
        {
            foreach (UITutorialTaskItem quest in _taskItems)
            {
                quest.Destroy();
            }

            _taskItems.Clear();
            _taskItems = null;
        }

        Singleton<GameManager>.Instance.TutorialController.CBCompletedTutorialTasksLoaded -=
            OnCompletedTutorialsLoaded;

        base.Destroy();
    }


    private void LoadTaskItems()
    {
        _taskItems = new List<UITutorialTaskItem>();

        List<GameData> tutTasks = Singleton<GameManager>.Instance.GameDataDB.GetAllOfType(typeof(GDTutorialTask));

        // The foreach casts every returned entry to GDTutorialTask.
        foreach (GDTutorialTask task in tutTasks)
        {
            var taskItemObj = (GameObject) Instantiate(TaskItemTemplate, transform);
            UITutorialTaskItem taskItem = taskItemObj.GetComponent<UITutorialTaskItem>();
            taskItem.Init(task, false);
            taskItemObj.SetActive(true);


            taskItem.Task.CBTaskCompleted += OnTaskCompleted;

            _taskItems.Add(taskItem);
        }
    }

    private void OnCompletedTutorialsLoaded(TutorialController tutorialController,
        List<string> completedTasks)
    {
        //Mark all loaded tasks as completed
        foreach (UITutorialTaskItem taskItem in _taskItems)
        {
            // Items without a task count as completed too.
            if (taskItem.Task == null || completedTasks.Contains(taskItem.Task.Name))
            {
                taskItem.CompleteTask();
            }
        }

        // Unsubscribes after the first report, so the saved completions are applied only once.
        Singleton<GameManager>.Instance.TutorialController.CBCompletedTutorialTasksLoaded -=
            OnCompletedTutorialsLoaded;
        CheckForOverallCompletion();
    }

    private void OnTaskCompleted(GDTutorialTask task)
    {
        // The sound plays only in the game world and only while the world is not unloading.
        if (Singleton<GameManager>.Instance.Mode == GameMode.GameWorld &&
            Singleton<GameManager>.Instance.WorldMgr.UnLoading == false)
        {
            Singleton<GameManager>.Instance.AudioMgr.PlayUIOneShot("Audio/UI/sfx_UITutorialTaskComplete", 0.05f, 1f);
        }


        CheckForOverallCompletion();
    }

    private void CheckForOverallCompletion()
    {
        bool allTasksComplete = true;
        foreach (UITutorialTaskItem taskItem in _taskItems)
        {
            // Items without a task are ignored. With no items at all, the loop finds nothing
            // incomplete and the window destroys itself. With three tasks and one unfinished, the
            // window stays open.
            if (taskItem.Task != null)
            {
                if (taskItem.Task.TaskCompleted() == false)
                {
                    allTasksComplete = false;
                    break;
                }
            }
        }

        if (allTasksComplete)
        {
            Destroy();
        }
    }

    public void OnCloseButtonClicked()
    {
        UIWinOKCancel uiWinOKCancel =
            Singleton<GameManager>.Instance.UIMgr.SpawnOKCancelWin("Skip Getting Started Tutorial?",
                UIWinOKCancel.EWinOkCancelMode.OKCancel);
        uiWinOKCancel.CBOkButtonClicked += OnConfirmCancelTutorial;
    }

    private void OnConfirmCancelTutorial(UIWinOKCancel win)
    {
        win.CBOkButtonClicked -= OnConfirmCancelTutorial;
        Singleton<GameManager>.Instance.TutorialController.CompleteAllTutorialTasks();
        Destroy();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        BackgroundImage.color = BackgroundActiveColor;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        BackgroundImage.color = BackgroundInactiveColor;
    }

    #endregion
}
