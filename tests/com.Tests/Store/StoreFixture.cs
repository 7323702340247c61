namespace com.Tests
{
	/// <summary>
	/// The reader program of the test process (ReaderFixture), started after the process's
	/// stand-in server (StandInServerHost.Shared), which its READER_SERVER setting names.
	/// </summary>
	public class StoreFixture
	{
		public readonly StandInServerHost Host;
		public readonly ReaderFixture Reader;

		public StoreFixture()
		{
			Host = StandInServerHost.Shared;
			Reader = new ReaderFixture();
		}
	}
}
