/*
 * Window panel bound to a game entity: SetEntity stores it, lets subclasses react through
 * OnEntitySet, and only then moves the panel to its anchor origin and shows it.
 */
using UnityEngine;

public class UIEntityPanel : UIWindowPanel
{
    protected GameEntity _entity;

    public UIEntityPanel() {

    }

    public void SetEntity(GameEntity e) {
        _entity = e;

        OnEntitySet();

        GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        Show();
    }

    protected virtual void OnEntitySet() {
    }

    protected override void OnUpdate(float deltatime) {
    }
}
