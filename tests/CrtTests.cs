using Xunit;

public unsafe class CrtTests
{
    [Fact]
    public void HeapBlocksLieBelowTwoGiB()
    {
        void* p = Module1.@new(64);
        Assert.InRange((long)(nint)p, 1, int.MaxValue);
    }
}
