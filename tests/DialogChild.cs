using System;
using csdialup;

namespace csdialup.Tests
{
	/// <summary>
	/// Entry point of the test exe. The dialog tests start it as a child process, so that the
	/// dialogs' terminal prompts read from a standard input the test writes to.
	/// </summary>
	public static class DialogChild
	{
		public static int Main(String[] args)
		{
			CSDial csdial=new CSDial(null);
			if(args.Length==1 && args[0]=="new")
				Console.WriteLine("result="+csdial.showCreateEntryDialog());
			else if(args.Length==2 && args[0]=="edit")
				csdial.showEditEntryDialog(args[1]);
			else
				return 2;
			return 0;
		}
	}
}
