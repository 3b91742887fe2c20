/*
 * Appends timestamped lines to one text file named at construction, retrying while the file is
 * busy. The error methods add an "ERROR: " prefix and can expand an exception chain into text
 * before handing it to Write.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;


namespace WeldaDor.Lizenz.Installer
{
	public class DFLog
	{
		private string filename;

		public string Filename
		{
			get {return this.filename;}
		}

		private System.Text.UnicodeEncoding uniEncoding=new UnicodeEncoding();
		
		public DFLog(string filename)
		{
			this.filename=filename;
		}

		/// <summary>
		/// Tries up to 100 times with a 100 ms pause after each failure, about 10 seconds in all;
		/// if every try fails, the line is lost and nothing is thrown.
		/// </summary>
		public void Write(string content)
		{
			for(int i=0;i<100;i++)
			{
				try
				{
					File.AppendAllText(this.filename,this.GetDateTimeString()+" "+content+Environment.NewLine,Encoding.Default);
				}
				catch
				{
					System.Threading.Thread.Sleep(100);
					continue;
				}
				break;
			}
		}

		/// <summary>
		/// Builds a local time stamp shaped like yyyy/MM/dd HH:mm:ss.fff.
		/// </summary>
		private string GetDateTimeString()
		{
			string d=DateTime.Now.Year.ToString("0000")+"/"+DateTime.Now.Month.ToString("00")+"/"+DateTime.Now.Day.ToString("00");
			string t=DateTime.Now.Hour.ToString("00")+":"+DateTime.Now.Minute.ToString("00")+":"+DateTime.Now.Second.ToString("00")+"."+DateTime.Now.Millisecond.ToString("000");
			return d+" "+t;
		}

		public static string GetExceptionString(System.Exception ex)
		{
			string message=String.Empty;
			// Follows the InnerException chain, adding each level's message, source, target site
			// and stack trace.
			while(ex!=null)
			{
				message+=ex.Message+Environment.NewLine
					+ex.Source+Environment.NewLine
					+ex.TargetSite.ToString()+Environment.NewLine
					+ex.StackTrace+Environment.NewLine;
				ex=ex.InnerException;
			}
			return message;
		}

		public void WriteExceptionError(System.Exception ex)
		{
			this.WriteError(DFLog.GetExceptionString(ex));
		}

		public void WriteExceptionError(string errorMessage,System.Exception ex)
		{
			this.WriteError(errorMessage);
			this.WriteExceptionError(ex);
		}

		public void WriteError(string content)
		{
			this.Write("ERROR: "+content);
		}
	}
}
