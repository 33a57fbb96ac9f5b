/*
 * Shares one static Random instance for callers that need random numbers.
 */
using System;

namespace Atom.Core.Mathematics
{
    public static class MathUtils
    {
        public static Random Rnd = new Random();
    }
}
