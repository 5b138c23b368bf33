// The document's close steps that OnCloseDocument calls, the workers' stop function and the
// release of a command thread's link to its channel block.
internal partial class Module1
{
    /// <summary>Every worker: sets the stop flag at +0, waits for the thread at +4, closes and
    /// zeroes its handle; nothing to do when no thread runs.</summary>
    private static unsafe void StopWorker(void* t, uint timeout)
    {
        int handle = *(int*)((nint)t + 4);
        if (handle != 0)
        {
            *(int*)t = 1;
            WaitForSingleObject((uint)handle, timeout);
            CloseHandle(handle);
            *(int*)((nint)t + 4) = 0;
        }
    }

    internal static unsafe void OutPortClose(CSeasTransceiverInterfaceDoc* e) => CloseTransceiverPort(e, 8236, 10828);

    /// <summary>Releases a link {+0 block, +4 count}: at the last release the channel block
    /// (its pending text CString at +0) and the count are freed; the link is zeroed.</summary>
    internal static unsafe void Destroy(RefCountedLink* e)
    {
        int* count = (int*)(*(int*)((nint)e + 4));
        if (count != null && --*count == 0)
        {
            Destroy((ATL.CStringT*)(*(int*)e));
            free(*(int*)e);
            free(count);
        }
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
    }
}
