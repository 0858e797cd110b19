/*
 * Keeps one process-wide list of LocalAppData behind a lock and serves views of it filtered by
 * type or UID. SetLocalApps loads or replaces the whole list. The Notify… methods then patch that
 * list in place. They add, replace and remove entries, and they change the IsInDock and IsActive
 * flags on the cached objects themselves.
 */
using System.Collections.Generic;
using System.Linq;

namespace IxneVia.BL.Interfaces.Service
{
    /// <summary>
    /// The store's cache of the dock's local apps and skins. Until the dock's list arrives the
    /// cache is empty and the Get…Data calls return null, so callers ask the dock.
    /// </summary>
    public class AppsManager
    {
        /// <summary>
        /// Created eagerly when the type is first used, so every caller shares the same cache.
        /// </summary>
        private static readonly AppsManager s_Instance = new AppsManager();

        private readonly object m_SyncObject = new object();
        /// <summary>
        /// Null means "not loaded yet", which is different from an empty list and is what makes the
        /// getters return null.
        /// </summary>
        private List<LocalAppData> m_LocalApps;

        public static AppsManager Instance
        {
            get { return s_Instance; }
        }

        public static bool IsDefaultIxneviaSkinApp(LocalAppData appData)
        {
            // Safe to call with null, which gives false. A match means the UID equals the default
            // skin's UID.
            return appData != null && appData.UID == OwDefaultSkinAppData.DefaultSkinApp.UID;
        }

        public void SetLocalApps(LocalAppData[] localApps)
        {
            lock (m_SyncObject)
            {
                // Copies the array into a new list, so later changes to the caller's array do not
                // reach the cache. Passing null returns the cache to the unloaded state.
                m_LocalApps = localApps == null ? null : new List<LocalAppData>(localApps);
            }
        }

        public LocalAppData[] GetLocalAppsData()
        {
            return getByType(AppType.AppWebSite);
        }

        public LocalAppData[] GetLocalSkinsData()
        {
            return getByType(AppType.Skin);
        }

        public LocalAppData GetAppData(string uid)
        {
            lock (m_SyncObject)
            {
                // Returns the first entry with that UID, or null if there is none or nothing is
                // loaded.
                return m_LocalApps == null ? null : m_LocalApps.FirstOrDefault(app => app.UID == uid);
            }
        }

        public void NotifySkinChanged(string uid)
        {
            lock (m_SyncObject)
            {
                if (m_LocalApps == null)
                {
                    return;
                }
                // Only entries that are LocalSkinData are touched. Every other skin is set
                // inactive, so a UID that matches no skin leaves all skins inactive.
                foreach (LocalSkinData skin in m_LocalApps.OfType<LocalSkinData>())
                {
                    skin.IsActive = skin.UID == uid;
                }
            }
        }

        public void NotifyAppAddedToDock(string uid)
        {
            setInDock(uid, true);
        }

        public void NotifyAppRemovedFromDock(string uid)
        {
            setInDock(uid, false);
        }

        /// <summary>
        /// Replaces the cached entry with the same UID; ignored while no list is cached, since the
        /// dock's full list is still to come.
        /// </summary>
        public void NotifyAppInstalled(LocalAppData appData)
        {
            lock (m_SyncObject)
            {
                if (m_LocalApps == null)
                {
                    return;
                }
                // Removing before adding keeps one entry per UID. The new entry goes to the end of
                // the list.
                m_LocalApps.RemoveAll(app => app.UID == appData.UID);
                m_LocalApps.Add(appData);
            }
        }

        public void NotifyAppUninstalled(string uid)
        {
            lock (m_SyncObject)
            {
                if (m_LocalApps != null)
                {
                    m_LocalApps.RemoveAll(app => app.UID == uid);
                }
            }
        }

        private void setInDock(string uid, bool isInDock)
        {
            // The flag is set on the cached object itself, so anyone already holding that object
            // sees the change. An unknown UID does nothing.
            LocalAppData appData = GetAppData(uid);
            if (appData != null)
            {
                appData.IsInDock = isInDock;
            }
        }

        private LocalAppData[] getByType(AppType appType)
        {
            lock (m_SyncObject)
            {
                // Returns a new array on each call, but its elements are the cached objects, not
                // copies.
                return m_LocalApps == null ? null : m_LocalApps.Where(app => app.AppType == appType).ToArray();
            }
        }
    }
}
