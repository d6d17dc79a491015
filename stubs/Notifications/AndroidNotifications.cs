// Stand-in for Unity Mobile Notifications' Unity.Notifications.Android (a device stand-in): keeps the
// registered channels and the scheduled notifications; the app was never opened from a notification.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Notifications.Android
{
    public enum Importance { High = 3 }

    public struct AndroidNotificationChannel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public Importance Importance { get; set; }
        public string Description { get; set; }
    }

    public struct AndroidNotification
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public DateTime FireTime { get; set; }
        public string IntentData { get; set; }
    }

    public class AndroidNotificationIntentData
    {
        public AndroidNotificationIntentData(int id, AndroidNotification notification)
        {
            Id = id;
            Notification = notification;
        }

        public int Id { get; private set; }
        public AndroidNotification Notification { get; private set; }
    }

    public class AndroidNotificationCenter
    {
        private static readonly Dictionary<string, AndroidNotificationChannel> channels =
            new Dictionary<string, AndroidNotificationChannel>();
        private static readonly List<AndroidNotificationIntentData> scheduled = new List<AndroidNotificationIntentData>();
        private static int lastId;

        static AndroidNotificationCenter()
        {
            Engine.Resetting += () =>
            {
                channels.Clear();
                scheduled.Clear();
                lastId = 0;
            };
        }

        // The scheduled notifications in the order they were sent (id, notification).
        public static IReadOnlyList<AndroidNotificationIntentData> ScheduledNotifications
        {
            get { return scheduled; }
        }

        public static void RegisterNotificationChannel(AndroidNotificationChannel channel)
        {
            channels[channel.Id] = channel;
        }

        public static int SendNotification(AndroidNotification notification, string channelId)
        {
            lastId++;
            if (!channels.ContainsKey(channelId))
            {
                // As on Android 8+, a notification on an unregistered channel is dropped.
                Debug.LogWarning("Notification " + lastId + " dropped: no channel " + channelId);
                return lastId;
            }
            // The entry stays in the list after its FireTime passes and is never shown, unlike on
            // Android, which displays it at that time.
            scheduled.Add(new AndroidNotificationIntentData(lastId, notification));
            return lastId;
        }

        public static void CancelNotification(int id)
        {
            scheduled.RemoveAll(n => n.Id == id);
        }

        public static void CancelAllNotifications()
        {
            scheduled.Clear();
        }

        public static AndroidNotificationIntentData GetLastNotificationIntent()
        {
            return null;
        }
    }
}
