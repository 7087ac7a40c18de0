using System;
using UnityEngine;

public class HelperManager : MonoBehaviour {

	/// <summary>
	/// Seconds since 1 January 1970, UTC.
	/// </summary>
	public long UnixTimeNow() {

		return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}
}
