/*
 * Starts an analytics session on startup and logs a "Start" event. Its methods pass plain,
 * parameterised and timed events straight to FlurryAnalytics.
 */
using UnityEngine;
using System.Collections.Generic;
using Prime31;

public class AnalyticsManager : MonoBehaviour {

	void Start() {

		FlurryAnalytics.startSession("YOUR_FLURRY_API_KEY", false);
		LogEvent("Start");
	}

	public void LogEvent(string _event) {

		FlurryAnalytics.logEvent(_event);
	}

	public void LogEvent(string _event, Dictionary<string, string> _params) {

		FlurryAnalytics.logEvent(_event, _params);
	}

	public void LogTimedEventStart(string _event) {

		// A timed event stays open until LogTimedEventStop is called with the same name.
		FlurryAnalytics.logEvent(_event, true);
	}
	
	public void LogTimedEventStop(string _event) {

		FlurryAnalytics.endTimedEvent(_event);
	}
}
