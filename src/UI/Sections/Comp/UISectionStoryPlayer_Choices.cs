/*
 * Shows the clickable options for the current story node and sends each click back into the story
 * object. On the first Build it subscribes to the story's node-entry and text-line callbacks, and
 * both callbacks run UpdateChoices, which clears the buttons and builds them again. While the node
 * still has text lines, only a continue button is shown; otherwise the section lists action
 * targets, an optional back button, action choices and plain choices. Each button keeps an
 * identifier in CustomData, and the click handlers parse it to find what was picked. Destroy
 * removes the subscriptions and drops the story reference.
 */
using MF.Core;
using System.Collections.Generic;
using UnityEngine;

public class UISectionStoryPlayer_Choices : UISectionContainer
{
  private GDStory _story;

  public UISectionStoryPlayer_Choices() { }

  public override void Build()
  {
    base.Build();

    // Subscribing only when _story is null keeps repeated builds from attaching the callbacks
    // twice.
    if (_story == null)
    {
      _story = _dataObject as GDStory;
      _story.CBEnterNode += OnEnterStoryNode;
      _story.CBEnterTextLine += OnEnterTextLine;
    }

    HideHeader();
    SetItemSpacing(16);
    SetItemPadding(new RectOffset(2, 2, 8, 8));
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
    UpdateChoices();
  }

  private void OnEnterStoryNode(GDStory story, CStoryNode node)
  {
    UpdateChoices();
  }

  private void UpdateChoices()
  {
    // Every update starts from an empty list, so no button from the previous node or line
    // survives.
    ClearItems();

    // First check if there are more text lines to show.  If so, ignore Actions and Choices,
    // Simply display a continue button with no text.  This node will ignore choices and 
    // action choices until it has no more text lines
    if (_story.Current.HasMoreTextLines)
    {
      UISectionItemStoryChoiceBtn choiceBtn = SpawnChoiceBtn();
      choiceBtn.SetDescriptor("...");
      choiceBtn.HidePortrait();
      choiceBtn.CBClicked += OnContinueClicked;
      choiceBtn.SetEnabled(true);
    }
    else
    {
      // Did we set an action type, but no action targets?  This is an error.
      if (_story.Current.Action != null && _story.ActionTargets == null)
      {
        Debug.LogError(this + " :: Error Showing Action Options. There are no action targets!");
      }

      // Action Targets
      if (_story.ActionTargets != null && _story.Current.Action != null)
      {
        // Targets that fail ValidActionTarget get no button at all.
        foreach (GameData data in _story.ActionTargets)
        {
          if (_story.Current.Action.ValidActionTarget(data))
          {
            UISectionItemStoryChoiceBtn button = SpawnChoiceBtn();
            button.HidePortrait();

            string displayName = data.DisplayName;
            if (data is GDColonist)
            {
              GDColonist colonist = data as GDColonist;
              displayName = colonist.ColonistName;
              button.ShowPortrait();
              button.SetPortraitImage(colonist.PortraitTexture);
            }

            button.SetEnabled(true);
            StoryAction.ActionSuccessChances chances = _story.Current.Action.GetChanceValues(data);
            // TotalChancePercent is a fraction. For example, 0.255 passes this test and is shown
            // as "25.5%". Values above zero but below 0.01 use the translated low-chance label
            // instead. Zero or less shows the rounded percent and disables the button, so that
            // target cannot be picked.
            if (chances.TotalChancePercent >= 0.01f)
            {
              button.SetDescriptor(string.Format("{0} {1}  {2:0.0}%", displayName, _story.Current.Action.ActionText, chances.TotalChancePercent * 100f));
            }
            else if (chances.TotalChancePercent > 0)
            {
              button.SetDescriptor(ExtString.Translate("uisecstory.action.lowchance.label", displayName, _story.Current.Action.ActionText));
            }
            else
            {
              button.SetDescriptor(string.Format("{0} {1:0}%", displayName, chances.TotalChancePercent * 100f));
              button.SetEnabled(false);
            }

            // The instance id is stored as text; OnActionSelected parses it back as a uint and
            // searches ActionTargets for it.
            button.CustomData = data.InstanceID.ToString();

            UpdateActionChoiceTooltip(data, button, chances);
            button.CBClicked += OnActionSelected;
          }
        }

        // Action Back
        if (_story.Current.PreviousNode != null && _story.Current.Choices.Count == 0)
        {
          UISectionItemStoryChoiceBtn noBtn = SpawnChoiceBtn();
          noBtn.HidePortrait();
          noBtn.SetEnabled(true);
          noBtn.SetDescriptor(ExtString.Translate("uisecstory.action.noone.label"));
          noBtn.CBClicked += (UISectionItemStoryChoiceBtn btn) => {
            _story.GoBack();
          };
        }
      }

      // Action Choices
      foreach (StoryActionChoice actionChoice in _story.Current.ActionChoices)
      {
        UISectionItemStoryChoiceBtn button = SpawnChoiceBtn();
        button.HidePortrait();
        button.SetDescriptor(actionChoice.Text);
        // The action choice's Id is passed unparsed to PerformActionChoice when the button is
        // clicked.
        button.CustomData = actionChoice.Id.ToString();
        button.TooltipData.Type = ToolTipType.WordWrap;
        button.TooltipData.Text = actionChoice.Tooltip(_story);
        button.CBClicked += OnActionChoiceSelected;
        button.SetEnabled(true);
      }

      foreach (StoryChoice choice in _story.Current.Choices)
      {
        UISectionItemStoryChoiceBtn button = SpawnChoiceBtn();
        button.HidePortrait();
        button.SetDescriptor(choice.Text);
        // The choice's index is stored as text and parsed back to an int in OnChoiceSelected.
        button.CustomData = choice.Index.ToString();
        button.CBClicked += OnChoiceSelected;
        button.SetEnabled(true);
      }
    }
  }

  private void UpdateActionChoiceTooltip(
    GameData targetData,
    UISectionItemStoryChoiceBtn btn,
    StoryAction.ActionSuccessChances successChances
  )
  {
    btn.TooltipData.Type = ToolTipType.WordWrap;
    GDColonist colonist = targetData as GDColonist;
    // For a dead colonist the tooltip holds only the dead message, with no chance breakdown.
    if (colonist != null && colonist.IsDead)
    {
      btn.TooltipData.Text = ExtString.Translate("uisecstory.action.tt.dead");
      return;
    }

    string text = string.Empty;

    if (successChances.TotalChancePercent >= 0.01f)
    {
      text = ExtString.Translate("uisecstory.action.tt.success", successChances.TotalChancePercent * 100f);
    }
    else
    {
      text = string.Format(ExtString.Translate("uisecstory.action.tt.successlow"));
    }

    // After the headline comes a struck-through separator and then the base chance, formatted as a
    // whole percent.
    text += "\n<s>-------------</s>";
    text += "\n  Base Success: " + string.Format("{0:P0}", successChances.BaseSuccessChance);

    foreach (KeyValuePair<GDJobRole, float> jobRolePercent in successChances.JobRolePercents)
    {
      // Job roles and attributes that add nothing are still listed, but dimmed with alpha tags;
      // the closing tag restores full opacity for the next line.
      if (jobRolePercent.Value == 0)
      {
        text += "\n  <alpha=#66> " + ExtString.Translate("uisecstory.action.tt.valuepctnone", jobRolePercent.Key.DisplayName) + "<alpha=#FF>";
      }
      else
      {
        text += "\n  " + ExtString.Translate("uisecstory.action.tt.valuepct", jobRolePercent.Value * 100f, jobRolePercent.Key.DisplayName);
      }
    }

    foreach (KeyValuePair<GDAttribute, float> attributePercent in successChances.AttributePercents)
    {
      if (attributePercent.Value == 0)
      {
        text += "\n  <alpha=#66> " + ExtString.Translate("uisecstory.action.tt.valuepctnone", attributePercent.Key.DisplayName) + "<alpha=#FF>";
      }
      else
      {
        text += "\n  " + ExtString.Translate("uisecstory.action.tt.valuepct", attributePercent.Value * 100f, attributePercent.Key.DisplayName);
      }
    }

    btn.TooltipData.Text = text;
  }

  private void OnContinueClicked(UISectionItemStoryChoiceBtn btn)
  {
    _story.ContineToNextLine();
  }

  private void OnActionSelected(UISectionItemStoryChoiceBtn btn)
  {
    // The text always comes from UpdateChoices as an instance id, so it parses as a uint. The
    // lookup is a linear search that stops at the first match.
    uint targetId = uint.Parse(btn.CustomData);

    GameData targetData = null;
    foreach (GameData data in _story.ActionTargets)
    {
      if (data.InstanceID == targetId)
      {
        targetData = data;
        break;
      }
    }

    if (targetData == null)
    {
      Debug.LogError(this + " :: Error Handling Selected Action. Missing Target!");
      return;
    }

    // The result of PerformAction selects the success or the failure sound.
    if (_story.PerformAction(targetData))
    {
      GM.AudioMgr.PlayUIOneShot("Audio/UI/sfx_story_action_success");
    }
    else
    {
      GM.AudioMgr.PlayUIOneShot("Audio/UI/sfx_story_action_fail");
    }
  }

  private void OnChoiceSelected(UISectionItemStoryChoiceBtn btn)
  {
    int choiceIndex = int.Parse(btn.CustomData);
    if (!_story.MakeChoice(choiceIndex))
    {
      return;
    }
  }

  private void OnActionChoiceSelected(UISectionItemStoryChoiceBtn btn)
  {
    _story.PerformActionChoice(btn.CustomData);
  }

  private UISectionItemStoryChoiceBtn SpawnChoiceBtn()
  {
    // Choice buttons are spawned from a prefab path rather than from a UISectionItemType.
    return _parentWin.AddItem("UI/SectionItems/UISectionItemStoryChoiceBtn", this) as UISectionItemStoryChoiceBtn;
  }
}
