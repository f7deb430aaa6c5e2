/*
 * Tests CSDial's dialing against two entries that each test creates in its own phonebook: "Home"
 * on the modem and "Office" on the VPN device with saved credentials. The entries are made with
 * the base class's csdial, which has no callback. A second instance, dialer, records every report
 * as "entry state error" in a shared list. The tests compare that list with expected state
 * sequences, and Dispose hangs up both entries before the base class deletes the phonebook.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using csdialup;

namespace csdialup.Tests
{
	public class DialTests : PhonebookTest
	{
		/// <summary>
		/// These are the eight states, in order, that a successful dial is expected to report, each
		/// with error 0.
		/// </summary>
		private static readonly int[] LINK_STATES={ CSDial.Ras_OpenPort, CSDial.Ras_PortOpened, CSDial.Ras_ConnectDevice,
			CSDial.Ras_DeviceConnected, CSDial.Ras_AllDevicesConnected, CSDial.Ras_Authenticate, CSDial.Ras_Authenticated, CSDial.Ras_Connected };

		private readonly List<String> reports=new List<String>();
		private readonly CSDial dialer;

		public DialTests()
		{
			// The lock is needed because background dials can add reports while reported() copies
			// the list.
			dialer=new CSDial(delegate(String entry, int state, uint error)
			{
				lock(reports)
					reports.Add(entry+" "+state+" "+error);
			});
			csdial.createModemEntry("Home", MODEM, null, null, "555-0100");
			CSEntryProperties vpn=new CSEntryProperties();
			vpn.setDeviceName(VPN);
			vpn.setDeviceType(CSEntryProperties.Vpn_TYPE);
			vpn.setLocalPhoneNumber("vpn.example.org");
			vpn.setIpAddress("10.1.2.3");
			vpn.setSpecificIPAddr(true);
			csdial.createEntry("Office", vpn, "alice", "secret");
		}

		public override void Dispose()
		{
			// Hanging up here keeps a link left by one test from carrying over into the next; a
			// false result for an entry that is not connected is ignored.
			csdial.hangUp("Home");
			csdial.hangUp("Office");
			base.Dispose();
		}

		private String[] reported()
		{
			// This returns a copy, so assertions never see the list change under them.
			lock(reports)
				return reports.ToArray();
		}

		private String[] connectedReports(String entry)
		{
			// For example, "Home" maps to eight strings, "Home <state> 0", one for each link
			// state.
			return Array.ConvertAll(LINK_STATES, state => entry+" "+state+" 0");
		}

		private void waitForReport(String report)
		{
			// This polls up to 100 times at 50 ms, about 5 s, and then asserts so that a timeout
			// fails with the reports seen so far.
			for(int i=0;i<100 && Array.IndexOf(reported(), report)<0;i++)
				Thread.Sleep(50);
			Assert.Contains(report, reported());
		}

		[Fact]
		public void DialsAndWaitsReportingEachStateInOrder()
		{
			Assert.True(dialer.dialAsync("Home"));
			// When dialAsync returns, all eight reports are already there, in this exact order.
			Assert.Equal(connectedReports("Home"), reported());
			Assert.True(dialer.entryIsActive("Home"));
			Assert.True(dialer.dialAsync("Home"));
			// Dialing an entry that is already active returns true but adds no reports, so the
			// count stays at 8.
			Assert.Equal(8, reported().Length);
		}

		[Fact]
		public void WrongCredentialsFailWith691AndTheSavedOnesConnect()
		{
			CSEntryProperties p=csdial.getEntryProperties("Office");
			// Writing the properties back unchanged must keep the saved credentials, because the
			// final dial without credentials relies on them.
			Assert.Equal(0, csdial.setEntryProperties("Office", p));
			Assert.False(dialer.dialAsync("Office", "alice", "wrong"));
			String[] got=reported();
			Assert.Equal("Office "+CSDial.Ras_Authenticate+" 691", got[got.Length-1]);
			// Six reports are expected, OpenPort through Authenticate, with the last carrying 691
			// instead of 0.
			Assert.Equal(6, got.Length);
			Assert.NotEqual("", CSDial.getErrorMessage(691));
			Assert.False(dialer.entryIsDialing("Office") || dialer.entryIsActive("Office"));

			// No dial is running at this point, so the list is cleared to start the next
			// comparison from empty.
			reports.Clear();
			Assert.True(dialer.dialAsync("Office", "alice", "secret"));
			Assert.Equal(connectedReports("Office"), reported());
			Assert.True(dialer.hangUp("Office"));
			Assert.True(dialer.dialAsync("Office"));
		}

		[Fact]
		public void ADeviceThatIsNotOnThisMachineFailsWith608AndLeavesNoLink()
		{
			// Only the VPN device is now listed, so Home's modem is missing: the dial stops at
			// ConnectDevice with 608 after two clean reports.
			Environment.SetEnvironmentVariable("CNDIALUP_DEVICES", "vpn,"+VPN+",10000000");
			Assert.False(dialer.dialAsync("Home"));
			Assert.Equal(new String[] { "Home "+CSDial.Ras_OpenPort+" 0", "Home "+CSDial.Ras_PortOpened+" 0", "Home "+CSDial.Ras_ConnectDevice+" 608" }, reported());
			String text=CSDial.getErrorMessage(608);
			Assert.NotEqual("", text);
			Assert.NotEqual(text, CSDial.getErrorMessage(691));
			// Code 0 gives empty text, which matches printState's check for a nonzero error.
			Assert.Equal("", CSDial.getErrorMessage(0));
			Assert.False(dialer.entryIsDialing("Home") || dialer.entryIsActive("Home") || dialer.isInternetConnected());
			Assert.False(dialer.hangUp("Home"));
		}

		[Fact]
		public void AMissingEntryIsNotDialed()
		{
			Assert.False(dialer.dialAsync("Missing"));
			Assert.False(dialer.dialAsync("Missing", "alice", "secret"));
			Assert.Empty(reported());
		}

		[Fact]
		public void ADialLongerThanTheTimeoutIsHungUp()
		{
			dialer.setDialTimeOut(300);
			Assert.False(dialer.dialAsync("Home"));
			String[] got=reported();
			// When the timeout hits, the last report is DIAL_TIME_OUT with error 0, and Connected
			// never appears.
			Assert.Equal("Home "+CSDial.DIAL_TIME_OUT+" 0", got[got.Length-1]);
			Assert.DoesNotContain("Home "+CSDial.Ras_Connected+" 0", got);
			Assert.False(dialer.entryIsDialing("Home") || dialer.entryIsActive("Home"));
		}

		[Fact]
		public void DialsInTheBackgroundAndShowsDialingThenActiveConnections()
		{
			Stopwatch watch=Stopwatch.StartNew();
			// dialAsyncProcess returns at once; the stopwatch checks that both calls together take
			// under 1 s.
			dialer.dialAsyncProcess("Home");
			dialer.dialAsyncProcess("Office", "alice", "secret");
			Assert.True(watch.ElapsedMilliseconds<1000);
			// This polls for up to 20 × 50 ms until both entries show as dialing.
			for(int i=0;i<20 && dialer.getDialingConns().Length<2;i++)
				Thread.Sleep(50);
			// With strict, the comparison ignores order but requires exactly these two names.
			Assert.Equivalent(new String[] { "Home", "Office" }, dialer.getDialingConns(), strict: true);
			Assert.True(dialer.entryIsDialing("Office"));
			Assert.Empty(dialer.getActiveConns());

			waitForReport("Home "+CSDial.Ras_Connected+" 0");
			waitForReport("Office "+CSDial.Ras_Connected+" 0");
			Assert.Equivalent(new String[] { "Home", "Office" }, dialer.getActiveConns(), strict: true);
			Assert.True(dialer.entryIsActive("Home"));
			Assert.Empty(dialer.getDialingConns());
		}

		[Fact]
		public void HangsUpAConnectedEntry()
		{
			Assert.True(dialer.dialAsync("Home"));
			Assert.True(dialer.isInternetConnected());
			Assert.True(dialer.hangUp("Home"));
			Assert.False(dialer.entryIsActive("Home"));
			Assert.False(dialer.isInternetConnected());
			Assert.False(dialer.hangUp("Home"));
		}

		[Fact]
		public void ReportsTheDetailsOfAConnectedEntryOnly()
		{
			Assert.Equal("", dialer.getServerPppIp("Home"));
			Assert.Equal("", dialer.getClientPppIp("Home"));
			Assert.Equal(-1, dialer.getConnectionDuration("Home"));
			Assert.Equal(-1, dialer.getConnectionBytesTransmitted("Home"));
			Assert.Equal(-1, dialer.getConnectionBytesReceived("Home"));
			Assert.Equal(-1, dialer.getConnectionSpeed("Home"));

			Assert.True(dialer.dialAsync("Home"));
			Assert.True(dialer.dialAsync("Office", "alice", "secret"));
			// The sleep makes the duration at least 300, which is the lower bound of the InRange
			// check below.
			Thread.Sleep(300);
			Assert.Equal("127.0.0.1", dialer.getServerPppIp("Home"));
			Assert.StartsWith("127.0.0.", dialer.getClientPppIp("Home"));
			Assert.NotEqual("127.0.0.1", dialer.getClientPppIp("Home"));
			Assert.Equal("10.1.2.3", dialer.getClientPppIp("Office"));
			Assert.InRange(dialer.getConnectionDuration("Home"), 300, 60000);
			// The speeds come from CNDIALUP_DEVICES as set in PhonebookTest: 57600 for the modem
			// and 10000000 for the VPN.
			Assert.Equal(57600, dialer.getConnectionSpeed("Home"));
			Assert.Equal(10000000, dialer.getConnectionSpeed("Office"));
		}

		[Fact]
		public void CountsTheBytesSentAndReceivedOverTheLoopback()
		{
			Assert.True(dialer.dialAsync("Home"));
			long sentBefore=dialer.getConnectionBytesTransmitted("Home");
			long receivedBefore=dialer.getConnectionBytesReceived("Home");
			const int COUNT=100000;
			// Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
			TcpListener listener=new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				using(TcpClient client=new TcpClient())
				{
					client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
					using(TcpClient server=listener.AcceptTcpClient())
					{
						client.GetStream().Write(new byte[COUNT], 0, COUNT);
						byte[] buf=new byte[8192];
						// Read can return fewer bytes than asked for, so the loop keeps reading
						// until all COUNT bytes have arrived.
						for(int read=0;read<COUNT;)
							read+=server.GetStream().Read(buf, 0, buf.Length);
					}
				}
			}
			finally
			{
				listener.Stop();
			}
			// The check uses >= because other loopback traffic in the meantime can also be
			// counted.
			Assert.True(dialer.getConnectionBytesTransmitted("Home")>=sentBefore+COUNT);
			Assert.True(dialer.getConnectionBytesReceived("Home")>=receivedBefore+COUNT);
		}
	}
}
