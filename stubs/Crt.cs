// Stand-in for the C runtime of the original 32-bit program: a heap in one arena mapped below
// 2 GiB (so every pointer fits the 4-byte fields), the string and memory functions, atexit.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal partial class Module1
{
    [DllImport("libc", SetLastError = true)]
    internal static extern nint mmap(nint addr, nuint length, int prot, int flags, int fd, nint offset);

    [DllImport("libc", SetLastError = true)]
    internal static extern int munmap(nint addr, nuint length);

    private const int ArenaSize = 256 << 20;
    private static readonly object heapLock = new object();
    private static readonly Dictionary<int, Stack<int>> freeBlocks = new Dictionary<int, Stack<int>>();
    private static int arenaNext, arenaEnd;

    /// <summary>Maps length bytes at the first free address from hint upward, below 2 GiB.</summary>
    internal static nint MapLow(nint hint, nuint length, int flags, int fd)
    {
        // PROT_READ | PROT_WRITE; MAP_FIXED_NOREPLACE (0x100000) keeps every mapping below 2 GiB.
        for (nint at = hint; at < 0x7F000000; at += 0x1000000)
        {
            nint p = mmap(at, length, 3, flags | 0x100000, fd, 0);
            if (p == at)
            {
                return p;
            }
            if (p != -1)
            {
                munmap(p, length);
            }
        }
        throw new OutOfMemoryException("no address below 2 GiB is free");
    }

    private static unsafe int Allocate(uint size, bool zero)
    {
        int need = (int)((size + 15u) & ~15u) + 16;
        lock (heapLock)
        {
            if (arenaEnd == 0)
            {
                // MAP_PRIVATE | MAP_ANONYMOUS | MAP_NORESERVE
                arenaNext = (int)MapLow(0x10000000, ArenaSize, 0x4022, -1);
                arenaEnd = arenaNext + ArenaSize;
            }
            int block;
            if (freeBlocks.TryGetValue(need, out Stack<int> list) && list.Count > 0)
            {
                block = list.Pop();
                if (zero)
                {
                    MemZero((void*)(nint)(block + 16), (uint)need - 16);
                }
            }
            else
            {
                if (arenaNext + need > arenaEnd)
                {
                    return 0;
                }
                block = arenaNext;
                arenaNext += need;
            }
            *(int*)(nint)block = need;
            return block + 16;
        }
    }

    internal static unsafe void MemZero(void* p, uint n)
    {
        for (byte* b = (byte*)p; n > 0; n--)
        {
            *b++ = 0;
        }
    }

    /// <summary>
    /// This new zeroes the block and gives null when the arena is full, whereas C++ operator new
    /// does not zero memory and throws on failure.
    /// </summary>
    internal static unsafe void* @new(uint size) => (void*)(nint)Allocate(size, true);

    /// <summary>
    /// The product of count and size is not checked for overflow here, unlike calloc, which gives
    /// null when it overflows.
    /// </summary>
    internal static unsafe void* calloc(uint count, uint size) => (void*)(nint)Allocate(count * size, true);

    internal static unsafe void free(void* p) => free((uint)(nint)p);

    internal static unsafe void free(int p) => free((uint)p);

    internal static unsafe void free(uint p)
    {
        if (p == 0)
        {
            return;
        }
        int block = (int)p - 16;
        lock (heapLock)
        {
            int need = *(int*)(nint)block;
            if (!freeBlocks.TryGetValue(need, out Stack<int> list))
            {
                freeBlocks[need] = list = new Stack<int>();
            }
            list.Push(block);
        }
    }

    internal static void delete(int p) => free((uint)p);

    /// <summary>Runs the deleter on a half-built object; the exception then goes on.</summary>
    internal static unsafe void ___CxxCallUnwindDelDtor(delegate*<void*, void> deleter, void* p) => deleter(p);

    internal static unsafe void _atexit_m(delegate*<void> function)
    {
        nint f = (nint)function;
        // ProcessExit runs these handlers in the order they were added, whereas atexit runs its
        // functions in reverse order.
        AppDomain.CurrentDomain.ProcessExit += (s, a) => ((delegate*<void>)f)();
    }

    internal static void _invalid_parameter_noinfo() => throw new ArgumentException("invalid parameter");

    /// <summary>A C string as a .NET string.</summary>
    internal static unsafe string Str(sbyte* s) => s == null ? null : new string(s);

    /// <summary>A .NET string as a C string in the heap; the caller frees it.</summary>
    internal static unsafe sbyte* Sz(string s)
    {
        byte[] bytes = System.Text.Encoding.Default.GetBytes(s ?? "");
        byte* p = (byte*)@new((uint)bytes.Length + 1);
        Marshal.Copy(bytes, 0, (nint)p, bytes.Length);
        return (sbyte*)p;
    }

    internal static unsafe uint strlen(sbyte* s)
    {
        uint n = 0;
        while (s[n] != 0)
        {
            n++;
        }
        return n;
    }

    internal static unsafe int atoi(sbyte* s)
    {
        // Only space, tab, newline and carriage return are skipped, not the vertical tab or form
        // feed that isspace also takes; a value out of int range wraps here, where the Microsoft
        // CRT's atoi gives INT_MAX or INT_MIN.
        while (*s == ' ' || *s == '\t' || *s == '\n' || *s == '\r')
        {
            s++;
        }
        int sign = 1, value = 0;
        if (*s == '-' || *s == '+')
        {
            sign = *s++ == '-' ? -1 : 1;
        }
        while (*s >= '0' && *s <= '9')
        {
            value = unchecked(value * 10 + (*s++ - '0'));
        }
        return sign * value;
    }

    internal static unsafe int strcpy_s(sbyte* dest, uint size, sbyte* src)
    {
        // Failures only return the error code here; the CRT's strcpy_s first calls the invalid
        // parameter handler.
        if (dest == null || size == 0)
        {
            return 22;
        }
        if (src == null)
        {
            *dest = 0;
            return 22;
        }
        uint n = strlen(src);
        if (n >= size)
        {
            *dest = 0;
            return 34;
        }
        Buffer.MemoryCopy(src, dest, size, n + 1);
        return 0;
    }

    internal static unsafe int memcpy_s(void* dest, uint destSize, void* src, uint count)
    {
        if (count == 0)
        {
            return 0;
        }
        if (dest == null)
        {
            return 22;
        }
        if (src == null || destSize < count)
        {
            MemZero(dest, destSize);
            return src == null ? 22 : 34;
        }
        Buffer.MemoryCopy(src, dest, destSize, count);
        return 0;
    }

    internal static unsafe int memmove_s(void* dest, uint destSize, void* src, uint count)
    {
        if (count == 0)
        {
            return 0;
        }
        if (dest == null || src == null)
        {
            return 22;
        }
        if (destSize < count)
        {
            return 34;
        }
        Buffer.MemoryCopy(src, dest, destSize, count);
        return 0;
    }

    internal static unsafe int _strlwr_s(sbyte* s, uint size)
    {
        if (s == null)
        {
            return 22;
        }
        uint n = 0;
        while (n < size && s[n] != 0)
        {
            n++;
        }
        if (n == size)
        {
            return 22;
        }
        for (uint i = 0; i < n; i++)
        {
            s[i] = (sbyte)char.ToLowerInvariant((char)(byte)s[i]);
        }
        return 0;
    }

    internal static unsafe int strncmp(sbyte* a, sbyte* b, uint count) => Compare(a, b, count, false);

    internal static unsafe int _strnicmp(sbyte* a, sbyte* b, uint count) => Compare(a, b, count, true);

    private static unsafe int Compare(sbyte* a, sbyte* b, uint count, bool ignoreCase)
    {
        for (uint i = 0; i < count; i++)
        {
            int x = (byte)a[i], y = (byte)b[i];
            if (ignoreCase)
            {
                x = char.ToLowerInvariant((char)x);
                y = char.ToLowerInvariant((char)y);
            }
            if (x != y || x == 0)
            {
                return x - y;
            }
        }
        return 0;
    }

    /// <summary>vsprintf_s over a 32-bit argument list (4-byte slots) for %d, %x and %s.</summary>
    internal static unsafe int vsprintf_s(sbyte* dest, uint size, sbyte* format, sbyte* args)
    {
        if (dest == null || format == null || size == 0)
        {
            return -1;
        }
        var text = new System.Text.StringBuilder();
        int* slot = (int*)args;
        // Only %d, %x and %s are handled, with no flags or width: any other character after % is
        // written as it is, so "%5d" gives "5d" and uses no argument.
        for (sbyte* f = format; *f != 0; f++)
        {
            if (*f != '%')
            {
                text.Append((char)(byte)*f);
                continue;
            }
            switch ((char)*++f)
            {
                case 'd': text.Append(*slot++); break;
                case 'x': text.Append((*slot++).ToString("x")); break;
                case 's': text.Append(Str((sbyte*)(nint)(*slot++))); break;
                default: text.Append((char)(byte)*f); break;
            }
        }
        byte[] bytes = System.Text.Encoding.Default.GetBytes(text.ToString());
        if (bytes.Length >= size)
        {
            *dest = 0;
            return -1;
        }
        Marshal.Copy(bytes, 0, (nint)dest, bytes.Length);
        dest[bytes.Length] = 0;
        return bytes.Length;
    }
}
