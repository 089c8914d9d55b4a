/*
 * Generated lookup from CharacterStyleTMPTheme to a theme id string; only Default is mapped.
 */
using System;


namespace uPalette.Generated
{
	public static class CharacterStyleTMPThemeExtensions
	{
		public static string ToThemeId(this CharacterStyleTMPTheme theme)
		{
			// Any value other than Default, such as an integer cast to the enum, throws
			// ArgumentOutOfRangeException.
			switch (theme)
			{
				case CharacterStyleTMPTheme.Default:
					return "3d3653f5-733a-4eaf-a219-ece27f1142f3";
				default:
					throw new ArgumentOutOfRangeException(nameof(theme), theme, null);
			}
		}
	}
}
