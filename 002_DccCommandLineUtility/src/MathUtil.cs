using System;

namespace DccCommandLineUtility
{
    public static class MathUtil
    {
        static public bool equalWithinEpsilon(float a, float b)
        {
            bool areEq = false;

            if (Math.Abs(a - b) < float.Epsilon)
            {
                areEq = true;
            }
            return areEq;
        }
    }
}
