using System.IO;
using Xunit;

public class TemelTests
{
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
