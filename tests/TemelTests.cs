using System.Drawing;
using Xunit;

public class TemelTests
{
    [Fact]
    public void HexKatalogRenginiOkur()
    {
        Assert.Equal(Color.FromArgb(255, 0x58, 0x65, 0xf2), R.Hex("#5865f2"));
        Assert.Equal(R.Zemin, R.Hex("#0c0f15"));
    }
}
