/*
 * Generated lookup from ColorTheme to a theme id string, covering Default, Dark and Light.
 */
using System;


namespace uPalette.Generated
{
	public static class ColorThemeExtensions
	{
		public static string ToThemeId(this ColorTheme theme)
		{
			switch (theme)
			{
				case ColorTheme.Default:
					return "64f5b615-5291-4187-b6b7-61761a87daca";
				case ColorTheme.Dark:
					return "8b89521d-ee61-44f2-87bc-143ccaa251de";
				case ColorTheme.Light:
					return "28e3ba9a-8f4c-4fcb-80e8-1f84d3fa2538";
				// Any other value, such as an unnamed integer cast to ColorTheme, throws
				// ArgumentOutOfRangeException.
				default:
					throw new ArgumentOutOfRangeException(nameof(theme), theme, null);
			}
		}
	}
}
