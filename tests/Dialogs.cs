using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

/// <summary>
/// Plays the user at the dialogs a job opens: each modal form is noted (a message box by its
/// text, another form by its type name), handed to Answer, and closed unless Answer keeps it.
/// </summary>
public sealed class Dialogs : IDisposable
{
    public readonly List<string> Seen = new List<string>();
    public Func<Form, bool> Answer = f => false;
    private readonly HashSet<Form> handled = new HashSet<Form>();
    private readonly Timer timer = new Timer { Interval = 50 };

    public Dialogs()
    {
        timer.Tick += (s, e) =>
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!f.Modal || handled.Contains(f)) continue;
                handled.Add(f);
                FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                Seen.Add(text != null ? (string)text.GetValue(f) : f.GetType().Name);
                if (!Answer(f)) f.Close();
            }
        };
        timer.Start();
    }

    /// <summary>Runs the message loop until the condition holds; false after the time-out.</summary>
    public static bool Pump(Func<bool> until, int ms = 10000)
    {
        DateTime end = DateTime.Now.AddMilliseconds(ms);
        while (!until())
        {
            if (DateTime.Now > end) return false;
            Application.DoEvents();
            System.Threading.Thread.Sleep(10);
        }
        return true;
    }

    public static T Find<T>(Control parent, string name) where T : Control
    {
        return (T)parent.Controls.Find(name, true).Single();
    }

    public static IEnumerable<Control> All(Control parent)
    {
        return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
    }

    public void Dispose()
    {
        timer.Dispose();
    }
}
