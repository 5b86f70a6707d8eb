// Stand-in for Windows Installer: runs this setup's Commit custom action (Setup_Custom.Installer1)
// with the custom action data given as name=value arguments, and does nothing else.
using System;
using System.Collections;
using System.Configuration.Install;

class Program
{
    static int Main(string[] args)
    {
        var installer = new Setup_Custom.Installer1 { Context = new InstallContext() };
        foreach (string arg in args)
        {
            int eq = arg.IndexOf('=');
            installer.Context.Parameters[arg.Substring(0, eq)] = arg.Substring(eq + 1);
        }
        try
        {
            var state = new Hashtable();
            installer.Install(state);
            installer.Commit(state);
            return 0;
        }
        catch (InstallException e)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
    }
}
