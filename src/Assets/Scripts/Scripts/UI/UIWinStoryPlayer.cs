/*
 * Plays a story in a window: the top panel shows story text and any result sections, and the
 * bottom panel shows the choices. Init subscribes to the story's events before starting it, so
 * events raised by Start itself reach these handlers. Result sections are added only once a node's
 * last text line is reached, and they are removed when the next line or node is entered. Finishing
 * or exiting the story destroys the window and unsubscribes its handlers.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIWinStoryPlayer : UIWindowPanel
{
    public UISectionPanelGeneric TopSection;
    public UISectionPanelGeneric BottomSection;

    private GDStory _story;
    private List<UISectionContainer> _resultSections;

    public void Init(GDStory story)
    {
        _resultSections = new List<UISectionContainer>();

        TopSection.Init();
        TopSection.AddSection<UISectionStoryPlayer_StoryText>(string.Empty, string.Empty, story, "UI/UISection");

        BottomSection.Init();
        BottomSection.AddSection<UISectionStoryPlayer_Choices>(string.Empty, string.Empty, story, "UI/UISection");


        _story = story;
        _story.CBStoryFinished += OnStoryFinished;
        _story.CBStoryExited += OnStoryExit;
        _story.CBEnterNode += OnEnterStoryNode;
        _story.CBEnterTextLine += OnEnterTextLine;
        _story.Start();
        SetHeaderText(_story.DisplayName);
    }

    private void OnEnterTextLine(GDStory story)
    {
        // Index 0 is a node's first line, whose results OnEnterStoryNode has already cleared;
        // later lines drop the results shown for the previous line.
        if (story.Current.CurrentTextLineIndex > 0)
        {
            ClearResultSections();
        }

        if (story.HasMoreTextLines() == false)
        {
            ShowResult(story);
        }
    }

    private void OnEnterStoryNode(GDStory story, CStoryNode node)
    {
        ClearResultSections();

        // A node without results shows nothing extra, while a node with a single text line shows
        // its results at once.
        if (story.Current == null || story.Current.Results.Count == 0)
        {
            return;
        }


        if (story.HasMoreTextLines() == false)
        {
            ShowResult(story);
        }
    }

    private void ShowResult(GDStory story)
    {
        foreach (BaseStoryResultHandler result in story.Current.Results)
        {
            // A result without a UI class name has no section to display.
            if (string.IsNullOrEmpty(result.ResultUISectionClass))
            {
                continue;
            }

            UISectionContainer uiSectionContainer =
                TopSection.AddSection(result.ResultUISectionClass, string.Empty, string.Empty, result);

            if (uiSectionContainer != null)
            {
                _resultSections.Add(uiSectionContainer);
            }
            else
            {
                // A section that fails to build is logged and not tracked, so ClearResultSections
                // never tries to remove it.
                Debug.Log(this + " :: Error adding Result Section. It's null!");
            }
        }
    }


    private void ClearResultSections()
    {
        foreach (UISectionContainer sectionContainer in _resultSections)
        {
            TopSection.RemoveSection(sectionContainer);
        }

        _resultSections.Clear();
    }


    private void OnStoryFinished(GDStory story)
    {
        Destroy();
    }

    private void OnStoryExit(GDStory story)
    {
        Destroy();
    }


    public override void Destroy()
    {
        _resultSections.Clear();

        base.Destroy();
        _story.CBStoryFinished -= OnStoryFinished;
        _story.CBStoryExited -= OnStoryExit;
        _story.CBEnterNode -= OnEnterStoryNode;
        _story.CBEnterTextLine -= OnEnterTextLine;
    }
}
