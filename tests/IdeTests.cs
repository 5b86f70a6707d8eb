/*
 * Tests that load the add-in named by VSHistoryRemove.AddIn into the Ide stub and drive it through
 * IDTCommandTarget. Exec first writes one entry into each registry MRU list. It then runs a
 * command while a WinForms timer answers each modal dialog from a queue of DialogResults, and
 * asserts that every queued answer was used. The facts check where the add-in's button lands,
 * which commands report as enabled, and the state of the lists and the IDE after each answer
 * sequence.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using EnvDTE;
using Extensibility;
using Microsoft.Win32;
using Xunit;

public class IdeTests
{
    const string Cleanup = "VSHistoryRemove.Connect.Cleanup";
    static readonly string[] Lists = { @"Software\Microsoft\VisualStudio\9.0\FileMRUList", @"Software\Microsoft\VisualStudio\9.0\ProjectMRUList" };

    /// <summary>
    /// Each call creates a new add-in instance from the .AddIn file in the working directory.
    /// </summary>
    static IDTCommandTarget Load(Ide ide, ext_ConnectMode mode) => (IDTCommandTarget)ide.Load("VSHistoryRemove.AddIn", mode);

    static bool Exec(Ide ide, string name, params DialogResult[] answers)
    {
        foreach (string list in Lists)
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(list))
                key.SetValue("File1", "/tmp/a.sln");
        var queue = new Queue<DialogResult>(answers);
        using (var timer = new Timer { Interval = 300 })
        {
            // Modal dialogs keep pumping messages, so ticks still fire while Exec blocks. The
            // return lets each tick answer at most one dialog, so answers go out in queue order,
            // one per dialog.
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                    if (form.Modal && queue.Count > 0)
                    {
                        form.DialogResult = queue.Dequeue();
                        return;
                    }
            };
            timer.Start();
            object varIn = null, varOut = null;
            // Starts true so that a false result proves the add-in cleared it.
            bool handled = true;
            Load(ide, ext_ConnectMode.ext_cm_Startup).Exec(name, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
            // An answer left over means fewer dialogs appeared than the test expected.
            Assert.Empty(queue);
            return handled;
        }
    }

    static int ValueCount(string list)
    {
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(list))
            return key.ValueCount;
    }

    [Fact]
    public void ConnectPutsOneButtonAtEndOfStandard()
    {
        var ide = new Ide("");
        Load(ide, ext_ConnectMode.ext_cm_Startup);
        // A Startup connect adds no button.
        Assert.Empty(ide.Standard.Items);
        ide.Standard.Items.Add("New");
        Load(ide, ext_ConnectMode.ext_cm_UISetup);
        // The stub throws ArgumentException on a repeated command name, and the count below
        // requires the second UISetup load to add no second button.
        Load(ide, ext_ConnectMode.ext_cm_UISetup);
        // The add-in's button sits at index 1, after "New", so it is appended rather than placed
        // first.
        Assert.Equal(2, ide.Standard.Items.Count);
        Assert.Equal("履歴削除", ide.Standard.Items[1].Text);
        Assert.Equal("「最近使ったプロジェクト」「最近使ったファイル」の履歴情報を削除します。", ide.Standard.Items[1].ToolTipText);
    }

    [Fact]
    public void QueryStatusEnablesOnlyCleanup()
    {
        IDTCommandTarget target = Load(new Ide(""), ext_ConnectMode.ext_cm_Startup);
        vsCommandStatus status = 0;
        object text = null;
        target.QueryStatus("Other", vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
        // Neither an unknown command nor a name-text request sets any status bit. Only the plain
        // Cleanup query gives Supported|Enabled.
        target.QueryStatus(Cleanup, vsCommandStatusTextWanted.vsCommandStatusTextWantedName, ref status, ref text);
        Assert.Equal((vsCommandStatus)0, status);
        target.QueryStatus(Cleanup, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
        Assert.Equal(vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled, status);
    }

    [Fact]
    public void CleanupEmptiesBothLists()
    {
        var ide = new Ide("/tmp/a.sln");
        Assert.True(Exec(ide, Cleanup, DialogResult.Yes, DialogResult.No));
        // A sum of zero means both lists lost the entry that Exec seeded.
        Assert.Equal(0, ValueCount(Lists[0]) + ValueCount(Lists[1]));
        Assert.Equal("/tmp/a.sln", ide.OpenSolution);
    }

    [Fact]
    public void CleanupRestartQuitsIde()
    {
        var ide = new Ide("");
        Exec(ide, Cleanup, DialogResult.Yes);
        // One Yes answer ends with the Ide disposed, reached through the stub's Quit, which closes
        // the form.
        Assert.True(ide.IsDisposed);
    }

    [Fact]
    public void CleanupAnsweredNoKeepsLists()
    {
        Assert.True(Exec(new Ide(""), Cleanup, DialogResult.No));
        // Two means one seeded entry survives in each list.
        Assert.Equal(2, ValueCount(Lists[0]) + ValueCount(Lists[1]));
    }

    [Fact]
    public void ExecOfOtherCommandIsNotHandled()
    {
        Assert.False(Exec(new Ide(""), "Other"));
    }
}
