/*
 * Converts between a Windows Installer product code (a GUID in hyphenated form, optionally in
 * braces) and its 32-character compressed form. Both directions apply the same reordering: the
 * first three groups are reversed character by character, and the last two are swapped pairwise.
 * Because that reordering undoes itself, the two conversion methods differ only in how they accept
 * and emit hyphens. A separate regex-based helper strips optional braces from a product code.
 */
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace RegTools
{
    public static class GuidHelper
    {
        /// <summary>
        /// Each brace is optional on its own, so "{X}", "X" and "{X" all yield X. The group needs
        /// at least one non-brace character, so an empty string does not match.
        /// </summary>
        private static readonly Regex ProductCodeRegex = new(@"^\{?(?<guid>[^}]+)\}?$", RegexOptions.Compiled);

        public static bool TryToSanitizeProductCode(string productCode, out string sanitizedProductCode)
        {
            var m = ProductCodeRegex.Match(productCode);
            if (m.Success)
            {
                sanitizedProductCode = m.Groups["guid"].Value;
                return true;
            }

            sanitizedProductCode = null;
            return false;
        }

        public static string ConvertCompressedGuidToProductCode(string compressedGuid)
        {
            // Only the length is checked, not whether the characters are hex.
            if (string.IsNullOrWhiteSpace(compressedGuid) || compressedGuid.Length != 32)
            {
                throw new System.ArgumentException("Compressed GUID must be 32 hex characters.");
            }

            // All the first segments are reversed
            // 76631E5F-C741-40A4-88B4-D75700CFDB65
            // converted as
            // F5E13667147C4A04884B7D7500FCBD56
            string part1 = ReverseString(compressedGuid.Substring(0, 8));
            string part2 = ReverseString(compressedGuid.Substring(8, 4));
            string part3 = ReverseString(compressedGuid.Substring(12, 4));

            // Last 2 segments are string-reversed by pair of letter
            string part4 = ReverseBytes(compressedGuid.Substring(16, 4));
            // Swapping within each pair turns "D75700CFDB65" into "7D7500FCBD56", matching the
            // example above.
            string part5 = ReverseBytes(compressedGuid.Substring(20, 12));

            return $"{part1}-{part2}-{part3}-{part4}-{part5}";
        }

        public static string ConvertProductCodeToCompressedGuid(string productCode)
        {
            if (string.IsNullOrWhiteSpace(productCode))
            {
                throw new System.ArgumentException("ProductCode cannot be null or empty.");
            }

            // Strip any braces/hyphens and validate length
            string raw = Regex.Replace(productCode, @"[{}-]", "");
            // Braces and hyphens are removed wherever they occur, so
            // "{76631E5F-C741-40A4-88B4-D75700CFDB65}" becomes the 32 raw characters sliced below.
            if (raw.Length != 32)
            {
                throw new System.ArgumentException("ProductCode must contain 32 hex characters.");
            }

            // All the first segments are reversed
            // 76631E5F-C741-40A4-88B4-D75700CFDB65
            // converted as
            // F5E13667147C4A04884B7D7500FCBD56
            string part1 = ReverseString(raw.Substring(0, 8));
            string part2 = ReverseString(raw.Substring(8, 4));
            string part3 = ReverseString(raw.Substring(12, 4));

            // Last 2 segments are string-reversed by pair of letter
            string part4 = ReverseBytes(raw.Substring(16, 4));
            string part5 = ReverseBytes(raw.Substring(20, 12));

            return $"{part1}{part2}{part3}{part4}{part5}";
        }

        /// <summary>
        /// Reverses every character, so for example "C741" becomes "147C".
        /// </summary>
        private static string ReverseString(string input) => new(input.Reverse().ToArray());

        /// <summary>
        /// Swaps each pair of characters. Callers pass only the even lengths 4 and 12, since an odd
        /// length would index past the end.
        /// </summary>
        private static string ReverseBytes(string input)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < input.Length; i += 2)
            {
                sb.Append(input[i + 1]);
                sb.Append(input[i]);
            }

            return sb.ToString();
        }
    }
}
