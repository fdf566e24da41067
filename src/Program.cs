/*
 * Starts the app on an STA thread with visual styles and GDI text rendering, and runs Form1 until
 * it closes.
 */
using System;
using System.Windows.Forms;

namespace 运维初始化工具
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
