/*
 * Keeps pending notifications in the scheduled list. Each Notify method fixes an id, a delay and a
 * text. Schedule turns the delay into a fire time from DateTime.Now, swaps out the list entry with
 * that id and logs the result. NotifyDelivered builds its text from the item name plus an I18n
 * key, while the other methods choose between fixed Russian and English strings.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Local notifications: GameController schedules them on pause and cancels them on resume. Each
/// kind is scheduled at most once; scheduling it again replaces the earlier one.
/// </summary>
public class NotificationManager : MonoBehaviour {

	public class Notification {
		public string id;
		public DateTime fireTime;
		public string text;
	}

	public List<Notification> scheduled = new List<Notification>();

	/// <summary>
	/// 24 hours in seconds; movieDelay is one hour.
	/// </summary>
	const float getBackDelay = 24 * 60 * 60;
	const float movieDelay = 60 * 60;

	public void NotifyMmm(double secondsFromNow) {
		Schedule("mmm", secondsFromNow, Text("Скидка закончится через час!", "The discount ends in an hour!"));
	}

	public void NotifyGetBackToGame() {
		Schedule("getback", getBackDelay, Text("Студент скучает. Загляни к нему!", "Your student misses you. Come back!"));
	}

	public void NotifyMovie() {
		Schedule("movie", movieDelay, Text("Посмотри видео и получи 5 золота!", "Watch a video and get 5 gold!"));
	}

	public void NotifyDelivered(int secondsLeft, string itemName, bool isGirl) {
		// An item already due, or overdue, gets no notification.
		if (secondsLeft <= 0) {
			return;
		}
		Schedule("delivery", secondsLeft, itemName + I18n.Get(isGirl ? "delivery_girl" : "delivery_item").Value);
	}

	public void CancelAll() {
		Debug.Log("notifications cancelled: " + scheduled.Count);
		scheduled.Clear();
	}

	void Schedule(string id, double secondsFromNow, string text) {
		scheduled.RemoveAll(n => n.id == id);
		var notification = new Notification { id = id, fireTime = DateTime.Now.AddSeconds(secondsFromNow), text = text };
		scheduled.Add(notification);
		Debug.Log("notification scheduled at " + notification.fireTime + ": " + text);
	}

	/// <summary>
	/// Reads I18n.useEn, which stays false (Russian) until I18n.Load has run.
	/// </summary>
	static string Text(string ru, string en) {
		return I18n.useEn ? en : ru;
	}
}
