using System;

namespace Assets.Cysavan.AdventureFramework 
{
	/// <summary>
	/// The user authenticated EventArgs.
	/// </summary>
	public class UserAuthenticatedEventArgs : EventArgs
	{
		/// <summary>
		/// Whether the authentication succeeded.
		/// </summary>
		public bool Success; // Success flag
	}
}
