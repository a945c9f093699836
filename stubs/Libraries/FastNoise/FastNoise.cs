// Stand-in for FastNoise (the FastNoise C# noise library): seeded simplex gradient noise in 2D and 3D, summed over fractal
// octaves (fBm: each octave at twice the frequency and half the amplitude of the one before), scaled back to about [-1, 1].
// The same seed, frequency and octaves give the same values.
using System;

/// <summary>
/// Sums seeded simplex noise over the octaves in 2D or 3D and divides by the summed amplitudes, and
/// the setters only change the fields that GetNoise reads on its next call.
/// </summary>
public class FastNoise
{
    public enum NoiseType
    {
        SimplexFractal
    }

    const float Lacunarity = 2f;
    const float Gain = 0.5f;

    int _seed;
    /// <summary>
    /// Starts at 1 in this stub, so with no SetFrequency call one unit of input spans one lattice
    /// cell; the FastNoise library starts at 0.01.
    /// </summary>
    float _frequency = 1f;
    /// <summary>
    /// Starts at one octave in this stub, while the FastNoise library defaults to three.
    /// </summary>
    int _octaves = 1;
    NoiseType _noiseType = NoiseType.SimplexFractal;

    public FastNoise(int seed)
    {
        _seed = seed;
    }

    public void SetSeed(int seed) { _seed = seed; }
    public void SetFrequency(float frequency) { _frequency = frequency; }
    public void SetFractalOctaves(int octaves) { _octaves = octaves; }
    public void SetNoiseType(NoiseType noiseType) { _noiseType = noiseType; }

    public float GetNoise(float x, float y)
    {
        x *= _frequency;
        y *= _frequency;
        float sum = 0f, amplitude = 1f, bound = 0f;
        for (int i = 0; i < Math.Max(1, _octaves); i++) {
            sum += Simplex2(_seed + i, x, y) * amplitude;
            bound += amplitude;
            x *= Lacunarity;
            y *= Lacunarity;
            amplitude *= Gain;
        }
        return sum / bound;
    }

    public float GetNoise(float x, float y, float z)
    {
        x *= _frequency;
        y *= _frequency;
        z *= _frequency;
        float sum = 0f, amplitude = 1f, bound = 0f;
        for (int i = 0; i < Math.Max(1, _octaves); i++) {
            sum += Simplex3(_seed + i, x, y, z) * amplitude;
            bound += amplitude;
            x *= Lacunarity;
            y *= Lacunarity;
            z *= Lacunarity;
            amplitude *= Gain;
        }
        return sum / bound;
    }

    // Mixes the seed and the lattice coordinates into well-spread bits.
    static int Hash(int seed, int x, int y, int z)
    {
        unchecked {
            uint h = (uint)seed ^ (uint)(x * 73856093) ^ (uint)(y * 19349663) ^ (uint)(z * 83492791);
            h ^= h >> 16;
            h *= 0x7feb352d;
            h ^= h >> 15;
            h *= 0x846ca68b;
            h ^= h >> 16;
            return (int)(h & 0x7fffffff);
        }
    }

    static int FastFloor(float f) { return f >= 0f ? (int)f : (int)f - 1; }

    // 2D: eight unit gradients, evenly spread around the circle.
    static readonly float[] Grad2X = { 1f, 0.70710678f, 0f, -0.70710678f, -1f, -0.70710678f, 0f, 0.70710678f };
    static readonly float[] Grad2Y = { 0f, 0.70710678f, 1f, 0.70710678f, 0f, -0.70710678f, -1f, -0.70710678f };

    static float Corner2(int seed, int i, int j, float x, float y)
    {
        float t = 0.5f - x * x - y * y;
        if (t <= 0f) {
            return 0f;
        }
        int g = Hash(seed, i, j, 0) & 7;
        t *= t;
        return t * t * (Grad2X[g] * x + Grad2Y[g] * y);
    }

    static float Simplex2(int seed, float x, float y)
    {
        const float Skew = 0.36602540378f;   // (sqrt(3) - 1) / 2
        const float Unskew = 0.21132486540f; // (3 - sqrt(3)) / 6

        float s = (x + y) * Skew;
        int i = FastFloor(x + s);
        int j = FastFloor(y + s);
        float t = (i + j) * Unskew;
        float x0 = x - (i - t);
        float y0 = y - (j - t);

        int i1 = x0 > y0 ? 1 : 0;
        int j1 = 1 - i1;

        float x1 = x0 - i1 + Unskew;
        float y1 = y0 - j1 + Unskew;
        float x2 = x0 - 1f + 2f * Unskew;
        float y2 = y0 - 1f + 2f * Unskew;

        float n = Corner2(seed, i, j, x0, y0) + Corner2(seed, i + i1, j + j1, x1, y1) + Corner2(seed, i + 1, j + 1, x2, y2);
        return n * Scale2;
    }

    // 3D: the twelve gradients towards the edge midpoints of a cube.
    static readonly float[] Grad3X = { 1f, -1f, 1f, -1f, 1f, -1f, 1f, -1f, 0f, 0f, 0f, 0f };
    static readonly float[] Grad3Y = { 1f, 1f, -1f, -1f, 0f, 0f, 0f, 0f, 1f, -1f, 1f, -1f };
    static readonly float[] Grad3Z = { 0f, 0f, 0f, 0f, 1f, 1f, -1f, -1f, 1f, 1f, -1f, -1f };

    static float Corner3(int seed, int i, int j, int k, float x, float y, float z)
    {
        float t = 0.6f - x * x - y * y - z * z;
        if (t <= 0f) {
            return 0f;
        }
        int g = Hash(seed, i, j, k) % 12;
        t *= t;
        return t * t * (Grad3X[g] * x + Grad3Y[g] * y + Grad3Z[g] * z);
    }

    static float Simplex3(int seed, float x, float y, float z)
    {
        const float Skew = 1f / 3f;
        const float Unskew = 1f / 6f;

        float s = (x + y + z) * Skew;
        int i = FastFloor(x + s);
        int j = FastFloor(y + s);
        int k = FastFloor(z + s);
        float t = (i + j + k) * Unskew;
        float x0 = x - (i - t);
        float y0 = y - (j - t);
        float z0 = z - (k - t);

        // Which of the six tetrahedra of the skewed cube holds the point: step along the largest offset first.
        int i1, j1, k1, i2, j2, k2;
        if (x0 >= y0) {
            if (y0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
            else if (x0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 0; k2 = 1; }
            else { i1 = 0; j1 = 0; k1 = 1; i2 = 1; j2 = 0; k2 = 1; }
        } else {
            if (y0 < z0) { i1 = 0; j1 = 0; k1 = 1; i2 = 0; j2 = 1; k2 = 1; }
            else if (x0 < z0) { i1 = 0; j1 = 1; k1 = 0; i2 = 0; j2 = 1; k2 = 1; }
            else { i1 = 0; j1 = 1; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
        }

        float x1 = x0 - i1 + Unskew, y1 = y0 - j1 + Unskew, z1 = z0 - k1 + Unskew;
        float x2 = x0 - i2 + 2f * Unskew, y2 = y0 - j2 + 2f * Unskew, z2 = z0 - k2 + 2f * Unskew;
        float x3 = x0 - 1f + 3f * Unskew, y3 = y0 - 1f + 3f * Unskew, z3 = z0 - 1f + 3f * Unskew;

        float n = Corner3(seed, i, j, k, x0, y0, z0)
                + Corner3(seed, i + i1, j + j1, k + k1, x1, y1, z1)
                + Corner3(seed, i + i2, j + j2, k + k2, x2, y2, z2)
                + Corner3(seed, i + 1, j + 1, k + 1, x3, y3, z3);
        return n * Scale3;
    }

    // Bring the largest possible sums of the corner kernels to about 1.
    const float Scale2 = 99.2f;
    const float Scale3 = 32f;
}
