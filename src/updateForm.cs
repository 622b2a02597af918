/*
 * Brings the local HisData table up to date from a remote history site. Clicking the button reads
 * the newest stored issue number and fetches page 1, then later pages until that issue appears.
 * Each page is cut to the span between its results table and its paging block. One regex then
 * pulls every newer draw out of the joined HTML, and the draws are inserted oldest first. The
 * progress bar also marks success: closing the dialog while it is full sets DialogResult.Yes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Net;
using System.IO;
using System.Text;
using System.Data;
using System.Data.OleDb;

namespace SSQAnalytics
{
	public class updateForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.RichTextBox richTextBox1;
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.ProgressBar progressBar1;
		
		public updateForm()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
		}
		
		void Button1Click(object sender, System.EventArgs e)
		{
			richTextBox1.Text = "";
			
			ConnDbForAcccess c = new ConnDbForAcccess();

			string tsql = "select top 1 * from HisData Where SSQ_WinNum<>'' order by ID Desc";
			DataSet t1 = c.ReturnDataSet(tsql,"HisData");
			DataTable dt = t1.Tables["HisData"];
			// Newest stored issue that has a winning number, by highest ID. Finding it in the page
			// HTML marks where the already-stored rows begin.
			string lastHisSsqVol = dt.Rows[0]["SSQ_Vol"].ToString();
			
			richTextBox1.AppendText("连接更新服务器...\n");
			progressBar1.Value = 0;
			string strPageHTML = getPageHTML("http://www.gdfc.org.cn/datas/history/twocolorball/history_1.html");
			string strTotalPageRexStr = "<label id='label-totalpage'>(?<TotalPage>\\d+)</label>";
			// The first capture of the page-count label is the number of history pages to walk.
			string[] strTotalPageMatches = GetRegValue(strPageHTML, strTotalPageRexStr, "TotalPage", false);
			progressBar1.Value += 1;
			
			
			int endPos,startPos;
			
			endPos = strPageHTML.IndexOf(">" + lastHisSsqVol + "</td>");
			startPos = strPageHTML.IndexOf("<table width=\"98%\"");
			int tfPos = strPageHTML.IndexOf("<div class=\"playBox_R_page\"");
			// The page counts as usable only if the results table starts before the paging block.
			// Single & evaluates all three tests.
			if(startPos>0 & tfPos>0 & startPos<tfPos)
			{
				richTextBox1.AppendText("连接更新服务器成功！\n准备更新...\n");

				// The bar's maximum is the page count, but never below 100. For example, with 30
				// pages the maximum is 100, fetching raises the value to at most 30, and success
				// then jumps it to 100.
				if(int.Parse(strTotalPageMatches[0])>100)
				{
					progressBar1.Maximum = int.Parse(strTotalPageMatches[0]);
				}else
				{
					progressBar1.Maximum = 100;
				}
				
				// If the stored issue sits inside page 1's table, only the rows before it are
				// kept, since they are the newer ones.
				if(endPos>0 & endPos>startPos & endPos<tfPos)
				{
					strPageHTML = strPageHTML.Substring(startPos,(endPos-startPos));
				}else
				{
					strPageHTML = strPageHTML.Substring(startPos,(tfPos-startPos));
					
					// Otherwise whole table sections from pages 2..N are appended until a page
					// contains the stored issue.
					for(int i = 2;i<=int.Parse(strTotalPageMatches[0]);i++)
					{
						string strHtml = getPageHTML("http://www.gdfc.org.cn/datas/history/twocolorball/history_" + i + ".html");
						
						endPos = strHtml.IndexOf(">" + lastHisSsqVol + "</td>");
						startPos = strHtml.IndexOf("<table width=\"98%\"");
						tfPos = strHtml.IndexOf("<div class=\"playBox_R_page\"");
						progressBar1.Value += 1;
						
						if(startPos>0 & tfPos>0 & startPos<tfPos)
						{
							if(endPos>0 & endPos>startPos & endPos<tfPos)
							{
								strPageHTML += strHtml.Substring(startPos,(endPos-startPos));
								break;
							}else
							{
								strPageHTML += strHtml.Substring(startPos,(tfPos-startPos));
							}
						}else
						{
							richTextBox1.AppendText("更新错误！请检查网络！\n");
							MessageBox.Show("更新错误！请检查网络！");
							progressBar1.Value = 0;
							// Emptying the buffer leaves the regex below with no matches, so
							// nothing is inserted.
							strPageHTML = "";
							break;
						}
					}
				}
				// Singleline lets the lazy gap cross line breaks up to the first run of fourteen
				// digits, which is split into seven two-digit groups. For example, "2013045</td> x
				// 01020304050607" gives VOL 2013045, R1..R6 01..06 and B1 07.
				string strRexStr = @"(?<VOL>\d{7})</td>(.*?\s.*?)(?<R1>\d{2})(?<R2>\d{2})(?<R3>\d{2})(?<R4>\d{2})(?<R5>\d{2})(?<R6>\d{2})(?<B1>\d{2})";
				// Every call reruns the same pattern on the same text, so index i in all eight
				// arrays belongs to the same match.
				string[] tVols = GetRegValue(strPageHTML, strRexStr, "VOL", false);
				string[] tR1 = GetRegValue(strPageHTML, strRexStr, "R1", false);
				string[] tR2 = GetRegValue(strPageHTML, strRexStr, "R2", false);
				string[] tR3 = GetRegValue(strPageHTML, strRexStr, "R3", false);
				string[] tR4 = GetRegValue(strPageHTML, strRexStr, "R4", false);
				string[] tR5 = GetRegValue(strPageHTML, strRexStr, "R5", false);
				string[] tR6 = GetRegValue(strPageHTML, strRexStr, "R6", false);
				string[] tB1 = GetRegValue(strPageHTML, strRexStr, "B1", false);
				
				if(tVols.Length>=1)
				{
					string tempWinNum = "";
					ConnDbForAcccess c1 = new ConnDbForAcccess();

					// Pages list the newest draw first. Walking backwards inserts the oldest
					// first, so ascending ID follows issue order, which the "order by ID Desc"
					// query depends on.
					for(int i = (tVols.Length-1);i>=0;i--)
					{
						// The stored form is six comma-separated numbers, then a bar and the last
						// number, e.g. "01,02,03,04,05,06|07".
						tempWinNum = tR1[i] + "," + tR2[i] + "," + tR3[i] + "," + tR4[i] + "," + tR5[i] + "," + tR6[i] + "|" + tB1[i];
						string tsql1 = "insert into HisData(SSQ_Vol,SSQ_WinNum) values('" + tVols[i] + "','" + tempWinNum + "')";
						c1.ExeSQL(tsql1);
						
						richTextBox1.AppendText(tVols[i] + "   " + tempWinNum + "\n");
						richTextBox1.ScrollToCaret();
					}
					richTextBox1.AppendText("\n共更新了 " + tVols.Length + " 条记录！");
					richTextBox1.ScrollToCaret();
					// A full bar is what UpdateFormClosing checks to report that rows were added.
					progressBar1.Value = progressBar1.Maximum;
					MessageBox.Show("历史中奖数据更新完毕！");
				}else
				{
					richTextBox1.AppendText("历史中奖数据已经是最新的了！不用更新！\n");
					MessageBox.Show("历史中奖数据已经是最新的了！不用更新！");
					progressBar1.Value = 0;
				}
			}else
			{
				richTextBox1.AppendText("更新错误！请检查网络！\n");
				MessageBox.Show("更新错误！请检查网络！");
				progressBar1.Value = 0;
			}
		}
		
		
		/// <summary>
        /// 抓取页面的HTML源码
        /// </summary>
        /// <param name="strURL">要抓取的URL地址</param>
        /// <returns></returns>
        public string getPageHTML(string strURL)
		{

			System.Net.WebRequest webRequest = System.Net.WebRequest.Create(strURL);
			// Timeout is in milliseconds, so each request waits up to five seconds.
			webRequest.Timeout = 5000;

            string tHtml;
            try {
                System.Net.WebResponse webResponse = webRequest.GetResponse();
                System.IO.Stream stream1 = webResponse.GetResponseStream();
                // The text is decoded with Encoding.Default, the system default encoding, not with
                // any charset the response declares.
                System.IO.StreamReader reader = new System.IO.StreamReader(stream1, System.Text.Encoding.Default);

                tHtml = reader.ReadToEnd();
				stream1.Close();
				reader.Close();
            }
            catch(System.Net.WebException e) //捕获异常
			{
				// On a WebException the error message is returned in place of HTML. The marker
				// searches in Button1Click then fail, and the network-error branch runs.
				tHtml = e.Message + "！请检查网络！";
			}
			
			return tHtml;

		}

        /// <summary>     
        /// 获得匹配结果     
        /// </summary>     
        /// <param name="HtmlCode">要分析的Html源文件</param>     
        /// <param name="RegexString">正则表达式</param>     
        /// <param name="GroupKey">组名</param>     
        /// <param name="RightToLeft">是否从最后一个匹配的字符串开始查找</param>   
        public string[] GetRegValue(string HtmlCode, string RegexString, string GroupKey, bool RightToLeft)     
        {     
            // Returns the named group's value for each match, in match order. There is an empty
            // array when nothing matches, and RightToLeft reverses the order.
            MatchCollection mc;

			if (RightToLeft) {
                mc = new Regex(RegexString, RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.RightToLeft).Matches(HtmlCode);
			} else {
                mc = new Regex(RegexString, RegexOptions.IgnoreCase | RegexOptions.Singleline).Matches(HtmlCode);
			}
			
			string[] VList = new string[mc.Count];
             
            for(int i=0;i<mc.Count;i++)     
            {
                // A group name missing from the pattern gives empty strings, not an exception.
                VList[i] = mc[i].Groups[GroupKey].Value;
            }
			return VList;
        } 
		void UpdateFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Only a completed update leaves the bar at its maximum, because every failure or
			// no-op path resets it to 0.
			if(progressBar1.Value == progressBar1.Maximum)
			{
				DialogResult = DialogResult.Yes;
			}
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		#region Windows Forms Designer generated code
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(updateForm));
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.button1 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(10, 36);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(303, 23);
            this.progressBar1.Step = 1;
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 1;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(319, 36);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 8;
            this.button1.Text = "立即更新";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.Button1Click);
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.Location = new System.Drawing.Point(10, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(384, 23);
            this.label1.TabIndex = 9;
            this.label1.Text = "在执行数据更新前，请确认您的计算机已经接入互联网。";
            // 
            // richTextBox1
            // 
            this.richTextBox1.Location = new System.Drawing.Point(10, 65);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.Size = new System.Drawing.Size(381, 323);
            this.richTextBox1.TabIndex = 10;
            this.richTextBox1.Text = "";
            // 
            // updateForm
            // 
            this.AcceptButton = this.button1;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(404, 399);
            this.Controls.Add(this.richTextBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.progressBar1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "updateForm";
            this.Padding = new System.Windows.Forms.Padding(10);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "历史中奖数据更新";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UpdateFormClosing);
            this.ResumeLayout(false);
		}
		#endregion
	}
}
