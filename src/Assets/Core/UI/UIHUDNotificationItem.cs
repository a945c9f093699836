/*
 * Shows one event notification as translated text. Its button is made non-interactable when the
 * notification has no click callback. Destroy tears down both the notification and this object.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIHUDNotificationItem : UIElementBase
{
    public Text InfoText;
    public UIEventNotification Notification;

    public UIHUDNotificationItem()
    {

    }

    public void Init(UIEventNotification n) {
        this.Notification = n;
        if (n.CBClicked == null) {
            this.GetComponent<Button>().interactable = false;
        }
        this.InfoText.text = n.EventData.DescriptionId.Translate(n.Args);
    }

    public void OnButtonClick() {
        if (this.Notification.CBClicked != null) {
        }
    }

    public void Destroy() {
        this.Notification.Destroy();
        this.Notification = null;
        GameObject.Destroy(this.gameObject);
    }
}
