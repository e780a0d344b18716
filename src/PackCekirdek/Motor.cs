/*
 * Turns dropped sources (folders, loose files and .zip/.rar/.7z archives) into an install plan.
 * Analiz walks each source through a recursive callback and unpacks archives into a per-run temp
 * folder, while Ekle and Siniflandir give every file a kind, a status, a priority and possibly a
 * target such as "fivem:..." or "gta:...". Once all files are classified, entries sharing a target
 * are cut down to the highest priority one. HavaDenetle then checks that each weather.xml set to
 * install can find its timecycle files, and the list is sorted. The plan's temp folder is removed
 * later through Temizle.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;

namespace PackCekirdek
{
    public static class Motor
    {
        /// <summary>
        /// Returns a plan whose Dosyalar holds every classified file, skipped ones included with a
        /// note; durum gets a progress line before each archive is opened.
        /// </summary>
        public static Plan Analiz(string[] kaynaklar, Action<string> durum)
        {
            var plan = new Plan { Kaynaklar = kaynaklar.ToList() };
            // With one source the plan is named after it minus a trailing archive extension, e.g.
            // "C:\mods\NiceSky.zip\" gives "NiceSky"; with several sources it is "Pack".
            plan.Ad = kaynaklar.Length == 1 ? Regex.Replace(Path.GetFileName(kaynaklar[0].TrimEnd('\\')), @"\.(rar|zip|7z|rpf)$", "", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant) : "Pack";
            // Each run unpacks under its own folder, named by the first 10 hex digits of a new
            // GUID.
            plan.Gecici = Path.Combine(Path.GetTempPath(), "PackMotoru", Guid.NewGuid().ToString("N").Substring(0, 10));
            Directory.CreateDirectory(plan.Gecici);

            // sira numbers the extraction folders 1, 2, 3... inside Gecici, so every archive,
            // nested or not, gets a fresh folder.
            int sira = 0;
            // Declared first so the lambda can reach itself through Ekle for nested archives;
            // derinlik is 0 for given sources and rises by one per archive level.
            Action<string, string, int> isle = null;
            isle = (k, onek, derinlik) =>
            {
                if (Directory.Exists(k))
                {
                    string kok = k.TrimEnd('\\');
                    foreach (var dosya in Dosyalar(kok))
                        Ekle(plan, dosya, Birlestir(onek, dosya.Substring(kok.Length + 1)), derinlik, isle);
                }
                else if (Arsiv(k) && derinlik <= 2)
                {
                    durum("Açılıyor: " + Path.GetFileName(k));
                    string hedef = Path.Combine(plan.Gecici, (++sira).ToString());
                    string hata = Ac(k, hedef);
                    if (hata != null)
                    {
                        // A failed archive becomes one skipped entry carrying Ac's error text, and
                        // none of its contents are listed.
                        plan.Dosyalar.Add(new PlanDosyasi { Kaynak = Birlestir(onek, Path.GetFileName(k)), Tur = "Arşiv", Durum = Durum.Atlandi, Not = hata });
                        return;
                    }
                    // A top-level archive's files are rooted at the archive itself, while a nested
                    // archive keeps the folder it sat in, e.g. inner "x/y/inner.zip" holding
                    // "a.xml" gives "x/y/a.xml".
                    foreach (var dosya in Dosyalar(hedef))
                        Ekle(plan, dosya, Birlestir(derinlik == 0 ? null : onek, dosya.Substring(hedef.Length + 1)), derinlik, isle);
                }
                else
                    Ekle(plan, k, Birlestir(onek, Path.GetFileName(k)), derinlik, isle);
            };
            foreach (string kaynak in kaynaklar)
                isle(kaynak, null, 0);

            // Aynı yere giden iki kaynak varsa en iyisi kalır
            foreach (var grup in plan.Dosyalar.Where(d => d.Durum != Durum.Atlandi && d.Hedef != null)
                                              .GroupBy(d => d.Hedef, StringComparer.OrdinalIgnoreCase))
            {
                // Targets that differ only in case collide; OrderByDescending is stable, so on
                // equal priority the entry added first is kept.
                var hepsi = grup.OrderByDescending(d => d.Oncelik).ToList();
                foreach (var geri in hepsi.Skip(1))
                {
                    geri.Durum = Durum.Atlandi;
                    geri.Not = "aynı yere giden başka dosya var: " + hepsi[0].Kaynak;
                }
            }
            // Runs after duplicates are settled, so only entries still set to install count as
            // supplying a timecycle file.
            HavaDenetle(plan);
            // Sorts by status in Durum's declared order, then by target; entries without a target
            // use "~" as their key.
            plan.Dosyalar = plan.Dosyalar.OrderBy(d => d.Durum).ThenBy(d => d.Hedef ?? "~").ThenBy(d => d.Kaynak).ToList();
            return plan;
        }

        // weather.xml bir timecycle dosyası istiyorsa ama onu verecek kurulacak dosya yoksa,
        // oyun simsiyah açılır. Bunu kurmadan önce gösteririz.
        public static List<string> HavaEksikleri(string weatherXml, Func<string, bool> varMi)
        {
            var eksik = new List<string>();
            // Each TimeCycleFilename value is normalized by HavaYolu; values outside data/ are
            // ignored, a missing path is listed once regardless of case, and a null xml gives an
            // empty list.
            foreach (Match m in Regex.Matches(weatherXml ?? "", "<TimeCycleFilename>\\s*([^<]+?)\\s*</TimeCycleFilename>", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
            {
                string y = HavaYolu(m.Groups[1].Value);
                if (y != null && !varMi(y) && !eksik.Contains(y, StringComparer.OrdinalIgnoreCase))
                    eksik.Add(y);
            }
            return eksik;
        }
        // "/data/...", "common:/data/...", "platform:/data/..." diye yazılıyor.
        // Hepsi common altında aranır.
        public static string HavaYolu(string deger)
        {
            // Example: "platform:/data/timecycle/w_x.xml" and "\data\timecycle\w_x.xml" both
            // become "common/data/timecycle/w_x.xml"; an empty or blank value fails the match and
            // gives null.
            var m = Regex.Match((deger ?? "").Trim().Replace('\\', '/'), "^(?:common:|platform:)?/*(.+)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            if (!m.Success) return null;
            string y = m.Groups[1].Value.Trim('/');
            if (!y.ToLowerInvariant().StartsWith("data/")) return null;   // .rpf'in içiyse yoksay
            return ("common/" + y).ToLowerInvariant();
        }
        /// <summary>
        /// Tries a direct key lookup first, then scans every key case-insensitively, so the answer
        /// does not depend on the comparer Yerler was built with.
        /// </summary>
        public static bool OyundaVar(string commonYolu) =>
            Bilgi.Yerler.ContainsKey(commonYolu) || Bilgi.Yerler.Keys.Any(k => k.Equals(commonYolu, StringComparison.OrdinalIgnoreCase));

        private static void HavaDenetle(Plan p)
        {
            // Only weather.xml files already set to install under levels/gta5 are checked; the
            // list is a snapshot taken before any entry is retargeted below.
            foreach (var w in p.Dosyalar.Where(d => d.Durum == Durum.Kurulacak && d.Hedef != null && d.Hedef.EndsWith("/levels/gta5/weather.xml", StringComparison.OrdinalIgnoreCase)).ToList())
            {
                string icerik;
                // An unreadable weather.xml is left unchanged.
                try { icerik = File.ReadAllText(w.Gercek); } catch { continue; }
                // A timecycle counts as present if the game has it or some entry is currently set
                // to install at the matching fivem:citizen path; p.Dosyalar is read live, so files
                // installed by the loop below are seen by the second check.
                Func<string, bool> varMi = y => OyundaVar(y) || p.Dosyalar.Any(d => d.Durum == Durum.Kurulacak && d.Hedef != null && d.Hedef.Equals("fivem:citizen/" + y, StringComparison.OrdinalIgnoreCase));
                foreach (string eski in HavaEksikleri(icerik, varMi))
                {
                    string ad = Path.GetFileName(eski);
                    // Picks an extracted non-program file whose source name matches the wanted
                    // name; entries from option folders are used only when nothing else matches.
                    var kandidat = p.Dosyalar.Where(d => d.Gercek != null && d.Tur != "Program" && Path.GetFileName(d.Kaynak).Equals(ad, StringComparison.OrdinalIgnoreCase))
                                             .OrderBy(d => d.Tur == "Seçenek" ? 1 : 0).FirstOrDefault();
                    // The candidate is retargeted only if its content holds keyframe data, getting
                    // priority 60 whatever its earlier status or target was.
                    if (kandidat != null && IcerikVar(kandidat.Gercek, "<timecycle_keyframe_data"))
                        Kur(kandidat, "fivem:citizen/" + eski, 60, "weather.xml bu hava timecycle'ını istiyor");
                }
                // Rechecked with the same varMi, so timecycles supplied just above no longer
                // count; anything still missing downgrades weather.xml to Belirsiz instead of
                // installing it.
                var kalan = HavaEksikleri(icerik, varMi);
                if (kalan.Count > 0)
                {
                    w.Durum = Durum.Belirsiz;
                    w.Not = "kurulmadı: hava dosyası pack'te olmayan timecycle istiyor (" + string.Join(", ", kalan.Select(Path.GetFileName)) + "); kurulursa oyun simsiyah açılır";
                }
            }
        }

        /// <summary>
        /// A null plan or null Gecici does nothing, and any deletion error is swallowed.
        /// </summary>
        public static void Temizle(Plan p) { try { if (p?.Gecici != null) KlasorSil(p.Gecici); } catch { } }

        static string Birlestir(string onek, string g)
        {
            // Example: onek "a/b/" and g "\c\d.xml" give "a/b/c/d.xml"; with a null or empty
            // prefix only "c/d.xml" is returned.
            g = g.Replace('\\', '/').Trim('/');
            return string.IsNullOrEmpty(onek) ? g : onek.TrimEnd('/') + "/" + g;
        }

        static bool Arsiv(string f)
        {
            // Only .rar, .zip and .7z are unpacked; .rpf files go through Siniflandir as game
            // archives.
            string u = Path.GetExtension(f).ToLowerInvariant();
            return u == ".rar" || u == ".zip" || u == ".7z";
        }

        // dosyayı sınıflandır, gerekiyorsa iç arşivi aç
        static void Ekle(Plan p, string dosya, string g, int derinlik, Action<string, string, int> isle)
        {
            string ad = Path.GetFileName(g);
            // Kaynak is the path inside the pack, Gercek the real file on disk; the entry stays
            // skipped unless Siniflandir gives it a target.
            var d = new PlanDosyasi { Kaynak = g, Gercek = dosya, Durum = Durum.Atlandi };
            // Size is best effort; a failure leaves Boy unset.
            try { d.Boy = new FileInfo(dosya).Length; } catch { }

            // Junk files return before being added, so they do not appear in the plan at all.
            if (Cop(ad)) return;

            if (Arsiv(dosya))
            {
                // Archives that belong to FiveM are listed but never opened.
                if (!PackArsiviMi(g))
                {
                    d.Tur = "FiveM dosyası"; d.Not = "FiveM'in kendi arşivi; açılmaz";
                    p.Dosyalar.Add(d); return;
                }
                // An opened archive is not listed itself; its files go under the folder it sat in,
                // and one found at depth 2 is listed instead of opened.
                if (derinlik < 2)
                    isle(dosya, Path.GetDirectoryName(g.Replace('/', '\\'))?.Replace('\\', '/'), derinlik + 1);
                else { d.Tur = "Arşiv"; d.Not = "çok derin iç arşiv"; p.Dosyalar.Add(d); }
                return;
            }

            Siniflandir(d, g, derinlik);
            p.Dosyalar.Add(d);
        }

        static void Siniflandir(PlanDosyasi d, string g, int derinlik)
        {
            // Checks run in a fixed order and the first match wins; a file that only gets Tur and
            // Not stays skipped. Tests use the lowercased dusuk, while targets copy folder names
            // from parca in their original case.
            string[] parca = g.Split('/');
            string[] dusuk = parca.Select(x => x.ToLowerInvariant()).ToArray();
            string ad = parca[parca.Length - 1];
            string u = Path.GetExtension(ad).ToLowerInvariant();
            // Files straight from a source or a top-level archive start at 100, nested ones at 50;
            // bonuses reach at most +30, so any top-level file outranks any nested one for the
            // same target.
            int temel = derinlik == 0 ? 100 : 50;

            // PROGRAM — ASLA kurulmaz
            if (Programlar.Contains(u))
            {
                // Checked first, so a program inside an option or citizen folder still never
                // installs.
                d.Tur = "Program"; d.Not = "program dosyası, kurulmaz"; return;
            }

            // SEÇENEKLER
            for (int i = 0; i < dusuk.Length - 1; i++)
            {
                // Only folder names are checked, because the loop stops before the file name; a
                // leading "!" counts from the second folder on, e.g. "Pack/!Red Sky/x.xml" is an
                // option.
                var k = dusuk[i].Trim();
                if ((i > 0 && k.StartsWith("!")) || k == "optional" || k == "opsiyonel" || k == "alternatif"
                    || k == "alternative" || k.StartsWith("isteğe") || k.StartsWith("istege"))
                {
                    d.Tur = "Seçenek"; d.Not = "isteğe bağlı seçenek klasörü (" + parca[i].Trim() + "); pack'in varsayılanı kurulur"; return;
                }
            }

            // Belgeler
            if (Belgeler.Contains(u))
            {
                d.Tur = "Belge / görsel"; d.Not = "okunacak dosya ya da önizleme"; return;
            }

            // ReShade / eklenti
            if (ReShade.Contains(u) || ad.Equals("dxgi.dll", StringComparison.OrdinalIgnoreCase)
                || ad.Equals("d3d11.dll", StringComparison.OrdinalIgnoreCase)
                || dusuk.Contains("reshade-shaders") || dusuk.Contains("plugins")
                || u == ".dll" || u == ".asi")
            {
                // Any .dll or .asi, the listed ReShade extensions, and anything under
                // reshade-shaders or plugins folders end here.
                d.Tur = "ReShade / eklenti"; d.Not = "ReShade ve eklentiler bu motorla kurulmaz"; return;
            }
            // Matches gta5_settings.xml, gta_settings.xml and settings.xml.
            if (Regex.IsMatch(ad, @"^gta5?_settings\.xml$|^settings\.xml$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
            {
                d.Tur = "Grafik ayarı"; d.Not = "kişinin kendi oyun ayarı, kurulmaz"; return;
            }

            // FiveM'in kendi klasöründekiler
            int fi = Array.IndexOf(dusuk, "citizen");
            // fi is the first "citizen" folder in the path; the leftover check near the end uses
            // it too.
            if (fi >= 0)
            {
                // fg is the lowercased path from citizen onward, matched against FiveM's own file
                // list.
                string fg = string.Join("/", dusuk.Skip(fi));
                // fy is set only for citizen/common/data|shaders/... or
                // citizen/platform/data|textures|audio/... with at least one more name, e.g.
                // "Pack/Citizen/Common/Data/TimeCycle/x.xml" gives
                // "citizen/common/data/TimeCycle/x.xml".
                string fy = null;
                // FiveM'in kendi yolu: citizen/common/data/... ya da citizen/platform/...
                if (fi + 3 < dusuk.Length && dusuk[fi + 1] == "common" && (dusuk[fi + 2] == "data" || dusuk[fi + 2] == "shaders"))
                    fy = "citizen/common/" + dusuk[fi + 2] + "/" + string.Join("/", parca.Skip(fi + 3));
                else if (fi + 3 < dusuk.Length && dusuk[fi + 1] == "platform" && (dusuk[fi + 2] == "data" || dusuk[fi + 2] == "textures" || dusuk[fi + 2] == "audio"))
                    fy = "citizen/platform/" + dusuk[fi + 2] + "/" + string.Join("/", parca.Skip(fi + 3));

                if (fy != null)
                {
                    // A file FiveM ships itself is reported and left skipped.
                    if (Bilgi.Resmi().ContainsKey(fy))
                    { d.Tur = Tur(fy); d.Not = "FiveM'in kendi dosyası (eski kopya); FiveM kendisi yönetir"; return; }
                    // Substring(8) strips "citizen/" so the rest is looked up as a game path like
                    // "common/data/...".
                    if (Bilgi.Yerler.ContainsKey(fy.Substring(8)))
                    {
                        Kur(d, "fivem:" + fy, temel + 30);
                        return;
                    }
                    string timecycleHedef = TimecycleHedefi(ad, d.Gercek);
                    if (timecycleHedef != null)
                    { Kur(d, "fivem:citizen/" + timecycleHedef, temel + 5, "içeriğinden: " + Path.GetFileName(timecycleHedef)); return; }
                    // A known game file in the wrong folder is moved to its game location;
                    // EnIyiAday chooses among several, and nothing moves if it finds none or the
                    // spot belongs to FiveM.
                    if (Bilgi.Adlar.TryGetValue(ad, out var adYerler))
                    {
                        string aday = adYerler.Count == 1 ? adYerler[0] : EnIyiAday(adYerler, dusuk);
                        if (aday != null && !Bilgi.Resmi().ContainsKey(Bilgi.FiveMYolu(aday)))
                        { Kur(d, "fivem:" + Bilgi.FiveMYolu(aday), temel + 2, "yanlış klasördeydi; oyundaki yeri " + aday); return; }
                    }
                    // Timecycle files the game lacks still install when they hold modifier or
                    // keyframe data; these are what HavaDenetle's presence check finds.
                    if (fy.StartsWith("citizen/common/data/timecycle/", StringComparison.OrdinalIgnoreCase)
                        && IcerikVar(d.Gercek, "<timecycle_modifier_data"))
                    { Kur(d, "fivem:" + fy, temel + 20, "pack'e özel timecycle dosyası"); return; }
                    if (fy.StartsWith("citizen/common/data/timecycle/", StringComparison.OrdinalIgnoreCase)
                        && IcerikVar(d.Gercek, "<timecycle_keyframe_data"))
                    { Kur(d, "fivem:" + fy, temel + 20, "pack'e özel hava timecycle'ı"); return; }
                    d.Tur = Tur(fy);
                    d.Not = "oyun bu dosyayı okumaz (GTA'da bu adla dosya yok)";
                    return;
                }
                // Outside those folders, a citizen path is FiveM's own file or a leftover of its
                // working folders (e.g. "citizen/ui/...", "citizen/platform-2/...", or a file
                // directly in citizen); otherwise general rules follow with fi still set.
                if (Bilgi.Resmi().ContainsKey(fg)) { d.Tur = "FiveM dosyası"; d.Not = "FiveM'in kendi dosyası (eski kopya)"; return; }
                if ((fi + 1 < dusuk.Length && (FiveMCalisma.Contains(dusuk[fi + 1]) || Regex.IsMatch(dusuk[fi + 1], @"^platform-\d+$"))) || fi == dusuk.Length - 2)
                { d.Tur = "FiveM dosyası"; d.Not = "FiveM'in eski çalışma dosyası; kurulursa FiveM bozulur"; return; }
            }

            // Ses: x64/audio/sfx altındaki .rpf'ler
            if (u == ".rpf" && Bilgi.SesArsivleri.Contains(ad))
            {
                // First with a case-insensitive test recovers the table's spelling of the name for
                // the target.
                Kur(d, "gta:x64/audio/sfx/" + Bilgi.SesArsivleri.First(x => x.Equals(ad, StringComparison.OrdinalIgnoreCase)), temel + 30, "GTA'nın ses arşivinin yerine geçer");
                return;
            }

            // .rpf: arşiv içindeki yolu korunur
            if (u == ".rpf")
            {
                int xi = Array.IndexOf(dusuk, "x64");
                int modsi = Array.IndexOf(dusuk, "mods");
                // Example: "Pack/mods/update/x64/dlcpacks/foo/dlc.rpf" keeps the folders between
                // mods and the file, giving "fivem:mods/update/x64/dlcpacks/foo/dlc.rpf" with
                // lowercased folders.
                if (modsi >= 0 && modsi + 2 < dusuk.Length && (dusuk[modsi + 1] == "x64" || dusuk[modsi + 1] == "update"))
                { Kur(d, "fivem:mods/" + string.Join("/", dusuk.Skip(modsi + 1).Take(dusuk.Length - modsi - 2)) + "/" + RpfAdi(ad), temel + 30, "oyunun aynı yoldaki arşivinin yerine okunur"); return; }
                // Without such a mods path, an x64 path with a non-audio folder before the file is
                // rebuilt under mods/x64, e.g. "x64/levels/gta5/a.rpf" gives
                // "fivem:mods/x64/levels/gta5/a.rpf" at +20.
                if (xi >= 0 && xi + 1 < dusuk.Length - 1 && dusuk[xi + 1] != "audio")
                { Kur(d, "fivem:mods/x64/" + string.Join("/", dusuk.Skip(xi + 1).Take(dusuk.Length - xi - 2)) + "/" + RpfAdi(ad), temel + 20, "oyunun aynı yoldaki arşivinin yerine okunur"); return; }
                // Anything else lands directly in mods under a cleaned name: +30 if a mods folder
                // appears anywhere in the path, otherwise +10.
                Kur(d, "fivem:mods/" + RpfAdi(ad), temel + (modsi >= 0 ? 30 : 10));
                return;
            }

            // Loose dosya: common/data ya da common/shaders altında bekleniyor, gerçek yol korunur
            int ci = Array.IndexOf(dusuk, "common");
            // Example: "Pack/common/data/Levels/x.xml" gives "common/data/Levels/x.xml", installed
            // only if Yerler has it and FiveM ships no copy there.
            if (ci >= 0 && ci + 2 < dusuk.Length && (dusuk[ci + 1] == "data" || dusuk[ci + 1] == "shaders"))
            {
                string h = "common/" + dusuk[ci + 1] + "/" + string.Join("/", parca.Skip(ci + 2));
                if (Bilgi.Yerler.ContainsKey(h) && !Bilgi.Resmi().ContainsKey("citizen/" + h))
                { Kur(d, "fivem:citizen/" + h, temel + 25); return; }
            }

            string timecycleYolu = TimecycleHedefi(ad, d.Gercek);
            if (timecycleYolu != null)
            {
                // A file already named timecycle_mods_N gets no note.
                Kur(d, "fivem:citizen/" + timecycleYolu, temel + 5,
                    ad.StartsWith("timecycle_mods", StringComparison.OrdinalIgnoreCase) ? null : "içeriğinden: " + Path.GetFileName(timecycleYolu));
                return;
            }

            if (Bilgi.Adlar.TryGetValue(ad, out var adlar))
            {
                string aday = adlar.Count == 1 ? adlar[0] : EnIyiAday(adlar, dusuk);
                if (aday == null)
                {
                    // Ambiguous name: status Belirsiz, target guessed with common/ locations first
                    // (a stable sort keeps table order otherwise), and the note lists up to three
                    // locations.
                    var olasilar = adlar.OrderBy(x => x.StartsWith("common/") ? 0 : 1).ToList();
                    d.Tur = Tur("citizen/" + adlar[0]); d.Durum = Durum.Belirsiz;
                    d.Hedef = "fivem:" + Bilgi.FiveMYolu(olasilar.First());
                    d.Not = "oyunda bu adla " + adlar.Count + " dosya var: " + string.Join(", ", adlar.Take(3)) + (adlar.Count > 3 ? " ..." : "");
                    d.Oncelik = temel;
                    return;
                }
                string yol = Bilgi.FiveMYolu(aday);
                if (Bilgi.Resmi().ContainsKey(yol)) { d.Tur = Tur(yol); d.Not = "FiveM'in kendi dosyası (eski kopya); FiveM kendisi yönetir"; return; }
                Kur(d, "fivem:" + yol, temel + 5, "adından: oyundaki yeri " + aday);
                return;
            }

            if (Akis.Contains(u)) { d.Tur = "Oyun dosyası (akış)"; d.Not = "tek başına kurulamaz; bir .rpf içinde olmalı"; return; }
            if (fi >= 0) { d.Tur = "FiveM dosyası"; d.Not = "FiveM'in kendi klasöründen; oyunda karşılığı yok"; return; }

            d.Tur = "Bilinmiyor"; d.Not = "oyunda bu adla dosya yok";
        }

        static string EnIyiAday(List<string> aday, string[] low)
        {
            // Each candidate scores the folder names it shares with the file's path, counted
            // backward from the folder holding the file (i starts at 2 to skip the name) until the
            // first mismatch; e.g. for ".../levels/gta5/x.xml" the candidate
            // "common/data/levels/gta5/x.xml" scores 2.
            var puan = aday.Select(a =>
            {
                var y = a.ToLowerInvariant().Split('/');
                int eslesen = 0;
                for (int i = 2; i <= Math.Min(y.Length, low.Length); i++)
                    if (y[y.Length - i] == low[low.Length - i]) eslesen++; else break;
                return Tuple.Create(a, eslesen);
            }).OrderByDescending(t => t.Item2).ToList();

            // A positive score wins only if no other candidate ties it; otherwise the single
            // common/data/ candidate is used, and with none or several the result is null.
            if (puan[0].Item2 > 0 && (puan.Count == 1 || puan[1].Item2 < puan[0].Item2))
                return puan[0].Item1;
            var citizen = aday.Where(x => x.StartsWith("common/data/", StringComparison.OrdinalIgnoreCase)).ToList();
            return citizen.Count == 1 ? citizen[0] : null;
        }

        static void Kur(PlanDosyasi d, string hedef, int oncelik, string not = null)
        {
            d.Hedef = hedef; d.Durum = Durum.Kurulacak; d.Oncelik = oncelik;
            d.Not = not;
            // The "fivem:"/"gta:" scheme is cut off before Tur, and every gta: target is labelled
            // as audio.
            d.Tur = Tur(hedef.Substring(hedef.IndexOf(':') + 1));
            if (hedef.StartsWith("gta:")) d.Tur = "Ses";
            string risk;
            // Risky names and any weapon*.meta wait for confirmation as Belirsiz; a failed
            // TryGetValue sets risk to null, then the assignment inside the second test supplies
            // the message and its null check is always true.
            if (Riskli.TryGetValue(Path.GetFileName(hedef), out risk)
                || (Regex.IsMatch(Path.GetFileName(hedef), @"^weapon.*\.meta$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant) && (risk = "silah ayarı; bazı sunucularda hile sayılır") != null))
            { d.Durum = Durum.Belirsiz; d.Not = "dikkat: " + risk + " (kurmak için çift tıkla)"; }
        }

        public static string Tur(string y)
        {
            // The first hit wins, e.g. "common/data/effects/x.meta" is "Efekt", not "Silah / oyun
            // ayarı", because /effects/ is tested first.
            y = y.ToLowerInvariant();
            if (y.StartsWith("mods/")) return y.StartsWith("mods/x64/") ? "Mods (oyun arşivi)" : "Mods (.rpf)";
            if (y.Contains("/timecycle/")) return "Timecycle";
            if (y.Contains("/effects/") || y.EndsWith("explosion.ymt")) return "Efekt";
            if (y.Contains("minimap")) return "Minimap";
            if (y.Contains("/textures/") && y.Contains("sky")) return "Gökyüzü";
            if (y.EndsWith("clouds.xml") || y.EndsWith("cloudkeyframes.xml")) return "Bulutlar";
            if (y.Contains("/levels/gta5/")) return "Hava / su";
            if (y.EndsWith("visualsettings.dat")) return "Görüntü ayarı";
            if (y.Contains("/shaders/")) return "Shader";
            if (y.Contains("/ai/") || y.EndsWith(".meta")) return "Silah / oyun ayarı";
            if (y.Contains("/platform/audio/")) return "Ses ayarı";
            if (y.Contains("carcols")) return "Araç ışıkları";
            if (y.Contains("/platform/textures/")) return "Doku";
            if (y.StartsWith("citizen/")) return "FiveM verisi";
            return "Dosya";
        }

        static string TimecycleHedefi(string ad, string dosya)
        {
            string u = ad.ToLowerInvariant();
            // Files already named timecycle_mods_1..4.xml map straight to that slot without being
            // read.
            if (Regex.IsMatch(u, @"^timecycle_mods_[1-4]\.xml$")) return "common/data/timecycle/" + u;
            // Other files must be .xml and not a name the game already has; those go through the
            // name lookup.
            if (!u.EndsWith(".xml") || Bilgi.Adlar.ContainsKey(u)) return null;
            string icerik;
            try
            {
                if (new FileInfo(dosya).Length > 8 * 1024 * 1024) return null;
                icerik = File.ReadAllText(dosya);
            }
            catch { return null; }
            if (!icerik.Contains("<timecycle_modifier_data")) return null;
            var isim = Regex.Match(icerik, "<modifier name=\"([^\"]+)\"");
            // The slot is chosen from a first modifier named "default" or from marker modifier
            // names, checked from slot 4 down, so a file with markers for several slots takes the
            // highest; no marker gives null.
            bool varsayilan = isim.Success && isim.Groups[1].Value.Equals("default", StringComparison.OrdinalIgnoreCase);
            string sira = (varsayilan || icerik.Contains("\"hud_def_blur")) ? "4"
                : icerik.Contains("\"RemoteSniper\"") ? "3"
                : (icerik.Contains("\"NEW_shrinksOffice\"") || icerik.Contains("\"torpedo\"") || icerik.Contains("\"polluted\"")) ? "2"
                : (icerik.Contains("\"StreetLighting") || icerik.Contains("\"underwater\"") || icerik.Contains("\"lightpolution\"")) ? "1" : null;
            return sira == null ? null : "common/data/timecycle/timecycle_mods_" + sira + ".xml";
        }

        static bool PackArsiviMi(string g)
        {
            // Outside any citizen folder every archive is opened. Unless FiveM ships it,
            // "citizen/extra.zip" opens, "citizen/ui.zip" and "citizen/ui-big.zip" do not,
            // "citizen/common/x.zip" opens and "citizen/platform/x.zip" does not.
            string[] p = g.Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            int ci = Array.FindIndex(p, x => x.Equals("citizen", StringComparison.OrdinalIgnoreCase));
            if (ci < 0) return true;
            string fg = "citizen/" + string.Join("/", p.Skip(ci + 1));
            if (Bilgi.Resmi().ContainsKey(fg)) return false;           // FiveM'in kendi arşivi; açmak pack değil, onun eski kopyasını getirir
            int artik = p.Length - ci - 1;
            return artik == 1 && !Regex.IsMatch(p[p.Length - 1], @"^ui(-big)?\.zip$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)
                || (artik >= 2 && p[ci + 1].Equals("common", StringComparison.OrdinalIgnoreCase));
        }

        static bool IcerikVar(string dosya, string aranan)
        {
            // Reads the whole file as text; files of 16 MiB or more and missing or unreadable
            // files give false.
            try { return new FileInfo(dosya).Length < 16 * 1024 * 1024 && File.ReadAllText(dosya).Contains(aranan); }
            catch { return false; }
        }

        static string RpfAdi(string ad)
        {
            // Example: "Güzel Hava (v2).rpf" becomes "Guzel_Hava_v2.rpf": Turkish letters map to
            // ASCII, each run of other disallowed characters becomes one "_", edge underscores are
            // trimmed, and an empty result becomes "pack.rpf".
            string t = Path.GetFileNameWithoutExtension(ad).Replace('ı', 'i').Replace('İ', 'I').Replace('ğ', 'g').Replace('Ğ', 'G')
                       .Replace('ü', 'u').Replace('Ü', 'U').Replace('ş', 's').Replace('Ş', 'S').Replace('ö', 'o').Replace('Ö', 'O')
                       .Replace('ç', 'c').Replace('Ç', 'C');
            t = Regex.Replace(t, @"[^A-Za-z0-9_.\-]+", "_").Trim('_');
            return (t.Length == 0 ? "pack" : t) + ".rpf";
        }

        // sistemin ya da kopyalamanın bıraktığı gereksiz dosyalar
        static bool Cop(string ad)
        {
            // Also drops "._" sidecar files and copy-suffixed names such as "timecycle - Kopya
            // (2).xml" or "x - Copy.meta", where the copy word must follow " - " at the end of the
            // name.
            return ad.Equals("desktop.ini", StringComparison.OrdinalIgnoreCase)
                || ad.Equals("thumbs.db", StringComparison.OrdinalIgnoreCase)
                || ad.Equals(".DS_Store", StringComparison.OrdinalIgnoreCase)
                || ad.StartsWith("._")
                || Regex.IsMatch(Path.GetFileNameWithoutExtension(ad), @"\s-\s(copy|copia|kopya|kopyası|kopie|kopio|copie)(\s\(\d+\))?$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        // arşivi açar; başarılıysa null, değilse hata metni döner
        static string Ac(string arsiv, string hedef)
        {
            Directory.CreateDirectory(hedef);
            // ZIPs try the built-in reader first; any exception falls through to the external
            // tools.
            if (arsiv.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    using (var zip = ZipFile.OpenRead(arsiv))
                    {
                        // The trailing separator keeps a sibling folder such as "...\12" from
                        // passing the prefix test for "...\1".
                        string kok = Path.GetFullPath(hedef) + Path.DirectorySeparatorChar;
                        foreach (var girdi in zip.Entries)
                        {
                            if (girdi.FullName.EndsWith("/") || girdi.FullName.EndsWith("\\")) continue;
                            string yol = Path.GetFullPath(Path.Combine(hedef, girdi.FullName.Replace('/', '\\').TrimStart('\\')));
                            // Entries that resolve outside hedef, such as those with ".."
                            // segments, are dropped.
                            if (!yol.StartsWith(kok, StringComparison.OrdinalIgnoreCase)) continue;
                            Directory.CreateDirectory(Path.GetDirectoryName(yol));
                            girdi.ExtractToFile(yol, true);
                        }
                    }
                    return null;
                }
                catch { }
            }

            // Tools are tried in order: UnRar (not for .7z), 7-Zip, then tar.exe from the system
            // folder; a missing executable is skipped.
            var araclar = new List<Tuple<string, string>>();
            if (Ayar.UnRar != null && !arsiv.EndsWith(".7z", StringComparison.OrdinalIgnoreCase))
                araclar.Add(Tuple.Create(Ayar.UnRar, "x -y -o+ -p- -idq -- \"" + arsiv + "\" \"" + hedef + "\\\""));
            if (Ayar.SevenZip != null)
                araclar.Add(Tuple.Create(Ayar.SevenZip, "x -y -p- \"-o" + hedef + "\" -- \"" + arsiv + "\""));
            araclar.Add(Tuple.Create(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "tar.exe"), "-xf \"" + arsiv + "\" -C \"" + hedef + "\""));

            foreach (var arac in araclar)
            {
                if (!File.Exists(arac.Item1)) continue;
                try
                {
                    var psi = new ProcessStartInfo(arac.Item1, arac.Item2)
                    {
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true
                    };
                    using (var pr = Process.Start(psi))
                    {
                        // Both streams are drained asynchronously so a tool writing a lot of
                        // output cannot block on a full pipe during the wait; after 15 minutes it
                        // is killed.
                        pr.StandardOutput.ReadToEndAsync();
                        pr.StandardError.ReadToEndAsync();
                        if (!pr.WaitForExit(15 * 60 * 1000))
                        {
                            try { pr.Kill(); } catch { }
                        }
                    }
                }
                catch { }
                // Success is judged only by whether the target folder now holds any file, not by
                // exit code; the first tool that leaves files ends the loop.
                if (Dosyalar(hedef).Any()) return null;
            }

            // With no tool succeeding, an archive under 4096 bytes is reported as an incomplete
            // download, larger ones as encrypted or corrupt.
            return new FileInfo(arsiv).Length >= 4096
                ? "arşiv açılamadı (şifreli ya da bozuk olabilir)"
                : "arşiv eksik inmiş (boyutu çok küçük)";
        }

        public static List<string> Dosyalar(string kok)
        {
            // Depth-first walk with an explicit stack; unreadable folders and their subfolders are
            // skipped silently, and the order is unsorted. Callers cut kok off with
            // Substring(kok.Length + 1), so kok must not end in a separator.
            var liste = new List<string>();
            var yigin = new Stack<string>();
            yigin.Push(kok);
            while (yigin.Count > 0)
            {
                string klasor = yigin.Pop();
                try
                {
                    liste.AddRange(Directory.GetFiles(klasor));
                    foreach (string alt in Directory.GetDirectories(klasor))
                        yigin.Push(alt);
                }
                catch { }
            }
            return liste;
        }

        public static void KlasorSil(string yol)
        {
            try
            {
                if (Directory.Exists(yol)) Directory.Delete(yol, true);
                return;
            }
            catch { }
            // uzun yollar için
            try
            {
                // The fallback passes a "\\?\"-prefixed full path to rd, which accepts paths past
                // the normal length limit; it waits up to a minute and ignores errors.
                var psi = new ProcessStartInfo("cmd.exe", "/c rd /s /q \"\\\\?\\" + Path.GetFullPath(yol) + "\"")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (var pr = Process.Start(psi))
                    pr.WaitForExit(60 * 1000);
            }
            catch { }
        }

        /// <summary>
        /// Extensions checked first in Siniflandir and never installed.
        /// </summary>
        static readonly string[] Programlar = { ".exe", ".bat", ".cmd", ".ps1", ".vbs", ".scr", ".com", ".msi", ".lnk", ".url", ".js", ".hta", ".jar", ".reg", ".sys" };
        static readonly string[] Belgeler = { ".txt", ".pdf", ".doc", ".docx", ".htm", ".html", ".md", ".rtf", ".nfo", ".png", ".jpg", ".jpeg", ".gif", ".webp", ".mp4", ".mov", ".webm" };
        /// <summary>
        /// Streaming asset formats that only work inside an .rpf.
        /// </summary>
        static readonly string[] Akis = { ".ytd", ".ydr", ".yft", ".ydd", ".ybn", ".ymap", ".ytyp", ".ycd", ".awc", ".ypt", ".ynv", ".ynd", ".ymf" };
        static readonly string[] ReShade = { ".ini", ".fx", ".fxh", ".addon", ".addon64" };
        /// <summary>
        /// Folder names right under citizen that mark FiveM working files.
        /// </summary>
        static readonly string[] FiveMCalisma = { "clr2", "scripting", "locales", "ui", "sdk", "ros", "resources", "steam", "bin", "ipfsdl", "lib" };
        /// <summary>
        /// Names installed only after the user confirms; the lookup ignores case and the text
        /// follows "dikkat: " in the note.
        /// </summary>
        static readonly Dictionary<string, string> Riskli = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "dlclist.xml", "eski sürümse yeni DLC'ler yüklenmez" },
            { "vehicles.meta", "eski sürümse yeni araçlar bozulur" },
            { "handling.meta", "araç sürüşünü değiştirir; sunucularda sorun çıkarabilir" },
            { "weapons.meta", "silah ayarı; bazı sunucularda hile sayılır" },
            { "pedaccuracy.meta", "sekme/isabet ayarı; bazı sunucularda hile sayılır" },
            { "weaponcomponents.meta", "silah ayarı; bazı sunucularda hile sayılır" }
        };
    }
}
