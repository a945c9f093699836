/*
 * Connects the game to Steam through Steamworks.NET, covering sign-in details, the overlay, and
 * Workshop upload and lookup for GameMod entries. Init must run first: it sets _steamEnabled only
 * when the library checks and SteamAPI.Init pass, and it binds the call results that the
 * asynchronous flows depend on. UpdateRaw pumps SteamAPI.RunCallbacks every frame, and that is
 * what delivers OnCreateItemResult, OnSubmitItemResult and OnUGCQueryComplete. An upload goes from
 * UploadMod to an optional item creation, then to UpdateMod, then to the submit result, with the
 * mod and the progress window kept in fields across those steps.
 */
using Steamworks;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using MF.Core;

public class SteamSDKManager : IManager, IManagerUpdate, IManagerDestroy, IManagerModsLoaded  {

	/// <summary>
	/// Install details for one subscribed Workshop item, filled by GetUserMods; FolderSize is not
	/// set there.
	/// </summary>
	public struct SteamItemInfo {
		public ulong SteamId;
		public string FolderPath;
		public ulong SizeOnDisk;
		public uint FolderSize;
		public uint Timestamp;
	}

	bool _steamEnabled;

	static uint _steamAppId = 704510;

	AppId_t _appId;
	string _loggedInName;
	CSteamID _loggedInId;

	/// <summary>
	/// Tags sent with every upload: "Mod" from Init, plus the game version string appended in
	/// OnModsLoaded. The list is created only when Steam initialises.
	/// </summary>
	List<string> _modTags;

	/// <summary>
	/// Holds the mod between UploadMod and the asynchronous create and submit callbacks; a new
	/// upload replaces it.
	/// </summary>
	GameMod _modForUpload;
	/// <summary>
	/// Holds the mod whose details query is pending; a later GetModSteamData call replaces it.
	/// </summary>
	GameMod _queryResultSingleModTarget;

	/// <summary>
	/// True from submit until OnSubmitItemResult; while it is set, UpdateRaw polls upload progress
	/// on _itemUpdateHandle.
	/// </summary>
	bool _uploadingMod;
	UGCUpdateHandle_t _itemUpdateHandle;

	UIWinUploadSteamItemProgress _uploadProgressWin;

	protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;

	private CallResult<CreateItemResult_t> m_CreateItemResult;
	private CallResult<SubmitItemUpdateResult_t> m_SubmitItemResult;
	private CallResult<SteamUGCQueryCompleted_t> m_UGCQueryComplete;

	/// <summary>
	/// Handle of the latest details query; OnUGCQueryComplete compares each incoming handle against
	/// it.
	/// </summary>
	UGCQueryHandle_t _getSingleModQuery;

	PublishedFileId_t[] _subscribedModIds;
	
	public Action<bool> CBSteamOverlayChange;
	private SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;
	/// <summary>
	/// Receives warning text from the Steam client, registered in Init through
	/// SetWarningMessageHook, and forwards it to the Unity log.
	/// </summary>
	static void SteamAPIDebugTextHook(int nSeverity, System.Text.StringBuilder pchDebugText) {
		Debug.LogWarning(pchDebugText);
	}

	public SteamSDKManager() {
	}

	public void Init() {
		// Stays false on every early return below, so each method guarded by _steamEnabled does
		// nothing.
		_steamEnabled = false;

		// Note we have to manually check that the wrapper library is the correct version. 
		if (!Packsize.Test()) {
			UnityEngine.Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.");
			return;
		}

		if (!DllCheck.Test()) {
			UnityEngine.Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.");
			return;
		}

		_appId = new AppId_t(_steamAppId);

		_steamEnabled = SteamAPI.Init();
		if (!_steamEnabled) {
			Debug.LogWarning("Steam SDK not initialized. Error initializing Steam SDK or not running on Steam platform.");
			return;
		}
		_loggedInName = SteamFriends.GetPersonaName();
		_loggedInId = SteamUser.GetSteamID();
		Debug.Log("Steam SDK Running. Username: " + SteamFriends.GetPersonaName());

		_modTags = new List<string>();
		_modTags.Add("Mod");
		
		// Call results are bound once here; each later asynchronous call hands its SteamAPICall_t
		// to the matching one via Set.
		m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);

		// Steam Workshop Callbacks:
		m_CreateItemResult = CallResult<CreateItemResult_t>.Create(OnCreateItemResult);
		m_SubmitItemResult = CallResult<SubmitItemUpdateResult_t>.Create(OnSubmitItemResult);
		m_UGCQueryComplete = CallResult<SteamUGCQueryCompleted_t>.Create(OnUGCQueryComplete);

		// Fetch Warnings
		if (m_SteamAPIWarningMessageHook == null) {
			m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
			SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
		}
	}

	public bool SteamEnabled {
		get {
			return _steamEnabled;
		}
	}

	public string LoggedInName {
		get {
			return _loggedInName;
		}
	}

	public ulong LoggedInUserId {
		get {
			return _loggedInId.m_SteamID;
		}
	}

	private void OnGameOverlayActivated(GameOverlayActivated_t param) {
		if (CBSteamOverlayChange != null) {
			// m_bActive is 1 while the overlay opens, so listeners get true on open and false on
			// close.
			CBSteamOverlayChange(param.m_bActive == 1);
		}	
	}

	public void OnGameModeChange(GameMode mode) {
	}

	public void OnModsLoaded() {
		if (!_steamEnabled) {
			return;
		}

		// Runs after Init; the guard matters because _modTags stays null when Steam did not
		// initialise.
		_modTags.Add(GM.GameMgr.GameVersionStr);
	}

	public void Reset() {
	}

	public void Update(float deltaTime) {
	}

	public void UpdateRaw(float deltaTime) {
		if (!_steamEnabled) {
			return;
		}

		// Dispatches pending Steam callbacks and call results; without this, none of the Workshop
		// handlers below would ever run.
		SteamAPI.RunCallbacks();

		if (_uploadingMod) {
			ulong bytesProcessed;
			ulong bytesTotal;
			EItemUpdateStatus status = SteamUGC.GetItemUpdateProgress(_itemUpdateHandle, out bytesProcessed, out bytesTotal);

			float progress = 0.0f;
			// Progress stays 0 until both counts are positive, which also avoids dividing by zero;
			// for example, 512 of 2048 bytes gives 0.25.
			if (bytesTotal > 0 && bytesProcessed > 0) {
				progress = (float)((double)bytesProcessed / (double)bytesTotal);
			}

			_uploadProgressWin.SetProgress(progress);
		}
	}

	public void Destroy() {
		if (_steamEnabled) {
			Debug.Log("Shutting Down Steam API");
			SteamAPI.Shutdown();
		}
		CBSteamOverlayChange = null;
	}

	/// <summary>
	/// Returns null when nothing is subscribed, otherwise one slot per subscribed item. A slot
	/// whose install lookup returns false stays default, with SteamId 0 and a null FolderPath.
	/// </summary>
	public SteamItemInfo[] GetUserMods() {
		uint numSubscribed = SteamUGC.GetNumSubscribedItems();
		if (numSubscribed == 0) {
			return null;
		}

		SteamItemInfo[] modInfos = new SteamItemInfo[numSubscribed];

		_subscribedModIds = new PublishedFileId_t[numSubscribed];
		SteamUGC.GetSubscribedItems(_subscribedModIds, numSubscribed);

		for (int i = 0; i < _subscribedModIds.Length; ++i) {
			PublishedFileId_t modSteamId = _subscribedModIds[i];
			SteamItemInfo modInfo = new SteamItemInfo();
			// 1024 is the folder path buffer size passed to Steam.
			bool success = SteamUGC.GetItemInstallInfo(modSteamId, out modInfo.SizeOnDisk, out modInfo.FolderPath, 1024, out modInfo.Timestamp);
			if (success) {
				modInfo.SteamId = modSteamId.m_PublishedFileId;
				modInfos[i] = modInfo;
			}
		}
		return modInfos;
	}

	public void GetModSteamData(GameMod mod) {
		if (mod == null || !_steamEnabled) {
			return;
		}

		// The result arrives later in OnUGCQueryComplete, which writes owner, author name, title
		// and description onto this mod.
		_queryResultSingleModTarget = mod;

		PublishedFileId_t[] modSteamIds = new PublishedFileId_t[1];
		modSteamIds[0] = new PublishedFileId_t(mod.SteamId);

		_getSingleModQuery = SteamUGC.CreateQueryUGCDetailsRequest(modSteamIds, 1);

		SteamAPICall_t handle = SteamUGC.SendQueryUGCRequest(_getSingleModQuery);
		m_UGCQueryComplete.Set(handle);
	}

	public void UploadMod(GameMod mod) {
		if (mod == null) {
			return;
		}

		_modForUpload = mod;

		// A SteamId of 0 means the mod has no Workshop item yet, so one is created first and
		// OnCreateItemResult continues into UpdateMod.
		if (mod.SteamId == 0) {
			SteamAPICall_t handle = SteamUGC.CreateItem(_appId, EWorkshopFileType.k_EWorkshopFileTypeCommunity);
			m_CreateItemResult.Set(handle);
		} else {
			UpdateMod(mod);
		}
	}

	/// <summary>
	/// StartItemUpdate yields the handle that every setter needs, and SubmitItemUpdate must come
	/// last to commit them. Each setter runs even after an earlier failure, so every failure is
	/// logged.
	/// </summary>
	private void UpdateMod(GameMod mod) {
		// Bind to a specific mod id
		_itemUpdateHandle = SteamUGC.StartItemUpdate(_appId, new PublishedFileId_t(mod.SteamId));

		bool anyError = false;

		if (!SteamUGC.SetItemTitle(_itemUpdateHandle, _modForUpload.DisplayName)) {
			Debug.Log(this + " :: Upload Error. Unable to SetItemTitle. UGCUpdateHandle is invalid!");
			anyError = true;
		}

		if (!SteamUGC.SetItemDescription(_itemUpdateHandle, _modForUpload.Summary)) {
			Debug.Log(this + " :: Upload Error. Unable to SetItemDescription. UGCUpdateHandle is invalid!");
			anyError = true;
		}

		if (!SteamUGC.SetItemTags(_itemUpdateHandle, _modTags)) {
			Debug.Log(this + " :: Upload Error. Unable to SetItemTags. UGCUpdateHandle is invalid!");
			anyError = true;
		}

		if (!SteamUGC.SetItemContent(_itemUpdateHandle, _modForUpload.ModFolderPath)) {
			Debug.Log(this + " :: Upload Error. Unable to SetItemContent. UGCUpdateHandle is invalid!");
			anyError = true;
		}

		if (!SteamUGC.SetItemPreview(_itemUpdateHandle, _modForUpload.PreviewImagePath)) {
			Debug.Log(this + " :: Upload Error. Unable to SetItemPreview. UGCUpdateHandle is invalid!");
			anyError = true;
		}

		// Returns before _uploadingMod is set, so UpdateRaw never polls progress for a failed
		// update.
		if (anyError) {
			GM.UIMgr.SpawnOKCancelWin(ExtString.Translate("modmgr.uploadtosteam.statusfailed.label"), UIWinOKCancel.EWinOkCancelMode.OK);
			return;
		}

		_uploadingMod = true;

		// The window is created before submitting so the result callback and UpdateRaw have it to
		// update.
		_uploadProgressWin = GM.UIMgr.SpawnWindow("ui_winuploadsteamitemprogress").GetComponent<UIWinUploadSteamItemProgress>();
		_uploadProgressWin.SetData(_modForUpload);
		_uploadProgressWin.SetProgress(0f);

		// Commit Updates
		SteamAPICall_t handle = SteamUGC.SubmitItemUpdate(_itemUpdateHandle, string.Empty);
		m_SubmitItemResult.Set(handle);
	}

	public void ViewModOnWorkshop(GameMod mod) {
		if (mod == null || !_steamEnabled) {
			return;
		}

		SteamFriends.ActivateGameOverlayToWebPage(string.Format("steam://url/CommunityFilePage/{0}", mod.SteamId));
	}

	public void OpenOverlayToCommunity() {
		if (!_steamEnabled) {
			return;
		}

		SteamFriends.ActivateGameOverlay("Community");
	}

	public void OpenOverlayToURL(string url) {
		if (!_steamEnabled) {
			return;
		}

		SteamFriends.ActivateGameOverlayToWebPage(url);
	}

    #region Callbacks

    private void OnCreateItemResult(CreateItemResult_t param, bool bIOFailure) {
        //Is the Upload Successful?
        if (param.m_eResult == EResult.k_EResultOK) {
            // The new id is stored and saved before UpdateMod, because UpdateMod reads mod.SteamId
            // to bind the update.
            _modForUpload.SteamId = param.m_nPublishedFileId.m_PublishedFileId;
            _modForUpload.SaveSteamId();
            UpdateMod(_modForUpload);
        } else {
            Debug.Log("Workshop Create Item Failed. Error: " + param.m_eResult.ToString());
        }
    }

    private void OnSubmitItemResult(SubmitItemUpdateResult_t param, bool bIOFailure) {
        //Is the Upload Successful?
        if (param.m_eResult == EResult.k_EResultOK) {
            _uploadProgressWin.SetText(ExtString.Translate("modmgr.uploadtosteam.statussuccess.label"));
			_uploadProgressWin.SetProgress(1f);
            _uploadProgressWin.SetActiveViewOnSteamWorkshopButton(true);
        } else {
            Debug.Log("SubmitItemUpdateResult Failed. Error: " + param.m_eResult.ToString());
            _uploadProgressWin.SetText(ExtString.Translate("modmgr.uploadtosteam.statusfailed.label"));
			_uploadProgressWin.SetProgress(1f);
			_uploadProgressWin.SetActiveViewOnSteamWorkshopButton(false);
        }
		// Both outcomes enable the OK button and clear _uploadingMod, which stops progress
		// polling.
		_uploadProgressWin.SetActiveOkButton(true);

		_uploadingMod = false;
    }

    private void OnUGCQueryComplete(SteamUGCQueryCompleted_t param, bool bIOFailure) {
        SteamUGCDetails_t details;

		// Single mod steam data query callback
		if (param.m_handle == _getSingleModQuery) {
			SteamUGC.GetQueryUGCResult(_getSingleModQuery, 0, out details);

			// An owner of 0 is treated as the item not being found, so the mod's local Steam id is
			// dropped.
			if (details.m_ulSteamIDOwner == 0) {
				_queryResultSingleModTarget.DeleteLocalSteamId();
			} else {
				string authorName = SteamFriends.GetFriendPersonaName(new CSteamID(details.m_ulSteamIDOwner));
				_queryResultSingleModTarget.SetDataFromUGCQuery(details.m_ulSteamIDOwner, authorName, details.m_rgchTitle, details.m_rgchDescription);
			}
        }
		
        // Released for every completed query, including ones that do not match _getSingleModQuery.
        SteamUGC.ReleaseQueryUGCRequest(param.m_handle);
    }

    #endregion



}
