/*
 * Checks that getStateString gives the expected text for states from each group and "Unknown
 * state" for codes without text. The assembly attribute turns off parallel test runs for the whole
 * test assembly. Without it, tests that set the shared process environment variables could affect
 * each other.
 */
using Xunit;
using csdialup;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace csdialup.Tests
{
	public class StateStringTests
	{
		[Fact]
		public void GivesTheTextOfEachStateGroupAndUnknownForOtherCodes()
		{
			Assert.Equal("Opening port", CSDial.getStateString(CSDial.Ras_OpenPort));
			Assert.Equal("All devices connected", CSDial.getStateString(CSDial.Ras_AllDevicesConnected));
			Assert.Equal("Authentication: retry", CSDial.getStateString(CSDial.Ras_AuthRetry));
			Assert.Equal("Authenticated", CSDial.getStateString(CSDial.Ras_Authenticated));
			Assert.Equal("Waiting for callback", CSDial.getStateString(CSDial.Ras_WaitForCallback));
			Assert.Equal("Subentry disconnected", CSDial.getStateString(CSDial.Ras_SubEntryDisconnected));
			Assert.Equal("Password expired", CSDial.getStateString(CSDial.Ras_PasswordExpired));
			Assert.Equal("Connected", CSDial.getStateString(CSDial.Ras_Connected));
			Assert.Equal("Disconnected", CSDial.getStateString(CSDial.Ras_Disconnected));
			Assert.Equal("Error", CSDial.getStateString(CSDial.ERROR_STATE));
			// DIAL_TIME_OUT is reported to callbacks but has no text of its own, and 24 is
			// expected to fall outside every group.
			Assert.Equal("Unknown state", CSDial.getStateString(CSDial.DIAL_TIME_OUT));
			Assert.Equal("Unknown state", CSDial.getStateString(24));
		}
	}
}
