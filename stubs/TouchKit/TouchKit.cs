// Replacement for the TouchKit plug-in (real work, small): tap recognizers fed each frame, by an object of
// their own, with the Input touches. A tap is one finger put down and lifted quickly inside boundaryFrame;
// when numberOfTapsRequired taps follow each other quickly, gestureRecognizedEvent fires.
using System;
using System.Collections.Generic;
using UnityEngine;

public struct TKRect
{
	public float x;
	public float y;
	public float width;
	public float height;

	public TKRect(float _x, float _y, float _width, float _height)
	{
		x = _x;
		y = _y;
		width = _width;
		height = _height;
	}

	public bool contains(Vector2 _point)
	{
		return _point.x >= x && _point.x <= x + width && _point.y >= y && _point.y <= y + height;
	}
}

public abstract class TKAbstractGestureRecognizer
{
	public TKRect? boundaryFrame;

	internal abstract void Recognize();
}

public class TKTapRecognizer : TKAbstractGestureRecognizer
{
	public int numberOfTapsRequired = 1;
	public float maxDurationForTapConsideration = 0.5f;
	public float maxDeltaMovementForTapConsideration = 20f;

	public event Action<TKTapRecognizer> gestureRecognizedEvent;

	private int taps;
	private float touchStartTime;
	private float lastTapTime = float.MinValue;
	private Vector2 touchStartPosition;

	/// <summary>
	/// Only one-finger touches count here: while no finger is down the tap count is kept, and two
	/// or more fingers reset it. TouchKit's own tap recognizer can be set to need several fingers
	/// at once, but this stub has no such setting.
	/// </summary>
	internal override void Recognize()
	{
		if(Input.touchCount != 1) {
			taps = Input.touchCount > 1 ? 0 : taps;
			return;
		}
		Touch touch = Input.GetTouch(0);
		if(touch.phase == TouchPhase.Began) {
			if((boundaryFrame.HasValue && !boundaryFrame.Value.contains(touch.position)) || Time.time - lastTapTime > maxDurationForTapConsideration) {
				taps = 0;
			}
			touchStartTime = Time.time;
			touchStartPosition = touch.position;
		} else if(touch.phase == TouchPhase.Ended) {
			if(Time.time - touchStartTime <= maxDurationForTapConsideration && Vector2.Distance(touch.position, touchStartPosition) <= maxDeltaMovementForTapConsideration
				&& (!boundaryFrame.HasValue || boundaryFrame.Value.contains(touch.position))) {
				taps++;
				lastTapTime = Time.time;
				if(taps >= numberOfTapsRequired) {
					taps = 0;
					if(gestureRecognizedEvent != null) {
						gestureRecognizedEvent(this);
					}
				}
			} else {
				taps = 0;
			}
		}
	}
}

public static class TouchKit
{
	private static readonly List<TKAbstractGestureRecognizer> recognizers = new List<TKAbstractGestureRecognizer>();
	private static Ticker ticker;

	public static void addGestureRecognizer(TKAbstractGestureRecognizer _recognizer)
	{
		if(ticker == null || ticker.IsGone) {
			ticker = Ticker.Create("~TouchKit", Update);
		}
		recognizers.Add(_recognizer);
	}

	public static void removeAllGestureRecognizers()
	{
		recognizers.Clear();
	}

	private static void Update()
	{
		foreach(TKAbstractGestureRecognizer recognizer in recognizers.ToArray()) {
			recognizer.Recognize();
		}
	}
}
