// Stands in for UnityEngine (Unity engine runtime): Random (xorshift128, seedable through Random.seed as in Unity 4).
namespace UnityEngine {
	public static class Random {
		static int _seed;
		static uint s0, s1, s2, s3;
		static Random() { seed = System.Environment.TickCount; }

		public static int seed {
			get { return _seed; }
			set {
				_seed = value;
				s0 = (uint)value; s1 = s0 * 1812433253u + 1; s2 = s1 * 1812433253u + 1; s3 = s2 * 1812433253u + 1;
			}
		}
		static uint Next() {
			uint t = s0 ^ (s0 << 11);
			s0 = s1; s1 = s2; s2 = s3;
			return s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
		}

		public static float value { get { return (Next() & 0x7FFFFF) / (float)0x7FFFFF; } }
		public static float Range(float min, float max) { return min + (max - min) * value; }
		public static int Range(int min, int max) {
			if (min == max) return min;
			if (min < max) return min + (int)(Next() % (uint)(max - min));
			return min - (int)(Next() % (uint)(min - max));
		}
	}
}
