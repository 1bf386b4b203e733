/*
 * Describes pond outlines as a polar radius per shape, with shape 1 squashed along z, and derives
 * fish orbits, a smoothstep ease and the bone coordinate that inverts KoiAssets.Pivot.
 */
using System;

namespace WaterGardensKoi
{
    internal static class KoiMath
    {
        internal static double Aspect(int shape) { return shape == 1 ? 0.65d : 1d; }
        internal static double Radius(int shape, double angle)
        {
            // Shape 2 dips to .6 at angle 0; the atan2 wrap keeps the Gaussian centred there for
            // any input angle.
            if (shape == 2) { angle = Math.Atan2(Math.Sin(angle), Math.Cos(angle)); return 1d - .4d * Math.Exp(-angle * angle / .32d); }
            return shape == 3 ? .9d + .07d * Math.Sin(3d * angle) + .03d * Math.Cos(5d * angle) : 1d;
        }
        internal static double Distance(int shape, double x, double z, double width)
        {
            x /= width * .5d; z /= width * .5d * Aspect(shape);
            // Returns 1 on the outline: shape 0, width 4, point (1, 0) gives .5.
            return Math.Sqrt(x * x + z * z) / Radius(shape, Math.Atan2(z, x));
        }
        internal static void Orbit(int shape, double width, double time, int index, double seed, out double x, out double z)
        {
            double direction = index % 2 == 0 ? 1d : -1d;
            double angle = time * (.12d + index * .009d) * direction + index * 1.8d + seed;
            // Orbits stay between .43 and .59 of the half-width times the outline radius.
            double magnitude = width * .5d * Radius(shape, angle) * (.51d + .08d * Math.Sin(time * .09d + index));
            x = Math.Cos(angle) * magnitude; z = Math.Sin(angle) * magnitude * Aspect(shape);
        }
        internal static double Blend(double elapsed, double seconds)
        {
            double x = Math.Max(0d, Math.Min(1d, elapsed / seconds));
            return x * x * (3d - 2d * x);
        }
        internal static double BoneCoordinate(double z) { return Math.Max(0d, Math.Min(5d, (.35d - z) / .16d)); }
    }
}
