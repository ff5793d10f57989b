/*
 * Error type thrown for field-setting, framing, hash, key and version failures.
 */
using System;

namespace CsCPOH
{
	public class SProtocolException : Exception
	{
		public SProtocolException() {
		}
		public SProtocolException(string message) : base(message) {
		}
		public SProtocolException(string message, Exception innerException) : base(message, innerException) {
		}
	}
}
