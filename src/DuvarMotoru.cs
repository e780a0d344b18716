/*
 * Runs a live video wallpaper in a single-instance process guarded by a named mutex. A one-second
 * timer rereads the settings file when its write time changes and prepares each chosen video on a
 * pool thread. It then places one borderless window per screen inside the desktop window that sits
 * behind the icons. A summary string of screen identity, file, write time and area decides when
 * those windows are torn down and rebuilt. Each tick also lists the visible top-level windows,
 * pauses video on fully covered screens or while the session is locked, and writes a JSON status
 * file only when it changes. When no screen has a video or the player cannot open, the windows are
 * disposed and the message loop exits.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Win32;

// Çok ekranlı canlı duvar arka planı: her ekranda, masaüstü simgelerinin arkasında
// Windows Media Player bileşeniyle sessiz ve döngüde bir video oynatır.
class DuvarMotoru : ApplicationContext
{
	/// <summary>
	/// Callback shape for EnumWindows; returning true keeps the enumeration going.
	/// </summary>
	delegate bool PencereIs(IntPtr h, IntPtr l);

	// Windows Media Player ActiveX bileşeni.
	class Oynatici : AxHost
	{
		/// <summary>
		/// Built from the same class id that OynaticiVar looks up in the registry.
		/// </summary>
		public Oynatici() : base(OynaticiClsid) { }
		/// <summary>
		/// The COM object behind the control, which all the late-bound calls below go through.
		/// </summary>
		public object Ocx { get { return GetOcx(); } }
	}

	// Bir ekranın üstünde video penceresi. Masaüstü simgelerinin arkasına yerleşir
	// ve asla odak almaz.
	class Perde : Form
	{
		/// <summary>
		/// Ekran is the full screen rectangle used for size and position, while Calisma is the
		/// working area that Gorunur tests for coverage.
		/// </summary>
		public readonly Rectangle Ekran;
		public readonly Rectangle Calisma;
		/// <summary>
		/// Set only after the Load handler has configured the player, and Durum does nothing before
		/// that.
		/// </summary>
		public bool Kuruldu;
		/// <summary>
		/// Video width divided by height; it stays 0 until Durum reads a nonzero size from the
		/// current media.
		/// </summary>
		double oran;

		[DllImport("user32.dll")] static extern IntPtr SetParent(IntPtr c, IntPtr p);
		[DllImport("user32.dll")] static extern int SetWindowLong(IntPtr h, int i, int v);
		[DllImport("user32.dll")] static extern bool SetWindowPos(IntPtr h, IntPtr a, int x, int y, int w, int hh, int f);

		readonly Oynatici oyn = new Oynatici();
		public Perde(IntPtr ev, Rectangle ekran, Rectangle calisma, DIK er, string dosya)
		{
			Ekran = ekran;
			Calisma = calisma;
			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			BackColor = Color.Black;
			// Created far off-screen at screen size, then moved into place by Load after
			// reparenting.
			Bounds = new Rectangle(-32000, -32000, ekran.Width, ekran.Height);

			oyn.Bounds = new Rectangle(0, 0, ekran.Width, ekran.Height);
			Controls.Add(oyn);
			Load += delegate
			{
				// The handle exists by Load, so the popup and overlapped styles are swapped for
				// WS_CHILD before SetParent makes the window a child of the desktop window.
				int g = GetWindowLong(Handle, GWL_STYLE);
				SetWindowLong(Handle, GWL_STYLE, (g & ~(WS_POPUP | WS_OVERLAPPEDWINDOW)) | WS_CHILD);
				SetParent(Handle, ev);
				// Child coordinates are relative to the parent. With the parent at (-1920,0) and
				// this screen at (0,0), the window goes to (1920,0).
				SetWindowPos(Handle, IntPtr.Zero, ekran.X - er.L, ekran.Y - er.T,
					ekran.Width, ekran.Height, SWP_NOACTIVATE | SWP_SHOWWINDOW);

				object p = oyn.Ocx;
				if (p == null) throw new InvalidOperationException("oynatıcı açılamadı");
				// Kumanda ve menü görünmez — yalnız video kalıyor.
				Ata(p, "uiMode", "none");
				// URL is assigned last, after mute, autoStart and loop, so those settings already
				// hold when playback begins.
				Ata(p, "stretchToFit", true);
				Ata(p, "enableContextMenu", false);
				var ayar = Al(p, "settings");
				Ata(ayar, "mute", true);
				Ata(ayar, "autoStart", true);
				Cagir(ayar, "setMode", "loop", true);
				Ata(p, "URL", dosya);
				Kuruldu = true;
			};
			// Each resize reruns the cropping layout.
			Resize += delegate { Yerlestir(); };
		}

		/// <summary>
		/// Together with WS_EX_NOACTIVATE, showing the window does not take focus, and
		/// WS_EX_TOOLWINDOW keeps it off the taskbar.
		/// </summary>
		protected override bool ShowWithoutActivation { get { return true; } }
		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;
				cp.ExStyle |= WS_EX_TOOLWINDOW | WS_EX_NOACTIVATE;
				return cp;
			}
		}

		// late binding: özellikler IDispatch ile ayarlanıyor.
		static void Ata(object o, string p, object v) { o.GetType().InvokeMember(p, System.Reflection.BindingFlags.SetProperty, null, o, new object[] { v }); }
		/// <summary>
		/// Al reads a property and Cagir calls a method by name, both through reflection on the COM
		/// object.
		/// </summary>
		static object Al(object o, string p) { return o.GetType().InvokeMember(p, System.Reflection.BindingFlags.GetProperty, null, o, null); }
		static object Cagir(object o, string m, params object[] a) { return o.GetType().InvokeMember(m, System.Reflection.BindingFlags.InvokeMethod, null, o, a); }

		// Oranını koruyarak doldur: taşan kısım kenarlardan kırpılır. Videonun oranı
		// bilinene kadar oynatıcı pencereyi olduğu gibi doldurur.
		void Yerlestir()
		{
			Size c = ClientSize;
			// A client size under 2 pixels is skipped, which also avoids dividing by a zero
			// height.
			if (c.Width < 2 || c.Height < 2) return;
			if (oran <= 0)
			{
				oyn.Bounds = new Rectangle(Point.Empty, c);
				return;
			}
			int g = c.Width, y = c.Height;
			// The smaller side is stretched so the video covers the whole client area. For a
			// 1920x1080 client and oran 2.0, 1.78 < 2, so g = 2160 and x = -120, cropping 120
			// pixels on each side. For oran 1.5, y = 1280 and the top is -100.
			if ((double)g / y < oran) g = (int)Math.Ceiling(y * oran); else y = (int)Math.Ceiling(g / oran);
			oyn.Bounds = new Rectangle((c.Width - g) / 2, (c.Height - y) / 2, g, y);
		}


		
		/// <summary>
		/// Starts true because autoStart begins playback; play or pause is only sent when the
		/// wanted state differs from this.
		/// </summary>
		public bool Oynuyor = true;
		public void Durum(bool gorunur)
		{
			if (!Kuruldu) return;

			// The ratio is polled on every tick until the media reports a real size, and errors
			// are swallowed so the next tick tries again.
			if (oran <= 0)
			{
				try
				{
					var m = Al(oyn.Ocx, "currentMedia");
					if (m != null)
					{
						int g = Convert.ToInt32(Al(m, "imageSourceWidth"));
						int y = Convert.ToInt32(Al(m, "imageSourceHeight"));
						if (g > 0 && y > 0) { oran = (double)g / y; Yerlestir(); }
					}
				}
				catch { }
			}

			// Ekran pencerelerle tamamen örtülüyse ya da oturum kilitliyse video duraklatılır.
			if (gorunur == Oynuyor) return;
			// Oynuyor changes only after the call succeeds, so a failed play or pause is retried
			// on the next tick.
			try { Cagir(Al(oyn.Ocx, "controls"), gorunur ? "play" : "pause"); Oynuyor = gorunur; }
			catch { }
		}

		protected override void Dispose(bool d)
		{
			// Playback is stopped and the URL cleared before the base class releases the control.
			if (d) try { Cagir(Al(oyn.Ocx, "controls"), "stop"); Ata(oyn.Ocx, "URL", ""); } catch { }
			base.Dispose(d);
		}
	}

	[DllImport("user32.dll")] static extern bool EnumWindows(PencereIs f, IntPtr l);
	[DllImport("user32.dll")] static extern IntPtr FindWindow(string c, string t);
	[DllImport("user32.dll")] static extern IntPtr FindWindowEx(IntPtr p, IntPtr a, string c, string t);
	[DllImport("user32.dll")] static extern IntPtr SendMessageTimeout(IntPtr h, int m, IntPtr w, IntPtr l, int f, int t, out IntPtr r);
	/// <summary>
	/// Laid out as left, top, right, bottom (16 bytes), matching what both GetWindowRect and the
	/// DWM bounds attribute fill.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)] public struct DIK { public int L, T, R, B; }
	[DllImport("user32.dll")] static extern bool GetWindowRect(IntPtr h, out DIK r);
	[DllImport("user32.dll")] static extern bool IsWindow(IntPtr h);
	[DllImport("user32.dll")] static extern bool IsWindowVisible(IntPtr h);
	[DllImport("user32.dll")] static extern bool IsIconic(IntPtr h);
	[DllImport("user32.dll")] static extern int GetWindowLong(IntPtr h, int i);
	[DllImport("user32.dll", CharSet = CharSet.Unicode)] static extern int GetClassName(IntPtr h, StringBuilder s, int n);
	/// <summary>
	/// One overload reads an int flag and the other reads a rectangle.
	/// </summary>
	[DllImport("dwmapi.dll")] static extern int DwmGetWindowAttribute(IntPtr h, int a, out int v, int n);
	[DllImport("dwmapi.dll")] static extern int DwmGetWindowAttribute(IntPtr h, int a, out DIK v, int n);
	[DllImport("user32.dll")] static extern bool SetProcessDPIAware();
	[DllImport("user32.dll")] static extern bool SetProcessDpiAwarenessContext(IntPtr v);
	[DllImport("user32.dll", CharSet = CharSet.Unicode)] static extern bool SystemParametersInfo(int a, int b, string c, int d);

	/// <summary>
	/// A separate name when Yol.Deneme is set lets both kinds of instance run side by side. The
	/// Local\ prefix scopes the mutex to the current session.
	/// </summary>
	static string MUTEX { get { return Yol.Deneme ? @"Local\QuaraNixDuvarDeneme" : @"Local\QuaraNixDuvar"; } }

	// Durum dosyası: kurulum sayısı, son hata ve ekranların durumu.
	public static string DurumYolu
	{
		get { return Path.Combine(Yol.Cf, "duvar_durum.json"); }
	}

	public static void Calistir()
	{
		// Ölçeklenmiş ekranlarda görüntü bulanıklaşmasın diye DPI farkındalığı bildirilir:
		// önce PerMonitorV2, olmazsa eski yol.
		try { if (!SetProcessDpiAwarenessContext(new IntPtr(-4))) SetProcessDPIAware(); }
		catch { try { SetProcessDPIAware(); } catch { } }

		bool acildi;
		// Created already owned. acildi is false when another process created it first, and the
		// using block holds it for the whole message loop.
		using (new Mutex(true, MUTEX, out acildi))
		{
			if (!acildi) return; // zaten çalışan bir tane var
			Application.EnableVisualStyles();
			Application.Run(new DuvarMotoru());
		}
	}
	public static bool Calisiyor
	{
		get
		{
			// Only checks whether a mutex of that name exists; it never takes ownership.
			try { using (Mutex.OpenExisting(MUTEX)) return true; }
			catch { return false; }
		}
	}
	// Duvarı ayrı bir süreçte başlatır; açılmasını beklemez.
	static DateTime sonBaslatma = DateTime.MinValue;
	public static void Baslat()
	{
		// Çalışıyorsa ya da son 20 sn içinde başlatıldıysa yeni süreç açılmaz.
		if (Calisiyor || (DateTime.Now - sonBaslatma).TotalSeconds < 20) return;
		// The 20-second guard covers the gap before the new process has created its mutex.
		sonBaslatma = DateTime.Now;
		// Starts this same executable with the --duvar argument.
		try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Application.ExecutablePath, "--duvar") { UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory }); }
		catch { }
	}

	// Yalnız video seçili bir ekran varsa ve oynatıcı kuruluysa duvarı başlatır.
	public static void Denetle()
	{
		var ayar = DuvarAyar.Oku();
		bool video = false;
		foreach (var e in ayar.Ekranlar) if (e.Video && File.Exists(e.Dosya)) video = true;
		if (!video) return;
		// Oynatıcı hiç kurulmamışsa başlatılmaz.
		if (!OynaticiVar) return;
		try
		{
			// An error counts only if the status file is newer than the settings file, so saving
			// the settings allows another attempt.
			if (File.Exists(DurumYolu) && File.GetLastWriteTimeUtc(DurumYolu) > File.GetLastWriteTimeUtc(DuvarAyar.Yolu))
			{
				var d = Veri.Json(File.ReadAllText(DurumYolu));
				// Oynatıcı son ayardan sonra açılamadıysa yeniden denenmez.
				if (Veri.S(d, "hata").StartsWith("oynatici")) return;
			}
		}
		catch { }
		Baslat();
	}
	public static bool OynaticiVar
	{
		get
		{
			// The player counts as installed when the InprocServer32 key exists under its CLSID.
			try { using (var k = Registry.ClassesRoot.OpenSubKey(@"CLSID\{" + OynaticiClsid + @"}\InprocServer32")) return k != null; }
			catch { return false; }
		}
	}

	public static bool WallpaperEngineAcik
	{
		get
		{
			// True when any process named wallpaper32 or wallpaper64 exists, and false if the
			// query fails.
			try { return System.Diagnostics.Process.GetProcessesByName("wallpaper32").Length + System.Diagnostics.Process.GetProcessesByName("wallpaper64").Length > 0; }
			catch { return false; }
		}
	}

	// Parçalı MP4 dosyaları bir kez düz MP4'e çevrilir ve saklanır; en yeni 6 dosya tutulur.
	public static string OynatilacakDosya(string dosya)
	{
		if (!Mp4Duz.Parcali(dosya)) return dosya;

		var fi = new FileInfo(dosya);
		string k = Path.Combine(Yol.Cf, "duvar");
		// The name carries size and write ticks, so a changed source file gets a new cache name.
		// For example, clip.mp4 of 1000 bytes becomes clip-1000-<ticks>.mp4.
		string cikti = Path.Combine(k, Path.GetFileNameWithoutExtension(dosya) + "-" + fi.Length + "-" + fi.LastWriteTimeUtc.Ticks + ".mp4");
		if (File.Exists(cikti)) return cikti;
		Directory.CreateDirectory(k);
		// Conversion writes to a .yeni name and is renamed afterwards, so the existence check
		// above only ever sees finished files.
		Mp4Duz.Donustur(dosya, cikti + ".yeni");
		File.Move(cikti + ".yeni", cikti);
		try
		{
			// Every file in the folder is ranked by write time, and all but the newest six are
			// deleted.
			foreach (var eski in new DirectoryInfo(k).GetFiles().OrderByDescending(x => x.LastWriteTimeUtc).Skip(6))
				eski.Delete();
		}
		catch { }
		return cikti;
	}
	const int GWL_STYLE = -16, GWL_EXSTYLE = -20, WS_POPUP = unchecked((int)0x80000000), WS_CHILD = 0x40000000, WS_OVERLAPPEDWINDOW = 0xCF0000;
	const int WS_EX_TOOLWINDOW = 0x80, WS_EX_NOACTIVATE = 0x8000000, WS_EX_TRANSPARENT = 0x20;
	const int DWMWA_VISIBLE_BOUNDS = 9, DWMWA_CLOAKED = 14, SPI_SETDESKWALLPAPER = 20;
	const int SWP_NOACTIVATE = 0x10, SWP_SHOWWINDOW = 0x40;

	public static string OynaticiClsid = "6bf52a52-394a-11d3-b153-00c04f79faa6";

	/// <summary>
	/// A WinForms timer ticks on the UI thread, so Tik and queued actions run where the windows
	/// live.
	/// </summary>
	readonly System.Windows.Forms.Timer zaman = new System.Windows.Forms.Timer { Interval = 1000 };
	/// <summary>
	/// perdeler is keyed by screen identity. hazir maps "path|ticks" to the playable file, and
	/// hazirlaniyor holds keys whose preparation is queued.
	/// </summary>
	readonly Dictionary<string, Perde> perdeler = new Dictionary<string, Perde>();
	readonly Dictionary<string, string> hazir = new Dictionary<string, string>();
	readonly HashSet<string> hazirlaniyor = new HashSet<string>();
	DuvarAyar ayar; DateTime ayarZamani = DateTime.MinValue;
	IntPtr ev; bool eskiDuzen;
	bool yenidenKur, kilitli;
	int kurulum;
	/// <summary>
	/// kurulan is the summary of the last complete build, and sonDurum is the last JSON written.
	/// </summary>
	string kurulan = "", hata = "", sonDurum = "";
	List<MasaEkrani.Bilgi> ekranListesi; DateTime ekranZamani;
	readonly List<Action> bekleyen = new List<Action>();

	DuvarMotoru()
	{
		// A failing tick only stores its message in hata; the timer keeps running.
		zaman.Tick += delegate { try { Tik(); } catch (Exception e) { hata = e.Message; } };
		zaman.Start();
		// Ekran eklendiğinde, çıkarıldığında ya da çözünürlük değiştiğinde yeniden kur.
		SystemEvents.DisplaySettingsChanged += delegate { yenidenKur = true; };
		// Oturum kilitliyken video duraklatılır.
		SystemEvents.SessionSwitch += delegate (object s, SessionSwitchEventArgs e)
		{
			if (e.Reason == SessionSwitchReason.SessionLock || e.Reason == SessionSwitchReason.ConsoleDisconnect) kilitli = true;
			if (e.Reason == SessionSwitchReason.SessionUnlock || e.Reason == SessionSwitchReason.ConsoleConnect) kilitli = false;
		};
	}

	// Arka plan iş parçacıklarından gelen işler sıraya alınır ve zamanlayıcıda çalıştırılır.
	void zamanUstunde(Action a) { lock (bekleyen) bekleyen.Add(a); }
	void Bekleyenler()
	{
		Action[] al;
		// The queue is copied under the lock and run outside it, so actions can enqueue more work
		// without deadlocking.
		lock (bekleyen) { al = bekleyen.ToArray(); bekleyen.Clear(); }
		foreach (var a in al) a();
	}

	void Tik()
	{
		Bekleyenler();
		// Ayar dosyası değiştiyse yeniden okunur.
		DateTime z = File.Exists(DuvarAyar.Yolu) ? File.GetLastWriteTimeUtc(DuvarAyar.Yolu) : DateTime.MinValue;
		// The null check forces the first read even when the file is missing and both times are
		// MinValue.
		if (z != ayarZamani || ayar == null) { ayarZamani = z; ayar = DuvarAyar.Oku(); }

		bool varmi = false;
		foreach (var e in ayar.Ekranlar) if (e.Video && File.Exists(e.Dosya)) varmi = true;
		// With no usable video anywhere, Bitir stops the timer and ends the process.
		if (!varmi) { Bitir(); return; }

		// Ekran listesi en çok 10 saniyede bir ya da ekran ayarı değişince yenilenir.
		if (ekranListesi == null || yenidenKur || (DateTime.Now - ekranZamani).TotalSeconds > 10)
		{
			ekranListesi = MasaEkrani.Liste();
			ekranZamani = DateTime.Now;
		}
		var ekranlar = ekranListesi;

		// Yapılacak işler
		var plan = new List<KeyValuePair<MasaEkrani.Bilgi, string>>();
		string[] dosyalar;
		List<Rectangle> ortulu;

		foreach (var bilgi in ekranlar)
		{
			var s = ayar.Cozum(bilgi.Kimlik);
			if (s == null || !s.Video || !File.Exists(s.Dosya)) continue;
			string oyn;
			// The key holds the file's write time, so a file replaced at the same path is prepared
			// again.
			string anahtar = s.Dosya + "|" + File.GetLastWriteTimeUtc(s.Dosya).Ticks;
			if (!hazir.TryGetValue(anahtar, out oyn))
			{
				// Add returns false for a key already queued, so each file is prepared only once.
				// The screen is skipped until a later tick finds the result in hazir.
				if (hazirlaniyor.Add(anahtar))
				{
					string kaynak = s.Dosya;
					ThreadPool.QueueUserWorkItem(delegate
					{
						string cevrilen;
						try { cevrilen = OynatilacakDosya(kaynak); }
						catch { cevrilen = kaynak; }
						// The result comes back through the queue, so both collections are only
						// touched on the timer thread. If preparation throws, the source file is
						// used as is.
						try { zamanUstunde(delegate { hazir[anahtar] = cevrilen; hazirlaniyor.Remove(anahtar); }); }
						catch { }
					});
				}
				continue;
			}
			plan.Add(new KeyValuePair<MasaEkrani.Bilgi, string>(bilgi, oyn));
		}

		// Identity, file, its write time and area are all in the summary, so a change in any of
		// them rebuilds the windows.
		dosyalar = plan.Select(p => p.Key.Kimlik + "=" + p.Value + ":" + File.GetLastWriteTimeUtc(p.Value).Ticks + "@" + p.Key.Alan.ToString()).ToArray();
		string ozet = string.Join(";", dosyalar);

		// Masaüstü penceresi kaybolduysa, ekranlar ya da dosyalar değiştiyse perdeler yeniden kurulur.
		if (ev == IntPtr.Zero || !IsWindow(ev) || yenidenKur || ozet != kurulan ||
			perdeler.Values.Any(p => p.IsDisposed))
			Kur(plan, ozet);

		// Yalnız tamamen örtülü ekranlarda video duraklatılır.
		ortulu = Pencereler();
		// A screen plays only while the session is unlocked and some part of its working area is
		// uncovered.
		foreach (var p in perdeler.Values) p.Durum(!kilitli && Gorunur(p.Calisma, ortulu));
		DurumYaz();
	}

	void Kur(List<KeyValuePair<MasaEkrani.Bilgi, string>> plan, string ozet)
	{
		foreach (var p in perdeler.Values) { try { p.Dispose(); } catch { } }
		perdeler.Clear();
		yenidenKur = false;
		// Clearing kurulan makes a failed build retry on the next tick. An empty plan yields an
		// empty summary that matches it, so nothing rebuilds in a loop.
		kurulan = "";
		if (plan.Count == 0) return;

		ev = EvBul(out eskiDuzen);
		if (ev == IntPtr.Zero) return;

		// Perde konumları masaüstü penceresinin köşesine göre hesaplanır.
		DIK er;
		// er is the desktop window's screen rectangle, the origin for every window's position.
		if (!GetWindowRect(ev, out er)) return;

		var ekranlar = Screen.AllScreens;
		foreach (var x in plan)
		{
			// Matches the screen by device name to get its working area, falling back to the full
			// area.
			var ekran = ekranlar.FirstOrDefault(s => s.DeviceName == x.Key.Cihaz);
			var calisma = ekran != null ? ekran.WorkingArea : x.Key.Alan;
			try
			{
				var p = new Perde(ev, x.Key.Alan, calisma, er, x.Value);
				// Stored before Show, so Bitir disposes it even when Show throws.
				perdeler[x.Key.Kimlik] = p;
				p.Show();
			}
			catch (Exception e)
			{
				// Oynatıcı açılamazsa hata yazılır ve duvar kapatılır.
				hata = "oynatici: " + e.Message;
				DurumYaz();
				Bitir();
				return;
			}
		}
		// The summary is recorded and the count raised only after every window was shown.
		kurulan = ozet;
		kurulum++;
	}

	// Durum yalnız değiştiğinde dosyaya yazılır.
	void DurumYaz()
	{
		try
		{
			var d = new Dictionary<string, object>();
			d["kurulum"] = kurulum;
			d["hata"] = hata;
			d["ekranlar"] = perdeler.Select(p => new Dictionary<string, object> {
				{ "kimlik", p.Key }, { "alan", p.Value.Ekran.ToString() },
				{ "oynuyor", p.Value.Oynuyor }, { "kuruldu", p.Value.Kuruldu } }).ToArray();
			string js = new JavaScriptSerializer().Serialize(d);
			// Identical states are not rewritten. The first call always writes, because sonDurum
			// starts empty.
			if (js == sonDurum) return;
			sonDurum = js;
			Directory.CreateDirectory(Yol.Cf);
			File.WriteAllText(DurumYolu, js);
		}
		catch { }
	}

	void Bitir()
	{
		zaman.Stop();
		foreach (var p in perdeler.Values) { try { p.Dispose(); } catch { } }
		perdeler.Clear();
		DurumYaz();
		// In the older layout, the wallpaper path from the registry is applied again with
		// SPI_SETDESKWALLPAPER so the static picture comes back.
		if (eskiDuzen)
		{
			try { SystemParametersInfo(SPI_SETDESKWALLPAPER, 0,
				Convert.ToString(Registry.GetValue(@"HKEY_CURRENT_USER\Control Panel\Desktop", "WallPaper", "")), 1); }
			catch { }
		}
		// Ends Application.Run, so Calistir returns and releases the mutex.
		ExitThread();
	}

	// Masaüstü simgelerinin arkasındaki WorkerW penceresini bulur. Progman'a 0x052C
	// iletisi gönderilince Windows bu pencereyi oluşturur. Progman'ın altında yoksa
	// eski düzende SHELLDLL_DefView'u taşıyan pencereden sonraki WorkerW kullanılır.
	static IntPtr EvBul(out bool eski)
	{
		eski = false;
		IntPtr p = FindWindow("Progman", null);
		if (p == IntPtr.Zero) return IntPtr.Zero;
		IntPtr r;
		// Waits up to 1000 ms for Progman to handle the message.
		SendMessageTimeout(p, 0x052C, new IntPtr(0x0D), new IntPtr(1), 0, 1000, out r);
		IntPtr w = FindWindowEx(p, IntPtr.Zero, "WorkerW", null);
		if (w != IntPtr.Zero) return w;

		IntPtr bulunan = IntPtr.Zero;
		// Enumeration never stops early, so if several windows hold SHELLDLL_DefView, the WorkerW
		// after the last one wins. eski becomes true even when nothing is found.
		EnumWindows(delegate(IntPtr h, IntPtr l)
		{
			if (FindWindowEx(h, IntPtr.Zero, "SHELLDLL_DefView", null) != IntPtr.Zero)
				bulunan = FindWindowEx(IntPtr.Zero, h, "WorkerW", null);
			return true;
		}, IntPtr.Zero);
		eski = true;
		return bulunan;
	}

	// Görünür üst düzey pencerelerin alanları; masaüstü ve görev çubuğu sayılmaz.
	static List<Rectangle> Pencereler()
	{
		var l = new List<Rectangle>();
		var sb = new StringBuilder(64);
		EnumWindows(delegate(IntPtr h, IntPtr x)
		{
			// Hidden and minimized windows cannot cover anything.
			if (!IsWindowVisible(h) || IsIconic(h)) return true;
			// Tıklamaları geçiren ve gizlenmiş (cloaked) pencereler örtmez.
			if ((GetWindowLong(h, GWL_EXSTYLE) & WS_EX_TRANSPARENT) != 0) return true;
			int cloak; if (DwmGetWindowAttribute(h, DWMWA_CLOAKED, out cloak, 4) == 0 && cloak != 0) return true;

			sb.Length = 0;
			GetClassName(h, sb, 64);
			string s = sb.ToString();
			if (s == "Progman" || s == "WorkerW" || s == "Shell_TrayWnd" || s == "Shell_SecondaryTrayWnd") return true;

			DIK r;
			// DWM bounds are tried first, with the window rectangle as a fallback; the window is
			// skipped if both fail.
			if (DwmGetWindowAttribute(h, DWMWA_VISIBLE_BOUNDS, out r, 16) != 0 && !GetWindowRect(h, out r)) return true;
			if (r.R - r.L < 2 || r.B - r.T < 2) return true;
			l.Add(new Rectangle(r.L, r.T, r.R - r.L, r.B - r.T));
			return true;
		}, IntPtr.Zero);
		return l;
	}

	static bool Gorunur(Rectangle alan, List<Rectangle> ortulu)
	{
		using (var r = new Region(alan))
		{
			// Each intersecting window is cut from the area. A 1920x1040 working area fully
			// covered by a maximized 1920x1040 window leaves nothing, so the video pauses.
			foreach (var o in ortulu) if (o.IntersectsWith(alan)) r.Exclude(o);
			// Region.IsEmpty needs a Graphics, which the 1x1 bitmap supplies.
			using (var b = new Bitmap(1, 1)) using (var g = Graphics.FromImage(b))
				return !r.IsEmpty(g);
		}
	}
}
