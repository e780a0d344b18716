using System.Drawing;
using System.IO;
using Xunit;

public class TemelTests
{
    [Fact]
    public void HexKatalogRenginiOkur()
    {
        Assert.Equal(Color.FromArgb(255, 0x58, 0x65, 0xf2), R.Hex("#5865f2"));
        Assert.Equal(R.Zemin, R.Hex("#0c0f15"));
    }

    [Fact]
    public void FiveMKlasoruYalnizExeVeAppIleKabulEdilir()
    {
        string eski = Yol.FiveMApp, kok = Path.Combine(Path.GetTempPath(), "qn-fivem-" + Path.GetRandomFileName());
        try
        {
            Directory.CreateDirectory(Path.Combine(kok, "FiveM.app"));
            Assert.NotNull(Yol.FiveMAyarla(kok));
            Assert.Equal(eski, Yol.FiveMApp);
            File.WriteAllText(Path.Combine(kok, "FiveM.exe"), "");
            Assert.Null(Yol.FiveMAyarla(kok));
            Assert.Equal(Path.Combine(kok, "FiveM.app"), Yol.FiveMApp);
            Assert.Equal(Path.Combine(kok, "FiveM.exe"), Yol.FiveMExe);
        }
        finally { Yol.FiveMApp = eski; Directory.Delete(kok, true); }
    }
}
