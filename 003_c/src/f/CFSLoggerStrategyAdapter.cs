/*
 * Mirrors a 16-byte native class, declaring only its first eight bytes.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace f
{
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    internal struct CFSLoggerStrategyAdapter
    {
        private long _data;
    }
}
