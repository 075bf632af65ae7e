/*
 * Holds five fixed unsigned ids, each under a name starting with Play_. Nothing here computes,
 * checks or changes them.
 */
namespace Natsu
{
    public static class Sounds
    {
        public static readonly uint Play_NatsuM2Mis = 480505659u;
        public static readonly uint Play_NatsuUtil = 843185819u;
        public static readonly uint Play_NatsuM1 = 1907826721u;
        public static readonly uint Play_NatsuM2 = 1907826722u;
        public static readonly uint Play_NatsuSpecial = 2084148840u;
    }
}
