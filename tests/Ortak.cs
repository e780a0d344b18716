// Testler programın ortak durumunu (Yol.FiveMApp, Hesap, Cf altındaki dosyalar) paylaşır: sırayla koşarlar.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
