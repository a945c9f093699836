// Stand-in for Steamworks.NET (namespace Steamworks), as seen on a machine where the Steam client is not running:
// the binding's own checks pass, SteamAPI.Init() fails, and every other call answers as Steam does when it is not
// running (invalid handles, zero counts, false, empty strings); no call result or callback is ever delivered.
using System.Collections.Generic;
using System.Text;

namespace Steamworks
{
    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

    /// <summary>
    /// Only the OK code is declared here; Steamworks.NET declares the full set of results, so any
    /// other value shows as a bare number in this stub.
    /// </summary>
    public enum EResult
    {
        k_EResultOK = 1,
    }

    public enum EWorkshopFileType
    {
        k_EWorkshopFileTypeCommunity = 0,
    }

    /// <summary>
    /// Steamworks.NET also names the later upload stages after Invalid; this stub declares only the
    /// value it ever returns.
    /// </summary>
    public enum EItemUpdateStatus
    {
        k_EItemUpdateStatusInvalid = 0,
    }

    public struct AppId_t
    {
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
    }

    /// <summary>
    /// Unlike Steamworks.NET, this struct and PublishedFileId_t define no == or != operators here,
    /// so only the field values can be compared.
    /// </summary>
    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong ulSteamID) { m_SteamID = ulSteamID; }
    }

    public struct PublishedFileId_t
    {
        public ulong m_PublishedFileId;
        public PublishedFileId_t(ulong value) { m_PublishedFileId = value; }
    }

    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;
        public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }

        // A call that was never made.
        internal static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);
    }

    public struct UGCQueryHandle_t
    {
        public ulong m_UGCQueryHandle;
        public UGCQueryHandle_t(ulong value) { m_UGCQueryHandle = value; }

        /// <summary>
        /// Steamworks.NET makes Invalid public (on SteamAPICall_t and UGCUpdateHandle_t too); here
        /// it is internal, so code outside the stub cannot name it.
        /// </summary>
        internal static readonly UGCQueryHandle_t Invalid = new UGCQueryHandle_t(ulong.MaxValue);

        public static bool operator ==(UGCQueryHandle_t x, UGCQueryHandle_t y) { return x.m_UGCQueryHandle == y.m_UGCQueryHandle; }
        public static bool operator !=(UGCQueryHandle_t x, UGCQueryHandle_t y) { return !(x == y); }
        public override bool Equals(object other) { return other is UGCQueryHandle_t h && h == this; }
        public override int GetHashCode() { return m_UGCQueryHandle.GetHashCode(); }
    }

    public struct UGCUpdateHandle_t
    {
        public ulong m_UGCUpdateHandle;
        public UGCUpdateHandle_t(ulong value) { m_UGCUpdateHandle = value; }

        internal static readonly UGCUpdateHandle_t Invalid = new UGCUpdateHandle_t(ulong.MaxValue);
    }

    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    public struct CreateItemResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
    }

    public struct SubmitItemUpdateResult_t
    {
        public EResult m_eResult;
    }

    public struct SteamUGCQueryCompleted_t
    {
        public UGCQueryHandle_t m_handle;
    }

    public struct SteamUGCDetails_t
    {
        public ulong m_ulSteamIDOwner;
        public string m_rgchTitle;
        public string m_rgchDescription;
    }

    // Checks of the binding itself (struct packing, native library version): the binding is right, only the client is absent.
    public static class Packsize
    {
        public static bool Test() { return true; }
    }

    public static class DllCheck
    {
        public static bool Test() { return true; }
    }

    public static class SteamAPI
    {
        // The Steam client is not running: initialisation fails.
        public static bool Init() { return false; }
        public static void RunCallbacks() { }
        public static void Shutdown() { }
    }

    public static class SteamClient
    {
        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) { }
    }

    /// <summary>
    /// Steamworks.NET throws InvalidOperationException when interface calls are made before a
    /// successful SteamAPI.Init; this stub returns zero, false, empty or invalid values instead.
    /// </summary>
    public static class SteamUser
    {
        public static CSteamID GetSteamID() { return new CSteamID(0); }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName() { return string.Empty; }
        public static string GetFriendPersonaName(CSteamID steamIDFriend) { return string.Empty; }
        public static void ActivateGameOverlay(string pchDialog) { }
        public static void ActivateGameOverlayToWebPage(string pchURL) { }
    }

    public static class SteamUGC
    {
        public static uint GetNumSubscribedItems() { return 0; }

        public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries) { return 0; }

        public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
        {
            punSizeOnDisk = 0;
            pchFolder = string.Empty;
            punTimeStamp = 0;
            return false;
        }

        public static UGCQueryHandle_t CreateQueryUGCDetailsRequest(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs) { return UGCQueryHandle_t.Invalid; }

        public static SteamAPICall_t SendQueryUGCRequest(UGCQueryHandle_t handle) { return SteamAPICall_t.Invalid; }

        public static bool GetQueryUGCResult(UGCQueryHandle_t handle, uint index, out SteamUGCDetails_t pDetails)
        {
            pDetails = new SteamUGCDetails_t { m_rgchTitle = string.Empty, m_rgchDescription = string.Empty };
            return false;
        }

        public static bool ReleaseQueryUGCRequest(UGCQueryHandle_t handle) { return false; }

        public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType) { return SteamAPICall_t.Invalid; }

        public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID) { return UGCUpdateHandle_t.Invalid; }

        public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle) { return false; }
        public static bool SetItemDescription(UGCUpdateHandle_t handle, string pchDescription) { return false; }
        public static bool SetItemTags(UGCUpdateHandle_t updateHandle, IList<string> pTags) { return false; }
        public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder) { return false; }
        public static bool SetItemPreview(UGCUpdateHandle_t handle, string pszPreviewFile) { return false; }

        public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote) { return SteamAPICall_t.Invalid; }

        public static EItemUpdateStatus GetItemUpdateProgress(UGCUpdateHandle_t handle, out ulong punBytesProcessed, out ulong punBytesTotal)
        {
            punBytesProcessed = 0;
            punBytesTotal = 0;
            return EItemUpdateStatus.k_EItemUpdateStatusInvalid;
        }
    }

    // A callback for a Steam event; Steam is not running, so it is never called.
    public class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        private DispatchDelegate _func;

        private Callback(DispatchDelegate func) { _func = func; }

        public static Callback<T> Create(DispatchDelegate func) { return new Callback<T>(func); }
    }

    // The result of one asynchronous Steam call; Steam is not running, so no result ever arrives.
    public class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private APIDispatchDelegate _func;
        private SteamAPICall_t _handle;

        private CallResult(APIDispatchDelegate func) { _func = func; }

        public static CallResult<T> Create(APIDispatchDelegate func) { return new CallResult<T>(func); }

        /// <summary>
        /// Steamworks.NET's Set also takes an optional delegate that replaces the one passed to
        /// Create; this stub takes only the handle.
        /// </summary>
        public void Set(SteamAPICall_t hAPICall) { _handle = hAPICall; }
    }
}
