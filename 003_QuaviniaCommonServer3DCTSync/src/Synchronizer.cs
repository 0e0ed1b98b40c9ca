using System;
using System.Security.Cryptography.X509Certificates;


namespace Quavinia.Common.Server3DCTSync
{
	/// <summary>
	/// Request the server's time. 
	/// </summary>
	public class Synchronizer : MarshalByRefObject
	{
		/// <summary>
		/// Return the server's current system date/time.
		/// </summary>
		public DateTime GetServerDate()
		{
			// DateTime.Now is server local time; clients in other time zones receive the server's
			// zone, not UTC.
			return DateTime.Now;
		}
		


	}
	
}
