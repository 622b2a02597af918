/*
 * Opens the history draw update window as a modal dialog, prints the DialogResult it returns once
 * closed, then disposes it.
 */
using System;
using System.Windows.Forms;

namespace SSQAnalytics
{
    /// <summary>
    /// 示例：以模式对话框打开历史中奖数据更新窗口，并输出其返回的 DialogResult
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            using (updateForm form = new updateForm())
            {
                Console.WriteLine(form.ShowDialog());
            }
        }
    }
}
