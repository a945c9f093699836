/*
 * Fills a hover tooltip panel for a game entity. SetEntity swaps the target and re-shows the panel
 * only when the entity differs, and every Show rebuilds the icon, header and text from that
 * entity. Living colonists get their name, age and current action, while dead colonists and all
 * other entities get display name and description.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIHUDEntityHoverInfo : UIWindowPanel
{
    public Image HeaderIcon;
    public Text InfoText;

    private GameEntity _entity;

    public void SetEntity(GameEntity e)
    {
        if (e != _entity)
        {
            _entity = e;
            Show();
        }
    }
    
    public override void Show()
    {
        base.Show();
        UpdateInfo();
    }

    public override void Hide()
    {
        base.Hide();
    }

    private void UpdateInfo()
    {
        // Hides rather than filling the panel when no entity is set or the pointer is over a UI
        // object.
        if(_entity == null || EventSystem.current.IsPointerOverGameObject())
        {
            Hide();
            return;
        }
        
        if(!_entity.HasValidSpriteIcon)
        {
            HeaderIcon.gameObject.SetActive(false);    
        }
        else
        {
            HeaderIcon.gameObject.SetActive(true);
            HeaderIcon.sprite = _entity.SpriteIcon;   
        }
        
        if (_entity is EColonist)
        {
            var colonistEnt = ((EColonist) _entity);
            if (!colonistEnt.ColonistData.IsDead)
            {
                SetHeaderText(colonistEnt.ColonistData.ColonistName);
                // An age of zero or less shows the translated error string instead of a number,
                // and the trailing newline puts the action text on the next line.
                InfoText.text = "uihudtt.colonist.age".Translate(colonistEnt.ColonistData.Age > 0 ? colonistEnt.ColonistData.Age.ToString() : "uigen.error".Translate()) + "\n";
                var agent = colonistEnt.FindComponent<CGOAPAgent>();
                InfoText.text += agent.CurrentAction == null ? "uigen.idle".Translate() : "uihudtt.colonist.action".Translate(agent.CurrentAction.Action.ActionDescription());   
            }
            else
            {
                SetHeaderText(_entity.DisplayName);
                InfoText.text = _entity.Description;
            }
        }
        else
        {
            SetHeaderText(_entity.DisplayName);
            InfoText.text = _entity.Description;
        }
    }
}
