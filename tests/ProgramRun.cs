using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The program started as its Main starts it, on a thread of its own, under the display of the test run.</summary>
internal sealed unsafe class ProgramRun : IDisposable
{
    private readonly Thread thread;
    public int ExitCode = -1;

    public ProgramRun()
    {
        Module1.theMainFrame = null;
        thread = new Thread(() => ExitCode = Module1.Main()) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        Assert.True(SpinWait.SpinUntil(() => Frame?.IsHandleCreated == true && Frame.Visible, 20000));
    }

    public Form Frame => (Form)Module1.Window(Module1.theMainFrame)?.Control;

    public CWnd* View => (CWnd*)(nint)(*(int*)((nint)Module1.theMainFrame + 88));

    public CWnd* Receiver => (CWnd*)((nint)View + 184);

    public CWnd* Transmitter => (CWnd*)((nint)View + 3392);

    public CSeasTransceiverInterfaceDoc* Document => Module1.theDocument;

    /// <summary>Runs the action on the program's thread, as a message would.</summary>
    public T Ui<T>(Func<T> action) => (T)Frame.Invoke(action);

    public void Ui(Action action) => Frame.Invoke(action);

    public Control Item(CWnd* dialog, int id) => Ui(() => Module1.Item(dialog, id));

    /// <summary>A user's click on a check box or radio button of a page.</summary>
    public void Click(CWnd* dialog, int id) => Ui(() =>
    {
        Control control = Module1.Item(dialog, id);
        if (control is RadioButton radio)
        {
            radio.PerformClick();
            return;
        }
        ((CheckBox)control).Checked ^= true;
        Module1.WindowProc(*(int*)((nint)dialog + 32), Module1.WM_COMMAND, Module1.BN_CLICKED << 16 | (uint)id, (int)control.Tag);
    });

    /// <summary>A user's choice in a combo box of a page.</summary>
    public void Choose(CWnd* dialog, int id, string text) => Ui(() =>
    {
        var combo = (ComboBox)Module1.Item(dialog, id);
        combo.SelectedItem = text;
        Module1.WindowProc(*(int*)((nint)dialog + 32), Module1.WM_COMMAND, Module1.CBN_SELCHANGE << 16 | (uint)id, (int)combo.Tag);
    });

    public void Menu(string popup, string item) => Ui(() =>
        ((ToolStripMenuItem)Frame.MainMenuStrip.Items.Cast<ToolStripMenuItem>().First(p => p.Text == popup).DropDownItems.Cast<ToolStripItem>().First(i => i.Text == item)).PerformClick());

    public void Dispose()
    {
        if (thread.IsAlive)
        {
            Frame.BeginInvoke(new Action(() => Frame.Close()));
            thread.Join(10000);
        }
    }

    public bool Exited(int milliseconds) => thread.Join(milliseconds);
}
