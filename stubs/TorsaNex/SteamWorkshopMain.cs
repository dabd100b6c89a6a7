// Stand-in for SteamWorkshopMain of TorsaNex's Steam Workshop plug-in, working over the Workshop replacement
// (Steamworks.SteamUGC): lists items by the sort mode, uploads new items and updates of owned ones, and knows
// the content folders it uploaded by the ItemData.txt it writes into them. Its Steam calls wait in the game's
// WorkshopRequestList, which it prunes every frame and cancels when it goes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Steamworks;
using TorsaNex.Steam.Data;
using TorsaNex.Steam.Data.Internal;
using UnityEngine;
using ErrorEventArgs = TorsaNex.Steam.Data.ErrorEventArgs;

namespace TorsaNex.Steam
{
    public class SteamWorkshopMain : MonoBehaviour
    {
        const string ItemDataFile = "ItemData.txt";
        static SteamWorkshopMain s_instance;

        public bool IsDebugLogEnabled;
        public WorkshopSortMode Sorting = new WorkshopSortMode();
        WorkshopRequestList m_requests;

        public static SteamWorkshopMain Instance
        {
            get
            {
                if (s_instance == null)
                {
                    GameObject go = new GameObject("SteamWorkshopMain");
                    DontDestroyOnLoad(go);
                    s_instance = go.AddComponent<SteamWorkshopMain>();
                }
                return s_instance;
            }
        }

        void Awake() { m_requests = new WorkshopRequestList(p_error => Debug.LogError(p_error)); }
        void Update() { m_requests.RemoveInactive(); }
        void OnDestroy() { m_requests.Cancel(); }

        void Log(string p_message)
        {
            if (IsDebugLogEnabled) Debug.Log("SteamWorkshopMain: " + p_message);
        }

        void Execute<T>(SteamAPICall_t p_call, CallResult<T>.APIDispatchDelegate p_onCompleted)
        {
            CallResult<T> request = CallResult<T>.Create(p_onCompleted);
            request.Set(p_call);
            m_requests.Add(request);
        }

        /// <summary>Loads a page (from 1) of the items the sort mode's source names.</summary>
        public void GetItemList(int p_page, Action<WorkshopItemListEventArgs> p_onItemListLoaded)
        {
            Log("GetItemList page " + p_page + " of " + Sorting.SOURCE);
            UGCQueryHandle_t query = Sorting.SOURCE == EWorkshopSource.OWNED
                ? SteamUGC.CreateQueryUserUGCRequest(SteamUser.GetSteamID().GetAccountID(), EUserUGCList.k_EUserUGCList_Published, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items, EUserUGCListSortOrder.k_EUserUGCListSortOrder_CreationOrderDesc, AppId_t.Invalid, SteamUtils.GetAppID(), (uint)p_page)
                : SteamUGC.CreateQueryAllUGCRequest(Sorting.MODE, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items, AppId_t.Invalid, SteamUtils.GetAppID(), (uint)p_page);
            Execute<SteamUGCQueryCompleted_t>(SteamUGC.SendQueryUGCRequest(query), (p_result, p_ioFailure) =>
            {
                WorkshopItemListEventArgs args;
                if (p_ioFailure || p_result.m_eResult != EResult.k_EResultOK)
                    args = new WorkshopItemListEventArgs(Error("GetItemList failed: " + (p_ioFailure ? "I/O failure" : p_result.m_eResult.ToString())));
                else
                {
                    WorkshopItemList list = new WorkshopItemList();
                    SteamUGCDetails_t details;
                    for (uint i = 0; i < p_result.m_unNumResultsReturned; i++)
                        if (SteamUGC.GetQueryUGCResult(p_result.m_handle, i, out details) && details.m_eResult == EResult.k_EResultOK)
                            list.Items.Add(Item(details));
                    Log("GetItemList loaded " + list.Items.Count + " items");
                    args = new WorkshopItemListEventArgs(list);
                }
                SteamUGC.ReleaseQueryUGCRequest(query);
                p_onItemListLoaded(args);
            });
        }

        static WorkshopItem Item(SteamUGCDetails_t p_details)
        {
            ulong size;
            uint time;
            string folder;
            WorkshopItem item = new WorkshopItem { SteamId = p_details.m_nPublishedFileId, Name = p_details.m_rgchTitle, Description = p_details.m_rgchDescription };
            item.IsInstalled = SteamUGC.GetItemInstallInfo(item.SteamId, out size, out folder, 1024, out time);
            item.InstalledLocalFolder = folder;
            return item;
        }

        static ErrorEventArgs Error(string p_message)
        {
            Debug.LogError("SteamWorkshopMain: " + p_message);
            return new ErrorEventArgs(p_message);
        }

        /// <summary>The update of the item uploaded from this folder, or null when no item was uploaded from it.</summary>
        public WorkshopItemUpdate GetItemUpdateFromFolder(string p_folder)
        {
            string file = Path.Combine(p_folder, ItemDataFile);
            if (!File.Exists(file)) return null;
            Dictionary<string, string> data = new Dictionary<string, string>();
            foreach (string[] pair in File.ReadAllLines(file).Select(l => l.Split(new[] { '=' }, 2)).Where(p => p.Length == 2))
                try { data[pair[0]] = JsonSerializer.Deserialize<string>(pair[1]); } catch (JsonException) { }
            ulong id;
            string name, description;
            if (!data.ContainsKey("id") || !ulong.TryParse(data["id"], out id)) return null;
            data.TryGetValue("name", out name);
            data.TryGetValue("description", out description);
            return new WorkshopItemUpdate { SteamId = new PublishedFileId_t(id), Name = name ?? "", Description = description ?? "", ContentPath = p_folder };
        }

        /// <summary>Uploads the item: creates it first when it is new, then submits title, description and content.</summary>
        public void Upload(WorkshopItemUpdate p_itemData, Action<WorkshopItemUpdateEventArgs> p_onUploaded)
        {
            if (p_itemData.SteamId != PublishedFileId_t.Invalid)
            {
                Submit(p_itemData, p_onUploaded);
                return;
            }
            Log("Upload: creating a new item");
            Execute<CreateItemResult_t>(SteamUGC.CreateItem(SteamUtils.GetAppID(), EWorkshopFileType.k_EWorkshopFileTypeCommunity), (p_result, p_ioFailure) =>
            {
                if (p_ioFailure || p_result.m_eResult != EResult.k_EResultOK)
                {
                    p_onUploaded(new WorkshopItemUpdateEventArgs(Error("could not create the item: " + (p_ioFailure ? "I/O failure" : p_result.m_eResult.ToString()))));
                    return;
                }
                p_itemData.SteamId = p_result.m_nPublishedFileId;
                Submit(p_itemData, p_onUploaded);
            });
        }

        void Submit(WorkshopItemUpdate p_itemData, Action<WorkshopItemUpdateEventArgs> p_onUploaded)
        {
            Log("Upload: submitting item " + p_itemData.SteamId + " from " + p_itemData.ContentPath);
            if (Directory.Exists(p_itemData.ContentPath))
                File.WriteAllLines(Path.Combine(p_itemData.ContentPath, ItemDataFile), new[] {
                    "id=" + JsonSerializer.Serialize(p_itemData.SteamId.ToString()),
                    "name=" + JsonSerializer.Serialize(p_itemData.Name ?? ""),
                    "description=" + JsonSerializer.Serialize(p_itemData.Description ?? "") });
            UGCUpdateHandle_t update = SteamUGC.StartItemUpdate(SteamUtils.GetAppID(), p_itemData.SteamId);
            SteamUGC.SetItemTitle(update, p_itemData.Name ?? "");
            SteamUGC.SetItemDescription(update, p_itemData.Description ?? "");
            SteamUGC.SetItemContent(update, p_itemData.ContentPath ?? "");
            Execute<SubmitItemUpdateResult_t>(SteamUGC.SubmitItemUpdate(update, ""), (p_result, p_ioFailure) =>
            {
                if (p_ioFailure || p_result.m_eResult != EResult.k_EResultOK)
                    p_onUploaded(new WorkshopItemUpdateEventArgs(Error("could not upload item " + p_itemData.SteamId + ": " + (p_ioFailure ? "I/O failure" : p_result.m_eResult.ToString()))));
                else
                {
                    Log("Upload: item " + p_itemData.SteamId + " uploaded");
                    p_onUploaded(new WorkshopItemUpdateEventArgs(p_itemData));
                }
            });
        }
    }
}
