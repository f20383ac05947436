/*
 * Checks GuidHelper's conversion between braced product codes and their 32-character compressed
 * form, its sanitizer, and its rejection of inputs of the wrong length.
 */
using System;
using Xunit;

namespace RegTools.Tests
{
    public class GuidHelperTests
    {
        [Fact]
        public void ConvertsProductCodeToCompressedGuidAndBack()
        {
            var compressed = GuidHelper.ConvertProductCodeToCompressedGuid("{76631E5F-C741-40A4-88B4-D75700CFDB65}");

            // The expected value reverses each of the first three groups character by character
            // (76631E5F becomes F5E13667) and swaps the two characters of each remaining pair (B4
            // becomes 4B).
            Assert.Equal("F5E13667147C4A04884B7D7500FCBD56", compressed);
            Assert.Equal("76631E5F-C741-40A4-88B4-D75700CFDB65", GuidHelper.ConvertCompressedGuidToProductCode(compressed));
        }

        [Theory]
        [InlineData("{76631E5F-C741-40A4-88B4-D75700CFDB65}", true, "76631E5F-C741-40A4-88B4-D75700CFDB65")]
        [InlineData("76631E5F-C741-40A4-88B4-D75700CFDB65", true, "76631E5F-C741-40A4-88B4-D75700CFDB65")]
        [InlineData("", false, null)]
        public void SanitizesProductCode(string productCode, bool expected, string expectedSanitized)
        {
            Assert.Equal(expected, GuidHelper.TryToSanitizeProductCode(productCode, out var sanitized));
            Assert.Equal(expectedSanitized, sanitized);
        }

        [Fact]
        public void RejectsWrongLength()
        {
            // Both inputs are two characters short: 36 instead of 38 with braces, and 30 instead
            // of 32.
            Assert.Throws<ArgumentException>(() => GuidHelper.ConvertProductCodeToCompressedGuid("{76631E5F-C741-40A4-88B4-D75700CFDB}"));
            Assert.Throws<ArgumentException>(() => GuidHelper.ConvertCompressedGuidToProductCode("F5E13667147C4A04884B7D7500FCBD"));
        }
    }
}
