/*
 * Exposes the library's operations as static methods that pass every argument unchanged to one
 * shared LanvadexClientImplementation instance. The instance is created by the static field
 * initializer, so the class holds no other state. String conversion, the native calls and turning
 * codes into exceptions all happen in that instance.
 */
namespace Lanvadex
{
	public static class LanvadexClient
	{
		/// <summary>
		/// This one instance serves all callers; its methods keep no fields between calls.
		/// </summary>
		private static LanvadexClientImplementation zci = new LanvadexClientImplementation();

		public static void Sync(string fileName, string cipherKey, string serverUrl, string dbfile, string authScheme, string user, string password)
		{
			zci.Sync(fileName, cipherKey, serverUrl, dbfile, authScheme, user, password);
		}

		public static bool SyncQuarantine(string fileName, string cipherKey, long qid, string serverUrl, string dbfile, string authScheme, string user, string password)
		{
			return zci.SyncQuarantine(fileName, cipherKey, qid, serverUrl, dbfile, authScheme, user, password);
		}

		public static long QuarantineSinceLastSync(string fileName, string cipherKey)
		{
			return zci.QuarantineSinceLastSync(fileName, cipherKey);
		}

		public static void DeleteQuarantine(string fileName, string cipherKey, long qid)
		{
			zci.DeleteQuarantine(fileName, cipherKey, qid);
		}
	}
}
