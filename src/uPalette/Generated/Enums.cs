/*
 * Enumerates uPalette theme and entry names with explicit integers. Unity stores enum fields by
 * number, not by name, so renumbering a member changes what saved values refer to. Inserting a
 * member in the middle of a list has the same effect.
 */
using UnityEngine;

namespace uPalette.Generated
{
    public enum CharacterStyleTMPTheme
    {
        Default = 0
    }

    public enum CharacterStyleTheme
    {
        Default = 0
    }

    public enum ColorEntry
    {
        Primary = 0,
        Secondary = 1,
        Tertiary = 2,
        On_Accent = 3,
        Link = 4,
        Success = 5,
        Warning = 6,
        Normal = 7,
        Highlighted = 8,
        Pressed = 9,
        Selected = 10,
        Disabled = 11,
        ItemBackground = 12,
        listBackground = 13,
        ItemCommingSoon = 14,
        menuBackground = 15,
        reversal = 16,
        Primary_Reversal = 17,
        Alarm = 18,
        VRWARE_Cloud = 19,
        VRWARE_365 = 20,
        Gray = 21,
        Light = 22,
        Light_Gray = 23
    }

    public enum ColorTheme
    {
        Default = 0,
        Dark = 1,
        Light = 2
    }

    public enum GradientTheme
    {
        Default = 0
    }

    /// <summary>
    /// This enum has no members, so any field of this type holds zero, and no name matches that
    /// value.
    /// </summary>
    public enum CharacterStyleEntry
    {
    }

    public enum GradientEntry
    {
    }

    public enum CharacterStyleTMPEntry
    {
    }
}
