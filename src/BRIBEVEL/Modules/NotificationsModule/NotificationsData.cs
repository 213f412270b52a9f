/*
 * Holds the notification module's settings asset, loaded once and cached. Notifications reads
 * Config through RemoteConfig under the key "BRIBEVELNotifications", with this asset's Config as
 * the fallback. ProjectId and GoogleCloudManagerAppId are passed to the native Init call.
 */
using System;
using BRIBEVEL.Modules.NotificationsModule;
using UnityEngine;

namespace BRIBEVEL.Modules.NotificationsModule
{
    public class NotificationsData : ModuleData
    {
        [Serializable]
        public class NotificationsConfig
        {
            public bool Enable = true;
            public bool PushEnable = true;
            public bool LocalEnable = true;
            public bool RetentionEnable = true;
            public Notifications.GameNotification[] RetentionNotifications;
            /// <summary>
            /// Offsets in days from now: each entry schedules one retention notification picked at
            /// random, tagged "retention" plus the day.
            /// </summary>
            public int[] RetentionDays = {1, 2, 3, 4, 5, 6, 7, 8};
        }
        
        public NotificationsConfig Config;
        
        [Header("Push notification")]
        public string ProjectId;
        public string GoogleCloudManagerAppId;
        public string PushAuthUser;
        public string PushAuthPass;

        private static NotificationsData _mData;
        
        protected override object configObject{
            get { return Config;}
        }
        
        public static NotificationsData Data
        {
            get
            {
                // The first access loads the asset and caches it; a null result is loaded again on
                // the next access.
                if (_mData == null)
                {
                    _mData = Load<NotificationsData>();
                }
                return _mData;
            }
        }
    }
}
