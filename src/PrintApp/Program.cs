/*
 * Starts the print application as a single instance: a first command-line argument equal to one
 * specific value opens the main form in mode 1, any other argument or none opens it in mode 0, and
 * a second launch brings the running window forward instead.
 */
using ZalleRix.Common;
using PrintApp.WinForm;
using System;
using System.Windows.Forms;

namespace PrintApp
{
    internal static class Program
    {
        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                if (args[0] == "kajiziqi")
                {
                    qidong(1);
                }
                else
                {
                    qidong(0);
                }
            }
            else
            {
                qidong(0);
            }

        }

        static void qidong(int k)
        {
            if (!SingleInstance.Start())
            {
                // 程序已经在运行中, 将之前启动的进程激活并置于最前面
                SingleInstance.ShowFirstInstance();
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            try
            {
                Application.Run(new MainForm(k));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            // Runs after the form closes or after a startup exception is shown, releasing what
            // Start claimed; the early return above skips it.
            SingleInstance.Stop();
        }

    }


}
