// Replacement for Prime31's Flurry analytics plug-in (real work, small): a session that keeps each event
// with its parameters, and the duration of timed events, and prints one line an event. Events logged before
// the session starts are dropped.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public static class FlurryAnalytics
	{
		public class LoggedEvent
		{
			public string name;
			public Dictionary<string, string> parameters;
			public bool timed;
			public float startTime;
			public float duration = -1;
		}

		/// <summary>
		/// The stand-in's own: every event of the session, in order.
		/// </summary>
		public static readonly List<LoggedEvent> events = new List<LoggedEvent>();
		private static bool sessionStarted;

		public static void startSession(string _apiKey, bool _enableCrashReporting)
		{
			sessionStarted = true;
		}

		public static void logEvent(string _eventName)
		{
			Log(_eventName, null, false);
		}

		public static void logEvent(string _eventName, Dictionary<string, string> _parameters)
		{
			Log(_eventName, _parameters, false);
		}

		public static void logEvent(string _eventName, bool _isTimed)
		{
			Log(_eventName, null, _isTimed);
		}

		public static void endTimedEvent(string _eventName)
		{
			LoggedEvent timed = events.FindLast(loggedEvent => loggedEvent.name == _eventName);
			if(timed != null && timed.timed && timed.duration < 0) {
				timed.duration = Time.time - timed.startTime;
				Console.WriteLine("[Flurry] " + _eventName + " ended after " + timed.duration + " s");
			}
		}

		private static void Log(string _eventName, Dictionary<string, string> _parameters, bool _timed)
		{
			if(sessionStarted) {
				events.Add(new LoggedEvent { name = _eventName, parameters = _parameters, timed = _timed, startTime = Time.time });
				Console.WriteLine("[Flurry] " + _eventName + (_parameters == null ? "" : " " + string.Join(", ", _parameters)));
			}
		}

		internal static void Reset()
		{
			events.Clear();
			sessionStarted = false;
		}
	}
}
