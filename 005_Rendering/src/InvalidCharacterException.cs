/*
 * Exception carrying the source and the invalid name from a character check.
 */
using System;

namespace Obberio.Rendering
{
	public class InvalidCharacterException: Exception
	{
		public InvalidCharacterException(string source, string invalidName)
		{
			Source = source;
			InvalidName = invalidName;
		}

		public string InvalidName { get; }
		public string Source { get; }
	}
}
