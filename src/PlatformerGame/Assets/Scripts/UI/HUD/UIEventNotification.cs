/*
 * Carries one HUD notice: its event data, icon, click callback and extra arguments; Destroy
 * destroys the event data and drops the callback, leaving the icon and arguments set.
 */
using System;
using UnityEngine;

public class UIEventNotification {

	public UIEventNotification(GDNotifyEvent eventData, Sprite spriteIcon, Action<GDNotifyEvent, UIHUDNoticeButton> clickCallback, params object[] args) {
		EventData = eventData;
		CBClicked = clickCallback;
		SpriteIcon = spriteIcon;
		Args = args;
	}

	public Sprite SpriteIcon { get; private set; }
	public GDNotifyEvent EventData { get; private set; }

	public Action<GDNotifyEvent, UIHUDNoticeButton> CBClicked { get; private set; }

	public object[] Args { get; private set; }

	public void Destroy() {
		EventData.Destroy();
		EventData = null;
		CBClicked = null;
	}

}
