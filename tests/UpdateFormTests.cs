/*
 * Exercises updateForm's regex helper, its page fetch when nothing listens, and a full update
 * driven through the modal window. The update test serves draws.txt from a HistoryServer process
 * on a free local port and routes web requests to it through the default proxy. It also closes
 * message boxes on a timer so the modal loop does not stall. ClickAndClose opens the window,
 * clicks its accept button and closes it, and StoredDraws reads the database back for comparison
 * with the file.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace SSQAnalytics.Tests
{
    /// <summary>
    /// 历史中奖数据更新窗口的测试（需要 X 显示）
    /// </summary>
    public class UpdateFormTests
    {
        private static readonly string testDir = AppDomain.CurrentDomain.BaseDirectory;

        [Fact]
        public void GetRegValueReturnsGroupValuesInMatchOrderOrReversed()
        {
            using (updateForm form = new updateForm())
            {
                string html = "<td>2003001</td><td>2003002</td><td>2003003</td>";
                string regex = "<td>(?<VOL>\\d{7})</td>";
                // With false the values come in match order; with true they are reversed, so
                // 2003003 comes first.
                Assert.Equal(new[] { "2003001", "2003002", "2003003" }, form.GetRegValue(html, regex, "VOL", false));
                Assert.Equal(new[] { "2003003", "2003002", "2003001" }, form.GetRegValue(html, regex, "VOL", true));
            }
        }

        [Fact]
        public void GetPageHtmlOfUnreachablePageReturnsTheErrorMessage()
        {
            using (updateForm form = new updateForm())
            {
                // FreePort gives a port with nothing listening on it, so the request fails and the
                // error text comes back instead of a page.
                string html = form.getPageHTML("http://127.0.0.1:" + FreePort() + "/history_1.html");
                Assert.EndsWith("！请检查网络！", html);
                Assert.True(html.Length > "！请检查网络！".Length);
            }
        }

        [Fact]
        public void UpdateStoresNewDrawsOldestFirstThenIsUpToDateThenFailsWithoutNetwork()
        {
            string dbPath = Path.Combine(Application.StartupPath, "data", "ssqHisData.db");
            Directory.CreateDirectory(Path.GetDirectoryName(dbPath));
            // Copies the shipped file to data/ssqHisData.db under Application.StartupPath,
            // overwriting any leftover copy; the finally block deletes it again.
            File.Copy(Path.Combine(testDir, "data", "ssqHisData.db"), dbPath, true);
            string draws = Path.Combine(testDir, "draws.txt");
            int port = FreePort();
            Process server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(testDir, "HistoryServer.exe") + "\" " + port + " \"" + draws + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // The server prints one line once it is listening, so reading that line waits until
            // requests can be served.
            server.StandardOutput.ReadLine();
            IWebProxy defaultProxy = WebRequest.DefaultWebProxy;
            // Web requests that use the default proxy now reach the server, which matches only the
            // history_N.html path in the request line; the old proxy is restored in finally.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            // MessageBox.Show 是模式窗口：定时关闭更新窗口以外的窗口
            Timer messageBoxCloser = new Timer { Interval = 200 };
            messageBoxCloser.Tick += (s, e) =>
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => !(f is updateForm)).ToArray())
                {
                    open.Close();
                }
            };
            messageBoxCloser.Start();
            try
            {
                string[] expected = File.ReadAllLines(draws).Where(l => l != "").ToArray();
                string shown;
                Assert.Equal(DialogResult.Yes, ClickAndClose(out shown));
                // The database already holds one draw, so a file of n lines adds n-1: with 30
                // lines the message reports 29.
                Assert.Contains("共更新了 " + (expected.Length - 1) + " 条记录！", shown);
                // The stored rows, read in ID order, match the file line for line, so the draws
                // were stored in the file's order.
                Assert.Equal(expected, StoredDraws());

                Assert.Equal(DialogResult.Cancel, ClickAndClose(out shown));
                Assert.Contains("历史中奖数据已经是最新的了！不用更新！", shown);

                server.Kill();
                server.WaitForExit();
                // With the server gone the fetch fails, and the window reports a network error;
                // the next assert shows the database unchanged.
                Assert.Equal(DialogResult.Cancel, ClickAndClose(out shown));
                Assert.Contains("更新错误！请检查网络！", shown);
                Assert.Equal(expected, StoredDraws());
            }
            finally
            {
                messageBoxCloser.Stop();
                WebRequest.DefaultWebProxy = defaultProxy;
                if (!server.HasExited)
                {
                    server.Kill();
                }
                File.Delete(dbPath);
            }
        }

        /// <summary>
        /// 以模式对话框打开更新窗口，点击“立即更新”后关闭，返回其 DialogResult 和文本框内容
        /// </summary>
        private static DialogResult ClickAndClose(out string shown)
        {
            // A lambda cannot capture an out parameter, so the handler writes this local and shown
            // is set after ShowDialog returns.
            string text = null;
            using (updateForm form = new updateForm())
            {
                // The click happens in Shown, once the window is displayed and its modal loop is
                // running, and the text box is read before Close ends the dialog.
                form.Shown += (s, e) =>
                {
                    form.AcceptButton.PerformClick();
                    text = form.Controls["richTextBox1"].Text;
                    form.Close();
                };
                DialogResult result = form.ShowDialog();
                shown = text;
                return result;
            }
        }

        /// <summary>
        /// 按 ID 顺序读出 HisData 中的各期，形如“2003002 04,09,19,20,21,26|12”
        /// </summary>
        private static string[] StoredDraws()
        {
            DataTable table = new ConnDbForAcccess().ReturnDataSet("select * from HisData order by ID", "HisData").Tables["HisData"];
            // Each row is joined as SSQ_Vol, a space and SSQ_WinNum, which is the line format of
            // draws.txt, so the result compares directly with the file.
            return table.Rows.Cast<DataRow>().Select(r => r["SSQ_Vol"] + " " + r["SSQ_WinNum"]).ToArray();
        }

        private static int FreePort()
        {
            // Port 0 makes the system pick an unused port, and the listener is stopped at once so
            // the caller can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
