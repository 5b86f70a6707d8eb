// Stand-in for Visual Studio 2008 (devenv.exe): loads the add-ins of <MyDocuments>/Visual Studio 2008/Addins,
// answers the automation members that they call, and shows their buttons on a Standard toolbar. Nothing more.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;
using System.Xml.Linq;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.Win32;

// An automation object whose members are answered by name.
class Auto : RealProxy
{
    readonly Func<string, object[], object> answer;

    Auto(Type type, Func<string, object[], object> answer) : base(type) { this.answer = answer; }

    public static T Make<T>(Func<string, object[], object> answer) => (T)new Auto(typeof(T), answer).GetTransparentProxy();

    public override IMessage Invoke(IMessage msg)
    {
        var call = (IMethodCallMessage)msg;
        object[] args = call.Args;
        return new ReturnMessage(answer(call.MethodName, args), args, args.Length, call.LogicalCallContext, call);
    }
}

public class Ide : Form
{
    const string Root = @"Software\Microsoft\VisualStudio\9.0";
    public readonly ToolStrip Standard = new ToolStrip();
    public string OpenSolution;
    readonly HashSet<string> commands = new HashSet<string>();

    public Ide(string solution)
    {
        OpenSolution = solution;
        Text = "Microsoft Visual Studio " + solution;
        Controls.Add(Standard);
    }

    // The IDE's own window loop does not end on an add-in's Application.Exit.
    protected override void OnFormClosing(FormClosingEventArgs e) => e.Cancel = e.CloseReason == CloseReason.ApplicationExitCall;

    [STAThread]
    static void Main(string[] args)
    {
        var ide = new Ide(args.Length > 0 ? Path.GetFullPath(args[0]) : "");
        Registry.CurrentUser.CreateSubKey(Root + @"\FileMRUList").Close();
        using (RegistryKey projects = Registry.CurrentUser.CreateSubKey(Root + @"\ProjectMRUList"))
            if (ide.OpenSolution != "") projects.SetValue("File1", ide.OpenSolution);
        string addins = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Visual Studio 2008", "Addins");
        foreach (string file in Directory.GetFiles(addins, "*.AddIn"))
            ide.Load(file, ext_ConnectMode.ext_cm_AfterStartup);
        Application.Run(ide);
    }

    public object Load(string file, ext_ConnectMode mode)
    {
        XNamespace ns = "http://schemas.microsoft.com/AutomationExtensibility";
        XElement addin = XDocument.Load(file).Root.Element(ns + "Addin");
        string progId = addin.Element(ns + "FullClassName").Value;
        string dll = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(file)), addin.Element(ns + "Assembly").Value);
        object instance = Assembly.LoadFrom(dll).CreateInstance(progId);
        Array custom = new object[0];
        ((IDTExtensibility2)instance).OnConnection(Auto.Make<DTE2>(Host), mode, Auto.Make<AddIn>((m, a) => m == "get_ProgID" ? progId : instance), ref custom);
        return instance;
    }

    object Host(string member, object[] a)
    {
        switch (member)
        {
            case "get_RegistryRoot": return Root;
            case "get_Commands": return Auto.Make<Commands>(Host);
            case "get_CommandBars": return Auto.Make<CommandBars>(Host);
            case "get_DTE": return Auto.Make<DTE>(Host);
            case "get_Solution": return Auto.Make<EnvDTE.Solution>(Host);
            case "get_FullName": case "get_FileName": return OpenSolution;
            case "Close": OpenSolution = ""; return null;
            case "Quit": Close(); return null;
            // Every get_Item call gives the Standard toolbar, whatever name or index is passed,
            // where Visual Studio looks the item up.
            case "get_Item": return Auto.Make<CommandBar>(Host);
            case "get_Controls": return Auto.Make<CommandBarControls>(Host);
            case "get_Count": return Standard.Items.Count;
            case "AddNamedCommand": return AddNamedCommand((AddIn)a[0], (string)a[1], (string)a[2], (string)a[3]);
        }
        // Members not listed throw here, where Visual Studio implements them.
        throw new NotImplementedException(member);
    }

    Command AddNamedCommand(AddIn addIn, string shortName, string buttonText, string tooltip)
    {
        string name = addIn.ProgID + "." + shortName;
        if (!commands.Add(name)) throw new ArgumentException(name);
        var target = (IDTCommandTarget)addIn.Object;
        // Any member called on this command acts as AddControl and puts a button on Standard,
        // ignoring the bar passed in a[0], where Visual Studio uses that bar.
        return Auto.Make<Command>((m, a) =>
        {
            var button = new ToolStripButton(buttonText) { ToolTipText = tooltip };
            button.Click += (s, e) =>
            {
                vsCommandStatus status = 0;
                object text = null, varIn = null, varOut = null;
                bool handled = false;
                target.QueryStatus(name, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
                if (status == (status | vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled))
                    target.Exec(name, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
            };
            Standard.Items.Insert(Math.Min((int)a[1] - 1, Standard.Items.Count), button);
            return null;
        });
    }
}
