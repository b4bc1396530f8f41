namespace Jalrovel.Reegenerator
{
    using System;

    /// <summary> Extension methods shared by Reegenerator's parts. </summary>
    public static partial class Extensions
    {
        /// <summary> Compares two strings ignoring case. </summary>
        public static bool EqualsCI(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary> True when the extension is null, empty or only a dot. </summary>
        public static bool ExtensionIsEmpty(string extension)
        {
            return string.IsNullOrEmpty(ExtensionRationalize(extension));
        }

        /// <summary> Gives the extension trimmed and starting with a dot, or an empty string. </summary>
        public static string ExtensionRationalize(string extension)
        {
            extension = (extension ?? string.Empty).Trim().TrimStart('.');
            return extension.Length == 0 ? string.Empty : "." + extension;
        }

        /// <summary> True when two extensions are the same, ignoring case and a leading dot. </summary>
        public static bool ExtensionEquivalent(this string extension, string other)
        {
            return ExtensionRationalize(extension).EqualsCI(ExtensionRationalize(other));
        }
    }
}
