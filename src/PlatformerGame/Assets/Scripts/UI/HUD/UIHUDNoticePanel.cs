/*
 * Stacks HUD notification buttons: PushNotification clones the template, plays an alert sound and
 * appends the button, while RemoveNotice or a dismissal takes buttons out again. After each change
 * UpdateNoticeDisplay shows the first eight and replaces the rest with a "+N" overflow label. An
 * animator bool "open" follows the UI manager's entity window spawned and destroyed events.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIHUDNoticePanel : MonoBehaviour {

	public GameObject NoticeBtnTemplate;
	public GameObject NoticeOverflow;
	public Text NoticeOverflowText;

	private List<UIHUDNoticeButton> _noticeButtons;
	private Animator _animator;

	/// <summary>
	/// Buttons beyond this count stay inactive and are counted in the overflow label.
	/// </summary>
	private int _maxVisibleNotices = 8;

	public void Start() {
		_noticeButtons = new List<UIHUDNoticeButton>();

		NoticeBtnTemplate.SetActive(false);
		UpdateNoticeDisplay();

		_animator = GetComponent<Animator>();

		GameManager.Instance.UIMgr.CBActiveEntityWinSpawned += OnEntityWindowSpawned;
		GameManager.Instance.UIMgr.CBActiveEntityWinDestroyed += OnEntityWindowDestroyed;

	}

	private void OnDestroy() {
		// Skips unsubscribing when the game manager is already gone.
		if(GameManager.Instance == null) {
			return;
		}
		GameManager.Instance.UIMgr.CBActiveEntityWinSpawned -= OnEntityWindowSpawned;
		GameManager.Instance.UIMgr.CBActiveEntityWinDestroyed -= OnEntityWindowDestroyed;
	}

	public void PushNotification(UIEventNotification n) {
		GameObject nbtn = Instantiate(NoticeBtnTemplate, transform);
		UIHUDNoticeButton nbtnUI = nbtn.GetComponent<UIHUDNoticeButton>();
		nbtnUI.Init(n);
		nbtnUI.CBNoticeDismissed += OnNoticeBtnDismissed;

		GameManager.Instance.AudioMgr.PlayUIOneShot("Audio/UI/sfx_PopAlert",0.8f);

		_noticeButtons.Add(nbtnUI);

		UpdateNoticeDisplay();
	}

	private void UpdateNoticeDisplay() {
		int visibleCount = 0;
		foreach (var b in _noticeButtons) {
			if (visibleCount < _maxVisibleNotices) {
				b.gameObject.SetActive(true);
			} else {
				b.gameObject.SetActive(false);
			}
			// After the loop this holds the total button count, not just the visible ones.
			visibleCount++;
		}

		// With 11 buttons, 8 are shown and the label reads +3; with 8 or fewer the label is
		// hidden.
		if (visibleCount > _maxVisibleNotices) {
			NoticeOverflow.SetActive(true);
			NoticeOverflowText.text = $"+{visibleCount - _maxVisibleNotices}";
		} else {
			NoticeOverflow.SetActive(false);
		}
	}

	public bool IsNotifyEventVisible(string notifyEventId) {
		return _noticeButtons.Where(b => b.Notification != null && b.Notification.EventData != null && 
			b.Notification.EventData.Name == notifyEventId).Any();
	}

	/// <summary>
	/// Removes every button whose notification's event name matches, not just the first.
	/// </summary>
	public void RemoveNotice(string notifyEventId) {
		List<UIHUDNoticeButton> notifyBtns = _noticeButtons.Where(b => b.Notification != null && b.Notification.EventData != null && 
			b.Notification.EventData.Name == notifyEventId).ToList();
		if (notifyBtns.Any()) {
			foreach (var b in notifyBtns) {
				b.Destroy();
				_noticeButtons.Remove(b);
			}
			UpdateNoticeDisplay();
		}
	}

	private void OnNoticeBtnDismissed(UIHUDNoticeButton noticeBtn, UIEventNotification notice) {
		_noticeButtons.Remove(noticeBtn);
		UpdateNoticeDisplay();
	}

	private void OnEntityWindowSpawned(string uiName, GameObject winGO) {
		_animator.SetBool("open", true);
	}

	private void OnEntityWindowDestroyed(string uiName, GameObject winGO) {
		_animator.SetBool("open", false);
	}
}
