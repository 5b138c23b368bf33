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
    static T* New<T>() where T : unmanaged => (T*)@new((uint)sizeof(T));
    static int I(void* p, int o) => *(int*)((nint)p + o);
    static string T(void* p, int o) => CStr((ATL.CStringT*)((nint)p + o));

    // CStrings "t" + offset at the slots (number fields too); Get reads them.
    static void* Set(void* p, params int[] slots)
    {
        // Offset 36 gets "t36", and so on, so after a copy Get shows which field was skipped or
        // moved.
        Array.ForEach(slots, o => SetCStr((ATL.CStringT*)((nint)p + o), "t" + o));
        return p;
    }

    static string Get(void* p, params int[] slots) => string.Join(" ", slots.Select(o => T(p, o)));

    static CSharedMemory* Shared(string name, delegate*<CSharedMemory*, int, void> start, int readOnly = 0, int size = 4096)
    {
        CSharedMemory* m = ConstructSharedMemory(New<CSharedMemory>(), "SeasPartsTest." + name, size);
        start(m, readOnly);
        return m;
    }

    // The second process answers byte 0 plus 1 in byte 1.
    public static void AnswerInChild()
    {
        // The view pointer is the int at +16; the parent writes 41 to byte 0 and expects 42 back
        // in byte 1.
        byte* view = (byte*)I(Shared("a", &Open), 16);
        view[1] = (byte)(*view + 1);
    }

    [Fact]
    public void SharedMemoryIsSharedBetweenObjectsAndProcesses()
    {
        // c creates a name that a already made, and missing opens one never made. big asks for an
        // 8192-byte view of the 4096-byte file a made, and the stub leaves that file at its size.
        CSharedMemory* a = Shared("a", &Create), b = Shared("a", &Open), c = Shared("a", &Create), missing = Shared("missing", &Open);
        CSharedMemory* r = Shared("a", &Open, 1), ro = Shared("ro", &Create, 1), big = Shared("a", &Create, 0, 8192);
        byte* view = (byte*)I(a, 16);
        *view = 41;
        Assert.Equal(41, *(byte*)I(b, 16));
        Close(b);
        Close(b);
        // +32 is 0 for a and 1 for c, whose name already existed. +40 holds error 2 for missing
        // and 5 for big, whose view is longer than the file. The closed b reads -1, 0 and 0.
        Assert.Equal(new[] { 0, 1, 1, 2, -1, 0, 0, 1, 1, 5, -1 }, new[] { I(a, 32), I(a, 36), I(c, 32), I(missing, 40), I(b, 12), I(b, 16), I(b, 40), I(r, 36), I(ro, 36), I(big, 40), I(big, 12) });
        string args = $"-r:{typeof(Module1).Assembly.Location} -r:{typeof(PartsTests).Assembly.Location} -e PartsTests.AnswerInChild();";
        // Byte 1 can become 42 only through the child's own mapping of the name, which shows that
        // two processes share it.
        Assert.True(Process.Start(new ProcessStartInfo("csharp", args) { UseShellExecute = false, EnvironmentVariables = { ["MONO_PATH"] = Path.GetDirectoryName(typeof(PartsTests).Assembly.Location) } }).WaitForExit(60000) && view[1] == 42);
        Destroy(a);
        Destroy(c);
        Destroy(ro);
    }

    [Fact]
    public void CopiesTakeEveryField()
    {
        int[] slots = { 36, 40, 44, 48, 64, 68, 72, 76, 80, 96, 100, 104, 120, 124, 140, 144, 148, 152, 168, 172, 176, 180, 184, 188, 192 };
        var gps = (CGpsData*)Set(Construct(New<CGpsData>()), slots);
        var copy = Construct(New<CGpsData>());
        Assert.Equal(Get(gps, slots), Get(Assign(copy, gps), slots));
        // SetSpeed copies the held CSpeed's texts at +12, +16 and +20 into slots +96, +100 and
        // +104; SetCourse copies +12 and +16 into +120 and +124.
        SetSpeed(copy, HoldPointer(New<hp>(), Set(Construct(New<CSpeed>()), 12, 16, 20)));
        SetCourse(copy, HoldPointer(New<hq>(), Set(Construct(New<CCourse>()), 12, 16)));
        Assert.Equal("t12 t16 t20 t12 t16", Get(copy, 96, 100, 104, 120, 124));
        // A port handle's every slot: +12, the block +16..+1015, +1016..+1048.
        slots = Enumerable.Range(3, 260).Select(i => i * 4).ToArray();
        var port = (CSerialPortHandle*)Set(Construct(New<CSerialPortHandle>()), slots);
        Assert.Equal(Get(port, slots), Get(Assign(Construct(New<CSerialPortHandle>()), port), slots));
    }

    [Fact]
    public void AtlArraysGrowByTheirRules()
    {
        var a = New<ATL.ic>();
        // ic is read as data at +0, count at +4 and capacity at +8; grow-by 16 allocates 16
        // elements for a count of 3.
        Assert.True(SetCount(a, 3, 16) && I(a, 8) == 16);
        ((int*)I(a, 0))[2] = 77;
        SetCount(a, 10, 0);
        // Steps of count / 8 within 4..1024, or the request; the contents stay.
        Assert.Equal(new[] { 20, 100, 112, 20000, 21024 }, new uint[] { 17, 100, 101, 20000, 20001 }.Select(n => SetCount(a, n, -1) ? I(a, 8) : 0));
        // Element 2 survives growth, the new element 16 is zero, and SetCount to 0 zeroes all
        // three fields.
        Assert.True(I(a, 4) == 20001 && ((int*)I(a, 0))[2] == 77 && ((int*)I(a, 0))[16] == 0 && SetCount(a, 0, -1) && I(a, 0) + I(a, 4) + I(a, 8) == 0);
        // The regular expression's 8-byte instructions from +4.
        var re = New<ATL.hf>();
        var code = (ATL.id*)((nint)re + 4);
        // 17 exceeds the 16 allocated, so 3 / 8 clamped to 4 gives a capacity of 20. Element 16,
        // at 8 bytes each, then sits 128 bytes past the data.
        Assert.True(SetCount(code, 3, 16) && SetCount(code, 17, 0) && I(code, 4) == 17 && I(code, 8) == 20);
        Assert.True((nint)GetAt(code, 16) == I(code, 0) + 128 && (nint)GetInstruction(re, 16) == I(code, 0) + 128);
        Assert.Throws<COMException>(() => { GetAt(code, 17); });
        Assert.Throws<COMException>(() => { GetInstruction(re, 17); });
        Reset(re);
        Assert.Equal(new[] { 0, 0, 0, 1 }, new[] { I(re, 4), I(re, 8), I(re, 12), I(re, 28) });
        var context = Construct(New<ATL.he>());
        Assert.True(Push(context, 5) == 1 && Push(context, 6) == 1 && ((int*)I(context, 0))[1] == 6);
    }

    // Vectors of CStrings (size 4) or std::strings (28), one for each group of items.
    static byte* Vec(int size, params string[] groups)
    {
        // Each vector has its first, last and end pointers at +12, +16 and +20. End equals last,
        // so the capacity equals the item count.
        var v = (byte*)@new((uint)(24 * groups.Length));
        for (int g = 0; g < groups.Length; g++)
        {
            string[] items = groups[g] == "" ? new string[0] : groups[g].Split(',');
            int first = (int)@new((uint)(size * items.Length));
            *(int*)(v + 24 * g + 12) = first;
            *(int*)(v + 24 * g + 16) = *(int*)(v + 24 * g + 20) = first + size * items.Length;
            for (int i = 0; i < items.Length; i++)
            {
                (size == 4 ? (Action<int, string>)((p, t) => SetCStr((ATL.CStringT*)p, t)) : (p, t) => SetStdStr((std.basic_string*)p, t))(first + i * size, items[i]);
            }
        }
        return v;
    }

    // The items of count vectors from v.
    static string Items(byte* v, int size, int count = 1) => string.Join(" ", Enumerable.Range(0, count).Select(g => string.Join(",", Enumerable.Range(0, (I(v + 24 * g, 16) - I(v + 24 * g, 12)) / size)
        .Select(i => size == 4 ? T((void*)I(v + 24 * g, 12), i * 4) : StdStr((std.basic_string*)(I(v + 24 * g, 12) + i * 28))))));

    [Theory]
    [InlineData(4)]
    [InlineData(28)]
    public void VectorAssignmentTakesEachBranch(int size)
    {
        void* target = New<std.ea>();
        // New storage, then shorter, then within the capacity.
        foreach (string items in new[] { "a,b,c", "x", "p,q,r" })
        {
            byte* source = Vec(size, items);
            Assert.True(size == 4 ? Assign((std.ea*)target, (std.ea*)source) == target : Assign((std.ce*)target, (std.ce*)source) == target);
            // The appended capacity stays 3: "a,b,c3", then "x3" after shrinking, then "p,q,r3" in
            // the kept storage.
            Assert.Equal(items + 3, Items((byte*)target, size) + (I(target, 20) - I(target, 12)) / size);
        }
    }

    [Fact]
    public void IniSectionsAndStringRangesCopyForwardAndBackward()
    {
        // Each section is three 24-byte vectors, so source + 2 spans all six.
        var source = (CIniFile.section*)Vec(28, "a0", "a1", "a2", "b0", "b1", "b2");
        var target = (CIniFile.section*)Vec(28, "", "", "", "", "", "");
        var row = (CIniFile.section*)Vec(28, "a0", "a1", "a2", "b0", "b1", "b2", "", "", "");
        Assert.True(CopyIniSections(source, source + 2, target, default, default, default) == target + 2);
        // Copying row[0..2) into the overlapping row[1..3) from the end moves b before a
        // overwrites it; the call returns row + 1.
        Assert.True(CopyIniSectionsBackward(row, row + 2, row + 3, default, default, default) == row + 1);
        Assert.Equal("a0 a1 a2 b0 b1 b2 | a0 a1 a2 a0 a1 a2 b0 b1 b2", Items((byte*)target, 28, 6) + " | " + Items((byte*)row, 28, 9));
        var list = New<std.cf>();
        *(int*)((nint)list + 12) = (int)row;
        *(int*)((nint)list + 16) = (int)(row + 3);
        Assert.True(At(list, 2) == row + 2);
        Assert.Throws<ArgumentException>(() => { At(list, 3); });

        byte* strings = Vec(28, "a,b,c,,");
        var s = (std.basic_string*)I(strings, 12);
        // Moves s[0..3) up one place, starting from the end, giving a,a,b,c and the empty fifth
        // string.
        Assert.True(CopyStringsBackward(s, s + 3, s + 4) == s + 1 && Items(strings, 28) == "a,a,b,c,");
        // Moves s[2..5) down one place, starting from the front, which restores a,b,c and two
        // empty strings.
        Assert.True(CopyStrings(s + 2, s + 5, s + 1) == s + 4 && Items(strings, 28) == "a,b,c,,");
    }

    [Fact]
    public void WindowArrayStoresAndLoadsThroughAnArchive()
    {
        string path = Path.GetTempFileName();
        eo* stored = New<eo>(), loaded = New<eo>();
        SetSize(stored, 3, -1);
        ((int*)I(stored, 4))[2] = 15;
        void Serialize(eo* e, bool load)
        {
            CArchive* ar = OpenArchive(path, load);
            SerializeCollection(e, ar);
            CloseArchive(ar);
        }
        Serialize(stored, false);
        Serialize(loaded, true);
        Assert.True(I(loaded, 8) == 3 && ((int*)I(loaded, 4))[2] == 15);
        // A file that ends in the elements.
        File.WriteAllBytes(path, new byte[] { 3, 0, 0, 0, 1, 0, 0, 0, 2 });
        // Nine bytes are too few for three elements, so loading throws with cause 3, MFC's
        // endOfFile.
        Assert.Equal(3, Assert.Throws<CArchiveException>(() => Serialize(loaded, true)).Cause);
        File.Delete(path);
    }

    [Fact]
    public void StringAndMemoryHelpers()
    {
        var buffer = (sbyte*)New<a.gh>();
        Assert.True(strcpy_s((a.gh*)buffer, Sz("hello")) == 0 && new string(buffer) == "hello");
        // The arguments are laid out as ints, with the %s one as a 32-bit pointer; "-5 ab ff" is 8
        // characters.
        int* args = stackalloc int[] { -5, (int)Sz("ab"), 255 };
        Assert.True(vsprintf_s((a.gl*)buffer, Sz("%d %s %x"), (sbyte*)args) == 8 && new string(buffer) == "-5 ab ff");
        sbyte* mixed = Sz("MiXeD");
        // Size 6 holds "MiXeD" and its terminator; size 5 does not and throws.
        Assert.True(cit(mixed, 6) == mixed && new string(mixed) == "mixed");
        // A CString is a 4-byte pointer to its characters, so the address of this int serves as
        // one.
        int text = (int)Sz("abc");
        Assert.True(Strncmp(Sz("abX"), Sz("abY"), 3) < 0 && Strnicmp(Sz("AbX"), Sz("aBx"), 3) == 0 && !NotEqual((ATL.CStringT*)&text, Sz("abc")) && NotEqual((ATL.CStringT*)&text, Sz("abd")));
        // Size 8 holds the 7 characters and the terminator; a null source or a 4-byte buffer
        // throws.
        cin(buffer, 8, Sz("1234567"), 8);
        Assert.Equal("1234567", new string(buffer));
        sbyte* sentence = Sz("$GPGGA,1");
        sbyte** input = &sentence;
        Assert.True(IsMatch(input, "^\\$GP") && !IsMatch(input, "^X"));
        Assert.Throws<CInvalidArgException>(() => { cit(mixed, 5); });
        Assert.Throws<CInvalidArgException>(() => cin(buffer, 8, null, 4));
        Assert.Throws<CInvalidArgException>(() => cin(buffer, 4, Sz("1234567"), 8));
        Assert.Throws<ArgumentException>(() => { IsMatch(input, "("); });
    }

    [Fact]
    public void HoldersReleaseOnce()
    {
        MemoryStream[] streams = Enumerable.Range(0, 5).Select(i => new MemoryStream()).ToArray();
        void* mutex = CreateMutexA(null, 0, Sz("SeasPartsTest.lock"));
        WaitForSingleObject(mutex, uint.MaxValue);
        nint[] h = streams.Select(NewHandle).Concat(new[] { (int)@new(8), (int)mutex }).Select(x => (nint)Hold(@new(8), x)).ToArray();
        // Each release runs twice, and the second must do nothing; releasing the stub mutex's
        // one-slot gate twice would throw.
        for (int twice = 0; twice < 2; twice++)
        {
            Reset((SharedTicket*)h[0]);
            Clear((ChannelHandle*)h[1]);
            Close((EventSlot*)h[2]);
            Finish((TimerHandle*)h[3]);
            Shutdown((SignalHandle*)h[4]);
            Free((QueueNode*)h[5]);
            Unlock((LockedHandle*)h[6]);
        }
        Assert.True(streams.All(m => !m.CanRead) && h.All(p => *(long*)p == 0));
        // The unlocked mutex is then taken by another holder of its name.
        void* other = CreateMutexA(null, 0, Sz("SeasPartsTest.lock"));
        // The second handle has its own gate but flocks the same file, and two opens cannot both
        // hold that lock, so this wait ends only if Unlock released it.
        Assert.True(Task.Run(() => WaitForSingleObject(other, uint.MaxValue)).Wait(5000));
    }

    [Fact]
    public void SmallMembersAndTheWrappedModule()
    {
        var document = New<CDocument>();
        SetModifiedFlag(document, 1);
        // Destroying twice must leave globalText at 0 without freeing it a second time.
        globalText = (int)Sz("kept until exit");
        InitializeGlobalText();
        DestroyGlobalText();
        DestroyGlobalText();
        int block = (int)@new(8), group = (int)@new(8);
        Assert.True(IsModified(document) == 1 && globalText == 0 && (int)GetMatchGroups((ATL.hj*)&group) == group);
        // Free zeroes the slot, so the second call finds nothing to free.
        Free((ATL.hi*)&block);
        Free((ATL.hi*)&block);
        Free((ATL.hj*)&group);
        Assert.True(block == 0 && group == 0);
        // A module found without loading it; a missing one.
        var loaded = ConstructDllWrapper(New<CDllIsolationWrapperBase>(), "libc.so.6");
        var missing = ConstructDllWrapper(New<CDllIsolationWrapperBase>(), "libnosuch.so.9");
        // libc.so.6 is already loaded in the test process, so the stub, which looks modules up
        // with RTLD_NOLOAD, finds it; libnosuch.so.9 gives null.
        HINSTANCE__* handle = GetWrappedModuleHandle(loaded);
        Assert.True(handle != null && GetWrappedModuleHandle(loaded) == handle && ((byte*)loaded)[8] == 0);
        Assert.True(GetWrappedModuleHandle(missing) == null && ((byte*)missing)[8] == 0);
    }
}
