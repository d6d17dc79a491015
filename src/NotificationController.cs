/*
 * Schedules Android local notifications and stores their ids in persistent game data. On start it
 * logs whether the app was opened from a notification and registers the channel. After that, every
 * 30 seconds it replaces all pending notifications with one inactivity reminder a day ahead. When
 * the app is paused it schedules a notification for when offline earnings reach their limit.
 */
using Unity.Notifications.Android;
using System;
using System.Collections;
using I2.Loc;
using mobi.garnodor.data;
using UnityEngine;

namespace mobi.garnodor
{
	public class NotificationController : MonoBehaviour
	{
		public enum NotificationType { Inactive, OfflineLimitReached }

		private const float NotificationCheckPeriod = 30;

		public static NotificationController Instance;

		private void Awake()
		{
			Instance = this;
		}

		private void Start()
		{
			// Non-null only when the app was launched by tapping a notification.
			var notificationIntentData = AndroidNotificationCenter.GetLastNotificationIntent();

			if (notificationIntentData != null)
			{
				AnalyticsWrapper.LogEvent("notificationClicked", null);
			}

			var c = new AndroidNotificationChannel()
			{
				Id = "tapandmerge_channel",
				Name = "tapandmerge_channel",
				Importance = Importance.High,
				Description = "Tap&Merge Notification",
			};
			AndroidNotificationCenter.RegisterNotificationChannel(c);

			StartCoroutine(HandleNotificationsRoutine());
		}

		private void OnApplicationPause(bool pauseStatus)
		{
			if(pauseStatus)
			{
				// Removes the previously scheduled limit notification by its stored id, so
				// repeated pauses leave only one.
				AndroidNotificationCenter.CancelNotification(GameDataController.Instance.persistentData.notificationData.offlineEarningsLimitId);
				// Offline progress runs at a tenth of real time.
				SendNotification(NotificationType.OfflineLimitReached,
					DateTime.Now.AddSeconds(GameDataController.Instance.CalculateTimeForOfflineEarningLimit() * 10));
			}
		}

		public void SendNotification(NotificationType type, DateTime time)
		{
			var myNotification = new AndroidNotification();

			string title = "";
			string desc = "";

			switch (type)
			{
				case NotificationType.Inactive:
					title = ScriptLocalization.NotificationInactiveTitle;
					desc = ScriptLocalization.NotificationInactiveDesc;
					break;
				case NotificationType.OfflineLimitReached:
					title = ScriptLocalization.NotificationOfflineLimitTitle;
					desc = ScriptLocalization.NotificationOfflineLimitDesc;
					break;
			}

			myNotification.Title = title;
			myNotification.Text = desc;
			myNotification.FireTime = time;
			// The type name goes into the payload, e.g. {"title": "Inactive", ...}.
			myNotification.IntentData = "{\"title\": \"" + type + "\", \"data\": \"200\" }";

			int id = AndroidNotificationCenter.SendNotification(myNotification, "tapandmerge_channel");

			// Ids are saved so a later pause can cancel the matching notification.
			switch (type)
			{
				case NotificationType.Inactive:
					GameDataController.Instance.persistentData.notificationData.inactiveId = id;
					break;
				case NotificationType.OfflineLimitReached:
					GameDataController.Instance.persistentData.notificationData.offlineEarningsLimitId = id;
					break;
			}
		}

		/// <summary>
		/// While the app runs, the inactivity reminder is pushed back every 30 seconds, so it fires
		/// only after a day without play; each pass also cancels any pending offline-limit
		/// notification.
		/// </summary>
		private IEnumerator HandleNotificationsRoutine()
		{
			while (true)
			{
				AndroidNotificationCenter.CancelAllNotifications();

				SendNotification(NotificationType.Inactive, DateTime.Now.AddDays(1));
				
				yield return new WaitForSeconds(NotificationCheckPeriod);
			}
		}
	}
}
