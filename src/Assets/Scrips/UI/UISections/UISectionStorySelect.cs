/*
 * Fills a dropdown with a "-" entry followed by every story sorted by name. When the selection
 * changes, it looks the story up again by the option's data and passes it to CBStorySelected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MF.Core;

/// <summary>
/// Story editor: a dropdown of every story; choosing one calls CBStorySelected with it.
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
        // The "-" option carries empty data, so choosing it raises no callback.
        _storyDropdown.AddOption("-", null, string.Empty);

        List<GDStory> stories = GM.DB.FindAllOfType<GDStory>().OrderBy(s => s.Name).ToList();
        foreach (GDStory story in stories) {
            // The story's Name is also the option data. OnStoryDropdownChanged passes that data to
            // FindDataByType as the id.
            _storyDropdown.AddOption(story.Name, null, story.Name);
        }
        _storyDropdown.DropDown.onValueChanged.AddListener(OnStoryDropdownChanged);
    }

    public override void Destroy() {
        base.Destroy();
        // The listener is cleared so nothing is called back after the section is gone.
        this.CBStorySelected = null;
    }

    private void OnStoryDropdownChanged(int index) {
        // The index is ignored. The selected option's data decides which story is chosen.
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
