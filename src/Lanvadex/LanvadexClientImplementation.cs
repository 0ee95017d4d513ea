/*
 * Wraps a native library through P/Invoke and turns its integer result codes into exceptions. Each
 * public method follows the same order. It first calls lanvadex_setup_our_ca_bundle with the
 * user's Personal folder path, then converts each string argument to a zero-terminated UTF-8 byte
 * array and calls the native function, adding the system temp path where the function takes one.
 * It then copies and frees any returned details string and throws LanvadexExceptionInstance for a
 * code it does not accept. The nested utils class converts strings in both directions.
 */
using System;
using System.IO;

namespace Lanvadex
{
	/// <summary>
	/// Holds the native result code, the text from lanvadex_errstr and the details string, and
	/// overrides the base properties that would otherwise throw NotImplementedException.
	/// ErrorString and ErrorDetails are null when the failure came from
	/// lanvadex_setup_our_ca_bundle, because those paths pass null for both.
	/// </summary>
	[Serializable()]
	internal sealed class LanvadexExceptionInstance : LanvadexException
	{
		private int _rc;
		private string _errstr;
		private string _details;

		internal LanvadexExceptionInstance(int rc, string errstr, string details)
		{
			_rc = rc;
			_errstr = errstr;
			_details = details;
		}

		/// <summary>
		/// Puts the code, text and details first, then the base exception text after a CRLF; null
		/// fields format as empty.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0} ({1}): {2}\r\n{3}", _rc, _errstr, _details, base.ToString());
		}

		public override string Message 
		{
			get 
			{
				// Built from the fields on each read: code 200 with text "x" gives "200: x", and a
				// null text gives "200: ".
				return string.Format("{0}: {1}", _rc, _errstr);
			}
		}

		public override int ErrorCode
		{
			get
			{
				return _rc;
			}
		}

		public override string ErrorString
		{
			get
			{
				return _errstr;
			}
		}

		public override string ErrorDetails
		{
			get
			{
				return _details;
			}
		}
	}

	internal class LanvadexClientImplementation : ILanvadexClientImplementation
	{
		/// <summary>
		/// All the imports share this library name and the Cdecl calling convention, so the native
		/// exports must match that convention.
		/// </summary>
		private const string MY_DLL = "lanvadex_client_api";

		/// <summary>
		/// String parameters are zero-terminated UTF-8 arrays from utils.to_utf8, and a null array
		/// reaches the native side as a null pointer. pszErrorDetails returns a native buffer that
		/// each caller copies and then releases with lanvadex_free.
		/// </summary>
		[System.Runtime.InteropServices.DllImport(MY_DLL, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern int lanvadex_sync(byte[] zFilename, byte[] zCipherKey, byte[] zServerUrl, byte[] zDbFile, byte[] zAuthScheme, byte[] zUser, byte[] zPassword, byte[] zTempDir, out IntPtr pszErrorDetails);

		[System.Runtime.InteropServices.DllImport(MY_DLL, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern int lanvadex_sync_quarantine(byte[] zFilename, byte[] zCipherKey, long qid, byte[] zServerUrl, byte[] zDbFile, byte[] zAuthScheme, byte[] zUser, byte[] zPassword, byte[] zTempDir, out IntPtr pszErrorDetails);

		/// <summary>
		/// The native side writes qid through the out parameter; QuarantineSinceLastSync returns it
		/// only when the code is zero.
		/// </summary>
		[System.Runtime.InteropServices.DllImport(MY_DLL, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern int lanvadex_quarantine_since_last_sync(byte[] zFilename, byte[] zCipherKey, byte[] zTempDir, out long pi_qid, out IntPtr pszErrorDetails);

		[System.Runtime.InteropServices.DllImport(MY_DLL, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern int lanvadex_delete_quarantine(byte[] zFilename, byte[] zCipherKey, long qid, out IntPtr pszErrorDetails);

		/// <summary>
		/// The returned pointer is read with from_utf8 using length -1, which scans for the
		/// terminator.
		/// </summary>
		[System.Runtime.InteropServices.DllImport(MY_DLL, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern IntPtr lanvadex_errstr(int rc);

		[System.Runtime.InteropServices.DllImport(MY_DLL, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern void lanvadex_free(IntPtr p);

		[System.Runtime.InteropServices.DllImport(MY_DLL, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		internal static extern int lanvadex_setup_our_ca_bundle(byte[] path);

		public LanvadexClientImplementation()
		{
		}

		internal static class utils
		{
			/// <summary>
			/// Returns null for a null string, so the native call receives a null pointer rather
			/// than an empty string.
			/// </summary>
			internal static byte[] to_utf8(System.Text.UTF8Encoding enc, string sourceText)
			{
				if (sourceText == null)
				{
					return null;
				}
				byte[] result;
				// One extra byte is reserved for the terminator: "héllo" needs 6 UTF-8 bytes, so
				// the array has 7, GetBytes returns 6, and index 6 is set to zero.
				int count = enc.GetByteCount(sourceText) + 1;
				result = new byte[count];
				count = enc.GetBytes(sourceText, 0, sourceText.Length, result, 0);
				result[count] = 0;
				return result;
			}

			/// <summary>
			/// A null pointer gives null, length 0 gives an empty string, -1 means the length is
			/// found by scanning, and any other length is copied as given.
			/// </summary>
			internal static string from_utf8(System.Text.UTF8Encoding enc, IntPtr nativestring, int nativestringlen)
			{
				if (IntPtr.Zero == nativestring)
				{
					return null;
				}
				if (nativestringlen == 0)
				{
					return "";
				}
				if (nativestringlen == -1)
				{
					// The counter starts at -1, so the first read is at offset 0. For bytes
					// 'a','b',0 it reads 'a' at 0, 'b' at 1 and zero at 2, then stops, giving
					// length 2 without the terminator.
					do
					{
						nativestringlen++;
					} while (System.Runtime.InteropServices.Marshal.ReadByte(nativestring, nativestringlen) != 0);
				}
				// The bytes are copied into managed memory before decoding, so the caller can free
				// the native buffer as soon as this returns.
				byte[] strbuf = new byte[nativestringlen];
				System.Runtime.InteropServices.Marshal.Copy(nativestring, strbuf, 0, nativestringlen);
				return enc.GetString(strbuf, 0, nativestringlen);
			}

		}

		/// <summary>
		/// Runs a full sync of the local file against the server. A nonzero native code becomes a
		/// LanvadexExceptionInstance.
		/// </summary>
		public void Sync(string fileName, string cipherKey, string serverUrl, string dbfile, string authScheme, string user, string password)
		{
			IntPtr pszErrorDetails = IntPtr.Zero;
			System.Text.UTF8Encoding enc = new System.Text.UTF8Encoding();
			int rc = 0;
			// Runs before every native operation. A nonzero code throws at once with null text and
			// details, before any argument is converted or lanvadex_errstr is read.
			rc = lanvadex_setup_our_ca_bundle(LanvadexClientImplementation.utils.to_utf8(enc, Environment.GetFolderPath(Environment.SpecialFolder.Personal)));
			if (rc != 0)
			{
				throw new LanvadexExceptionInstance(rc, null, null);
			}
			// The temp directory comes from Path.GetTempPath, not from the caller, and the
			// argument order must match the import exactly.
			rc = lanvadex_sync(
				LanvadexClientImplementation.utils.to_utf8(enc, fileName),
				LanvadexClientImplementation.utils.to_utf8(enc, cipherKey),
				LanvadexClientImplementation.utils.to_utf8(enc, serverUrl),
				LanvadexClientImplementation.utils.to_utf8(enc, dbfile),
				LanvadexClientImplementation.utils.to_utf8(enc, authScheme),
				LanvadexClientImplementation.utils.to_utf8(enc, user),
				LanvadexClientImplementation.utils.to_utf8(enc, password),
				LanvadexClientImplementation.utils.to_utf8(enc, System.IO.Path.GetTempPath()),
				out pszErrorDetails
				);
			// The details string is copied into managed memory before lanvadex_free releases the
			// native buffer. It is released on both success and failure, before any throw, so no
			// path leaks it.
			string strErrorDetails = null;
			if (IntPtr.Zero != pszErrorDetails)
			{
				strErrorDetails = LanvadexClientImplementation.utils.from_utf8(enc, pszErrorDetails, -1);
				lanvadex_free(pszErrorDetails);
			}
			if (rc != 0)
			{
				// The text from lanvadex_errstr is copied but never passed to lanvadex_free.
				throw new LanvadexExceptionInstance(rc, LanvadexClientImplementation.utils.from_utf8(new System.Text.UTF8Encoding(), lanvadex_errstr(rc), -1), strErrorDetails);
			}
		}

		/// <summary>
		/// Follows the same steps as Sync, with qid passed through unchanged. It returns true for
		/// Partial, false for zero, and throws for every other code.
		/// </summary>
		public bool SyncQuarantine(string fileName, string cipherKey, long qid, string serverUrl, string dbfile, string authScheme, string user, string password)
		{
			IntPtr pszErrorDetails = IntPtr.Zero;
			System.Text.UTF8Encoding enc = new System.Text.UTF8Encoding();
			int rc = 0;
			rc = lanvadex_setup_our_ca_bundle(LanvadexClientImplementation.utils.to_utf8(enc, Environment.GetFolderPath(Environment.SpecialFolder.Personal)));
			if (rc != 0)
			{
				throw new LanvadexExceptionInstance(rc, null, null);
			}
			rc = lanvadex_sync_quarantine(
				LanvadexClientImplementation.utils.to_utf8(enc, fileName),
				LanvadexClientImplementation.utils.to_utf8(enc, cipherKey),
				qid,
				LanvadexClientImplementation.utils.to_utf8(enc, serverUrl),
				LanvadexClientImplementation.utils.to_utf8(enc, dbfile),
				LanvadexClientImplementation.utils.to_utf8(enc, authScheme),
				LanvadexClientImplementation.utils.to_utf8(enc, user),
				LanvadexClientImplementation.utils.to_utf8(enc, password),
				LanvadexClientImplementation.utils.to_utf8(enc, System.IO.Path.GetTempPath()),
				out pszErrorDetails
				);
			string strErrorDetails = null;
			if (IntPtr.Zero != pszErrorDetails)
			{
				strErrorDetails = LanvadexClientImplementation.utils.from_utf8(enc, pszErrorDetails, -1);
				lanvadex_free(pszErrorDetails);
			}
			// The details buffer has already been freed, so the default branch can throw without
			// leaking it. For example, rc 201 (Partial) breaks out and returns true, while rc 200
			// (Error) throws.
			switch (rc)
			{
				case 0:
				case (int)LanvadexResult.Partial:
					break;
				default:
		    		throw new LanvadexExceptionInstance(rc, LanvadexClientImplementation.utils.from_utf8(new System.Text.UTF8Encoding(), lanvadex_errstr(rc), -1), strErrorDetails);
			}
			return (rc == (int) LanvadexResult.Partial);
		}

		/// <summary>
		/// Sends only the file name, key and temp path; on a nonzero code the exception is thrown
		/// and the qid written by the native side is discarded.
		/// </summary>
		public long QuarantineSinceLastSync(string fileName, string cipherKey)
		{
			IntPtr pszErrorDetails = IntPtr.Zero;
			System.Text.UTF8Encoding enc = new System.Text.UTF8Encoding();
			int rc = 0;
			rc = lanvadex_setup_our_ca_bundle(LanvadexClientImplementation.utils.to_utf8(enc, Environment.GetFolderPath(Environment.SpecialFolder.Personal)));
			if (rc != 0)
			{
				throw new LanvadexExceptionInstance(rc, null, null);
			}
			long qid = 0;
			rc = lanvadex_quarantine_since_last_sync(
				LanvadexClientImplementation.utils.to_utf8(enc, fileName),
				LanvadexClientImplementation.utils.to_utf8(enc, cipherKey),
				LanvadexClientImplementation.utils.to_utf8(enc, System.IO.Path.GetTempPath()),
				out qid,
				out pszErrorDetails
				);
			string strErrorDetails = null;
			if (IntPtr.Zero != pszErrorDetails)
			{
				strErrorDetails = LanvadexClientImplementation.utils.from_utf8(enc, pszErrorDetails, -1);
				lanvadex_free(pszErrorDetails);
			}
			if (rc != 0)
			{
				throw new LanvadexExceptionInstance(rc, LanvadexClientImplementation.utils.from_utf8(new System.Text.UTF8Encoding(), lanvadex_errstr(rc), -1), strErrorDetails);
			}
			return qid;
		}

		/// <summary>
		/// Unlike the other operations, this native call takes no temp directory. Otherwise it
		/// follows the Sync pattern and returns nothing on success.
		/// </summary>
		public void DeleteQuarantine(string fileName, string cipherKey, long qid)
		{
			IntPtr pszErrorDetails = IntPtr.Zero;
			System.Text.UTF8Encoding enc = new System.Text.UTF8Encoding();
			int rc = 0;
			rc = lanvadex_setup_our_ca_bundle(LanvadexClientImplementation.utils.to_utf8(enc, Environment.GetFolderPath(Environment.SpecialFolder.Personal)));
			if (rc != 0)
			{
				throw new LanvadexExceptionInstance(rc, null, null);
			}
			rc = lanvadex_delete_quarantine(
				LanvadexClientImplementation.utils.to_utf8(enc, fileName),
				LanvadexClientImplementation.utils.to_utf8(enc, cipherKey),
				qid,
				out pszErrorDetails
				);
			string strErrorDetails = null;
			if (IntPtr.Zero != pszErrorDetails)
			{
				strErrorDetails = LanvadexClientImplementation.utils.from_utf8(enc, pszErrorDetails, -1);
				lanvadex_free(pszErrorDetails);
			}
			if (rc != 0)
			{
				throw new LanvadexExceptionInstance(rc, LanvadexClientImplementation.utils.from_utf8(new System.Text.UTF8Encoding(), lanvadex_errstr(rc), -1), strErrorDetails);
			}
		}

	}
}
