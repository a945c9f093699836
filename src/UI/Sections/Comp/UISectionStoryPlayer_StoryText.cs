/*
 * Shows the current story text line in a single 18-point text item. On the first Build it
 * subscribes to the story's node-entry and text-line callbacks, and both write
 * story.Current.CurrentTextLine into that item.
 */
using TMPro;

public class UISectionStoryPlayer_StoryText : UISectionContainer
{
  private GDStory _story;

  private UISectionItemText _storyText;

  public UISectionStoryPlayer_StoryText() { }

  public override void Build()
  {
    base.Build();

    if (_story == null)
    {
      _story = _dataObject as GDStory;
      _story.CBEnterNode += OnEnterStoryNode;
      _story.CBEnterTextLine += OnEnterTextLine;
    }

    HideHeader();
    _storyText = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
    _storyText.Text.fontSize = 18f;
    // The item stays empty until the first callback fires.
    _storyText.SetDescriptor(string.Empty);
  }

  public override void Destroy()
  {
    base.Destroy();

    if (_story != null)
    {
      _story.CBEnterNode -= OnEnterStoryNode;
      _story.CBEnterTextLine -= OnEnterTextLine;
      _story = null;
    }
  }

  private void OnEnterTextLine(GDStory story)
  {
    _storyText.SetDescriptor(story.Current.CurrentTextLine);
  }

  private void OnEnterStoryNode(GDStory story, CStoryNode node)
  {
    _storyText.SetDescriptor(story.Current.CurrentTextLine);
  }
}
