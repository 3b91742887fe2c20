/*
 * Stops, detects and starts Windows processes for the installer, logging failures through the
 * DFLog of the DFSetup passed in. Shutdown escalates from a broadcast of a registered window
 * message to closing main windows and then killing. The IsRunning overloads all lead into one scan
 * of every running process, and the Run overloads all build a ProcessStartInfo and lead into one
 * start-and-wait method. WaitForProcessNameToExit polls by name until a process has come and gone
 * or a time limit passes.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;

namespace WeldaDor.Lizenz.Installer
{
	public class DFProcess
	{
		public static class WeldaDorWindowMessage
		{
			/// <summary>
			/// RegisterWindowMessage returns the same id to every process that registers the same
			/// string, so a program registering this name can recognise the broadcast close
			/// request.
			/// </summary>
			public static readonly uint WM_DFST_CLOSE=RegisterWindowMessage("WM_DFST_CLOSE");
		}

		/// <summary>
		/// Escalates in three steps: broadcast msg to all top-level windows, then CloseMainWindow
		/// with up to 5 seconds for the program to exit, then Kill on whatever is still running;
		/// each step re-queries the processes by name.
		/// </summary>
		static public void TrySaveShutdown(DFSetup setup,string processName,uint msg)
		{
			System.Diagnostics.Process[] processes=System.Diagnostics.Process.GetProcessesByName(processName);
			try
			{
				if(processes.Length!=0)
				{
					// Each top-level window gets up to 2000 ms to handle the message; the return
					// value is not checked, so the later stages run either way.
					SendMessageTimeout(HWND_BROADCAST,msg,System.IntPtr.Zero,System.IntPtr.Zero,
						(uint)(SendMessageTimeoutFlag.Normal),2000,System.UIntPtr.Zero);
				}
			}
			catch(Exception x)
			{
				setup.LogFile.WriteExceptionError(x);
			}
			finally
			{
				// The nested finally blocks make each stage run even when the stage before it
				// threw.
				try
				{
					processes=System.Diagnostics.Process.GetProcessesByName(processName);
					foreach(System.Diagnostics.Process process in processes)
					{
						if(!process.HasExited)
						{
							try{process.CloseMainWindow();process.WaitForExit(5000);}
							catch(Exception x){setup.LogFile.WriteExceptionError(x);}
						}
					}
				}
				catch(Exception x)
				{
					setup.LogFile.WriteExceptionError(x);
				}
				finally
				{
					try
					{
						processes=System.Diagnostics.Process.GetProcessesByName(processName);
						foreach(System.Diagnostics.Process process in processes)
						{
							if(!process.HasExited)
							{
								try{process.Kill();}
								catch(Exception x){setup.LogFile.WriteExceptionError(x);}
							}
						}
					}
					catch(Exception x)
					{
						setup.LogFile.WriteExceptionError(x);
					}
				}
			}
		}

		static public bool IsRunning(DFSetup setup,string processName,string path)
		{
			return IsRunning(setup,processName,out _,false,path);
		}

		static public bool IsRunning(DFSetup setup,string processName)
		{
			return IsRunning(setup,processName,out _,false);
		}

		static public bool IsRunning(DFSetup setup,string processName,bool kill)
		{
			return IsRunning(setup,processName,out _,kill);
		}

		static public bool IsRunning(DFSetup setup,string processName,out string processWindowTitle)
		{
			return IsRunning(setup,processName,out processWindowTitle,false);
		}

		static public bool IsRunning(DFSetup setup,string processName,out string processWindowTitle,bool kill)
		{
			return IsRunning(setup,processName,out processWindowTitle,kill,string.Empty);
		}

		/// <summary>
		/// Returns true at the first process whose name matches case-insensitively and, if path is
		/// non-empty, whose main module path starts with path; with kill it returns whether it
		/// still runs after Kill and a wait of up to 5 seconds.
		/// </summary>
		static public bool IsRunning(DFSetup setup,string processName,out string processWindowTitle,bool kill,string path)
		{
			processWindowTitle=string.Empty;
			// Scans all processes instead of calling GetProcessesByName so that the name
			// comparison can ignore case.
			System.Diagnostics.Process[] processes=System.Diagnostics.Process.GetProcesses();
			foreach(System.Diagnostics.Process process in processes)
			{
				processWindowTitle=process.MainWindowTitle;
				if(process.ProcessName.ToUpper()==processName.ToUpper())
				{
					try
					{
						// Reading MainModule can throw for processes this one may not inspect;
						// such a process is logged and skipped rather than counted as a match.
						if(path!=string.Empty && !process.MainModule.FileName.StartsWith(path)){continue;}
					}
					catch(Exception x)
					{
						setup.LogFile.WriteExceptionError(
							"Process-Name: "+processName
							+System.Environment.NewLine+"Process-Window-Title: "+processWindowTitle
							+System.Environment.NewLine+"Kill: "+kill.ToString()
							+System.Environment.NewLine+"Path: "+path
							,x);
						continue;
					}
					if(kill)
					{
						// Kill is not wrapped in a try here, so its exception reaches the caller.
						process.Kill();
						process.WaitForExit(5000);
						if(process.HasExited){return false;}
						else{return true;}
					}
					else
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Hides the window and waits for exit without limit (timeToWait -1).
		/// </summary>
		public static int Run(string fileName)
		{
			ProcessStartInfo startInfo=new System.Diagnostics.ProcessStartInfo();
			startInfo.FileName=fileName;
			startInfo.UseShellExecute=false;
			startInfo.CreateNoWindow=true;
			return Run(startInfo,-1);
		}

		public static int Run(string fileName,string arguments)
		{
			ProcessStartInfo startInfo=new System.Diagnostics.ProcessStartInfo();
			startInfo.FileName=fileName;
			startInfo.Arguments=arguments;
			startInfo.UseShellExecute=false;
			startInfo.CreateNoWindow=true;
			return Run(startInfo,-1);
		}

		public static int Run(string fileName,string arguments,int timeToWait,bool useShellExecute)
		{
			return Run(fileName,arguments,timeToWait,false,useShellExecute);
		}

		public static int Run(string fileName,string arguments,int timeToWait)
		{
			return Run(fileName,arguments,timeToWait,false);
		}

		private static int Run(string fileName,string arguments,int timeToWait,bool useStartupDir,bool useShellExecute)
		{
			ProcessStartInfo startInfo=new System.Diagnostics.ProcessStartInfo();
			startInfo.FileName=fileName;
			startInfo.Arguments=arguments;
			startInfo.UseShellExecute=useShellExecute;
			startInfo.CreateNoWindow=true;
			// With useStartupDir the child's working directory becomes the folder that contains
			// fileName.
			if(useStartupDir){startInfo.WorkingDirectory=Path.GetDirectoryName(fileName);}
			return Run(startInfo,timeToWait);
		}

		/// <summary>
		/// A timeToWait of 0 starts the process and returns 0 at once; a positive value waits that
		/// many milliseconds and a negative one waits until exit. The exit code is returned only if
		/// the process has ended, otherwise 0.
		/// </summary>
		public static int Run(ProcessStartInfo startInfo,int timeToWait)
		{
			using Process process=new Process();
			process.StartInfo=startInfo;
			process.Start();
			if(timeToWait==0)
			{
				return 0;
			}
			else
			{
				if(timeToWait>0){process.WaitForExit(timeToWait);}
				else{process.WaitForExit();}
				if(process.HasExited){return process.ExitCode;}
				else{return 0;}
			}
		}

		/// <summary>
		/// Win32 handle value that addresses all top-level windows.
		/// </summary>
		private const int HWND_BROADCAST=0xffff;

		[DllImport("user32.dll",SetLastError=true,CharSet=CharSet.Auto)]
		static extern nint SendMessage(nint hwnd,uint msg,nint wParam,nint lParam);

		[DllImport("user32.dll",SetLastError=true,CharSet=CharSet.Auto)]
		static extern uint RegisterWindowMessage(string message);

		/// <summary>
		/// Flag values for SendMessageTimeout's flags argument; only Normal is used here.
		/// </summary>
		[Flags]
		private enum SendMessageTimeoutFlag : int
		{
			Normal = 0x0,
			Block = 0x1,
			Abort_If_Hung = 0x2,
			No_Timeout_If_Not_Hung = 0x8,
			Error_On_Exit = 0x20
		}

		[DllImport("user32.dll",SetLastError=true,CharSet=CharSet.Auto)]
		static extern nint SendMessageTimeout(nint hwnd,uint msg,nint wParam,nint lParam,uint flags,uint timeout,nuint result);


		/// <summary>
		/// Polls once per second. If the process is present, it waits until no process of that name
		/// remains; if it is absent at first, it gives it five more seconds to appear. The wait
		/// ends after ten minutes of stopwatch time, and errors are logged, not thrown.
		/// </summary>
		public static void WaitForProcessNameToExit(DFSetup setup,string processName)
		{
			Stopwatch stopWatch=new Stopwatch();
			stopWatch.Start();

			try
			{
				bool running=false;
				while(stopWatch.IsRunning && stopWatch.Elapsed.Minutes<10)
				{
					if(Process.GetProcessesByName(processName).Length!=0)
					{
						running=true;
						System.Threading.Thread.Sleep(1000);
					}
					else
					{
						// Reached only while the process has not been seen yet; if it shows up
						// within the five seconds, the loop goes back to waiting for it to exit.
						if(!running)
						{
							for(int i=0;i<5;i++)
							{
								System.Threading.Thread.Sleep(1000);
								if(Process.GetProcessesByName(processName).Length!=0)
								{
									running=true;
									break;
								}
							}
							if(running)
							{
								continue;
							}
							stopWatch.Stop();
							break;
						}
						// The process was seen earlier and is now gone, so the wait is over.
						stopWatch.Stop();
						break;
					}
				}  
			}
			catch(Exception x)
			{
				setup.LogFile.WriteExceptionError("Fehler beim Warten auf Prozess '"+processName+"'",x);
			}
		}
	}
}
