// Stand-in for ElvoDex's Taptic, the phone's haptics: it prints what it plays.
using System;

namespace ElvoDex
{
    public static class Taptic
    {
        public static void Light() => Console.WriteLine("[taptic] light");
    }
}
