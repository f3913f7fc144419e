/*
 * Builds random version-4-style UUID strings of 36 lowercase hex characters with hyphens, drawing
 * from one shared Random.
 */
using System;

namespace Circuit
{
    public static class Uuid
    {
        static Random _rand = new Random();
        static char[] Xs = new []{ '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };
        static char[] Ys = new[] { '8', '9', 'a', 'b' };
        
        public static string NewUuid()
        {
            var u = new char[36];
            for(var i = 0; i < 36; i++)
                u[i] = Xs[_rand.Next(16)];
            // Fixed positions overwrite the random fill: hyphens go at 8, 13, 18 and 23, a 4 at
            // 14, and one of 8, 9, a or b at 19.
            u[8] = '-';
            u[13] = '-';
            u[14] = '4';
            u[18] = '-';
            u[19] = Ys[_rand.Next(4)];
            u[23] = '-';
            
            return new string(u);
        }
    }
}
