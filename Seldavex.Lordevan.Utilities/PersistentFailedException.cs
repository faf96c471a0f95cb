using System;

namespace Seldavex.Lordevan.Utilities
{
	/// <summary>
	/// Thrown when saving data fails. Each constructor only forwards its message and inner
	/// exception to Exception and adds no state of its own.
	/// </summary>
	public class PersistentFailedException : Exception
	{
		/// <summary>
		/// Defines the <see cref="PersistentFailedException" />.
		/// </summary>
		public PersistentFailedException()
		{
		}
		
		public PersistentFailedException(string message) : base(message)
		{
		}

		/// <summary>
		/// Constructor cho PersistentFailedException
		/// </summary>
		/// <param name="message">
		/// The message <see cref="string" /> error message
		/// </param>
		/// <param name="inner">
		/// The inner <see cref="Exception" /> inner Exception.
		/// </param>
		public PersistentFailedException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
