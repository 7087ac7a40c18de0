// Replacement for the LeanTween plug-in (real work, small): value, local rotation and scale tweens, advanced
// each frame by an object of its own, with easing, update and complete callbacks and ping-pong loops.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Only two easings exist here, unlike LeanTween, whose LeanTweenType also has many others such as
/// easeOutQuad and easeInCubic.
/// </summary>
public enum LeanTweenType { linear, easeInOutQuad }

public class LTDescr
{
	internal GameObject target;
	internal Action<Vector3> apply;
	internal Vector3 from;
	internal Vector3 to;
	internal float duration;
	internal float elapsed;
	internal int loops;
	internal LeanTweenType ease;
	internal Action<float> onUpdate;
	internal Action onComplete;

	/// <summary>
	/// The update callback gets only the x component, which suits value tweens; rotation and scale
	/// tweens also call it with x alone.
	/// </summary>
	public LTDescr setOnUpdate(Action<float> _onUpdate) { onUpdate = _onUpdate; return this; }
	public LTDescr setOnComplete(Action _onComplete) { onComplete = _onComplete; return this; }
	public LTDescr setEase(LeanTweenType _ease) { ease = _ease; return this; }

	/// <summary>
	/// Swings back and forth; -1 loops for ever.
	/// </summary>
	public LTDescr setLoopPingPong(int _loops) { loops = _loops < 0 ? -1 : _loops * 2 - 1; return this; }

	/// <summary>
	/// Advances by _deltaTime; false once the tween has ended.
	/// </summary>
	internal bool Advance(float _deltaTime)
	{
		elapsed += _deltaTime;
		float ratio = duration > 0 ? Mathf.Clamp01(elapsed / duration) : 1;
		if(ease == LeanTweenType.easeInOutQuad) {
			ratio = ratio < 0.5f ? 2 * ratio * ratio : -1 + (4 - 2 * ratio) * ratio;
		}
		Vector3 value = from + (to - from) * ratio;
		apply(value);
		if(onUpdate != null) {
			onUpdate(value.x);
		}
		if(elapsed < duration) {
			return true;
		}
		if(loops != 0) {
			loops = loops > 0 ? loops - 1 : loops;
			elapsed = 0;
			Vector3 swap = from;
			from = to;
			to = swap;
			return true;
		}
		if(onComplete != null) {
			onComplete();
		}
		return false;
	}
}

public static class LeanTween
{
	private static readonly List<LTDescr> tweens = new List<LTDescr>();
	private static Ticker ticker;

	public static LTDescr value(GameObject _gameObject, float _from, float _to, float _time)
	{
		return Add(_gameObject, new Vector3(_from, 0, 0), new Vector3(_to, 0, 0), _time, _value => { });
	}

	public static LTDescr rotateLocal(GameObject _gameObject, Vector3 _to, float _time)
	{
		return Add(_gameObject, _gameObject.transform.localEulerAngles, _to, _time, _value => _gameObject.transform.localEulerAngles = _value);
	}

	public static LTDescr scale(GameObject _gameObject, Vector3 _to, float _time)
	{
		return Add(_gameObject, _gameObject.transform.localScale, _to, _time, _value => _gameObject.transform.localScale = _value);
	}

	public static bool isTweening(GameObject _gameObject)
	{
		return tweens.Exists(tween => tween.target == _gameObject);
	}

	public static void cancel(GameObject _gameObject)
	{
		tweens.RemoveAll(tween => tween.target == _gameObject);
	}

	private static LTDescr Add(GameObject _gameObject, Vector3 _from, Vector3 _to, float _time, Action<Vector3> _apply)
	{
		if(ticker == null || ticker.IsGone) {
			ticker = Ticker.Create("~LeanTween", Update);
		}
		LTDescr tween = new LTDescr { target = _gameObject, from = _from, to = _to, duration = _time, apply = _apply };
		tweens.Add(tween);
		return tween;
	}

	private static void Update()
	{
		foreach(LTDescr tween in tweens.ToArray()) {
			if(tweens.Contains(tween) && (tween.target.destroyed || !tween.Advance(Time.deltaTime))) {
				tweens.Remove(tween);
			}
		}
	}

	internal static void Reset()
	{
		tweens.Clear();
		ticker = null;
	}
}
