using System;
using System.Collections.Generic;
using System.Linq;
using MF.Core;

/// <summary>
/// Story editor: a dropdown of every story, or of the mod chosen in the mod select; choosing one calls CBStorySelected with it.
/// </summary>
public class UISectionStorySelect : UISectionContainer
{
    private UISectionItemDropdown _storyDropdown;

    public Action<GDStory> CBStorySelected;

    public UISectionStorySelect() {
    }

    public override void Build() {
        base.Build();

        _storyDropdown = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;
        _storyDropdown.SetDescriptor("Story");
        ShowStoriesOf(null);
        _storyDropdown.DropDown.onValueChanged.AddListener(OnStoryDropdownChanged);
    }

    // Lists the stories of the mod with this id, or all of them for null.
    public void ShowStoriesOf(string modId) {
        _storyDropdown.ClearOptions();
        _storyDropdown.AddOption("-", null, string.Empty);

        List<GDStory> stories = GM.DB.FindAllOfType<GDStory>().Where(s => modId == null || s.ModId == modId).OrderBy(s => s.Name).ToList();
        foreach (GDStory story in stories) {
            _storyDropdown.AddOption(story.Name, null, story.Name);
        }
        _storyDropdown.SetSelectedOption(0, true);
    }

    public override void Destroy() {
        base.Destroy();
        this.CBStorySelected = null;
    }

    private void OnStoryDropdownChanged(int index) {
        string storyId = _storyDropdown.GetSelectedOption().data;
        if (string.IsNullOrEmpty(storyId)) {
            return;
        }

        GDStory story = GM.DB.FindDataByType<GDStory>(storyId, false);
        if (story != null && this.CBStorySelected != null) {
            this.CBStorySelected(story);
        }
    }
}
