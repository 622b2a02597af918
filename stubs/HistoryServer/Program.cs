// Stand-in for the history pages of the Guangdong welfare lottery site (www.gdfc.org.cn),
// which these machines cannot reach. Usage: HistoryServer <port> <draws file>
// It listens on 127.0.0.1 only (reach it as an HTTP proxy: http_proxy=http://127.0.0.1:PORT)
// and answers history_N.html with page N of the draws in the file, newest first, 20 a page.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace SSQAnalytics.Stubs
{
    /// <summary>
    /// 历史中奖数据页面服务器（替身）
    /// </summary>
    public static class HistoryServer
    {
        private const int PageSize = 20;

        public static void Main(string[] args)
        {
            // 每行一期，例如 2003002 04,09,19,20,21,26|12；按期号从新到旧排列
            string[] draws = File.ReadAllLines(args[1]).Where(l => l.Trim() != "").OrderByDescending(l => l.Trim()).ToArray();
            int totalPage = (draws.Length + PageSize - 1) / PageSize;

            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("Listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string requestLine = reader.ReadLine() ?? "";
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    Match page = Regex.Match(requestLine, @"/history_(\d+)\.html ");
                    int pageNo = page.Success ? int.Parse(page.Groups[1].Value) : 0;
                    byte[] body;
                    string status;
                    if (pageNo >= 1 && pageNo <= totalPage)
                    {
                        status = "200 OK";
                        body = Encoding.UTF8.GetBytes(GetPage(draws.Skip((pageNo - 1) * PageSize).Take(PageSize), totalPage));
                    }
                    else
                    {
                        status = "404 Not Found";
                        body = Encoding.UTF8.GetBytes("<html><body>404 Not Found</body></html>");
                    }
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 " + status + "\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                }
            }
        }

        /// <summary>
        /// 生成一页历史中奖数据，结构与开奖网站的页面相同
        /// </summary>
        private static string GetPage(System.Collections.Generic.IEnumerable<string> draws, int totalPage)
        {
            StringBuilder html = new StringBuilder("<html><body>\n<label id='label-totalpage'>" + totalPage + "</label>\n");
            html.Append("<table width=\"98%\">\n<tr><th>期号</th><th>中奖号码</th></tr>\n");
            foreach (string draw in draws)
            {
                string[] parts = draw.Trim().Split(' ');
                string luckyNo = parts[1].Replace(",", "").Replace("|", "");
                html.Append("<tr><td>" + parts[0] + "</td>\n<td class=\"td-luckyno\" luckyNo=\"" + luckyNo + "\">" + parts[1] + "</td></tr>\n");
            }
            html.Append("</table>\n<div class=\"playBox_R_page\">" + totalPage + "</div>\n</body></html>\n");
            return html.ToString();
        }
    }
}
