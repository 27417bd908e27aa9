using System;

namespace ComponentPro.Licensing.Telnet
{
	// The error of an invalid licence, which Main catches.
	public class UltimateLicenseException : Exception
	{
		public UltimateLicenseException(string message) : base(message)
		{
		}
	}
}
