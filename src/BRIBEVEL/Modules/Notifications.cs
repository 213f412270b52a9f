using System;
using System.Collections.Generic;
using System.Linq;
using BRIBEVEL.Modules.NotificationsModule;
using UnityEngine;
using Analytics = BRIBEVEL.Modules.Analytics;

namespace BRIBEVEL.Modules
{
    public class Notifications : AutoCreateManager<Notifications>
    {
        [Serializable]
        public class GameNotification
        {
            public string Message;
            public string Title;
            public string AnalyticsId;
            public string PictureTitle;
            public string PictureText;
            public string PictureUrl;
            public string PictureName;
            public string PictureExtension;
            public string BackgroundImage;
            public string BackgroundIcon;
            public string NotificationIcon;
            public string TitleColor;
            public string DescriptionColor;
            [NonSerialized] public DateTime FireUtcDate;
        }

        public class UserData
        {
            public UserData(string userId, IEnumerable<string> optOuts)
            {
                this.userId = userId;
                this.optOuts = optOuts ?? new List<string>();
            }

            public string userId;
            public IEnumerable<string> optOuts;
        }

        private IList<Func<IEnumerable<GameNotification>>> _schedulers;
        public IList<Func<IEnumerable<GameNotification>>> Schedulers
        {
            get
            {
                if (_schedulers != null) return _schedulers;
                _schedulers = new List<Func<IEnumerable<GameNotification>>>();
                return _schedulers;
            }
        }

        private Func<GameNotification[]> _customRetentationMessages;

        private AndroidJavaClass notificationWrapper;

        private static NotificationsData.NotificationsConfig Config
        {
            get
            {
                return RemoteConfig.Get<NotificationsData.NotificationsConfig>("BRIBEVELNotifications",
                    NotificationsData.Data.Config);
            }
        }


        public static UserData UserPushData
        {
            set
            {
                if (Application.isEditor || !Config.PushEnable || string.IsNullOrEmpty(value.userId)) return;

#if UNITY_ANDROID
                if (Instance.notificationWrapper != null)
                {
                    Instance.notificationWrapper.CallStatic("EnablePush", value.userId,value.optOuts.ToArray());
                }
#endif               

            }
        }
        public static IEnumerable<string> PushOptOuts { set { UpdateOptOuts(value); } }

        public static void RegisterLocalScheduler(Func<IEnumerable<GameNotification>> scheduler)
        {
            if (!Instance.Schedulers.Contains(scheduler))
                Instance.Schedulers.Add(scheduler);

        }

        public static void RegisterCustomRetentationMessages(Func<GameNotification[]> customRetentationMessages)
        {
            Instance._customRetentationMessages = customRetentationMessages;
        }

        public static void SendRemoteNotificationToUser(string receiverId, string senderName, string message, IDictionary<string, string> parameters)
        {
#if UNITY_ANDROID
            if (Instance.notificationWrapper == null) return;
            Dictionary<string, object> generalData = new Dictionary<string, object>();
            if (parameters != null)
            {
                foreach (KeyValuePair<string, string> parameter in parameters)
                {
                    generalData[parameter.Key] = parameter.Value;
                }
            }
            generalData["senderName"] = senderName;
            Instance.notificationWrapper.CallStatic("SendPush", receiverId, message, AndroidUtils.HashMapFromDictionary(generalData));
#endif
        }

        public static void AskForPermission(){
        }

        #region Unity lifecycle

        [RuntimeInitializeOnLoadMethod]
        private static void InitializeOnLoadMethod()
        {
            Initialize();
        }

        private static void Initialize()
        {
            Create();
        }

        private void Awake()
        {
            base.Awake();
            PlayerProfile.PlayerIdChanged += UpdatePlayerId;

            if (!Config.Enable)
            {
                Destroy(gameObject);
                return;
            }

            Analytics.Initialize();
            RemoteConfig.Initialize();

            if (!Application.isEditor)
            {
#if UNITY_ANDROID 
                notificationWrapper = new AndroidJavaClass("com.bribevel.libs.notifications.unity.NotificationWrapper");
                    using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                    {
                        using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                        {
                            var debug = false;

                            notificationWrapper.CallStatic("Init",
                                activity, NotificationsData.Data.ProjectId,
                                NotificationsData.Data.GoogleCloudManagerAppId, debug);
                        }
                    }
#endif
            }

            UpdatePlayerId();
        }

        private static void UpdatePlayerId()
        {
            string playerId = PlayerProfile.PlayerId;
            if (Application.isEditor || !Config.PushEnable || string.IsNullOrEmpty(playerId)) return;

#if UNITY_ANDROID
            if (Instance.notificationWrapper != null)
            {
                Instance.notificationWrapper.CallStatic("EnablePush", playerId);
            }
#endif   
        }

        private static void UpdateOptOuts(IEnumerable<string> optOuts)
        {
            if (Application.isEditor || !Config.PushEnable || optOuts == null || !optOuts.Any() || string.IsNullOrEmpty(PlayerProfile.PlayerId)) return;

#if UNITY_ANDROID
            if (Instance.notificationWrapper != null)
            {
                Instance.notificationWrapper.CallStatic("EnablePush", PlayerProfile.PlayerId, optOuts.ToArray());
            }
#endif             

        }

        private void Start()
        {
            HandleApplicationStateChange(false);
        }

        private void OnApplicationQuit()
        {
            HandleApplicationStateChange(true);
            base.OnApplicationQuit();
        }

        private void OnApplicationPause(bool paused)
        {
            HandleApplicationStateChange(paused);
        }

        private void HandleApplicationStateChange(bool scheduleNotifications)
        {
            CancelAllLocalNotifications();
            if (scheduleNotifications)
            {
                ScheduleNotifications();
            }
            ScheduleRetationNotifications();
        }
        #endregion

        #region Notification Scheduling
        private static void CancelAllLocalNotifications()
        {
            if (Application.isEditor) return;

#if UNITY_ANDROID 
            if (Instance.notificationWrapper != null)
                Instance.notificationWrapper.CallStatic("Clear");
#endif

        }

        private static void ScheduleLocalNotification(GameNotification notification)
        {
            if (!Config.LocalEnable || Application.isEditor) return;
            var timeFromNow = (notification.FireUtcDate - AppDateTime.UtcNow).TotalSeconds;

            if (Instance.notificationWrapper == null) return;

#if UNITY_ANDROID
            if (!string.IsNullOrEmpty(notification.PictureUrl))
            {
                Instance.notificationWrapper.CallStatic("DisplayLaterWithUrlPicture",
                    notification.AnalyticsId, notification.Title, notification.Message, (int) timeFromNow,
                    notification.PictureUrl,
                    notification.PictureTitle, notification.PictureText);
            }
            else if (!string.IsNullOrEmpty(notification.PictureName))
            {
                 var pictureName = "notification_" + notification.PictureName; 
                Instance.notificationWrapper.CallStatic("DisplayLaterWithLocalPicture",
                    notification.AnalyticsId, notification.Title, notification.Message, (int) timeFromNow, pictureName,
                    notification.PictureTitle, notification.PictureText);
            }
            else if (!string.IsNullOrEmpty(notification.BackgroundImage) 
                     || !string.IsNullOrEmpty(notification.TitleColor) 
                     || !string.IsNullOrEmpty(notification.DescriptionColor))
            {
                AndroidCustomNotification androidNotification = new AndroidCustomNotification(notification);
                Instance.notificationWrapper.CallStatic("DisplayLaterWithCustomNotification", androidNotification.ToJson());
            }
            else
            {
                Instance.notificationWrapper.CallStatic("DisplayLater", notification.AnalyticsId, notification.Title,
                    notification.Message, (int) timeFromNow);
            }
#endif


        }
        
        
        private static void ScheduleNotifications()
        {
            foreach (var scheduler in Instance.Schedulers)
            {
                foreach (var notification in scheduler.Invoke())
                {

                    if (DateTime.Compare(notification.FireUtcDate, AppDateTime.UtcNow) <= 0) continue;
                    ScheduleLocalNotification(notification);
                }
            }
        }

        private void ScheduleRetationNotifications()
        {
            if (!Config.RetentionEnable) return;
            var notifications = _customRetentationMessages == null ? Config.RetentionNotifications : _customRetentationMessages();
            if (notifications == null || notifications.Length <= 0) return;

            foreach (var day in Config.RetentionDays)
            {
                var notification = notifications[UnityEngine.Random.Range(0, notifications.Length)];
                notification.AnalyticsId = "retention" + day;
                notification.FireUtcDate = AppDateTime.UtcNow.AddDays(day);
                ScheduleLocalNotification(notification);
            }
        }
        #endregion
    }
}
