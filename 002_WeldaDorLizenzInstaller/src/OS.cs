/*
 * Reads the operating system's name, version, architecture and server flag once, in the
 * constructor, from the WMI class Win32_OperatingSystem, and reads the service pack from
 * Environment.OSVersion; the properties only expose these results. Error stays set when the name
 * could not be read, and Name then returns "Unknown".
 */
using System;
using System.Management;

namespace WeldaDor.Lizenz.Installer
{
	public class OS
	{
		private string name;
		private string servicePack;
		private uint spNumber;
		private bool x64;
		private bool isServer;
		private bool error;

		public string Name
		{
			get { return this.name; }
		}

		public Version Version
		{
			get { return this.version; }
		}

		public string ServicePack
		{
			get { return this.servicePack; }
		}

		public uint SpNumber
		{
			get { return this.spNumber; }
		}

		public bool X64
		{
			get { return this.x64; }
		}

		public bool IsServer
		{
			get { return this.isServer; }
		}

		public bool Error
		{
			get { return this.error; }
		}

		private System.Version version = new System.Version("1.0.0.0");

		public OS(DFSetup setup)
		{
			// Starts as failed; only a successful read of Name clears it.
			this.error = true;
			try
			{
				ManagementClass mc=new ManagementClass("Win32_OperatingSystem");
				foreach(ManagementObject mo in mc.GetInstances())
				{
					try
					{
						this.name=mo.Properties["Name"].Value.ToString();
						try
						{
							// The wording of OSArchitecture depends on the language
							// ("64-Bit", "64-bit", "64 bits"); each one names 64.
							if(mo.Properties["OSArchitecture"].Value.ToString().Contains("64")){this.x64=true;}
							else{this.x64=false;}
                        }
						catch
						{
							this.x64=false;
						}
						this.error=false;
					}
					catch
					{
						this.error=true;
					}
					try
					{
                        // ProductType 1 means workstation; any other value, such as domain
                        // controller or server, counts as server.
                        if(mo.Properties["ProductType"].Value.ToString()!="1"){this.isServer=true;}
                        else{this.isServer=false;}
                    }
                    catch
                    {
                        this.isServer=false;
                    }
					try
					{
						// Appending ".0" turns a three-part WMI version such as 10.0.19045 into
						// the four-part 10.0.19045.0.
						this.version=new Version(mo.Properties["Version"].Value.ToString()+".0");
					}
					catch(Exception x)
					{
						this.version=new Version("1.0.0.0");
						setup.LogFile.WriteExceptionError("Windows-Version konnte nicht ermittelt werden!",x);
					}
				}
			}
			catch
			{
				this.error=true;
			}
			if(this.error)
			{
				this.name="Unknown";
				this.x64=false;
			}
			else
			{
				try
				{
					// The WMI Name holds several fields separated by "|", and only the text before
					// the first one is kept; a Name without "|" makes Substring throw and falls
					// back to "Unknown".
					this.name=this.name.Substring(0,this.name.IndexOf("|"));
				}
				catch(Exception x)
				{
					setup.LogFile.WriteExceptionError(string.Format("OS={0} 64 Bit={1}",this.name,this.x64.ToString()),x);
					this.name="Unknown";
					this.x64=false;
				}
			}
			this.servicePack=System.Environment.OSVersion.ServicePack;
			if(this.servicePack!=null && this.servicePack!=String.Empty)
			{
				try
				{
					// Takes the text from the last space on, so "Service Pack 1" gives " 1", which
					// Convert.ToUInt32 parses as 1 despite the leading space; text that does not
					// parse is logged and yields 0.
					this.spNumber=Convert.ToUInt32(this.servicePack.Substring(this.servicePack.LastIndexOf(' ')));
				}
				catch(Exception x)
				{
					this.spNumber=0;
					setup.LogFile.WriteExceptionError(string.Format("Version={0} Service Pack={1}",this.version.ToString(),this.servicePack),x);
				}
			}
			else{this.spNumber=0;}
		}
	}
}
