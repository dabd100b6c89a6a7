// Workshop: the game's sort mode and request list over the Workshop replacement.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Steamworks;
using TorsaNex.Steam;
using TorsaNex.Steam.Data;
using TorsaNex.Steam.Data.Internal;
using Xunit;

namespace Game.Tests
{
    public class WorkshopTests
    {
        // An item in the Workshop store as a subscription leaves it: installed when its content is there.
        static void StoreItem(TestHost host, ulong id, string title, ulong owner, bool installed)
        {
            string dir = Path.Combine(host.DataDir, "Workshop", id.ToString());
            Directory.CreateDirectory(installed ? Path.Combine(dir, "content") : dir);
            File.WriteAllText(Path.Combine(dir, "item.json"), "{\"Title\":\"" + title + "\",\"Owner\":" + owner + "}");
        }

        static CallResult<SteamUGCQueryCompleted_t> Query(UGCQueryHandle_t handle, List<string> calls)
        {
            CallResult<SteamUGCQueryCompleted_t> request = CallResult<SteamUGCQueryCompleted_t>.Create(
                (result, ioFailure) => calls.Add(ioFailure ? "failed" : result.m_unNumResultsReturned + " found"));
            request.Set(SteamUGC.SendQueryUGCRequest(handle));
            return request;
        }

        [Fact]
        public void OwnedSortingListsOnlyTheUsersItemsAndWhetherTheyAreInstalled()
        {
            using (TestHost host = new TestHost(null))
            {
                ulong me = SteamUser.GetSteamID().m_SteamID;
                StoreItem(host, 1001, "Castle", me, true);
                StoreItem(host, 1002, "Bridge", me, false);
                StoreItem(host, 1003, "Other", 42, true);
                List<WorkshopItemListEventArgs> lists = new List<WorkshopItemListEventArgs>();
                SteamWorkshopMain.Instance.GetItemList(1, lists.Add);
                SteamWorkshopMain.Instance.Sorting = new WorkshopSortMode(EWorkshopSource.OWNED);
                SteamWorkshopMain.Instance.GetItemList(1, lists.Add);
                host.Frames(1);
                Assert.Equal(3, lists[0].ItemList.Items.Count);
                Assert.Equal(new[] { "Bridge", "Castle" }, lists[1].ItemList.Items.Select(i => i.Name));
                Assert.Equal(new[] { false, true }, lists[1].ItemList.Items.Select(i => i.IsInstalled));
            }
        }

        [Fact]
        public void RequestsStayCountedUntilPrunedOnceAnsweredOrFailed()
        {
            using (TestHost host = new TestHost(null))
            {
                StoreItem(host, 1001, "Castle", SteamUser.GetSteamID().m_SteamID, true);
                List<string> calls = new List<string>(), errors = new List<string>();
                WorkshopRequestList requests = new WorkshopRequestList(errors.Add);
                requests.Add(Query(SteamUGC.CreateQueryUGCDetailsRequest(new[] { new PublishedFileId_t(1001) }, 1), calls));
                requests.Add(Query(default(UGCQueryHandle_t), calls));
                requests.Add(CallResult<int>.Create());
                Assert.Equal(2, requests.Count<SteamUGCQueryCompleted_t>());
                Assert.Contains("System.Int32 is unknown", errors.Single());
                host.Frames(1);
                Assert.Equal(new[] { "1 found", "failed" }, calls);
                Assert.Equal(2, requests.Count());
                requests.RemoveInactive();
                Assert.Equal(0, requests.Count());
            }
        }

        [Fact]
        public void CancelledRequestsNeverCallBack()
        {
            using (TestHost host = new TestHost(null))
            {
                List<string> calls = new List<string>();
                WorkshopRequestList requests = new WorkshopRequestList(null);
                requests.Add(Query(SteamUGC.CreateQueryUGCDetailsRequest(new[] { new PublishedFileId_t(1001) }, 1), calls));
                requests.Cancel();
                host.Frames(2);
                Assert.Empty(calls);
                requests.RemoveInactive<SteamUGCQueryCompleted_t>();
                Assert.Equal(0, requests.Count());
            }
        }
    }
}
