using Steamworks;

namespace TorsaNex.Steam.Data.Internal
{
    /// <summary>
    /// Holds all Steamworks request call results, so that they can be counted, cleaned up or cancelled.
    /// </summary>
    public class WorkshopRequestList
    {
        /// <summary>
        /// Receives one message per unknown result type passed to a generic member; when null,
        /// unknown types are ignored silently.
        /// </summary>
        private System.Action<string> _errorHandler;
        /// <summary>
        /// One list per call-result type. A new type needs its own list and a branch in every
        /// generic member, and a line in the Count, RemoveInactive and Cancel methods.
        /// </summary>
        private System.Collections.Generic.List<CallResult<SteamUGCQueryCompleted_t>> m_requestsUGCQuery = new System.Collections.Generic.List<CallResult<SteamUGCQueryCompleted_t>>();
        private System.Collections.Generic.List<CallResult<RemoteStorageSubscribePublishedFileResult_t>> m_requestsSubscribe = new System.Collections.Generic.List<CallResult<RemoteStorageSubscribePublishedFileResult_t>>();
        private System.Collections.Generic.List<CallResult<RemoteStorageUnsubscribePublishedFileResult_t>> m_requestsUnsubscribe = new System.Collections.Generic.List<CallResult<RemoteStorageUnsubscribePublishedFileResult_t>>();
        private System.Collections.Generic.List<CallResult<UserFavoriteItemsListChanged_t>> m_requestsFavorite = new System.Collections.Generic.List<CallResult<UserFavoriteItemsListChanged_t>>();
        private System.Collections.Generic.List<CallResult<SetUserItemVoteResult_t>> m_requestsVoteSet = new System.Collections.Generic.List<CallResult<SetUserItemVoteResult_t>>();
        private System.Collections.Generic.List<CallResult<GetUserItemVoteResult_t>> m_requestsVoteGet = new System.Collections.Generic.List<CallResult<GetUserItemVoteResult_t>>();
        private System.Collections.Generic.List<CallResult<CreateItemResult_t>> m_requestsCreateItem = new System.Collections.Generic.List<CallResult<CreateItemResult_t>>();
        private System.Collections.Generic.List<CallResult<HTML_BrowserReady_t>> m_requestsBrowserReady = new System.Collections.Generic.List<CallResult<HTML_BrowserReady_t>>();
        private System.Collections.Generic.List<CallResult<SubmitItemUpdateResult_t>> m_requestsSubmitItemUpdate = new System.Collections.Generic.List<CallResult<SubmitItemUpdateResult_t>>();

        /// <summary>
        /// The handler may be null.
        /// </summary>
        public WorkshopRequestList(System.Action<string> p_errorHandler)
        {
            _errorHandler = p_errorHandler;
        }

        public void Add(CallResult<SteamUGCQueryCompleted_t> p_request)
        {
            m_requestsUGCQuery.Add(p_request);
        }

        public void Add(CallResult<RemoteStorageSubscribePublishedFileResult_t> p_request)
        {
            m_requestsSubscribe.Add(p_request);
        }

        public void Add(CallResult<RemoteStorageUnsubscribePublishedFileResult_t> p_request)
        {
            m_requestsUnsubscribe.Add(p_request);
        }

        public void Add(CallResult<UserFavoriteItemsListChanged_t> p_request)
        {
            m_requestsFavorite.Add(p_request);
        }

        public void Add(CallResult<SetUserItemVoteResult_t> p_request)
        {
            m_requestsVoteSet.Add(p_request);
        }

        public void Add(CallResult<GetUserItemVoteResult_t> p_request)
        {
            m_requestsVoteGet.Add(p_request);
        }

        public void Add(CallResult<CreateItemResult_t> p_request)
        {
            m_requestsCreateItem.Add(p_request);
        }

        public void Add(CallResult<HTML_BrowserReady_t> p_request)
        {
            m_requestsBrowserReady.Add(p_request);
        }

        public void Add(CallResult<SubmitItemUpdateResult_t> p_request)
        {
            m_requestsSubmitItemUpdate.Add(p_request);
        }


        /// <summary>
        /// Routes by exact type at runtime. Since T matched the branch, each "as" cast yields the
        /// same object, not null. Unknown types are reported and not stored.
        /// </summary>
        public void Add<T>(CallResult<T> p_request)
        {
            if (typeof(T) == typeof(SteamUGCQueryCompleted_t))
            {
                Add(p_request as CallResult<SteamUGCQueryCompleted_t>);
            }
            else if (typeof(T) == typeof(RemoteStorageSubscribePublishedFileResult_t))
            {
                Add(p_request as CallResult<RemoteStorageSubscribePublishedFileResult_t>);
            }
            else if (typeof(T) == typeof(RemoteStorageUnsubscribePublishedFileResult_t))
            {
                Add(p_request as CallResult<RemoteStorageUnsubscribePublishedFileResult_t>);
            }
            else if (typeof(T) == typeof(UserFavoriteItemsListChanged_t))
            {
                Add(p_request as CallResult<UserFavoriteItemsListChanged_t>);
            }
            else if (typeof(T) == typeof(SetUserItemVoteResult_t))
            {
                Add(p_request as CallResult<SetUserItemVoteResult_t>);
            }
            else if (typeof(T) == typeof(GetUserItemVoteResult_t))
            {
                Add(p_request as CallResult<GetUserItemVoteResult_t>);
            }
            else if (typeof(T) == typeof(CreateItemResult_t))
            {
                Add(p_request as CallResult<CreateItemResult_t>);
            }
            else if (typeof(T) == typeof(HTML_BrowserReady_t))
            {
                Add(p_request as CallResult<HTML_BrowserReady_t>);
            }
            else if (typeof(T) == typeof(SubmitItemUpdateResult_t))
            {
                Add(p_request as CallResult<SubmitItemUpdateResult_t>);
            }
            else
            {
                if (_errorHandler != null)
                    _errorHandler.Invoke("WorkshopRequestList: Add: " + typeof(T) + " is unknown! Please add a new request list to the WorkshopRequestList class!");
            }
        }

        /// <summary>
        /// Counts every held request, including ones that have already finished but have not yet
        /// been pruned by RemoveInactive.
        /// </summary>
        public int Count()
        {
            return
            m_requestsUGCQuery.Count +
            m_requestsSubscribe.Count +
            m_requestsUnsubscribe.Count +
            m_requestsFavorite.Count +
            m_requestsVoteSet.Count +
            m_requestsVoteGet.Count +
            m_requestsCreateItem.Count +
            m_requestsBrowserReady.Count +
            m_requestsSubmitItemUpdate.Count;
        }

        /// <summary>
        /// Returns 0 for an unknown type after reporting it, so callers cannot tell an unknown type
        /// from an empty list.
        /// </summary>
        public int Count<T>()
        {
            if (typeof(T) == typeof(SteamUGCQueryCompleted_t))
            {
                return m_requestsUGCQuery.Count;
            }
            else if (typeof(T) == typeof(RemoteStorageSubscribePublishedFileResult_t))
            {
                return m_requestsSubscribe.Count;
            }
            else if (typeof(T) == typeof(RemoteStorageUnsubscribePublishedFileResult_t))
            {
                return m_requestsUnsubscribe.Count;
            }
            else if (typeof(T) == typeof(UserFavoriteItemsListChanged_t))
            {
                return m_requestsFavorite.Count;
            }
            else if (typeof(T) == typeof(SetUserItemVoteResult_t))
            {
                return m_requestsVoteSet.Count;
            }
            else if (typeof(T) == typeof(GetUserItemVoteResult_t))
            {
                return m_requestsVoteGet.Count;
            }
            else if (typeof(T) == typeof(CreateItemResult_t))
            {
                return m_requestsCreateItem.Count;
            }
            else if (typeof(T) == typeof(HTML_BrowserReady_t))
            {
                return m_requestsBrowserReady.Count;
            }
            else if (typeof(T) == typeof(SubmitItemUpdateResult_t))
            {
                return m_requestsSubmitItemUpdate.Count;
            }
            else
            {
                if (_errorHandler != null)
                    _errorHandler.Invoke("WorkshopRequestList: Count: " + typeof(T) + " is unknown! Please add a new request list to the WorkshopRequestList class!");
                return 0;
            }
        }

        /// <summary>
        /// Only drops the references; the requests are not cancelled here, so call Cancel first if
        /// their callbacks must not run.
        /// </summary>
        public void Clear<T>()
        {
            if (typeof(T) == typeof(SteamUGCQueryCompleted_t))
            {
                m_requestsUGCQuery.Clear();
            }
            else if (typeof(T) == typeof(RemoteStorageSubscribePublishedFileResult_t))
            {
                m_requestsSubscribe.Clear();
            }
            else if (typeof(T) == typeof(RemoteStorageUnsubscribePublishedFileResult_t))
            {
                m_requestsUnsubscribe.Clear();
            }
            else if (typeof(T) == typeof(UserFavoriteItemsListChanged_t))
            {
                m_requestsFavorite.Clear();
            }
            else if (typeof(T) == typeof(SetUserItemVoteResult_t))
            {
                m_requestsVoteSet.Clear();
            }
            else if (typeof(T) == typeof(GetUserItemVoteResult_t))
            {
                m_requestsVoteGet.Clear();
            }
            else if (typeof(T) == typeof(CreateItemResult_t))
            {
                m_requestsCreateItem.Clear();
            }
            else if (typeof(T) == typeof(HTML_BrowserReady_t))
            {
                m_requestsBrowserReady.Clear();
            }
            else if (typeof(T) == typeof(SubmitItemUpdateResult_t))
            {
                m_requestsSubmitItemUpdate.Clear();
            }
            else
            {
                if (_errorHandler != null)
                    _errorHandler.Invoke("WorkshopRequestList: Clear: " + typeof(T) + " is unknown! Please add a new request list to the WorkshopRequestList class!");
            }
        }

        /// <summary>
        /// Prunes every list. A request stays until it is pruned or cleared, so Count keeps
        /// including it until then.
        /// </summary>
        public void RemoveInactive()
        {
            RemoveInactive(m_requestsUGCQuery);
            RemoveInactive(m_requestsSubscribe);
            RemoveInactive(m_requestsUnsubscribe);
            RemoveInactive(m_requestsFavorite);
            RemoveInactive(m_requestsVoteSet);
            RemoveInactive(m_requestsVoteGet);
            RemoveInactive(m_requestsCreateItem);
            RemoveInactive(m_requestsBrowserReady);
            RemoveInactive(m_requestsSubmitItemUpdate);
        }

        /// <summary>
        /// Prunes only the list for T; unknown types are reported and nothing changes.
        /// </summary>
        public void RemoveInactive<T>()
        {
            if (typeof(T) == typeof(SteamUGCQueryCompleted_t))
            {
                RemoveInactive(m_requestsUGCQuery);
            }
            else if (typeof(T) == typeof(RemoteStorageSubscribePublishedFileResult_t))
            {
                RemoveInactive(m_requestsSubscribe);
            }
            else if (typeof(T) == typeof(RemoteStorageUnsubscribePublishedFileResult_t))
            {
                RemoveInactive(m_requestsUnsubscribe);
            }
            else if (typeof(T) == typeof(UserFavoriteItemsListChanged_t))
            {
                RemoveInactive(m_requestsFavorite);
            }
            else if (typeof(T) == typeof(SetUserItemVoteResult_t))
            {
                RemoveInactive(m_requestsVoteSet);
            }
            else if (typeof(T) == typeof(GetUserItemVoteResult_t))
            {
                RemoveInactive(m_requestsVoteGet);
            }
            else if (typeof(T) == typeof(CreateItemResult_t))
            {
                RemoveInactive(m_requestsCreateItem);
            }
            else if (typeof(T) == typeof(HTML_BrowserReady_t))
            {
                RemoveInactive(m_requestsBrowserReady);
            }
            else if (typeof(T) == typeof(SubmitItemUpdateResult_t))
            {
                RemoveInactive(m_requestsSubmitItemUpdate);
            }
            else
            {
                if (_errorHandler != null)
                    _errorHandler.Invoke("WorkshopRequestList: RemoveInactive: " + typeof(T) + " is unknown! Please add a new request list to the WorkshopRequestList class!");
            }
        }

        /// <summary>
        /// Cancels every request but keeps them in the lists; follow with RemoveInactive or Clear
        /// to empty them.
        /// </summary>
        public void Cancel()
        {
            Cancel(m_requestsUGCQuery);
            Cancel(m_requestsSubscribe);
            Cancel(m_requestsUnsubscribe);
            Cancel(m_requestsFavorite);
            Cancel(m_requestsVoteSet);
            Cancel(m_requestsVoteGet);
            Cancel(m_requestsCreateItem);
            Cancel(m_requestsBrowserReady);
            Cancel(m_requestsSubmitItemUpdate);
        }

        private static void Cancel<T>(System.Collections.Generic.List<CallResult<T>> p_requests)
        {
            // Iterates backwards so the loop stays correct even if a cancel alters the list it
            // walks.
            for (int i = p_requests.Count - 1; i >= 0; i--)
            {
                p_requests[i].Cancel();
            }
        }

        /// <summary>
        /// Walks from the end so RemoveAt does not shift the entries still to be checked; an empty
        /// list does nothing.
        /// </summary>
        private static void RemoveInactive<T>(System.Collections.Generic.List<CallResult<T>> p_requests)
        {
            for (int i = p_requests.Count - 1; i >= 0; i--)
            {
                // Any call result that reports itself inactive is dropped.
                if (!p_requests[i].IsActive())
                {
                    p_requests.RemoveAt(i);
                }
            }
        }        

    }
}
