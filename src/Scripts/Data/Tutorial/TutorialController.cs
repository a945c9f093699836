/*
 * Keeps the names of completed tutorial tasks. OnLoadedCompletedTasks replaces the list and marks
 * it loaded. Every later game mode change then announces the list through the callback, until a
 * change into Init clears both the list and the flag.
 */
using System;
using System.Collections.Generic;

public class TutorialController
{
    List<string> _completedTutorials;
    public System.Action<TutorialController, List<string>> CBCompletedTutorialTasksLoaded;

    bool _loadedCompleteTasks;

    public TutorialController() {
        _completedTutorials = new List<string>();
        _loadedCompleteTasks = false;
        Singleton<GameManager>.Instance.CBGameModeChanged += OnGameModeChanged;
    }

    void OnGameModeChanged(GameMode mode) {
        // The announcement comes before the Init check, so switching into Init still announces the
        // old list once and then clears it.
        if(_loadedCompleteTasks && CBCompletedTutorialTasksLoaded != null) {
            CBCompletedTutorialTasksLoaded(this, _completedTutorials);
        }
        if (mode == GameMode.Init) {
            _completedTutorials.Clear();
            _loadedCompleteTasks = false;
        }       
    }

    public void CompleteTutorialTask(GDTutorialTask task) {
        // Task names act as keys, so completing the same task twice leaves a single entry.
        if (!_completedTutorials.Contains(task.Name)) {
            _completedTutorials.Add(task.Name);
        }
    }


    public void CompleteAllTutorialTasks() {
        List<GameData> gameDatas = Singleton<GameManager>.Instance.GameDataDB.GetAllOfType(typeof(GDTutorialTask));
        foreach(var task in gameDatas) {
            CompleteTutorialTask((GDTutorialTask)task);
        }
    }

    public List<string> CompletedTasks {
        get {
            return _completedTutorials;
        }
    }

    public void OnLoadedCompletedTasks(string[] tasks) {
        _completedTutorials = new List<string>(tasks);
        _loadedCompleteTasks = true;
    }
}
