// Stand-in for the engine (Unity), which these machines lack: the value types and maths that src/
// calls.
using System;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	}

	public struct Bounds
	{
		public Vector3 min;
		public Vector3 max;
	}

	public static class Mathf
	{
		public static int Min(int a, int b)
		{
			return a < b ? a : b;
		}

		/// <summary>
		/// Reads an IEEE 754 half: 1 sign bit, 5 exponent bits biased by 15, 10 mantissa bits.
		/// </summary>
		public static float HalfToFloat(ushort val)
		{
			int exponent = (val >> 10) & 0x1F;
			int mantissa = val & 0x3FF;
			double value;
			if (exponent == 0)
			{
				value = mantissa * Math.Pow(2, -24);
			}
			else if (exponent == 31)
			{
				value = mantissa == 0 ? double.PositiveInfinity : double.NaN;
			}
			else
			{
				value = (1024 + mantissa) * Math.Pow(2, exponent - 25);
			}
			return (float)((val & 0x8000) != 0 ? -value : value);
		}
	}
}
