/*
 * Generated lookup from CharacterStyleEntry to an entry id; it lists no entries, so every value
 * throws.
 */
using System;


namespace uPalette.Generated
{
	public static class CharacterStyleEntryExtensions
	{
		public static string ToEntryId(this CharacterStyleEntry entry)
		{
			switch (entry)
			{
				default:
					throw new ArgumentOutOfRangeException(nameof(entry), entry, null);
			}
		}
	}
}
