// Stand-in for the Unity engine: vectors, rotations, colours and random numbers.
using System;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;
		
		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}
		
		public static Vector2 operator *(Vector2 a, float d)
		{
			return new Vector2(a.x * d, a.y * d);
		}
	}
	
	public struct Vector3
	{
		public float x, y, z;
		
		public Vector3(float x, float y, float z = 0)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}
		
		public static Vector3 zero {
			get { return new Vector3(0, 0, 0); }
		}
		
		public static Vector3 up {
			get { return new Vector3(0, 1, 0); }
		}
		
		public static Vector3 forward {
			get { return new Vector3(0, 0, 1); }
		}
		
		public float magnitude {
			get { return (float)Math.Sqrt(Dot(this, this)); }
		}
		
		public Vector3 normalized {
			get { return magnitude > 1e-5f ? this / magnitude : zero; }
		}
		
		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}
		
		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}
		
		public static Vector3 operator -(Vector3 a)
		{
			return new Vector3(-a.x, -a.y, -a.z);
		}
		
		public static Vector3 operator *(Vector3 a, float d)
		{
			return new Vector3(a.x * d, a.y * d, a.z * d);
		}
		
		public static Vector3 operator /(Vector3 a, float d)
		{
			return new Vector3(a.x / d, a.y / d, a.z / d);
		}
		
		public static implicit operator Vector3(Vector2 v)
		{
			return new Vector3(v.x, v.y, 0);
		}
		
		public static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}
		
		public static float Dot(Vector3 a, Vector3 b)
		{
			return a.x * b.x + a.y * b.y + a.z * b.z;
		}
		
		public static float Distance(Vector3 a, Vector3 b)
		{
			return (a - b).magnitude;
		}
	}
	
	public struct Quaternion
	{
		public float x, y, z, w;
		
		public Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}
		
		public static Quaternion identity {
			get { return new Quaternion(0, 0, 0, 1); }
		}
		
		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
				a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}
		
		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			var u = new Vector3(q.x, q.y, q.z);
			var t = Vector3.Cross(u, v) * 2;
			return v + t * q.w + Vector3.Cross(u, t);
		}
		
		// Angles in degrees about z, then x, then y, as Unity gives them.
		public Vector3 eulerAngles {
			get {
				return new Vector3(
					Degrees(Math.Asin(Math.Max(-1, Math.Min(1, 2 * (w * x - y * z))))),
					Degrees(Math.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y))),
					Degrees(Math.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z))));
			}
		}
		
		static float Degrees(double radians)
		{
			return (float)((radians * 180 / Math.PI + 360) % 360);
		}
		
		public static Quaternion Inverse(Quaternion q)
		{
			return new Quaternion(-q.x, -q.y, -q.z, q.w);
		}
		
		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			var n = axis.normalized;
			var half = angle * Math.PI / 360;
			var s = (float)Math.Sin(half);
			return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(half));
		}
		
		public static Quaternion Euler(float x, float y, float z)
		{
			return AngleAxis(y, Vector3.up) * AngleAxis(x, new Vector3(1, 0, 0)) * AngleAxis(z, Vector3.forward);
		}
		
		public static float Angle(Quaternion a, Quaternion b)
		{
			var dot = Math.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w);
			return (float)(Math.Acos(Math.Min(dot, 1)) * 360 / Math.PI);
		}
		
		public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
		{
			if (Angle(from, to) <= maxDegreesDelta) {
				return to;
			}
			var turn = to * Inverse(from);
			var sign = turn.w < 0 ? -1 : 1;
			return AngleAxis(maxDegreesDelta, new Vector3(turn.x, turn.y, turn.z) * sign) * from;
		}
		
		// The rotation whose z axis is forward and whose y axis lies towards upwards.
		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
		{
			var f = forward.normalized;
			// A zero forward gives identity silently; Unity also gives identity but logs that the
			// viewing vector is zero.
			if (f.magnitude == 0) {
				return identity;
			}
			var r = Vector3.Cross(upwards, f).normalized;
			if (r.magnitude == 0) {
				r = Vector3.Cross(f.y != 0 ? Vector3.forward : Vector3.up, f).normalized;
			}
			var u = Vector3.Cross(f, r);
			var trace = r.x + u.y + f.z;
			if (trace > 0) {
				var s = (float)Math.Sqrt(trace + 1) * 2;
				return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4);
			}
			if (r.x > u.y && r.x > f.z) {
				var s = (float)Math.Sqrt(1 + r.x - u.y - f.z) * 2;
				return new Quaternion(s / 4, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
			}
			if (u.y > f.z) {
				var s = (float)Math.Sqrt(1 + u.y - r.x - f.z) * 2;
				return new Quaternion((u.x + r.y) / s, s / 4, (f.y + u.z) / s, (f.x - r.z) / s);
			}
			var t = (float)Math.Sqrt(1 + f.z - r.x - u.y) * 2;
			return new Quaternion((f.x + r.z) / t, (f.y + u.z) / t, t / 4, (r.y - u.x) / t);
		}
		
		public override string ToString()
		{
			return string.Format("({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
		}
	}
	
	public struct Color
	{
		public float r, g, b, a;
		
		public Color(float r, float g, float b, float a = 1)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
		
		public static Color green {
			get { return new Color(0, 1, 0); }
		}
		
		public static Color magenta {
			get { return new Color(1, 0, 1); }
		}
	}
	
	public static class Mathf
	{
		public static float Clamp(float value, float min, float max)
		{
			return value < min ? min : value > max ? max : value;
		}
		
		public static int CeilToInt(float f)
		{
			return (int)Math.Ceiling(f);
		}
	}
	
	// Starts from Random.seed, so that a run with the same seed and input repeats.
	public static class Random
	{
		static int seedValue;
		/// <summary>
		/// Until seed is set the numbers come from seed 0, so even an unseeded run repeats; Unity
		/// seeds its generator differently at each start.
		/// </summary>
		static System.Random numbers = new System.Random(0);
		
		public static int seed {
			get { return seedValue; }
			set {
				seedValue = value;
				numbers = new System.Random(value);
			}
		}
		
		public static int Range(int min, int max)
		{
			return numbers.Next(min, max);
		}
		
		/// <summary>
		/// NextDouble stays below 1, so max itself never comes back, whereas Unity's float Range
		/// includes max.
		/// </summary>
		public static float Range(float min, float max)
		{
			return min + (float)numbers.NextDouble() * (max - min);
		}
		
		public static Vector2 insideUnitCircle {
			get {
				var angle = numbers.NextDouble() * 2 * Math.PI;
				var radius = Math.Sqrt(numbers.NextDouble());
				return new Vector2((float)(radius * Math.Cos(angle)), (float)(radius * Math.Sin(angle)));
			}
		}
	}
}
