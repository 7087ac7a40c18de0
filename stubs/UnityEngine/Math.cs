// Stand-in for Unity's value types and maths (Vector2, Vector3, Quaternion, Color, Mathf, Random, Time):
// a plain stand-in computing as Unity does, Quaternion with Unity's Z, X, Y Euler order.
using System;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float _x, float _y) { x = _x; y = _y; }

		public static Vector2 zero { get { return new Vector2(0, 0); } }
		public static Vector2 one { get { return new Vector2(1, 1); } }
		public float magnitude { get { return Mathf.Sqrt(x * x + y * y); } }

		public void Normalize()
		{
			float length = magnitude;
			this = length > 1E-05f ? this / length : zero;
		}

		public static float Distance(Vector2 _a, Vector2 _b) { return (_a - _b).magnitude; }

		public static Vector2 MoveTowards(Vector2 _current, Vector2 _target, float _maxDistanceDelta)
		{
			Vector2 delta = _target - _current;
			float distance = delta.magnitude;
			return distance <= _maxDistanceDelta || distance == 0 ? _target : _current + delta / distance * _maxDistanceDelta;
		}

		/// <summary>
		/// Unity's critically damped spring over Time.deltaTime, per axis.
		/// </summary>
		public static Vector2 SmoothDamp(Vector2 _current, Vector2 _target, ref Vector2 _currentVelocity, float _smoothTime)
		{
			return new Vector2(Mathf.SmoothDamp(_current.x, _target.x, ref _currentVelocity.x, _smoothTime), Mathf.SmoothDamp(_current.y, _target.y, ref _currentVelocity.y, _smoothTime));
		}

		public static Vector2 operator +(Vector2 _a, Vector2 _b) { return new Vector2(_a.x + _b.x, _a.y + _b.y); }
		public static Vector2 operator -(Vector2 _a, Vector2 _b) { return new Vector2(_a.x - _b.x, _a.y - _b.y); }
		public static Vector2 operator -(Vector2 _a) { return new Vector2(-_a.x, -_a.y); }
		public static Vector2 operator *(Vector2 _a, float _d) { return new Vector2(_a.x * _d, _a.y * _d); }
		public static Vector2 operator /(Vector2 _a, float _d) { return new Vector2(_a.x / _d, _a.y / _d); }
		public static implicit operator Vector2(Vector3 _v) { return new Vector2(_v.x, _v.y); }
		public static implicit operator Vector3(Vector2 _v) { return new Vector3(_v.x, _v.y, 0); }
		public override string ToString() { return "(" + x.ToString("F2") + ", " + y.ToString("F2") + ")"; }
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float _x, float _y, float _z) { x = _x; y = _y; z = _z; }

		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
		public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
		public float magnitude { get { return Mathf.Sqrt(x * x + y * y + z * z); } }

		public static float Distance(Vector3 _a, Vector3 _b) { return (_a - _b).magnitude; }
		public static Vector3 Scale(Vector3 _a, Vector3 _b) { return new Vector3(_a.x * _b.x, _a.y * _b.y, _a.z * _b.z); }
		public static Vector3 Cross(Vector3 _a, Vector3 _b) { return new Vector3(_a.y * _b.z - _a.z * _b.y, _a.z * _b.x - _a.x * _b.z, _a.x * _b.y - _a.y * _b.x); }

		public static Vector3 operator +(Vector3 _a, Vector3 _b) { return new Vector3(_a.x + _b.x, _a.y + _b.y, _a.z + _b.z); }
		public static Vector3 operator -(Vector3 _a, Vector3 _b) { return new Vector3(_a.x - _b.x, _a.y - _b.y, _a.z - _b.z); }
		public static Vector3 operator -(Vector3 _a) { return new Vector3(-_a.x, -_a.y, -_a.z); }
		public static Vector3 operator *(Vector3 _a, float _d) { return new Vector3(_a.x * _d, _a.y * _d, _a.z * _d); }
		public static Vector3 operator /(Vector3 _a, float _d) { return new Vector3(_a.x / _d, _a.y / _d, _a.z / _d); }
		public override string ToString() { return "(" + x.ToString("F2") + ", " + y.ToString("F2") + ", " + z.ToString("F2") + ")"; }
	}

	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float _x, float _y, float _z, float _w) { x = _x; y = _y; z = _z; w = _w; }

		public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

		/// <summary>
		/// Degrees in 0 to 360, read back in Unity's order (Z first, then X, then Y).
		/// </summary>
		public Vector3 eulerAngles {
			get {
				float sinX = 2 * (w * x - y * z);
				float angleX = Math.Abs(sinX) >= 1 ? Math.Sign(sinX) * Mathf.PI / 2 : (float)Math.Asin(sinX);
				float angleY = (float)Math.Atan2(2 * (w * y + x * z), 1 - 2 * (x * x + y * y));
				float angleZ = (float)Math.Atan2(2 * (w * z + x * y), 1 - 2 * (x * x + z * z));
				return new Vector3(Degrees(angleX), Degrees(angleY), Degrees(angleZ));
			}
			set { this = Euler(value); }
		}

		private static float Degrees(float _radians)
		{
			float degrees = _radians * Mathf.Rad2Deg % 360f;
			return degrees < 0 ? degrees + 360f : degrees;
		}

		public static Quaternion Euler(Vector3 _euler)
		{
			return Axis(0, 1, 0, _euler.y) * Axis(1, 0, 0, _euler.x) * Axis(0, 0, 1, _euler.z);
		}

		public static Quaternion Euler(float _x, float _y, float _z)
		{
			return Euler(new Vector3(_x, _y, _z));
		}

		private static Quaternion Axis(float _x, float _y, float _z, float _degrees)
		{
			float half = _degrees * Mathf.Deg2Rad / 2;
			float sin = (float)Math.Sin(half);
			return new Quaternion(_x * sin, _y * sin, _z * sin, (float)Math.Cos(half));
		}

		/// <summary>
		/// The rotation whose forward is _forward and whose up lies as near _upwards as it can.
		/// </summary>
		public static Quaternion LookRotation(Vector3 _forward, Vector3 _upwards)
		{
			Vector3 f = _forward / _forward.magnitude;
			Vector3 r = Vector3.Cross(_upwards, f);
			if(r.magnitude < 1E-06f) {
				return identity;
			}
			r = r / r.magnitude;
			Vector3 u = Vector3.Cross(f, r);
			float trace = r.x + u.y + f.z;
			if(trace > 0) {
				float s = Mathf.Sqrt(trace + 1) * 2;
				return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4);
			}
			if(r.x > u.y && r.x > f.z) {
				float s = Mathf.Sqrt(1 + r.x - u.y - f.z) * 2;
				return new Quaternion(s / 4, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
			}
			if(u.y > f.z) {
				float s = Mathf.Sqrt(1 + u.y - r.x - f.z) * 2;
				return new Quaternion((u.x + r.y) / s, s / 4, (f.y + u.z) / s, (f.x - r.z) / s);
			}
			float t = Mathf.Sqrt(1 + f.z - r.x - u.y) * 2;
			return new Quaternion((f.x + r.z) / t, (f.y + u.z) / t, t / 4, (r.y - u.x) / t);
		}

		public static Quaternion Inverse(Quaternion _q) { return new Quaternion(-_q.x, -_q.y, -_q.z, _q.w); }

		public static Quaternion operator *(Quaternion _a, Quaternion _b)
		{
			return new Quaternion(
				_a.w * _b.x + _a.x * _b.w + _a.y * _b.z - _a.z * _b.y,
				_a.w * _b.y + _a.y * _b.w + _a.z * _b.x - _a.x * _b.z,
				_a.w * _b.z + _a.z * _b.w + _a.x * _b.y - _a.y * _b.x,
				_a.w * _b.w - _a.x * _b.x - _a.y * _b.y - _a.z * _b.z);
		}

		public static Vector3 operator *(Quaternion _q, Vector3 _v)
		{
			Vector3 axis = new Vector3(_q.x, _q.y, _q.z);
			Vector3 t = Vector3.Cross(axis, _v) * 2;
			return _v + t * _q.w + Vector3.Cross(axis, t);
		}
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float _r, float _g, float _b, float _a) { r = _r; g = _g; b = _b; a = _a; }
	}

	public struct Color32
	{
		public byte r;
		public byte g;
		public byte b;
		public byte a;

		public Color32(byte _r, byte _g, byte _b, byte _a) { r = _r; g = _g; b = _b; a = _a; }

		public static implicit operator Color(Color32 _c) { return new Color(_c.r / 255f, _c.g / 255f, _c.b / 255f, _c.a / 255f); }
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;

		public static float Sqrt(float _f) { return (float)Math.Sqrt(_f); }
		public static float Clamp(float _value, float _min, float _max) { return _value < _min ? _min : _value > _max ? _max : _value; }
		public static float Clamp01(float _value) { return Clamp(_value, 0, 1); }
		public static float Lerp(float _a, float _b, float _t) { return _a + (_b - _a) * Clamp01(_t); }
		public static int CeilToInt(float _f) { return (int)Math.Ceiling(_f); }

		public static float SmoothDamp(float _current, float _target, ref float _currentVelocity, float _smoothTime)
		{
			float omega = 2f / Math.Max(0.0001f, _smoothTime);
			float x = omega * Time.deltaTime;
			float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
			float change = _current - _target;
			float temp = (_currentVelocity + omega * change) * Time.deltaTime;
			_currentVelocity = (_currentVelocity - omega * temp) * exp;
			float output = _target + (change + temp) * exp;
			if(_target - _current > 0 == output > _target) {
				output = _target;
				_currentVelocity = 0;
			}
			return output;
		}
	}

	public static class Random
	{
		private static System.Random generator = new System.Random();

		/// <summary>
		/// Seeds System.Random. A given seed repeats this stub's own sequence, but not the numbers
		/// that Unity's generator gives for the same seed.
		/// </summary>
		public static void InitState(int _seed) { generator = new System.Random(_seed); }

		/// <summary>
		/// The top is excluded.
		/// </summary>
		public static int Range(int _min, int _max) { return _max <= _min ? _min : generator.Next(_min, _max); }

		/// <summary>
		/// Both ends are included.
		/// </summary>
		public static float Range(float _min, float _max) { return _min + (float)generator.NextDouble() * (_max - _min); }
	}

	public static class Time
	{
		/// <summary>
		/// This double clock is the stub's own. Only EngineLoop.Step advances it, by each step's
		/// delta, and Reset sets it to zero. So time and deltaTime stay fixed between steps,
		/// whereas Unity advances them itself every frame.
		/// </summary>
		internal static double timeExact;

		public static float deltaTime { get; internal set; }
		public static float time { get { return (float)timeExact; } }
		public static int frameCount { get; internal set; }
	}
}
