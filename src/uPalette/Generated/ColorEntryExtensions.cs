/*
 * Generated lookup turning each ColorEntry value into the fixed id string the palette stores for
 * that color entry.
 */
using System;


namespace uPalette.Generated
{
	public static class ColorEntryExtensions
	{
		/// <summary>
		/// Each of the 24 named cases returns its own literal; for example,
		/// ColorEntry.Link.ToEntryId() returns the string listed under the Link case. Casing
		/// follows the enum exactly, so listBackground, menuBackground and reversal are separate
		/// lowercase-initial members.
		/// </summary>
		public static string ToEntryId(this ColorEntry entry)
		{
			switch (entry)
			{
				case ColorEntry.Primary:
					return "1142a61d-3a77-4b4c-a375-abfe1b20d025";
				case ColorEntry.Secondary:
					return "fd7911f6-dad1-408f-8b9d-a3dc15c74a4e";
				case ColorEntry.Tertiary:
					return "523b69a8-cf04-4f97-b42e-cf8f37d10480";
				case ColorEntry.On_Accent:
					return "2e672cd6-c4f3-4c33-9595-bfd9c7c2ff51";
				case ColorEntry.Link:
					return "e0504706-53c3-4b21-9149-1f5f72bf81b6";
				case ColorEntry.Success:
					return "b11c8f27-2b48-4835-85be-54dec41e61d9";
				case ColorEntry.Warning:
					return "9ec12230-edb4-4aa4-928a-efc5ec0ea511";
				case ColorEntry.Normal:
					return "1b6aa26b-3090-4e9d-9e8b-7a3ce298f6a9";
				case ColorEntry.Highlighted:
					return "8e00597b-8858-4eff-8305-1dfd6c754269";
				case ColorEntry.Pressed:
					return "f7e23d0b-35c4-4f96-8805-59c57ad2937b";
				case ColorEntry.Selected:
					return "469ff28e-bfdc-404f-ba1b-4f0202e16929";
				case ColorEntry.Disabled:
					return "47466569-615a-4a9d-b14e-7765670c4a08";
				case ColorEntry.ItemBackground:
					return "76390550-721c-4144-aace-23d9b6895637";
				case ColorEntry.listBackground:
					return "9d563668-0048-4bec-beeb-0deea198472b";
				case ColorEntry.ItemCommingSoon:
					return "2fe4caa8-18ee-48d4-9b41-9e3098b44cdf";
				case ColorEntry.menuBackground:
					return "446522a2-c283-4284-8c2a-2edaca9fb4ad";
				case ColorEntry.reversal:
					return "ee252f9e-2d57-4b83-b5a6-41cfc506c08f";
				case ColorEntry.Primary_Reversal:
					return "5c684f55-91de-4b78-b41e-53b457ab96e3";
				case ColorEntry.Alarm:
					return "be3fc100-61bd-4699-9408-c6ade946c6b3";
				case ColorEntry.VRWARE_Cloud:
					return "8dc9b866-30df-4de2-9432-cc7b49e7f03a";
				case ColorEntry.VRWARE_365:
					return "45c21330-f117-44f5-b007-8008fb1bc638";
				case ColorEntry.Gray:
					return "79bd38f6-0ace-4b8e-9a2e-effecfb670c1";
				case ColorEntry.Light:
					return "207cf15e-a85b-4fc1-abdc-4f38def44543";
				case ColorEntry.Light_Gray:
					return "f03e6577-ef6b-41db-a172-fd623d95e935";
				// Reached only by values with no case, such as an integer cast to ColorEntry; the
				// exception reports the argument name and the value.
				default:
					throw new ArgumentOutOfRangeException(nameof(entry), entry, null);
			}
		}
	}
}
