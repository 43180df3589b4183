/*
 * Pairs an integer minimum and maximum; the constructor stores both without checking their order.
 */
using System;

namespace GARRALIA.SharedClasses
{
    public class Range
    {
        public int min;
        public int max;

        public Range(int _min, int _max)
        {
            min = _min;
            max = _max;
        }
    }
}
