using System;
using System.Linq;
using System.Windows.Forms;
using DALVIREX;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("ProgramEndsLast", "DALVIREX.Tests")]

/// <summary>
/// The device link tests run after the others: under Mono, once the link has shown its
/// edit-lock question from its timer thread, later web requests in the process wait until they
/// time out. The test whose job ends the program
/// (Application.Exit) runs last.
/// </summary>
public class ProgramEndsLast : ITestCollectionOrderer
{
    public System.Collections.Generic.IEnumerable<Xunit.Abstractions.ITestCollection> OrderTestCollections(System.Collections.Generic.IEnumerable<Xunit.Abstractions.ITestCollection> collections)
    {
        return collections.OrderBy(c => c.DisplayName.Contains(nameof(UnknownRecordTests)) ? 2 : c.DisplayName.Contains(nameof(DeviceLinkTests)) ? 1 : 0);
    }
}

/// <summary>
/// The main window as the program opens it, shared by the tests of a class: building the
/// device model takes a while. Each test starts from File → New.
/// </summary>
public sealed class Window : IDisposable
{
    public readonly MainForm Form = new MainForm();

    public Window()
    {
        Form.Show();
    }

    public McsDevice Mcs => Form.Mcs;

    public void Dispose()
    {
        Form.Dispose();
    }
}

/// <summary>
/// A test class whose jobs start from File → New in its shared window, with the dialogs played.
/// </summary>
public abstract class WindowJobs : IClassFixture<Window>, IDisposable
{
    protected readonly Window window;
    protected readonly Dialogs dialogs = new Dialogs();
    protected McsDevice Mcs => window.Mcs;
    protected MainForm Form => window.Form;

    protected WindowJobs(Window window)
    {
        this.window = window;
        window.Form.NewFile();
    }

    /// <summary>Clicks the main menu entry ("Help/About" for a submenu).</summary>
    protected void Menu(string path)
    {
        ToolStripItemCollection items = window.Form.MainMenuStrip.Items;
        ToolStripMenuItem item = null;
        foreach (string name in path.Split('/'))
        {
            item = items.OfType<ToolStripMenuItem>().Single(i => i.Text == name);
            items = item.DropDownItems;
        }
        item.PerformClick();
    }

    public virtual void Dispose()
    {
        dialogs.Dispose();
    }
}

