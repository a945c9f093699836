// Stand-in for AccidentalNoise.ImplicitFractal (the Accidental Noise Library, C# port): a seeded fractal of simplex noise.
// MULTI is a multiplicative multifractal: the octaves (each at twice the frequency and half the weight of the one before)
// multiply together as (1 + weight * noise), so detail is strong where the lower octaves are high and faint where they are low.
using System;

namespace AccidentalNoise
{
    public enum FractalType
    {
        MULTI
    }

    public enum BasisType
    {
        SIMPLEX
    }

    // How a lattice-based basis blends between lattice points; the simplex basis blends by its own radial falloff instead.
    public enum InterpolationType
    {
        QUINTIC
    }

    public class ImplicitFractal
    {
        const double Lacunarity = 2.0;
        const double Gain = 0.5;

        private readonly FractalType _fractalType;
        private readonly BasisType _basisType;
        private readonly InterpolationType _interpolationType;
        private readonly int _octaves;
        private readonly double _frequency;
        private readonly int _seed;

        public ImplicitFractal(FractalType fractalType, BasisType basisType, InterpolationType interpolationType, int octaves, double frequency, int seed)
        {
            _fractalType = fractalType;
            _basisType = basisType;
            _interpolationType = interpolationType;
            _octaves = octaves;
            _frequency = frequency;
            _seed = seed;
        }

        public double Get(double x, double y)
        {
            x *= _frequency;
            y *= _frequency;
            double value = 1.0;
            double weight = 1.0;
            for (int i = 0; i < Math.Max(1, _octaves); i++) {
                value *= 1.0 + weight * Simplex(_seed + i * 1013, x, y);
                x *= Lacunarity;
                y *= Lacunarity;
                weight *= Gain;
            }
            return value;
        }

        static int Hash(int seed, int i, int j)
        {
            unchecked {
                uint h = (uint)seed * 0x9e3779b1 + (uint)i * 0x85ebca77 + (uint)j * 0xc2b2ae3d;
                h ^= h >> 15;
                h *= 0x2c1b3c6d;
                h ^= h >> 12;
                h *= 0x297a2d39;
                h ^= h >> 15;
                return (int)(h & 0x7fffffff);
            }
        }

        // Simplex noise in 2D with sixteen unit gradients; about [-1, 1].
        static double Simplex(int seed, double x, double y)
        {
            double skew = (Math.Sqrt(3.0) - 1.0) / 2.0;
            double unskew = (3.0 - Math.Sqrt(3.0)) / 6.0;

            double s = (x + y) * skew;
            int i = (int)Math.Floor(x + s);
            int j = (int)Math.Floor(y + s);
            double t = (i + j) * unskew;
            double x0 = x - (i - t);
            double y0 = y - (j - t);
            int i1 = x0 > y0 ? 1 : 0;
            int j1 = 1 - i1;

            double n = Corner(seed, i, j, x0, y0)
                     + Corner(seed, i + i1, j + j1, x0 - i1 + unskew, y0 - j1 + unskew)
                     + Corner(seed, i + 1, j + 1, x0 - 1.0 + 2.0 * unskew, y0 - 1.0 + 2.0 * unskew);
            return n * 99.2;
        }

        static double Corner(int seed, int i, int j, double x, double y)
        {
            double t = 0.5 - x * x - y * y;
            if (t <= 0.0) {
                return 0.0;
            }
            double angle = (Hash(seed, i, j) & 15) * (Math.PI / 8.0);
            t *= t;
            return t * t * (Math.Cos(angle) * x + Math.Sin(angle) * y);
        }
    }
}
