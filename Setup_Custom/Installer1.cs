/*
 * Once the install is committed, rewrites the add-in file in the install folder so its Assembly
 * element holds the full DLL path; any failure becomes an install failure.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Text;
using System.IO;

namespace Setup_Custom
{
    /// <summary>
    /// RunInstaller(true) lets installer tooling find this class and run it as a custom action.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class Installer1 : System.Configuration.Install.Installer
    {
        public override void Commit(System.Collections.IDictionary savedState)
        {
            base.Commit(savedState);

            // 変数dll_path にはアセンブリ生成先が、変数install_path にはインストール先のフォルダが格納されている。
            string dll_path = Context.Parameters["path01"];
            // Both values are joined straight onto file names, so each must end with a separator:
            // "C:\Tools\" gives "C:\Tools\VSHistoryRemove.dll".
            string install_path = Context.Parameters["path02"];

            try {
                // インストール先の「VSHistoryRemove.AddIn」内にある
                // <Assembly>VSHistoryRemove.dll</Assembly>を
                // <Assembly>アセンブリ生成先\VSHistoryRemove.dll</Assembly>へと変更する。
                string text = File.ReadAllText(install_path + "VSHistoryRemove.AddIn");
                // Replace matches only this exact text, so a file that already holds a full path
                // is left unchanged.
                text = text.Replace("<Assembly>VSHistoryRemove.dll</Assembly>", "<Assembly>" + dll_path + "VSHistoryRemove.dll</Assembly>");
                // The file is always written back as UTF-16, whatever encoding it was read in.
                File.WriteAllText(install_path + "VSHistoryRemove.AddIn", text, Encoding.Unicode);
            }
            catch (Exception) {
                // 失敗した時はインストールも失敗にする。
                throw new InstallException("カスタム動作上のロジックでエラーが発生しました。");
            }
        }
    }
}
