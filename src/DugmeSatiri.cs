using System;
using System.Drawing;

// Yan yana düğmeler; sığmayan alt satıra geçer. Tik, basılan düğmenin sırasını verir.
class DugmeSatiri : Blok
{
    public Action<int> Tik;
    readonly Dugme[] dugmeler;

    public DugmeSatiri(params Dugme[] d)
    {
        dugmeler = d;
        for (int i = 0; i < d.Length; i++)
        {
            int sira = i;
            // Tik may rebuild the page and dispose this row, so nothing runs after it.
            d[i].Click += (s, e) => { if (Tik != null) Tik(sira); };
        }
        Controls.AddRange(d);
    }

    public override int Yerlestir(int g)
    {
        if (dugmeler.Length == 0) return 0;
        int x = 0, y = 0;
        foreach (Dugme d in dugmeler)
        {
            int w = d.TercihGenislik();
            // A button that doesn't fit starts a new row, unless it is already first in its row.
            if (x > 0 && x + w > g) { x = 0; y += 50; }
            d.Bounds = new Rectangle(x, y, w, 40);
            x += w + 10;
        }
        return y + 40;
    }
}
