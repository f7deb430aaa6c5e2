/*
 * A command-line demo of CSDial in which printState is the Notify callback, so each state that
 * dialAsync passes through is printed as it happens. The arguments pick one of three paths, and
 * the exit code tells them apart: 0 for success, 1 when a dial does not connect, and 2 for a usage
 * error.
 */
using System;
using csdialup;

namespace csdialup.Example
{
	/// <summary>
	/// With no argument, prints this machine's devices, the phonebook's entries and the default
	/// entry. "new" opens the create-entry dialog. "dial ENTRY [USER PASSWORD]" dials the entry,
	/// printing each state, then prints the connection's details and hangs up.
	/// </summary>
	public class Example
	{
		private static void printState(String entry, int state, uint error)
		{
			// An error of 0 means no error, so the bracketed message is added only for a nonzero
			// code; the code is cast to int because getErrorMessage takes an int.
			Console.WriteLine(entry+": "+CSDial.getStateString(state)+(error!=0 ? " ("+CSDial.getErrorMessage((int)error)+")" : ""));
		}

		private static String join(String[] items)
		{
			// A null list, as getEntries or getDeviceNames can give, is printed as "(none)", the
			// same as an empty one.
			return items==null || items.Length==0 ? "(none)" : String.Join(", ", items);
		}

		public static int Main(String[] args)
		{
			// The callback is fixed at construction, so every state report from this instance goes
			// through printState.
			CSDial csdial=new CSDial(new CSDial.Notify(printState));

			if(args.Length==0)
			{
				Console.WriteLine("Devices: "+join(csdial.getDeviceNames(null)));
				Console.WriteLine("Entries: "+join(csdial.getEntries()));
				String defaultEntry=csdial.getDefaultEntry();
				Console.WriteLine("Default entry: "+(defaultEntry==null || defaultEntry.Length==0 ? "(none)" : defaultEntry));
			}
			else if(args.Length==1 && args[0]=="new")
			{
				Console.WriteLine(csdial.showCreateEntryDialog() ? "Entry created." : "No entry created.");
			}
			else if(args[0]=="dial" && (args.Length==2 || args.Length==4))
			{
				String entry=args[1];
				// The details below are read straight after this call returns true, so the program
				// relies on dialAsync returning only once the link is up or has failed.
				bool connected=args.Length==2 ? csdial.dialAsync(entry) : csdial.dialAsync(entry, args[2], args[3]);
				if(!connected)
				{
					Console.WriteLine("Not connected.");
					// The connection details are skipped, because they are only meaningful for a
					// connected entry.
					return 1;
				}
				Console.WriteLine("Server PPP address: "+csdial.getServerPppIp(entry));
				Console.WriteLine("Client PPP address: "+csdial.getClientPppIp(entry));
				Console.WriteLine("Speed: "+csdial.getConnectionSpeed(entry)+" bps");
				Console.WriteLine("Duration: "+csdial.getConnectionDuration(entry)+" ms");
				Console.WriteLine("Bytes sent: "+csdial.getConnectionBytesTransmitted(entry));
				Console.WriteLine("Bytes received: "+csdial.getConnectionBytesReceived(entry));
				Console.WriteLine(csdial.hangUp(entry) ? "Hung up." : "Could not hang up.");
			}
			else
			{
				Console.WriteLine("Usage: example.exe [new | dial ENTRY [USER PASSWORD]]");
				return 2;
			}
			return 0;
		}
	}
}
