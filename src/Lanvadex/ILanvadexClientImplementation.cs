namespace Lanvadex
{
	/// <summary>
	/// This is the contract the static LanvadexClient facade forwards to. Each method throws
	/// LanvadexException when the native library reports a failure.
	/// </summary>
	internal interface ILanvadexClientImplementation
	{
		void Sync(string fileName, string cipherKey, string serverUrl, string dbfile, string authScheme, string user, string password);

		bool SyncQuarantine(string fileName, string cipherKey, long qid, string serverUrl, string dbfile, string authScheme, string user, string password);

		long QuarantineSinceLastSync(string fileName, string cipherKey);

		void DeleteQuarantine(string fileName, string cipherKey, long qid);
	}
}
