using System;
using System.Diagnostics;
using Extensibility;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.Win32;
using System.Windows.Forms;
using Process = System.Diagnostics.Process;

namespace VSHistoryRemove
{
	/// <summary>The object for implementing an Add-in.</summary>
	/// <seealso class='IDTExtensibility2' />
	public class Connect : IDTExtensibility2, IDTCommandTarget
	{
		/// <summary>Implements the constructor for the Add-in object. Place your initialization code within this method.</summary>
		public Connect()
		{
		}

		/// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being unloaded.</summary>
		/// <param term='disconnectMode'>Describes how the Add-in is being unloaded.</param>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref Array custom)
		{
		}

		/// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. Receives notification that the collection of Add-ins has changed.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />		
		public void OnAddInsUpdate(ref Array custom)
		{
		}

		/// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface. Receives notification that the host application has completed loading.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnStartupComplete(ref Array custom)
		{
		}

		/// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface. Receives notification that the host application is being unloaded.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnBeginShutdown(ref Array custom)
		{
		}

		private EnvDTE80.DTE2 _applicationObject;
		private EnvDTE.AddIn _addInInstance;

		/// <summary>Implements the OnConnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being loaded.</summary>
		/// <param term='application'>Root object of the host application.</param>
		/// <param term='connectMode'>Describes how the Add-in is being loaded.</param>
		/// <param term='addInInst'>Object representing this Add-in.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
			_applicationObject = (EnvDTE80.DTE2)application;
			_addInInstance = (EnvDTE.AddIn)addInInst;
			// The command and its button are registered only during UI setup or when loaded after
			// startup, not on every load.
			if(connectMode == Extensibility.ext_ConnectMode.ext_cm_UISetup || connectMode == Extensibility.ext_ConnectMode.ext_cm_AfterStartup )
			{
				object []contextGUIDS = new object[] { };
				EnvDTE.Commands commands = _applicationObject.Commands;
				var cbs = (Microsoft.VisualStudio.CommandBars.CommandBars)_applicationObject.CommandBars;

                try
                {
                    // The command name "Cleanup" combines with the add-in's progid to form
                    // "VSHistoryRemove.Connect.Cleanup", the name checked in QueryStatus and Exec.
                    Command command = commands.AddNamedCommand(_addInInstance, "Cleanup",
                                "履歴削除", "「最近使ったプロジェクト」「最近使ったファイル」の履歴情報を削除します。", false, 1, ref contextGUIDS, (int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled);
                    CommandBar cmdBarMenu = cbs["Standard"];
                    
                    // Count + 1 places the button at the end of the Standard toolbar.
                    command.AddControl(cmdBarMenu, cmdBarMenu.Controls.Count + 1);
                }
                catch (System.ArgumentException)
                {
                    //If we are here, then the exception is probably because a command with that name
                    //  already exists. If so there is no need to recreate the command and we can 
                    //  safely ignore the exception.

                }
			}
		}

		public void QueryStatus(string commandName, EnvDTE.vsCommandStatusTextWanted neededText, ref EnvDTE.vsCommandStatus status, ref object commandText)
		{
			if(neededText == EnvDTE.vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
			{
				if(commandName == "VSHistoryRemove.Connect.Cleanup")
				{
					// The command is always reported as supported and enabled, with no condition
					// on IDE state.
					status = vsCommandStatus.vsCommandStatusSupported|vsCommandStatus.vsCommandStatusEnabled;
					return;
				}
			}
		}

		public void Exec(string commandName, EnvDTE.vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
		{
			// Handled stays false for any command other than Cleanup, so the IDE can route it
			// elsewhere.
			handled = false;
			if(executeOption == EnvDTE.vsCommandExecOption.vsCommandExecOptionDoDefault)
			{
				if(commandName == "VSHistoryRemove.Connect.Cleanup")
				{
					handled = true;
                    if (MessageBox.Show("「最近使ったプロジェクト」\n「最近使ったファイル」\n\n上記２項目の履歴情報を削除します。\n\n続行しますか", "履歴削除", MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
                        String fname;

                        // Both keys are opened writable under the IDE's own registry root in HKCU.
                        // OpenSubKey returns null when a key is absent; an absent list is skipped.
                        RegistryKey rkF = Registry.CurrentUser.OpenSubKey(_applicationObject.RegistryRoot + @"\FileMRUList", true);
                        RegistryKey rkP = Registry.CurrentUser.OpenSubKey(_applicationObject.RegistryRoot + @"\ProjectMRUList", true);

                        // Each MRU entry is a separate named value, so the list is emptied by
                        // deleting every value name and leaving the key itself in place. The false
                        // argument lets a name that is already gone pass without an exception.
                        foreach (string tName in rkF?.GetValueNames() ?? new string[0])
                        {
                            rkF.DeleteValue(tName, false);
                        }
                        foreach (string tName in rkP?.GetValueNames() ?? new string[0])
                        {
                            rkP.DeleteValue(tName, false);
                        }

                        rkF?.Close();
                        rkP?.Close();

                        // FullName is empty when no solution is open. In that case the restart
                        // happens without the second confirmation.
                        if (_applicationObject.DTE.Solution.FullName != "")
                        {
                            if (MessageBox.Show("履歴の削除が完了しました。\n\n設定を反映するために、Visual Studio の再起動が必要となります。\nファイルを保存し再起動を行いますか", "履歴削除", MessageBoxButtons.YesNo) == DialogResult.Yes)
                            {
                                // The file name is captured before Close, because the solution
                                // object no longer reports it once closed.
                                fname = _applicationObject.DTE.Solution.FileName;
                                // Passing true saves modified files before closing, which keeps
                                // edits from being lost across the restart.
                                _applicationObject.DTE.Solution.Close(true);
                                _applicationObject.Quit();

                                // The path is quoted so a solution path containing spaces reaches
                                // the new process as one argument. An empty name is left empty so
                                // the IDE starts with no solution.
                                if (fname != "") fname = "\"" + fname + "\"";
                                // The new instance is started with the same executable as the
                                // running process, reopening the captured solution if there was
                                // one.
                                Process.Start(Application.ExecutablePath, fname);
                            }
                        }
                        else
                        {
                            fname = _applicationObject.DTE.Solution.FileName;
                            _applicationObject.DTE.Solution.Close(true);
                            _applicationObject.Quit();

                            if (fname != "") fname = "\"" + fname + "\"";
                            Process.Start(Application.ExecutablePath, fname);
                        }

					}
					return;
				}
			}
		}

	}
}
