/*
 * Generated lookup from GradientEntry to an entry id; it has no cases, so any value throws.
 */
using System;


namespace uPalette.Generated
{
	public static class GradientEntryExtensions
	{
		public static string ToEntryId(this GradientEntry entry)
		{
			switch (entry)
			{
				default:
					throw new ArgumentOutOfRangeException(nameof(entry), entry, null);
			}
		}
	}
}
