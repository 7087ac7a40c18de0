using UnityEngine;

/// <summary>
/// Pairs a level number with the minimum score that reaches it.
/// </summary>
public class Level {

	public byte level;
	public int minScore;

	public Level(byte _level, int _minScore) {
		level = _level;
		minScore = _minScore;
	}
}
