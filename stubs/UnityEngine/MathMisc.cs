// Stand-in for UnityEngine's Mathf, Random (seedable) and LayerMask (names from a table the host can extend): only the members the project calls.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Epsilon = float.Epsilon;
        public const float Rad2Deg = (float)(180.0 / Math.PI);

        public static float Abs(float f) => Math.Abs(f);

        public static float Acos(float f) => (float)Math.Acos(f);

        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);

        public static float Log(float f, float p) => (float)Math.Log(f, p);

        public static float Min(float a, float b) => a < b ? a : b;

        public static int Min(int a, int b) => a < b ? a : b;

        public static float Max(float a, float b) => a > b ? a : b;

        public static int Max(int a, int b) => a > b ? a : b;

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

        public static int RoundToInt(float f) => (int)Math.Round(f);

        public static bool Approximately(float a, float b)
        {
            float tolerance = Max(1e-6f * Max(Abs(a), Abs(b)), Epsilon * 8f);
            return Abs(b - a) < tolerance;
        }

        public static float DeltaAngle(float current, float target)
        {
            float d = (target - current) % 360f;
            if (d < 0f) d += 360f;
            if (d > 180f) d -= 360f;
            return d;
        }
    }

    public static class Random
    {
        private static uint s0, s1, s2, s3;

        static Random()
        {
            // Seeding with 0 here makes every run produce the same sequence until InitState is
            // called, whereas Unity seeds its generator from an arbitrary value at startup, so its
            // sequence differs between runs.
            InitState(0);
        }

        /// <summary>
        /// The four state words are filled by a splitmix-style mixer, so a given seed does not
        /// reproduce the numbers that Unity's Random gives for the same seed, although the xorshift
        /// step in Next is the same kind of generator.
        /// </summary>
        public static void InitState(int seed)
        {
            ulong z = (uint)seed;
            s0 = Mix(ref z);
            s1 = Mix(ref z);
            s2 = Mix(ref z);
            s3 = Mix(ref z);
            if ((s0 | s1 | s2 | s3) == 0) s0 = 1;
        }

        public static float value => (Next() & 0xFFFFFFu) / 16777215f;

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive > minInclusive)
                return (int)(minInclusive + Next() % ((long)maxExclusive - minInclusive));
            if (maxExclusive < minInclusive)
                return (int)(minInclusive - Next() % ((long)minInclusive - maxExclusive));
            return minInclusive;
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                double z = 2.0 * value - 1.0;
                double phi = 2.0 * Math.PI * value;
                double r = Math.Sqrt(Math.Max(0.0, 1.0 - z * z));
                return new Vector3((float)(r * Math.Cos(phi)), (float)(r * Math.Sin(phi)), (float)z);
            }
        }

        private static uint Mix(ref ulong z)
        {
            z += 0x9E3779B97F4A7C15UL;
            ulong v = z;
            v = (v ^ (v >> 30)) * 0xBF58476D1CE4E5B9UL;
            v = (v ^ (v >> 27)) * 0x94D049BB133111EBUL;
            v ^= v >> 31;
            return (uint)(v >> 32);
        }

        private static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1;
            s1 = s2;
            s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }
    }

    [Serializable]
    public struct LayerMask
    {
        private int mask;

        private static readonly string[] names = CreateNames();


        public static implicit operator int(LayerMask m) => m.mask;

        public static implicit operator LayerMask(int intVal) => new LayerMask { mask = intVal };

        /// <summary>
        /// Unity has no such member, because its layer names come from the project's layer
        /// settings; here NameToLayer and GetMask know only the built-in names in CreateNames plus
        /// whatever this method adds.
        /// </summary>
        public static void SetLayerName(int layer, string layerName)
        {
            if (layer < 0 || layer > 31) throw new ArgumentOutOfRangeException(nameof(layer));
            lock (names)
            {
                for (int i = 0; i < 32; i++)
                    if (names[i] == layerName) names[i] = null;
                names[layer] = string.IsNullOrEmpty(layerName) ? null : layerName;
            }
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (names)
            {
                for (int i = 0; i < 32; i++)
                    if (names[i] == layerName) return i;
            }
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int result = 0;
            foreach (var n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer != -1) result |= 1 << layer;
            }
            return result;
        }

        private static string[] CreateNames()
        {
            var table = new string[32];
            table[0] = "Default";
            table[1] = "TransparentFX";
            table[2] = "Ignore Raycast";
            table[4] = "Water";
            table[5] = "UI";
            return table;
        }
    }
}
