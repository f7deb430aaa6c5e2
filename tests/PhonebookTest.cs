using System;
using System.Diagnostics;
using System.IO;
using csdialup;

namespace csdialup.Tests
{
	/// <summary>
	/// Gives each test its own phonebook file and this machine's devices, through the stand-in's
	/// settings.
	/// </summary>
	public abstract class PhonebookTest : IDisposable
	{
		public const String MODEM="Standard Modem";
		public const String VPN="WAN Miniport (PPTP)";

		protected readonly String phonebook=Path.Combine(Path.GetTempPath(), "csdialup-"+Guid.NewGuid()+".pbk");
		protected readonly CSDial csdial=new CSDial(null);

		protected PhonebookTest()
		{
			Environment.SetEnvironmentVariable("CNDIALUP_PHONEBOOK", phonebook);
			Environment.SetEnvironmentVariable("CNDIALUP_DEVICES", "modem,"+MODEM+",57600;vpn,"+VPN+",10000000");
			Environment.SetEnvironmentVariable("CNDIALUP_DEFAULT_ENTRY", null);
		}

		public virtual void Dispose()
		{
			if(File.Exists(phonebook))
				File.Delete(phonebook);
		}

		/// <summary>
		/// Runs the test exe in a child process with these arguments and input; returns its output.
		/// </summary>
		protected static String runChild(String arguments, String input)
		{
			ProcessStartInfo psi=new ProcessStartInfo("mono", "\""+typeof(DialogChild).Assembly.Location+"\" "+arguments);
			psi.UseShellExecute=false;
			psi.RedirectStandardInput=true;
			psi.RedirectStandardOutput=true;
			using(Process child=Process.Start(psi))
			{
				child.StandardInput.Write(input);
				child.StandardInput.Close();
				String output=child.StandardOutput.ReadToEnd();
				child.WaitForExit();
				return output;
			}
		}
	}
}
