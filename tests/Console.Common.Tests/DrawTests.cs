/*
 * Checks that a six-digit hex colour parses as opaque and an eight-digit one takes its leading
 * byte as alpha.
 */
using System.Drawing;
using Console.Common.Common;
using Xunit;

public class DrawTests
{
    [Fact]
    public void AHexColourWithoutAlphaDigitsIsOpaque()
    {
        Assert.Equal(Color.FromArgb(255, 0x10, 0x20, 0x30), Draw.GetColorFromHex("#102030"));
        Assert.Equal(Color.FromArgb(0x80, 0x10, 0x20, 0x30), Draw.GetColorFromHex("#80102030"));
    }
}
