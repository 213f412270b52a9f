/*
 * Carries one scheduled notification's look and timing to the Android side as JSON.
 * Notifications.ScheduleLocalNotification builds it only when a background image, title color or
 * description color is set, then passes ToJson() to the native
 * "DisplayLaterWithCustomNotification" call.
 */
using UnityEngine;

namespace BRIBEVEL.Modules
{
    [System.Serializable]
    public class AndroidCustomNotification {
        public string backgroundImage;
        public string backgroundIcon;
        public string notificationIcon;
        public string title;
        public string titleColor;
        public string description;
        public string descriptionColor;
        public string tag;
        public int delayInSeconds;

        public AndroidCustomNotification(Notifications.GameNotification notification)
        {
            // Image and icon names get the same "notification_" resource prefix used for local
            // pictures.
            backgroundImage = "notification_" + notification.BackgroundImage;
            backgroundIcon = "notification_" + notification.BackgroundIcon;
            notificationIcon = "notification_" + notification.NotificationIcon;
            title = notification.Title;
            description = notification.Message;
            titleColor = notification.TitleColor;
            descriptionColor = notification.DescriptionColor;
            tag = notification.AnalyticsId;
            // Seconds until firing, truncated toward zero, so 90.7 seconds becomes 90; a date
            // already past gives a negative delay.
            delayInSeconds = (int) (notification.FireUtcDate - AppDateTime.UtcNow).TotalSeconds;
        }

        public string ToJson(){
            return JsonUtility.ToJson(this);
        }
    }
}
