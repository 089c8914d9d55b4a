/*
 * Generated lookup from CharacterStyleTMPEntry to an entry id; with only a default branch, every
 * value throws.
 */
using System;


namespace uPalette.Generated
{
	public static class CharacterStyleTMPEntryExtensions
	{
		public static string ToEntryId(this CharacterStyleTMPEntry entry)
		{
			switch (entry)
			{
				default:
					throw new ArgumentOutOfRangeException(nameof(entry), entry, null);
			}
		}
	}
}
