/*
 * Gives callers a public exception type to catch for native failures. Its constructors are
 * internal, so only this assembly creates it, and its three error properties throw unless a
 * subclass overrides them.
 */
using System;

namespace Lanvadex
{
	public class LanvadexException : Exception
	{
		internal LanvadexException()
		{
		}

		internal LanvadexException(string message) : base(message)
		{
		}

		public virtual int ErrorCode
		{
			get
			{
				throw new System.NotImplementedException("This property should be overridden in the implementation.");
			}
		}

		public virtual string ErrorString
		{
			get
			{
				throw new System.NotImplementedException("This property should be overridden in the implementation.");
			}
		}

		public virtual string ErrorDetails
		{
			get
			{
				throw new System.NotImplementedException("This property should be overridden in the implementation.");
			}
		}
	}
}
