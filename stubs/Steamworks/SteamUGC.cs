// Replacement for Steamworks.NET's SteamUGC (the Steam Workshop, a content server): a small working store in
// persistentDataPath/Workshop. Each item is a folder named by its id holding item.json (title, description,
// owner, time of the last update) and, once installed, its content in content/. The store holds the items the
// user made or subscribed to; an item whose content/ is missing is subscribed but not installed. Results of
// queries, item creation and updates come through CallResult<T> on a later frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Steamworks
{
    public static class SteamUGC
    {
        const int ResultsPerPage = 50;

        class ItemMeta
        {
            public string Title = "", Description = "";
            public ulong Owner;
            public uint Updated;
        }

        class ItemChange
        {
            public PublishedFileId_t id;
            public string title, description, content;
        }

        class Query
        {
            public List<PublishedFileId_t> ids;
            public List<SteamUGCDetails_t> results;
        }

        static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true };
        static readonly Dictionary<ulong, Query> queries = new Dictionary<ulong, Query>();
        static readonly Dictionary<ulong, ItemChange> changes = new Dictionary<ulong, ItemChange>();
        static ulong lastHandle;

        [RuntimeInitializeOnLoadMethod]
        static void ResetStore() { queries.Clear(); changes.Clear(); lastHandle = 0; }

        static string Root { get { return Path.Combine(Application.persistentDataPath, "Workshop"); } }
        static string ItemFolder(PublishedFileId_t id) { return Path.Combine(Root, id.m_PublishedFileId.ToString()); }
        static string ContentFolder(PublishedFileId_t id) { return Path.Combine(ItemFolder(id), "content"); }

        static ItemMeta Read(PublishedFileId_t id)
        {
            string file = Path.Combine(ItemFolder(id), "item.json");
            return File.Exists(file) ? JsonSerializer.Deserialize<ItemMeta>(File.ReadAllText(file), Json) : null;
        }

        static void Write(PublishedFileId_t id, ItemMeta meta)
        {
            Directory.CreateDirectory(ItemFolder(id));
            File.WriteAllText(Path.Combine(ItemFolder(id), "item.json"), JsonSerializer.Serialize(meta, Json));
        }

        /// <summary>The items in the store, newest first.</summary>
        static List<PublishedFileId_t> Items()
        {
            ulong n;
            if (!Directory.Exists(Root)) return new List<PublishedFileId_t>();
            return Directory.GetDirectories(Root).Select(Path.GetFileName)
                .Where(d => ulong.TryParse(d, out n)).Select(d => new PublishedFileId_t(ulong.Parse(d)))
                .Where(id => Read(id) != null).OrderByDescending(id => id.m_PublishedFileId).ToList();
        }

        static bool SignedIn { get { return SteamUser.GetSteamID() != CSteamID.Nil; } }

        public static uint GetNumSubscribedItems() { return (uint)Items().Count; }

        public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries)
        {
            List<PublishedFileId_t> items = Items();
            uint n = (uint)Math.Min(items.Count, Math.Min(cMaxEntries, pvecPublishedFileID.Length));
            items.CopyTo(0, pvecPublishedFileID, 0, (int)n);
            return n;
        }

        /// <summary>The folder holding an installed item's content; false when the item is not installed.</summary>
        public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
        {
            ItemMeta meta = Read(nPublishedFileID);
            string folder = ContentFolder(nPublishedFileID);
            bool installed = meta != null && Directory.Exists(folder);
            punSizeOnDisk = installed ? (ulong)Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length) : 0;
            pchFolder = installed ? folder : string.Empty;
            punTimeStamp = installed ? meta.Updated : 0;
            return installed;
        }

        static UGCQueryHandle_t NewQuery(IEnumerable<PublishedFileId_t> ids, uint page)
        {
            if (!SignedIn) return new UGCQueryHandle_t(ulong.MaxValue);
            int skip = (int)Math.Max(page, 1) - 1;
            queries[++lastHandle] = new Query { ids = ids.Skip(skip * ResultsPerPage).Take(ResultsPerPage).ToList() };
            return new UGCQueryHandle_t(lastHandle);
        }

        /// <summary>The user's published items (owned by that account), or the subscribed ones (the whole store).</summary>
        public static UGCQueryHandle_t CreateQueryUserUGCRequest(AccountID_t unAccountID, EUserUGCList eListType, EUGCMatchingUGCType eMatchingUGCType, EUserUGCListSortOrder eSortOrder, AppId_t nCreatorAppID, AppId_t nConsumerAppID, uint unPage)
        {
            return NewQuery(Items().Where(id => eListType != EUserUGCList.k_EUserUGCList_Published
                || (uint)(Read(id).Owner & 0xFFFFFFFF) == unAccountID.m_AccountID), unPage);
        }

        /// <summary>Every item the store knows; it keeps no votes, so every order is newest first.</summary>
        public static UGCQueryHandle_t CreateQueryAllUGCRequest(EUGCQuery eQueryType, EUGCMatchingUGCType eMatchingeMatchingUGCTypeFileType, AppId_t nCreatorAppID, AppId_t nConsumerAppID, uint unPage)
        {
            return NewQuery(Items(), unPage);
        }

        public static UGCQueryHandle_t CreateQueryUGCDetailsRequest(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs)
        {
            return NewQuery(pvecPublishedFileID.Take((int)unNumPublishedFileIDs), 1);
        }

        /// <summary>Runs the query; an unknown handle gives an invalid call, which ends as an I/O failure.</summary>
        public static SteamAPICall_t SendQueryUGCRequest(UGCQueryHandle_t handle)
        {
            Query q;
            if (!queries.TryGetValue(handle.m_UGCQueryHandle, out q)) return SteamAPICall_t.Invalid;
            q.results = q.ids.Select(id =>
            {
                ItemMeta meta = Read(id);
                return meta == null
                    ? new SteamUGCDetails_t { m_nPublishedFileId = id, m_eResult = EResult.k_EResultFileNotFound, m_rgchTitle = "", m_rgchDescription = "" }
                    : new SteamUGCDetails_t { m_nPublishedFileId = id, m_eResult = EResult.k_EResultOK, m_rgchTitle = meta.Title, m_rgchDescription = meta.Description };
            }).ToList();
            return SteamCallRunner.Post(new SteamUGCQueryCompleted_t { m_handle = handle, m_eResult = EResult.k_EResultOK, m_unNumResultsReturned = (uint)q.results.Count });
        }

        public static bool GetQueryUGCResult(UGCQueryHandle_t handle, uint index, out SteamUGCDetails_t pDetails)
        {
            Query q;
            bool ok = queries.TryGetValue(handle.m_UGCQueryHandle, out q) && q.results != null && index < q.results.Count;
            pDetails = ok ? q.results[(int)index] : default(SteamUGCDetails_t);
            return ok;
        }

        public static bool ReleaseQueryUGCRequest(UGCQueryHandle_t handle) { return queries.Remove(handle.m_UGCQueryHandle); }

        /// <summary>Makes a new empty item owned by the user.</summary>
        public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType)
        {
            if (!SignedIn) return SteamAPICall_t.Invalid;
            PublishedFileId_t id = new PublishedFileId_t(Items().Select(i => i.m_PublishedFileId).DefaultIfEmpty(1000UL).Max() + 1);
            Write(id, new ItemMeta { Owner = SteamUser.GetSteamID().m_SteamID });
            return SteamCallRunner.Post(new CreateItemResult_t { m_eResult = EResult.k_EResultOK, m_nPublishedFileId = id });
        }

        public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID)
        {
            changes[++lastHandle] = new ItemChange { id = nPublishedFileID };
            return new UGCUpdateHandle_t(lastHandle);
        }

        static bool Change(UGCUpdateHandle_t handle, Action<ItemChange> set)
        {
            ItemChange c;
            if (!changes.TryGetValue(handle.m_UGCUpdateHandle, out c)) return false;
            set(c);
            return true;
        }

        public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle) { return Change(handle, c => c.title = pchTitle); }
        public static bool SetItemDescription(UGCUpdateHandle_t handle, string pchDescription) { return Change(handle, c => c.description = pchDescription); }
        public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder) { return Change(handle, c => c.content = pszContentFolder); }

        /// <summary>Stores the changes: copies the content folder and keeps title and description. Fails for an
        /// item that is not in the store, that another user owns, or a content folder that does not exist.</summary>
        public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote)
        {
            ItemChange c;
            if (!changes.TryGetValue(handle.m_UGCUpdateHandle, out c)) return SteamAPICall_t.Invalid;
            changes.Remove(handle.m_UGCUpdateHandle);
            ItemMeta meta = Read(c.id);
            EResult result = meta == null ? EResult.k_EResultFileNotFound
                : meta.Owner != SteamUser.GetSteamID().m_SteamID ? EResult.k_EResultAccessDenied
                : c.content != null && !Directory.Exists(c.content) ? EResult.k_EResultInvalidParam
                : EResult.k_EResultOK;
            if (result == EResult.k_EResultOK)
            {
                string target = ContentFolder(c.id);
                if (c.content != null && Path.GetFullPath(c.content).TrimEnd('/') != Path.GetFullPath(target))
                {
                    if (Directory.Exists(target)) Directory.Delete(target, true);
                    Copy(c.content, target);
                }
                if (c.title != null) meta.Title = c.title;
                if (c.description != null) meta.Description = c.description;
                meta.Updated = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                Write(c.id, meta);
            }
            return SteamCallRunner.Post(new SubmitItemUpdateResult_t { m_eResult = result });
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
        }
    }
}
