#!/bin/sh
# Stand-in hazırlığı: QuaraNix'in dış programlarının (FiveM + GTA V, Discord, Steam / Wallpaper
# Engine, node.exe) yerine geçenleri Mono'da programın baktığı yerlere serer. Ağ gerekmez.
#   sh stubs/kur.sh                 eksik olanları koyar (iki kez çalıştırmak zararsız)
# Yerler: LOCALAPPDATA = ${XDG_DATA_HOME:-~/.local/share}, APPDATA = ${XDG_CONFIG_HOME:-~/.config},
# kayıt defteri = ~/.mono/registry (Mono'nun dosya kayıt defteri).
set -eu
KUR_STUBS=$(cd "$(dirname "$0")" && pwd)
export KUR_STUBS
exec python3 - <<'PY'
import hashlib, io, json, os, shutil, struct, subprocess, zipfile, zlib

STUBS = os.environ["KUR_STUBS"]
EV = os.path.expanduser("~")
VERI = os.environ.get("XDG_DATA_HOME") or os.path.join(EV, ".local", "share")
AYAR = os.environ.get("XDG_CONFIG_HOME") or os.path.join(EV, ".config")
FIVEM = os.path.join(VERI, "FiveM")
APP = os.path.join(FIVEM, "FiveM.app")
# FiveM'in kendi dosyaları FiveM.exe stand-in'inin "indirdiği" yer: açılınca eksikleri buradan FiveM.app'e koyar
KENDI = os.path.join(FIVEM, ".quaranix-stand-in-dosyalar")
GTA = os.path.join(VERI, "Grand Theft Auto V")
DISCORD = os.path.join(VERI, "Discord")
DISCORD_APP = os.path.join(DISCORD, "app-1.0.9170")
STEAM = os.path.join(VERI, "Steam")
CFG = os.path.join(AYAR, "CitizenFX", "fivem.cfg")
KAYIT = os.path.join(EV, ".mono", "registry", "CurrentUser", "software", "valve", "steam", "values.xml")
IMLEC = ".quaranix-stand-in"
# FiveM'in kendi dosyaları (content_index.xml bunları boyut ve SHA-1 ile listeler)
RESMI = ["CoreRT.dll", "citizen/ui.zip", "citizen/common/data/gameconfig.xml"]
SESLER = ["RESIDENT.rpf", "WEAPONS_PLAYER.rpf", "EXPLOSIONS.rpf"]

def yol(kok, goreli):
    return os.path.join(kok, *goreli.split("/"))

def sablon(goreli):
    with open(yol(STUBS, goreli), "rb") as f:
        return f.read()

def dosya(hedef, veri, calisir=False):
    """Yalnızca yoksa yazar; var olana dokunmaz."""
    if os.path.lexists(hedef):
        return
    os.makedirs(os.path.dirname(hedef), exist_ok=True)
    with open(hedef, "wb") as f:
        f.write(veri() if callable(veri) else veri)
    if calisir:
        os.chmod(hedef, 0o755)

def kok(klasor):
    """Stand-in kökü: yoksa açılır; başka birinin (gerçek bir kurulumun) klasörüne yazılmaz."""
    if os.path.isdir(klasor) and not os.path.exists(os.path.join(klasor, IMLEC)):
        print("atlandı (stand-in değil, dokunulmadı): " + klasor)
        return False
    os.makedirs(klasor, exist_ok=True)
    dosya(os.path.join(klasor, IMLEC), b"QuaraNix stand-in (stubs/kur.sh)\n")
    return True

def agac(kaynak, hedef):
    for d, _, ler in os.walk(kaynak):
        for a in ler:
            k = os.path.join(d, a)
            dosya(os.path.join(hedef, os.path.relpath(k, kaynak)), lambda k=k: open(k, "rb").read())

# ---- küçük ikili dosyalar ----

def png(gen, yuk, ust, alt):
    """Yukarıdan aşağı ust → alt renk geçişli RGB PNG."""
    satirlar = b""
    for y in range(yuk):
        t = y / max(1, yuk - 1)
        renk = bytes(int(ust[i] + (alt[i] - ust[i]) * t) for i in range(3))
        satirlar += b"\x00" + renk * gen
    def parca(tur, veri):
        return struct.pack(">I", len(veri)) + tur + veri + struct.pack(">I", zlib.crc32(tur + veri) & 0xffffffff)
    return (b"\x89PNG\r\n\x1a\n" + parca(b"IHDR", struct.pack(">IIBBBBB", gen, yuk, 8, 2, 0, 0, 0))
            + parca(b"IDAT", zlib.compress(satirlar, 9)) + parca(b"IEND", b""))

def tex(resim, gen, yuk):
    """Wallpaper Engine dokusu (TEXV0005 / TEXB0003), içinde gömülü PNG (FreeImage biçimi 13)."""
    b = b"TEXV0005\x00TEXI0001\x00" + struct.pack("<7i", 0, 0, gen, yuk, gen, yuk, 0)
    b += b"TEXB0003\x00" + struct.pack("<ii", 1, 13)
    b += struct.pack("<iiiiii", 1, gen, yuk, 0, 0, len(resim)) + resim
    return b

def ui_zip():
    s = io.BytesIO()
    with zipfile.ZipFile(s, "w", zipfile.ZIP_STORED) as z:
        z.writestr(zipfile.ZipInfo("index.html", (2024, 1, 1, 0, 0, 0)), sablon("fivem/ui/index.html"))
    return s.getvalue()

def asar(dosyalar):
    """Discord'un app.asar'ı: 16 baytlık önek, JSON başlık, 4'e dolgu, dosyalar art arda."""
    ofs, girdi = 0, {}
    for ad, veri in dosyalar:
        girdi[ad] = {"size": len(veri), "offset": str(ofs)}
        ofs += len(veri)
    baslik = json.dumps({"files": girdi}, separators=(",", ":")).encode()
    dolgu = (4 - len(baslik) % 4) % 4
    return (struct.pack("<4I", 4, 8 + len(baslik) + dolgu, 4 + len(baslik) + dolgu, len(baslik))
            + baslik + b"\x00" * dolgu + b"".join(v for _, v in dosyalar))

def icerik_dizini():
    satir = ['<?xml version="1.0" encoding="utf-8"?>',
             "<!-- Stand-in: FiveM'in content_index.xml'i; FiveM'in kendi dosyaları (stubs/kur.sh yazar). -->",
             "<ContentIndex>"]
    for g in RESMI:
        with open(yol(KENDI, g), "rb") as f:
            v = f.read()
        satir.append('  <ContentFile Name="%s" Size="%d" SHA1Hash="%s" />' % (g.replace("/", "\\"), len(v), hashlib.sha1(v).hexdigest().upper()))
    return ("\r\n".join(satir + ["</ContentIndex>", ""])).encode()

def xml_metin(s):
    return s.replace("&", "&amp;").replace("<", "&lt;").replace(">", "&gt;")

# ---- serme ----

if kok(FIVEM) and kok(GTA):
    dosya(os.path.join(FIVEM, "FiveM.exe"), sablon("fivem/FiveM.exe"), calisir=True)
    dosya(os.path.join(APP, "CitizenFX.ini"), sablon("fivem/FiveM.app/CitizenFX.ini").replace(b"@GTA@", GTA.encode()))
    dosya(os.path.join(KENDI, "CoreRT.dll"), b"")
    dosya(yol(KENDI, "citizen/common/data/gameconfig.xml"), sablon("fivem/FiveM.app/citizen/common/data/gameconfig.xml"))
    dosya(yol(KENDI, "citizen/ui.zip"), ui_zip)
    for k in ("mods", "plugins", "citizen/platform/data"):
        os.makedirs(yol(KENDI, k), exist_ok=True)
    for k in ("data/game-storage", "data/nui-storage"):
        os.makedirs(yol(APP, k), exist_ok=True)
    dosya(os.path.join(KENDI, "content_index.xml"), icerik_dizini)
    # FiveM ilk açılışta kendi dosyalarını FiveM.app'e koyar
    subprocess.run([os.path.join(FIVEM, "FiveM.exe")])
    dosya(os.path.join(GTA, "GTA5.exe"), b"")
    for s in SESLER:
        dosya(yol(GTA, "x64/audio/sfx/" + s), ("RPF7 stand-in: GTA V x64\\audio\\sfx\\%s\n" % s).encode())
dosya(CFG, sablon("fivem/CitizenFX/fivem.cfg"))

if kok(DISCORD):
    dosya(os.path.join(DISCORD, "Update.exe"), sablon("discord/Update.exe"), calisir=True)
    dosya(os.path.join(DISCORD_APP, "Discord.exe"), lambda: open(shutil.which("sleep"), "rb").read(), calisir=True)
    dosya(yol(DISCORD_APP, "resources/app.asar"),
          lambda: asar([("index.js", sablon("discord/app/index.js")), ("package.json", sablon("discord/app/package.json"))]))

if kok(STEAM):
    agac(os.path.join(STUBS, "steam"), STEAM)
    sahne = yol(STEAM, "steamapps/workshop/content/431960/2900000001")
    video = yol(STEAM, "steamapps/common/wallpaper_engine/projects/myprojects/deniz_videosu")
    dosya(os.path.join(sahne, "preview.png"), lambda: png(160, 90, (20, 30, 60), (200, 120, 40)))
    dosya(yol(sahne, "materials/zemin.tex"), lambda: tex(png(192, 108, (12, 18, 40), (240, 150, 60)), 192, 108))
    dosya(os.path.join(video, "preview.png"), lambda: png(160, 90, (10, 60, 90), (40, 170, 200)))
    # oynamayan yer tutucu: yalnızca bir ftyp kutusu
    dosya(os.path.join(video, "video.mp4"), struct.pack(">I", 24) + b"ftypisom" + struct.pack(">I", 512) + b"isomiso2")
    dosya(yol(STEAM, "steamapps/libraryfolders.vdf"),
          ('// Stand-in: Steam\'in steamapps\\libraryfolders.vdf\'i\n"libraryfolders"\n{\n\t"0"\n\t{\n\t\t"path"\t\t"%s"\n'
           '\t\t"apps"\n\t\t{\n\t\t\t"431960"\t\t"0"\n\t\t}\n\t}\n}\n' % STEAM.replace("/", "\\\\")).encode())
    # HKCU\Software\Valve\Steam SteamPath, Mono'nun kendi yazdığı biçimde
    os.makedirs(os.path.dirname(KAYIT), exist_ok=True)
    with open(KAYIT, "w") as f:
        f.write('<values>\n<value name="SteamPath"\ntype="string">%s</value>\n</values>\n' % xml_metin(STEAM))

PY
