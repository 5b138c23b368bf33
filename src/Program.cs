internal partial class Module1
{
    [System.STAThread]
    internal static unsafe int Main()
    {
        int* p = (int*)@new(16);
        System.Console.WriteLine(((nint)p).ToString("x"));
        return 0;
    }
}
