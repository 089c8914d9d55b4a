/*
 * Generated lookup from CharacterStyleTheme to a fixed theme id string, with Default as the only
 * mapped value.
 */
using System;


namespace uPalette.Generated
{
	public static class CharacterStyleThemeExtensions
	{
		public static string ToThemeId(this CharacterStyleTheme theme)
		{
			switch (theme)
			{
				case CharacterStyleTheme.Default:
					return "2bc2a01a-c6a9-4d2c-80c5-f8f564e85744";
				default:
					throw new ArgumentOutOfRangeException(nameof(theme), theme, null);
			}
		}
	}
}
