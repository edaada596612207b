/*
 * Entry point that sets up WinForms and parses the command line. If a required update argument is
 * missing it shows an error dialog and exits; otherwise it runs the update form until the form
 * closes.
 */
using System;
using System.Windows.Forms;
using FendeZa.Core;

namespace FendeZa.Updater
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            ApplicationConfiguration.Initialize();

            var updateArgs = UpdateArgs.TryParse(args);
            if (updateArgs is null)
            {
                MessageBox.Show(
                    "更新程序参数无效。\n\n请通过游戏启动以触发自动更新。",
                    "站点主管：收容协议 — 更新",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            Application.Run(new UpdateForm(updateArgs));
        }
    }
}
