/*
 * Finds Steam library folders by reading the Steam path from the registry and the library paths
 * listed in libraryfolders.vdf, then uses those folders to locate the Wallpaper Engine assets
 * folder and list wallpapers. Bul collects workshop item folders and the myprojects and
 * defaultprojects folders from each library and reads each project.json into a Duvar. Each Duvar
 * records whether the item can play as a video, be drawn as a scene, or only show its preview.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;

internal class WallpaperEngine
{
	// steam kütüphane klasörleri
	static IEnumerable<string> SteamKutuphaneleri()
	{
		List<string> dirs = new List<string>();
		string root = null;
		// The current user's SteamPath is tried first, and the machine-wide InstallPath only when
		// that is missing or empty; registry errors are swallowed, so no Steam simply yields no
		// folders.
		try { using (Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Valve\Steam")) root = k == null ? null : k.GetValue("SteamPath") as string; } catch { }
		if (string.IsNullOrEmpty(root))
			try { using (Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Valve\Steam")) root = k == null ? null : k.GetValue("InstallPath") as string; } catch { }
		if (!string.IsNullOrEmpty(root))
		{
			// Slashes are normalized so Distinct can merge this root with the vdf entry for the
			// same library.
			root = root.Replace('/', '\\'); dirs.Add(root);
			try {
				// The vdf escapes backslashes, so "C:\\Games\\Steam" becomes C:\Games\Steam; if
				// reading fails, only the root remains.
				foreach (Match m in Regex.Matches(File.ReadAllText(Path.Combine(root, "steamapps", "libraryfolders.vdf")), "\"path\"\\s+\"([^\"]+)\""))
					dirs.Add(m.Groups[1].Value.Replace(@"\\", @"\"));
			} catch { }
		}
		// Duplicates are dropped ignoring case, and folders that no longer exist are filtered out
		// lazily.
		return dirs.Distinct(StringComparer.OrdinalIgnoreCase).Where(Directory.Exists);
	}

	// Wallpaper Engine varlık klasörü (shaders, fonts, materials, effects)
	public static string VarlikKlasoru()
	{
		foreach (string sl in SteamKutuphaneleri())
		{
			string v = Path.Combine(sl, "steamapps", "common", "wallpaper_engine", "assets");
			// The first library whose assets folder contains a shaders subfolder wins.
			if (Directory.Exists(Path.Combine(v, "shaders"))) return v;
		}
		return null;
	}

	// Steam kütüphanelerindeki Wallpaper Engine duvar kâğıtları
	public class Duvar
	{
		public string Ad, Tur, Dosya, Kapak, Klasor;
		public bool Oynar;      // video: arka planda gerçekten oynatılır
		public bool KapakGif;
		public bool Sahne;      // scene: WEV yeniden üretimi ile çizilir
		public bool Secilir { get { return Oynar || Sahne; } }
		// arka planda canlı çizilecek dosya (video ya da sahne)
		public string ArkaDosya { get { return Oynar ? Dosya : (Sahne ? WeSahne.AnaGorsel(Klasor) : null); } }
	}

	public static List<Duvar> Bul()
	{
		List<Duvar> sonuc = new List<Duvar>();
		List<string> klasorler = new List<string>();
		foreach (string lib in SteamKutuphaneleri())
		{
			string ws = Path.Combine(lib, "steamapps", "workshop", "content", "431960");
			if (Directory.Exists(ws)) klasorler.AddRange(Directory.GetDirectories(ws));
			string pdir = Path.Combine(lib, "steamapps", "common", "wallpaper_engine", "projects");
			foreach (string alt in new string[] { "myprojects", "defaultprojects" })
				if (Directory.Exists(Path.Combine(pdir, alt))) klasorler.AddRange(Directory.GetDirectories(Path.Combine(pdir, alt)));
		}
		foreach (string k in klasorler.Distinct(StringComparer.OrdinalIgnoreCase))
		{
			// A malformed or unreadable project is skipped without stopping the scan.
			try
			{
				string pj = Path.Combine(k, "project.json");
				if (!File.Exists(pj)) continue;
				var o = Veri.Json(File.ReadAllText(pj));
				if (o == null) continue;
				string tur = Veri.S(o, "type").ToLowerInvariant();
				// A missing "file" entry leaves Dosya empty rather than pointing at the folder
				// itself.
				string dosya = Veri.S(o, "file") != "" ? Path.Combine(k, Veri.S(o, "file").Replace('/', '\\')) : "";
				string onizleme = Veri.S(o, "preview");
				bool oynar = tur == "video" && dosya != "" && File.Exists(dosya) && ArkaPlan.Destekli(dosya);
				string kapak = onizleme != "" ? Path.Combine(k, onizleme.Replace('/', '\\')) : "";
				bool kgif = !oynar && kapak.EndsWith(".gif", StringComparison.OrdinalIgnoreCase) && File.Exists(kapak);
				bool sahne = !oynar && tur == "scene" && (File.Exists(Path.Combine(k, "scene.pkg")) || File.Exists(Path.Combine(k, "scene.json")));
				// An empty title falls back to the folder name, and an empty type is shown as "?".
				sonuc.Add(new Duvar { Ad = Veri.S(o, "title") != "" ? Veri.S(o, "title") : Path.GetFileName(k), Tur = tur == "" ? "?" : tur, Dosya = dosya, Kapak = kapak, Klasor = k, Oynar = oynar, KapakGif = kgif, Sahne = sahne });
			}
			catch { }
		}
		// Descending on booleans puts true first, so playable videos come first, then scenes, then
		// the rest by title.
		return sonuc.OrderByDescending(x => x.Oynar).ThenByDescending(x => x.Sahne).ThenBy(x => x.Ad, StringComparer.CurrentCultureIgnoreCase).ToList();
	}
}
