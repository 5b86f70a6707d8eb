/*
 * Runs Installer1's Install and then Commit with path01 as the add-in folder and path02 as a fresh
 * temporary folder. The tests check how the .AddIn file in that folder is rewritten, and that
 * Commit fails when the file is absent.
 */
using System.Collections;
using System.Configuration.Install;
using System.IO;
using Xunit;

public class InstallerTests
{
    static void Run(string path02)
    {
        var installer = new Setup_Custom.Installer1 { Context = new InstallContext() };
        installer.Context.Parameters["path01"] = "/opt/Add In/";
        installer.Context.Parameters["path02"] = path02;
        var state = new Hashtable();
        installer.Install(state);
        installer.Commit(state);
    }

    static string NewFolder()
    {
        // The trailing slash lets the tests build file paths by plain concatenation.
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + "/";
        Directory.CreateDirectory(dir);
        return dir;
    }

    [Fact]
    public void CommitWritesFullDllPathAsUtf16()
    {
        string dir = NewFolder();
        string original = File.ReadAllText("VSHistoryRemove.AddIn");
        File.WriteAllText(dir + "VSHistoryRemove.AddIn", original);
        Run(dir);
        byte[] bytes = File.ReadAllBytes(dir + "VSHistoryRemove.AddIn");
        // FF FE is the UTF-16 little-endian byte order mark.
        Assert.Equal(new byte[] { 0xFF, 0xFE }, new[] { bytes[0], bytes[1] });
        // The only change expected is path01, space included, prefixed to the Assembly value.
        Assert.Equal(original.Replace("<Assembly>VSHistoryRemove.dll", "<Assembly>/opt/Add In/VSHistoryRemove.dll"),
            File.ReadAllText(dir + "VSHistoryRemove.AddIn"));
    }

    [Fact]
    public void CommitWithoutAddInFileFails()
    {
        // The new folder holds no .AddIn file.
        var e = Assert.Throws<InstallException>(() => Run(NewFolder()));
        Assert.Equal("カスタム動作上のロジックでエラーが発生しました。", e.Message);
    }
}
