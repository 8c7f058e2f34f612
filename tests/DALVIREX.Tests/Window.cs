using System;
using DALVIREX;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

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
