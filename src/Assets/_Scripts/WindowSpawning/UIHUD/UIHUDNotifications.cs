/*
 * Stacks event notifications in the HUD. Each push instantiates the prefab under the content area,
 * initialises it with the event, plays an alert sound and keeps the item in a list that is created
 * on first use. Show clears any existing children.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIHUDNotifications : UIWindowPanel
{
    #region Unity/MonoBehavior Methods
    
    private void Start()
    {
        Show();
    }

    #endregion

    public GameObject NotificationPrefab;
    public GameObject ContentArea;
    
    private List<UIHUDNotificationItem> _notices;
    
    public override void Show()
    {
        base.Show();

        GenUtil.DestroyChildren(ContentArea.transform);
    }

    public void PushNotification(UIEventNotification n)
    {
        if (_notices == null)
        {
            _notices = new List<UIHUDNotificationItem>();
        }
        
        var go = Instantiate(NotificationPrefab, ContentArea.transform);
        var item = go.GetComponent<UIHUDNotificationItem>();
        item.Init(n);
        
        Singleton<GameManager>.Instance.AudioMgr.PlayUIOneShot("Audio/UI/sfx_PopAlert", 1f, 1f);
        
        _notices.Add(item);
    }
}
