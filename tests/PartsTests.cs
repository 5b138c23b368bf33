using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Xunit;
using static Module1;

public unsafe class PartsTests
{
    static sbyte* S(string s) => Sz(s);
    static void* New(int size) => @new((uint)size);
    static int I(void* p, int offset) => *(int*)((nint)p + offset);
    static string T(void* p, int offset) => CStr((ATL.TextHandle*)((nint)p + offset));
    static void SetT(void* p, int offset, string v) => SetCStr((ATL.TextHandle*)((nint)p + offset), v);
    static CSharedMemory* Shared(string name) => ConstructSharedMemory((CSharedMemory*)New(52), "SeasPartsTest." + name, 4096);

    /// <summary>The second process's part: opens the mapping and answers byte 0 plus 1 in byte 1.</summary>
    public static void AnswerInChild(string name)
    {
        CSharedMemory* m = Shared(name);
        cws(m, 0);
        byte* view = (byte*)I(m, 16);
        view[1] = (byte)(view[0] + 1);
        DestroySharedMemory(m);
    }

    [Fact]
    public void SharedMemoryIsSharedBetweenObjectsAndProcesses()
    {
        CSharedMemory* a = Shared("a"), b = Shared("a"), c = Shared("a");
        cwr(a, 0);
        Assert.Equal(new[] { 0, 1, 0 }, new[] { I(a, 32), I(a, 36), I(a, 40) });
        cws(b, 0);
        byte* va = (byte*)I(a, 16), vb = (byte*)I(b, 16);
        va[0] = 41;
        va[4095] = 7;
        Assert.True(va != vb && vb[0] == 41 && vb[4095] == 7);
        cwr(c, 0);
        Assert.True(I(c, 32) == 1 && *(byte*)I(c, 16) == 41);
        cwt(b);
        cwt(b);
        Assert.Equal(new[] { -1, 0, 0 }, new[] { I(b, 12), I(b, 16), I(b, 40) });
        // A second process, the C# shell under Mono, opens it by name.
        string program = typeof(Module1).Assembly.Location, tests = typeof(PartsTests).Assembly.Location;
        using (Process child = Process.Start(new ProcessStartInfo("csharp", $"-r:{program} -r:{tests} -e \"PartsTests.AnswerInChild(\\\"a\\\");\"") { UseShellExecute = false }))
        {
            Assert.True(child.WaitForExit(60000));
        }
        Assert.Equal(42, va[1]);
        DestroySharedMemory(a);
        DestroySharedMemory(b);
        DestroySharedMemory(c);
        Assert.False(File.Exists("/dev/shm/SeasPartsTest.a"));
        // Errors: a name that doesn't exist; a read-only mapping gives no view with full access.
        CSharedMemory* missing = Shared("missing"), readOnly = Shared("ro");
        cws(missing, 0);
        cwr(readOnly, 1);
        Assert.Equal(new[] { 0, 0, 2, 0, 0, 5 }, new[] { I(missing, 12), I(missing, 36), I(missing, 40), I(readOnly, 16), I(readOnly, 36), I(readOnly, 40) });
    }

    [Fact]
    public void GpsDataAssignmentCopiesEveryField()
    {
        int[] texts = { 36, 40, 44, 64, 68, 72, 96, 100, 120, 140, 144, 148, 168, 172, 176, 188 };
        int[] numbers = { 48, 76, 80, 104, 124, 152, 180, 184, 192 };
        CGpsData* source = ConstructGpsData((CGpsData*)New(196)), target = ConstructGpsData((CGpsData*)New(196));
        Assert.All(texts, o => SetT(source, o, "t" + o));
        Assert.All(numbers, o => *(int*)((nint)source + o) = o);
        Assert.True(cyx(target, source) == target);
        Assert.All(texts, o => Assert.Equal("t" + o, T(target, o)));
        Assert.All(numbers, o => Assert.Equal(o, I(target, o)));
        CSpeed* speed = ConstructSpeed((CSpeed*)New(24));
        CCourse* course = ConstructCourse((CCourse*)New(20));
        SetT(speed, 12, "5.5");
        SetT(speed, 16, "kn");
        *(int*)((nint)speed + 20) = 3;
        SetT(course, 12, "270");
        *(int*)((nint)course + 16) = 4;
        cyq(target, HoldSpeed((hp*)New(4), speed));
        cys(target, HoldCourse((hq*)New(4), course));
        Assert.Equal("5.5 kn 3 270 4", $"{T(target, 96)} {T(target, 100)} {I(target, 104)} {T(target, 120)} {I(target, 124)}");
    }

    [Fact]
    public void SerialPortHandleCopiesAll()
    {
        CSerialPortHandle* source = ConstructSerialPortHandle((CSerialPortHandle*)New(1052));
        CSerialPortHandle* target = ConstructSerialPortHandle((CSerialPortHandle*)New(1052));
        int[] texts = { 12, 1016, 1020, 1024, 1028, 1032, 1036, 1040 };
        Assert.All(texts, o => SetT(source, o, "s" + o));
        Assert.All(Enumerable.Range(16, 1000), i => ((byte*)source)[i] = (byte)i);
        *(int*)((nint)source + 1044) = 1234;
        *(int*)((nint)source + 1048) = 5;
        dco(target, source);
        Assert.All(texts, o => Assert.Equal("s" + o, T(target, o)));
        Assert.All(Enumerable.Range(16, 1000), i => Assert.Equal((byte)i, ((byte*)target)[i]));
        Assert.True((int)GetPortHandle(target) == 1234 && GetPortErrorCode(target) == 5);
    }

    [Fact]
    public void AtlArraysGrowByTheirRules()
    {
        ATL.ic* a = (ATL.ic*)New(16);
        Assert.True(crf(a, 3, 16) && I(a, 8) == 16);
        ((int*)I(a, 0))[2] = 77;
        crf(a, 10, 0);
        crf(a, 17, -1);
        Assert.Equal(new[] { 17, 20, 77, 0 }, new[] { I(a, 4), I(a, 8), ((int*)I(a, 0))[2], ((int*)I(a, 0))[16] });
        crf(a, 100, -1);
        crf(a, 101, -1);
        Assert.Equal(112, I(a, 8));
        crf(a, 20000, -1);
        crf(a, 20001, -1);
        Assert.Equal(21024, I(a, 8));
        crf(a, 0, -1);
        Assert.Equal(new[] { 0, 0, 0 }, new[] { I(a, 0), I(a, 4), I(a, 8) });
        crg(a);
        // The regular expression's instructions: 8-byte elements from +4, count at +8.
        ATL.hf* re = (ATL.hf*)New(32);
        ATL.id* code = (ATL.id*)((nint)re + 4);
        crh(code, 3, 16);
        crh(code, 17, 0);
        Assert.Equal(new[] { 17, 20 }, new[] { I(code, 4), I(code, 8) });
        Assert.True((nint)cri(code, 16) == I(code, 0) + 128 && (nint)coz(re, 16) == I(code, 0) + 128);
        Assert.Throws<COMException>(() => { cri(code, 17); });
        Assert.Throws<COMException>(() => { coz(re, 17); });
        cox(re);
        Assert.Equal(new[] { 0, 0, 0, 1 }, new[] { I(re, 4), I(re, 8), I(re, 12), I(re, 28) });
        ciu(re);
        crj(code);
        Assert.Throws<CInvalidArgException>(() => cro(null, (void**)New(8), 2));
    }

    static void* Fill(void* v, int size, params string[] items)
    {
        if (size == 4 ? bww((std.ea*)v, (uint)items.Length) : bus((std.ce*)v, (uint)items.Length))
        {
            foreach (string item in items)
            {
                if (size == 4)
                {
                    SetT((void*)I(v, 16), 0, item);
                }
                else
                {
                    SetStdStr((std.CopyableBlock*)I(v, 16), item);
                }
                *(int*)((nint)v + 16) += size;
            }
        }
        return v;
    }

    static string[] Items(void* v, int size) => Enumerable.Range(0, (I(v, 16) - I(v, 12)) / size)
        .Select(i => size == 4 ? T((void*)I(v, 12), i * 4) : StdStr((std.CopyableBlock*)(I(v, 12) + i * 28))).ToArray();

    [Theory]
    [InlineData(4)]
    [InlineData(28)]
    public void VectorAssignmentTakesEachBranch(int size)
    {
        void* target = New(24);
        // New storage, then shorter, then within the capacity, then new storage again, then empty.
        foreach (string[] items in new[] { new[] { "a", "b", "c" }, new[] { "x" }, new[] { "p", "q", "r" }, new[] { "1", "2", "3", "4" }, new string[0] })
        {
            void* source = Fill(New(24), size, items);
            if (size == 4)
            {
                cwa((std.ea*)target, (std.ea*)source);
            }
            else
            {
                dea((std.ce*)target, (std.ce*)source);
            }
            Assert.Equal(items, Items(target, size));
            Assert.Equal(items.Length % 4 == 0 ? 4 : 3, (I(target, 20) - I(target, 12)) / size);
        }
    }

    static byte* Sections(params string[] names)
    {
        byte* block = (byte*)New(72 * names.Length);
        for (int i = 0; i < 3 * names.Length; i++)
        {
            Fill(block + 24 * i, 28, names[i / 3] == null ? new string[0] : new[] { names[i / 3] + i % 3 });
        }
        return block;
    }

    static string Parts(byte* block, int count) => string.Join(" ", Enumerable.Range(0, count * 3).Select(i => string.Join(",", Items(block + 24 * i, 28))));

    [Fact]
    public void IniSectionsCopyForwardBackwardAndChecked()
    {
        byte* source = Sections("a", "b"), target = Sections(null, null), row = Sections("a", "b", null);
        var tags = (default(std.forward_iterator_tag), default(std._Nonscalar_ptr_iterator_tag), default(std._Range_checked_iterator_tag));
        Assert.True(deb((CIniFile.section*)source, (CIniFile.section*)(source + 144), (CIniFile.section*)target, tags.Item1, tags.Item2, tags.Item3) == target + 144);
        Assert.Equal("a0 a1 a2 b0 b1 b2", Parts(target, 2));
        Assert.True(CopyIniSectionsBackward((CIniFile.section*)row, (CIniFile.section*)(row + 144), (CIniFile.section*)(row + 216), tags.Item1, tags.Item2, tags.Item3) == row + 72);
        Assert.Equal("a0 a1 a2 a0 a1 a2 b0 b1 b2", Parts(row, 3));
        std.cf* list = (std.cf*)New(24);
        *(int*)((nint)list + 12) = (int)row;
        *(int*)((nint)list + 16) = (int)row + 216;
        Assert.True(ddj(list, 2) == row + 144);
        Assert.Throws<ArgumentException>(() => { ddj(list, 3); });
    }

    [Fact]
    public void StringRangesCopyForwardAndBackward()
    {
        std.CopyableBlock* s = (std.CopyableBlock*)New(5 * 28);
        SetStdStr(s, "a");
        SetStdStr(s + 1, "b");
        SetStdStr(s + 2, "c");
        Func<string> all = () => string.Join(",", Enumerable.Range(0, 5).Select(i => StdStr(s + i)));
        Assert.True(ddu(s, s + 3, s + 4) == s + 1);
        Assert.Equal("a,a,b,c,", all());
        Assert.True(ddr(s + 2, s + 5, s + 1) == s + 4);
        Assert.Equal("a,b,c,,", all());
    }

    [Fact]
    public void WindowArrayStoresAndLoadsThroughAnArchive()
    {
        string path = Path.GetTempFileName();
        foreach (int count in new[] { 3, 70000 })
        {
            eo* stored = (eo*)New(20), loaded = (eo*)New(20);
            dhl(stored, count, -1);
            Assert.All(Enumerable.Range(0, count), i => ((int*)I(stored, 4))[i] = i * 7 + 1);
            CArchive* ar = OpenArchive(path, false);
            SerializeCollection(stored, ar);
            CloseArchive(ar);
            Assert.Equal(count * 4 + (count < 0xFFFF ? 2 : 6), new FileInfo(path).Length);
            SerializeCollection(loaded, ar = OpenArchive(path, true));
            CloseArchive(ar);
            Assert.True(I(loaded, 8) == count && Enumerable.Range(0, count).All(i => ((int*)I(loaded, 4))[i] == i * 7 + 1));
        }
        // Cut short in the elements, then in the count; then a count no memory holds.
        foreach (byte[] bytes in new[] { new byte[] { 3, 0, 1, 0, 0, 0, 2 }, new byte[] { 0xFF, 0xFF, 1 }, new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x7F } })
        {
            File.WriteAllBytes(path, bytes);
            CArchive* ar = OpenArchive(path, true);
            Action load = () => SerializeCollection((eo*)New(20), ar);
            Assert.True(bytes.Length == 6 ? Assert.Throws<CMemoryException>(load) != null : Assert.Throws<CArchiveException>(load).Cause == 3);
            CloseArchive(ar);
        }
        File.Delete(path);
    }

    [Fact]
    public void StringAndMemoryHelpers()
    {
        sbyte* buffer = (sbyte*)New(1024);
        Assert.True(cfq((a.gh*)buffer, S("hello")) == 0 && new string(buffer) == "hello");
        Assert.Equal(34, cfq((a.gh*)buffer, S(new string('x', 1024))));
        int* args = stackalloc int[] { -5, (int)S("ab"), 255 };
        Assert.True(cib((a.gl*)buffer, S("%d %s %x"), (sbyte*)args) == 8 && new string(buffer) == "-5 ab ff");
        sbyte* mixed = S("MiXeD");
        Assert.True(cit(mixed, 6) == mixed && new string(mixed) == "mixed");
        Assert.Throws<CInvalidArgException>(() => { cit(mixed, 5); });
        Assert.True(cul(S("abcX"), S("abcY"), 3) == 0 && cul(S("abcX"), S("abcY"), 4) < 0);
        Assert.True(cum(S("ABC"), S("abd"), 2) == 0 && cul(S("ABC"), S("abd"), 2) != 0);
        ATL.TextHandle* text = (ATL.TextHandle*)New(4);
        SetCStr(text, "abc");
        Assert.True(!chi(text, S("abc")) && chi(text, S("abd")));
        cin(buffer, 8, S("1234567"), 8);
        Assert.Equal("1234567", new string(buffer));
        Assert.Throws<CInvalidArgException>(() => cin(buffer, 8, null, 4));
        Assert.Throws<CInvalidArgException>(() => cin(buffer, 4, S("1234567"), 8));
        sbyte* sentence = S("$GPGGA,1");
        sbyte** input = &sentence;
        Assert.True(cus(input, "^\\$GP") && !cus(input, "^X"));
        Assert.Throws<ArgumentException>(() => { cus(input, "("); });
    }

    [Fact]
    public void WrappedModuleIsFoundLoadedOrNull()
    {
        CDllIsolationWrapperBase* Wrapper(string name) => ConstructDllWrapper((CDllIsolationWrapperBase*)New(16), name);
        CDllIsolationWrapperBase* loaded = Wrapper("libc.so.6"), fresh = Wrapper("libutil.so.1"), missing = Wrapper("libnosuch.so.9");
        HINSTANCE__* handle = GetWrappedModuleHandle(loaded);
        Assert.True(handle != null && GetWrappedModuleHandle(loaded) == handle && ((byte*)loaded)[8] == 0);
        Assert.True(GetWrappedModuleHandle(fresh) != null && ((byte*)fresh)[8] == 1);
        Assert.True(GetWrappedModuleHandle(missing) == null && ((byte*)missing)[8] == 0);
    }

    [Fact]
    public void HoldersReleaseOnce()
    {
        MemoryStream[] held = Enumerable.Range(0, 5).Select(i => new MemoryStream()).ToArray();
        nint Held(int handle)
        {
            void* holder = New(8);
            Hold(holder, handle);
            return (nint)holder;
        }
        nint[] h = held.Select(m => Held(NewHandle(m))).ToArray();
        nint node = Held((int)New(8)), locked = Held((int)CreateMutexA(null, 1, S("SeasPartsTest.lock")));
        for (int twice = 0; twice < 2; twice++)
        {
            cnq((SharedTicket*)h[0]);
            cnt((ChannelHandle*)h[1]);
            cnz((EventSlot*)h[2]);
            cof((TimerHandle*)h[3]);
            coi((SignalHandle*)h[4]);
            coc((QueueNode*)node);
            cea((LockedHandle*)locked);
        }
        Assert.All(held, m => Assert.False(m.CanRead));
        Assert.All(h.Concat(new[] { node, locked }), p => Assert.Equal(0L, *(long*)p));
        // The unlocked mutex is then taken by another holder of its name.
        int other = (int)CreateMutexA(null, 0, S("SeasPartsTest.lock"));
        Assert.True(Task.Run(() => dyg((void*)other, uint.MaxValue)).Wait(5000));
    }

    [Fact]
    public void SmallMembers()
    {
        CDocument* document = (CDocument*)New(80);
        cip(document, 1);
        Assert.Equal(1, cio(document));
        fixed (int* global = &globalText)
        {
            SetCStr((ATL.TextHandle*)global, "kept until exit");
        }
        cir();
        cis();
        cis();
        Assert.Equal(0, globalText);
        int* block = (int*)New(4), group = (int*)New(4), node = (int*)New(4);
        *block = (int)New(8);
        *group = (int)New(8);
        *node = (int)New(8);
        Assert.Equal(*group, (int)cvk((ATL.hj*)group));
        cms((ATL.hi*)block);
        cms((ATL.hi*)block);
        cmv((ATL.hj*)group);
        com((std.hs*)node);
        Assert.True(*block == 0 && *group == 0);
    }
}
