// Stand-in for the C runtime: the clock, the Microsoft _vsnprintf, the string calls and C++ new and
// delete that the module makes.
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal partial class Module1 {
    /// <summary>
    /// Seconds since 1970 from the clock.
    /// </summary>
    internal static long _time64(nint timer) {
        return System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    /// <summary>
    /// The Microsoft _vsnprintf for %d %i %u %x %X %c %s and %%, each argument one 8-byte slot of
    /// argList as on x64. Writes at most count characters, with no terminator when the output fills
    /// count exactly, and returns -1 when it does not fit.
    /// </summary>
    internal static unsafe int _vsnprintf(sbyte* buffer, uint count, sbyte* format, sbyte* argList) {
        List<sbyte> output = new List<sbyte>();
        long* slot = (long*)argList;
        for (sbyte* f = format; *f != 0; f++) {
            if (*f != '%' || *(f + 1) == 0) {
                output.Add(*f);
                continue;
            }

            f++;
            string text;
            switch ((char)*f) {
                case 'd':
                case 'i':
                    text = ((int)*slot++).ToString();
                    break;
                case 'u':
                    text = ((uint)*slot++).ToString();
                    break;
                case 'x':
                    text = ((uint)*slot++).ToString("x");
                    break;
                case 'X':
                    text = ((uint)*slot++).ToString("X");
                    break;
                case 'c':
                    text = ((char)(byte)*slot++).ToString();
                    break;
                case 's':
                    text = "";
                    for (sbyte* s = *(sbyte**)slot++; *s != 0; s++) {
                        output.Add(*s);
                    }

                    break;
                default:
                    text = ((char)*f).ToString();
                    break;
            }

            foreach (char c in text) {
                output.Add((sbyte)c);
            }
        }

        for (int i = 0; i < output.Count && i < count; i++) {
            *(buffer + i) = output[i];
        }

        if (output.Count < count) {
            *(buffer + output.Count) = 0;
        }

        return output.Count <= count ? output.Count : -1;
    }

    internal static unsafe sbyte* strupr(sbyte* str) {
        for (sbyte* c = str; *c != 0; c++) {
            if (*c >= 'a' && *c <= 'z') {
                *c -= 32;
            }
        }

        return str;
    }

    /// <summary>
    /// The C runtime's strstr, on constant strings, which the C++ overload strstr calls: the first
    /// occurrence of subStr in str, or null.
    /// </summary>
    internal static unsafe sbyte* CrtStrstr(sbyte* str, sbyte* subStr) {
        for (sbyte* start = str; ; start++) {
            sbyte* a = start;
            sbyte* b = subStr;
            while (*b != 0 && *a == *b) {
                a++;
                b++;
            }

            if (*b == 0) {
                return start;
            }

            if (*start == 0) {
                return null;
            }
        }
    }

    /// <summary>
    /// C++ operator new: a zeroed block.
    /// </summary>
    internal static unsafe void* OperatorNew(uint size) {
        return NativeMemory.AllocZeroed(size);
    }

    /// <summary>
    /// C++ operator delete.
    /// </summary>
    internal static unsafe void delete(void* p) {
        NativeMemory.Free(p);
    }
}
