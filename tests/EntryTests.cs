/*
 * Tests how CSDial manages phonebook entries: listing entries and devices, the default entry,
 * creating, reading back, changing, renaming and deleting entries, and both dialogs run in a child
 * process. The PhonebookTest constructor resets the environment variables for each test, so a
 * variable changed in one test does not reach the next. vpnProperties builds a fully set entry,
 * and assertSame compares its scalar fields and fourteen flags; subentries are checked separately.
 */
using System;
using System.IO;
using Xunit;
using csdialup;

namespace csdialup.Tests
{
	public class EntryTests : PhonebookTest
	{
		/// <summary>
		/// A new object is built on each call, so a test can change one copy and still compare
		/// against a fresh one.
		/// </summary>
		private static CSEntryProperties vpnProperties()
		{
			CSEntryProperties p=new CSEntryProperties();
			p.setAreaCode("030");
			p.setDeviceName(VPN);
			p.setDeviceType(CSEntryProperties.Vpn_TYPE);
			p.setLocalPhoneNumber("vpn.example.org");
			p.setIpAddress("10.1.2.3");
			p.setIpAddressDns("10.0.0.53");
			p.setIpAddressDnsAlt("10.0.0.54");
			p.setCountryID(49);
			p.setUseCountryAndAreaCodes(true);
			p.setSwCompression(false);
			p.setSpecificIPAddr(true);
			p.setSpecificNameServers(true);
			p.setRemoteDefaultGateway(false);
			p.setPreviewUserPw(true);
			p.setPreviewPhoneNumber(false);
			p.setShowDialingProgress(false);
			p.setShowNotification(true);
			p.setCustomEncryption(true);
			p.setRequirePAP(false);
			p.setRequireCHAP(true);
			p.setRequireMsCHAP2(false);
			p.setUsePresharedKey(true);
			p.setEncryptionType(CSEntryProperties.ET_RequireMax);
			p.setVpnStrategy(CSEntryProperties.VS_L2tpFirst);
			p.setIdleTimeout(CSEntryProperties.RASIDS_Disabled);
			CSSubEntryProperties first=new CSSubEntryProperties();
			first.setDeviceName(MODEM);
			first.setDeviceType(CSEntryProperties.Modem_TYPE);
			first.setLocalPhoneNumber("555-0101");
			CSSubEntryProperties second=new CSSubEntryProperties();
			second.setDeviceName(VPN);
			// The empty phone number is expected to read back as null.
			second.setLocalPhoneNumber("");
			// The null slot is stored as a subentry of its own and reads back with a null device
			// name, so the count stays 3.
			p.setSubEntries(new CSSubEntryProperties[] { first, second, null });
			return p;
		}

		private static void assertSame(CSEntryProperties expected, CSEntryProperties actual)
		{
			Assert.Equal(expected.getAreaCode(), actual.getAreaCode());
			Assert.Equal(expected.getDeviceName(), actual.getDeviceName());
			Assert.Equal(expected.getDeviceType(), actual.getDeviceType());
			Assert.Equal(expected.getLocalPhoneNumber(), actual.getLocalPhoneNumber());
			Assert.Equal(expected.getIpAddress(), actual.getIpAddress());
			Assert.Equal(expected.getIpAddressDns(), actual.getIpAddressDns());
			Assert.Equal(expected.getIpAddressDnsAlt(), actual.getIpAddressDnsAlt());
			Assert.Equal(expected.getCountryID(), actual.getCountryID());
			// The flags are compared as arrays, so a failure shows all fourteen at once; they are
			// read as fields, not through getters.
			Assert.Equal(
				new bool[] { expected.useCountryAndAreaCodes, expected.swCompression, expected.specificIPAddr, expected.specificNameServers,
					expected.remoteDefaultGateway, expected.previewUserPw, expected.previewPhoneNumber, expected.showDialingProgress,
					expected.showNotification, expected.customEncryption, expected.requirePAP, expected.requireCHAP,
					expected.requireMsCHAP2, expected.usePresharedKey },
				new bool[] { actual.useCountryAndAreaCodes, actual.swCompression, actual.specificIPAddr, actual.specificNameServers,
					actual.remoteDefaultGateway, actual.previewUserPw, actual.previewPhoneNumber, actual.showDialingProgress,
					actual.showNotification, actual.customEncryption, actual.requirePAP, actual.requireCHAP,
					actual.requireMsCHAP2, actual.usePresharedKey });
			Assert.Equal(expected.getEncryptionType(), actual.getEncryptionType());
			Assert.Equal(expected.getVpnStrategy(), actual.getVpnStrategy());
			Assert.Equal(expected.getIdleTimeout(), actual.getIdleTimeout());
		}

		[Fact]
		public void ListsEntriesAndTellsWhetherOneExists()
		{
			// A phonebook file that does not exist yet gives an empty list, not null.
			Assert.Empty(csdial.getEntries());
			Assert.Equal(0, csdial.createModemEntry("Home", MODEM, null, null, "555-0100"));
			Assert.Equal(0, csdial.createModemEntry("Office", MODEM, null, null, "555-0200"));
			// Entries are listed in the order they were created.
			Assert.Equal(new String[] { "Home", "Office" }, csdial.getEntries());
			Assert.True(csdial.entryExists("Office"));
			// Name lookup is case sensitive.
			Assert.False(csdial.entryExists("office"));
		}

		[Fact]
		public void AnUnreadablePhonebookGivesNoList()
		{
			// A directory cannot be read as a phonebook, so getEntries gives null instead of an
			// empty list.
			Environment.SetEnvironmentVariable("CNDIALUP_PHONEBOOK", Path.GetTempPath());
			Assert.Null(csdial.getEntries());
			Assert.False(csdial.entryExists("Home"));
		}

		[Fact]
		public void ListsDevicesOfEachType()
		{
			Assert.Equal(new String[] { MODEM }, csdial.getModemDeviceNames());
			Assert.Equal(new String[] { VPN }, csdial.getDeviceNames(CSEntryProperties.Vpn_TYPE));
			Assert.Equal(new String[] { MODEM, VPN }, csdial.getDeviceNames(null));
			// Without the device variable, the list is null rather than empty.
			Environment.SetEnvironmentVariable("CNDIALUP_DEVICES", null);
			Assert.Null(csdial.getModemDeviceNames());
		}

		[Fact]
		public void GivesTheDefaultEntryOrEmptyForNoneOrNullForAnUnknownOne()
		{
			csdial.createModemEntry("Home", MODEM, null, null, "555-0100");
			// With no default set, the result is ""; a default naming an entry that does not exist
			// gives null.
			Assert.Equal("", csdial.getDefaultEntry());
			Environment.SetEnvironmentVariable("CNDIALUP_DEFAULT_ENTRY", "Home");
			Assert.Equal("Home", csdial.getDefaultEntry());
			Environment.SetEnvironmentVariable("CNDIALUP_DEFAULT_ENTRY", "Gone");
			Assert.Null(csdial.getDefaultEntry());
		}

		[Fact]
		public void CreatesAModemEntry()
		{
			Assert.Equal(0, csdial.createModemEntry("Home", MODEM, "alice", "secret", "555-0100"));
			CSEntryProperties p=csdial.getEntryProperties("Home");
			Assert.Equal(MODEM, p.getDeviceName());
			Assert.Equal(CSEntryProperties.Modem_TYPE, p.getDeviceType());
			Assert.Equal("555-0100", p.getLocalPhoneNumber());
		}

		[Fact]
		public void RefusesNewNamesWithForbiddenCharacters()
		{
			// Null, the empty string and names containing any of \ / : * ? " < > | are refused
			// with -1 by both create calls, and nothing is written.
			foreach(String bad in new String[] { null, "", "a\\b", "a/b", "a:b", "a*b", "a?b", "a\"b", "a<b", "a>b", "a|b" })
			{
				Assert.Equal(-1, csdial.createModemEntry(bad, MODEM, null, null, "555"));
				Assert.Equal(-1, csdial.createEntry(bad, vpnProperties(), "key"));
			}
			Assert.Empty(csdial.getEntries());
			csdial.createModemEntry("Home", MODEM, null, null, "555");
			// Rename and setEntryProperties check names the same way.
			Assert.False(csdial.renameEntry("Home", "Home/2"));
			Assert.Equal(-1, csdial.setEntryProperties("Ho:me", vpnProperties()));
		}

		[Fact]
		public void ReadsBackEveryPropertyAndSubentryThatWasCreated()
		{
			CSEntryProperties stored=vpnProperties();
			Assert.Equal(0, csdial.createEntry("Work VPN", stored, "pre-shared"));
			CSEntryProperties read=csdial.getEntryProperties("Work VPN");
			assertSame(stored, read);
			Assert.Equal(3, read.getSubEntries().Length);
			Assert.Equal(MODEM, read.getSubEntries()[0].getDeviceName());
			Assert.Equal(CSEntryProperties.Modem_TYPE, read.getSubEntries()[0].getDeviceType());
			Assert.Equal("555-0101", read.getSubEntries()[0].getLocalPhoneNumber());
			Assert.Equal(VPN, read.getSubEntries()[1].getDeviceName());
			// A type that was never set reads back as null, as does the empty phone number.
			Assert.Null(read.getSubEntries()[1].getDeviceType());
			Assert.Null(read.getSubEntries()[1].getLocalPhoneNumber());
			Assert.Null(read.getSubEntries()[2].getDeviceName());
			Assert.Null(csdial.getEntryProperties("Missing"));
		}

		[Fact]
		public void ChangesAnEntryButNotAMissingOne()
		{
			csdial.createEntry("Work VPN", vpnProperties(), "pre-shared");
			CSEntryProperties changed=new CSEntryProperties();
			// Only these fields are set; all the others keep the defaults of a new
			// CSEntryProperties.
			changed.setAreaCode("");
			changed.setDeviceName(MODEM);
			changed.setDeviceType(CSEntryProperties.Modem_TYPE);
			changed.setLocalPhoneNumber("555-0300");
			changed.setIpAddress("");
			changed.setIpAddressDns("192.0.2.1");
			changed.setIpAddressDnsAlt(null);
			changed.setSwCompression(true);
			changed.setRemoteDefaultGateway(true);
			changed.setRequireMsCHAP2(true);
			changed.setIdleTimeout(15);
			Assert.Equal(0, csdial.setEntryProperties("Work VPN", changed));
			CSEntryProperties read=csdial.getEntryProperties("Work VPN");
			changed.setIpAddress("0.0.0.0");
			changed.setIpAddressDnsAlt("0.0.0.0");
			assertSame(changed, read);
			// Setting properties without subentries removes the three that were stored.
			Assert.Null(read.getSubEntries());

			Assert.Equal(0, csdial.setEntryProperties("Work VPN", vpnProperties(), "bob", "pw", "key"));
			assertSame(vpnProperties(), csdial.getEntryProperties("Work VPN"));
			// A missing entry gives -3 from both overloads, and no entry is created.
			Assert.Equal(-3, csdial.setEntryProperties("Missing", changed));
			Assert.Equal(-3, csdial.setEntryProperties("Missing", changed, "bob", "pw", "key"));
			Assert.False(csdial.entryExists("Missing"));
		}

		[Fact]
		public void RenamesAndDeletesEntries()
		{
			csdial.createEntry("Work VPN", vpnProperties(), "pre-shared");
			csdial.createModemEntry("Home", MODEM, null, null, "555-0100");
			Assert.True(csdial.renameEntry("Work VPN", "Office VPN"));
			// The renamed entry keeps its place ahead of Home.
			Assert.Equal(new String[] { "Office VPN", "Home" }, csdial.getEntries());
			assertSame(vpnProperties(), csdial.getEntryProperties("Office VPN"));
			// Renaming to a name that is already taken fails.
			Assert.False(csdial.renameEntry("Office VPN", "Home"));
			Assert.False(csdial.renameEntry("Missing", "Other"));

			Assert.True(csdial.deleteEntry("Office VPN"));
			Assert.Equal(new String[] { "Home" }, csdial.getEntries());
			Assert.False(csdial.deleteEntry("Office VPN"));
		}

		[Fact]
		public void TheCreateEntryDialogSavesWhatIsAnsweredAndAnEmptyNameCancels()
		{
			// The answers are, one per line, the name, the device and the phone number; the type
			// is expected to come out as VPN from the chosen device.
			String output=runChild("new", "Office VPN\n"+VPN+"\nvpn.example.org\n");
			Assert.Contains("result=True", output);
			CSEntryProperties read=csdial.getEntryProperties("Office VPN");
			Assert.Equal(VPN, read.getDeviceName());
			Assert.Equal(CSEntryProperties.Vpn_TYPE, read.getDeviceType());
			Assert.Equal("vpn.example.org", read.getLocalPhoneNumber());

			Assert.Contains("result=False", runChild("new", "\n"));
			// When the input ends before the phone number, the dialog cancels as well, so only
			// Office VPN remains.
			Assert.Contains("result=False", runChild("new", "Half\n"+MODEM+"\n"));
			Assert.Equal(new String[] { "Office VPN" }, csdial.getEntries());
		}

		[Fact]
		public void TheEditEntryDialogChangesThePhoneNumberOrKeepsItOnAnEmptyAnswer()
		{
			CSEntryProperties stored=vpnProperties();
			csdial.createEntry("Work VPN", stored, "pre-shared");
			// The quotes pass "Work VPN" as a single argument; an empty answer keeps the phone
			// number.
			runChild("edit \"Work VPN\"", "\n");
			assertSame(stored, csdial.getEntryProperties("Work VPN"));
			runChild("edit \"Work VPN\"", "vpn2.example.org\n");
			stored.setLocalPhoneNumber("vpn2.example.org");
			CSEntryProperties read=csdial.getEntryProperties("Work VPN");
			assertSame(stored, read);
			// Editing the phone number leaves all three subentries in place.
			Assert.Equal(3, read.getSubEntries().Length);
		}
	}
}
