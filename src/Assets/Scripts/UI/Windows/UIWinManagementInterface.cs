/*
 * Slides the facility-management window open and closed and switches between its sections, each
 * pairing an id, a toggle and a panel. Show hides every section, registers as an escape window and
 * starts ShowHideRoutine. That routine eases MaskRect's top offset toward 0, then sets
 * IsOpenComplete and fires CBOpenComplete. Hide runs the same routine toward -Screen.height, then
 * hides the canvas group, switches the camera to facility mode and fires CBCloseComplete.
 * ShowToSection and the section toggles decide which section panel is shown.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Serializable so entries can be set up in the inspector; Id is what ShowToSection, IsSectionOpen
/// and GetSectionWindowPanel match against.
/// </summary>
[System.Serializable]
public class SectionToggleToContent
{
	public string Id;
	public Toggle Toggle;
	public UIWindowPanel WinPanel;
}

public class UIWinManagementInterface : UIWindowPanel
{
	public ToggleGroup SectionTogglesGroup;
	public SectionToggleToContent[] SectionToggleContents;
	public RectTransform MaskRect;

	private YieldRoutine _showHideRoutine;
	private bool _isOpenComplete;

	public System.Action<UIWinManagementInterface> CBOpenComplete;
	public System.Action<UIWinManagementInterface> CBCloseComplete;
	//=============================================

	private void Awake()
	{
	}

	void Start () 
	{
	}

	public override void Init()
	{
		base.Init();
		// Leaves the window hidden, the open flag cleared and every section panel hidden.
		Hide();
		_updateOnHidden = true;
		_isOpenComplete = false;

		HideSections();
	}

	public override void Destroy()
	{
		if(_showHideRoutine != null)
		{
			_showHideRoutine.Cancel();
			_showHideRoutine = null;
		}

		CBOpenComplete = null;
		CBCloseComplete = null;

		base.Destroy();
	}
	//=============================================

	private void HideSections()
	{
		foreach (var toggleToContent in SectionToggleContents)
		{
			toggleToContent.WinPanel.Hide();
		}
	}

	//-------------
	public void OnSectionToggleChanged(bool value)
	{
		// The group's first active toggle decides. Entries are matched by toggle GameObject name,
		// so entries whose toggles share a name are shown together. With no toggle on, every panel
		// is hidden.
		Toggle curActiveToggle = SectionTogglesGroup.ActiveToggles().FirstOrDefault();

		foreach (var toggleToContent in SectionToggleContents)
		{
			if (toggleToContent == null || toggleToContent.Toggle == null )
			{
				continue;
			}
			if( curActiveToggle != null && toggleToContent.Toggle.gameObject.name == curActiveToggle.gameObject.name )
			{
				toggleToContent.WinPanel.Show();
				toggleToContent.WinPanel.gameObject.SetActive(true);
			}
			else
			{
				toggleToContent.WinPanel.Hide();
			}
		}
	}

	public bool IsOpenComplete
	{
		get { return _isOpenComplete; }
	}
	//=============================================
	public void ShowToSection( string sectionID )
	{
		Show();

		// An empty id falls back to the first entry, so SectionToggleContents must not be empty.
		// An id that matches nothing leaves every section hidden.
		if (string.IsNullOrEmpty(sectionID))
		{
			SectionToggleContents[0].Toggle.isOn = true;
			SectionToggleContents[0].WinPanel.Show();
		}
		else
		{
			foreach (SectionToggleToContent toggleToContent in SectionToggleContents)
			{
				if (toggleToContent.Id == sectionID)
				{
					toggleToContent.WinPanel.Show();
					toggleToContent.WinPanel.gameObject.SetActive(true);
					toggleToContent.Toggle.isOn = true;
				}
				else
				{
					toggleToContent.WinPanel.Hide();
				}
			}
		}
	}

	public bool IsSectionOpen(string sectionID)
	{
		foreach (SectionToggleToContent sectionToContent in SectionToggleContents)
		{
			// Only the first entry with a matching id is checked; an unknown id gives false.
			if (sectionToContent.Id == sectionID)
			{
				if (sectionToContent.WinPanel.Visible)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		return false;
	}

	public UIWindowPanel GetSectionWindowPanel(string sectionID)
	{
		foreach (SectionToggleToContent sectionToContent in SectionToggleContents)
		{
			if (sectionToContent.Id == sectionID)
			{
				return sectionToContent.WinPanel;
			}
		}

		return null;
	}

	public void ShowGuideSection(string guideTopicID)
	{
		UIWindowPanel sectionPanel = GetSectionWindowPanel("guide");
		if( sectionPanel != null )
		{
			// ShowToSection runs first, so the guide panel's Show has already done its one-time
			// list setup before the topic is selected.
			ShowToSection("guide");
			UIFacManagerSectionGuide guideSection = sectionPanel.GetComponent<UIFacManagerSectionGuide>();
			guideSection.SetSelectedTopic(guideTopicID);
		}
	}
	//=============================================
	public override void Show()
	{
		base.Show();
		HideSections();

		// Cancelling the running slide lets the new one start from the current mask offset, so a
		// Show during a closing slide reverses from where it is.
		if (_showHideRoutine != null)
		{
			_showHideRoutine.Cancel();
			_showHideRoutine = null;
		}

		MF.Core.GM.UIMgr.RegisterEscapeWindow(this);
        MF.Core.GM.UIMgr.DestroyActiveEntityWindow();
        MF.Core.GM.AudioMgr.PlayUIOneShot("Audio/UI/sfx_SlideOpen", .5f);
        _showHideRoutine = new YieldRoutine(ShowHideRoutine(), true);
	}

	//-------------
	public override void Hide()
	{
		base.Hide();

		if (_showHideRoutine != null)
		{
			_showHideRoutine.Cancel();
			_showHideRoutine = null;
		}
		// While the world is loading, the mask jumps straight to -Screen.height with no slide and
		// no CBCloseComplete.
		if( Singleton<GameManager>.Instance.Mode == GameMode.LoadingWorld)
		{
			MaskRect.offsetMax = new Vector2(MaskRect.offsetMax.x, -Screen.height );
		}
		else
		{
			// Otherwise the panel stays opaque but stops blocking raycasts while it slides away;
			// ShowHideRoutine sets alpha to 0 once the slide ends.
			canvasGroup.alpha = 1;
			canvasGroup.blocksRaycasts = false;
			MF.Core.GM.UIMgr.DestroyActiveEntityWindow();
			_showHideRoutine = new YieldRoutine(ShowHideRoutine(), true);
			HideSections();
		}
	}

	//-------------	
	private System.Collections.IEnumerator ShowHideRoutine()
	{
		float targetHeight = Visible ? 0 : -Screen.height;

		if (MaskRect == null || MaskRect.gameObject == null)
		{
			yield break;
		}

		float currentHeight = MaskRect.offsetMax.y;
		if(!Visible)
		{
			_isOpenComplete = false;
		}

		while (currentHeight != targetHeight)
		{
			// Moves a fraction of 10 × DeltaTimeRaw of the remaining gap each frame. From -1080
			// toward 0 with a 0.016 step, the first frame reaches about -907. Mathf.Lerp clamps
			// the fraction, so a step of 0.1 or more lands in one frame.
			currentHeight = Mathf.Lerp(currentHeight, targetHeight, 10 * Singleton<GameManager>.Instance.TimeMgr.DeltaTimeRaw);

			// Snapping ends the loop, since easing alone would only approach the target.
			if (Mathf.Abs(targetHeight - currentHeight) < 0.001f)
			{
				currentHeight = targetHeight;
			}

			MaskRect.offsetMax = new Vector2(MaskRect.offsetMax.x, currentHeight);
			yield return null;
		}

		if (!Visible)
		{
			canvasGroup.alpha = 0;
			canvasGroup.blocksRaycasts = false;
			MF.Core.GM.CameraMgr.SetCameraMode(CameraManager.CameraMode.Facility);

			if( CBCloseComplete != null )
			{
				CBCloseComplete(this);
			}
		}
		else
		{
			_isOpenComplete = true;

            if (CBOpenComplete != null)
			{
				CBOpenComplete(this);
			}
		}

		// Cleared at the end, so Show and Hide see no running slide left to cancel.
		_showHideRoutine = null;
	}

	//-------------
	public void OnCloseBtnClicked()
	{
		if(Visible)
		{
			Hide();
		}
	}

	//=============================================
}
