using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public unsafe class ProgramTests
{
    [Fact]
    public void StartShowsTheCentredFrameAndExitEndsWithZeroAfterClosingTheDocument()
    {
        var run = new ProgramRun();
        Rectangle area = Screen.PrimaryScreen.WorkingArea;
        Rectangle bounds = run.Ui(() => run.Frame.Bounds);
        Assert.Equal(new Rectangle((area.Width - 850) / 2, (area.Height - 715) / 2, 850, 715), bounds);
        Assert.Equal(new[] { "&File", "&Help" }, run.Ui(() => run.Frame.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray()));
        var tabs = (TabControl)run.Ui(() => Module1.Window((CWnd*)((nint)run.View + 88)).Control);
        Assert.Equal(new[] { "Receiver", "Transmitter" }, run.Ui(() => tabs.TabPages.Cast<TabPage>().Select(p => p.Text).ToArray()));
        Assert.True(run.Ui(() => run.Item(run.Receiver, 1003).Visible));
        int doc = (int)run.Document;
        run.Menu("&File", "E&xit");
        Assert.True(run.Exited(5000));
        Assert.Equal(0, run.ExitCode);
        Assert.Empty(Module1.Window(run.Receiver).Timers);
    }
}
