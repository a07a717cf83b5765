/*
 * Compares two floats with a relative tolerance of one part in 100000 of the larger magnitude.
 */
using System;

namespace DccCommandLineUtility
{
    public static class MathUtil
    {
        static public bool equalWithinEpsilon(float a, float b)
        {
            bool areEq = false;

            // For example, 100000 and 100001 pass because the bound is 1.00001, while 100000 and
            // 100002 fail. When both inputs are zero the bound is zero, so only exact equality
            // passes.
            if (Math.Abs(a - b) <= 1e-5f * Math.Max(Math.Abs(a), Math.Abs(b)))
            {
                areEq = true;
            }
            return areEq;
        }
    }
}
