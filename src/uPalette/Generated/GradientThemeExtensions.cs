/*
 * Generated lookup from GradientTheme to a theme id string, mapping only Default and throwing for
 * anything else.
 */
using System;


namespace uPalette.Generated
{
	public static class GradientThemeExtensions
	{
		public static string ToThemeId(this GradientTheme theme)
		{
			switch (theme)
			{
				case GradientTheme.Default:
					return "b31f22c2-ac62-4475-b80f-e33e6c84e873";
				default:
					throw new ArgumentOutOfRangeException(nameof(theme), theme, null);
			}
		}
	}
}
