/*
 * Tests game behaviour in the test scene: starting counts and framing, popping points by mouse, by
 * keyboard and by direct Sik calls, clearing the mask, WIN and the new customer, cleaning and food
 * actions, camera plans, skin material values, the music clip and the timed measurement log. Input
 * is set through Mouse.current and Keyboard.current with Ayarla, and time is moved on with
 * SahneTesti's Sure and Bekle. OrtadakiNokta picks a visible target, Sekil reads a face blend
 * shape by expression name, and Eylem applies an action and asserts that it was accepted.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ObneRex;
using Spa;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// Oyunun işleri, yer tutucu sahnede: başlangıç, elle sıkma, WIN, eylemler, kamera, deri, ses, ölçüm.
public class OyunTestleri : SahneTesti
{
    // Kameraya dönük, ekranın ortasına en yakın canlı nokta.
    static Noktalar.Nokta OrtadakiNokta(Oyun o)
    {
        // Points with guc below 0.5 are skipped, and the rest are ordered by squared screen
        // distance to the center, which keeps the same order as the true distance. First throws if
        // no point qualifies.
        var orta = new Vector2(Screen.width / 2f, Screen.height / 2f);
        return o.Noktalar.CanliListe().Where(d => d.guc >= 0.5f)
            .OrderBy(d => ((Vector2)o.Kamera.WorldToScreenPoint(o.Noktalar.Dunya(d)) - orta).sqrMagnitude).First();
    }

    /// <summary>
    /// The blend shape index is the expression's position in Yuz.IFADE, so the array order must
    /// match the mesh.
    /// </summary>
    static float Sekil(string ifade) =>
        Object.FindFirstObjectByType<Deri>().GetComponent<SkinnedMeshRenderer>().GetBlendShapeWeight(System.Array.IndexOf(Yuz.IFADE, ifade));

    /// <summary>
    /// Defaults to one unit from sender Defne with an empty avatar.
    /// </summary>
    static void Eylem(string aksiyon, int adet = 1, string ad = "Defne") => Assert.True(HediyeEylem.Ornek.Uygula(aksiyon, adet, ad, ""));

    [Fact]
    public void BaslangicYuzuKadrajlarNoktalariSerer()
    {
        var o = Baslat();
        Assert.Equal(Oyun.NOKTA_SAYISI[1], o.Noktalar.Aktif);
        // The same 40-point margin as the menu test: the largest choice must fit.
        Assert.True(o.Noktalar.Tum.Count - 40 >= Oyun.NOKTA_SAYISI[2]);
        Assert.Equal(Oyun.MILYON, o.Sayac);
        // Yüz ortada, ekran yüksekliğinin 0.52'sinde; alın–çene çerçeveye göre ölçeklenir.
        var m = o.Kamera.WorldToScreenPoint(o.Noktalar.YuzMerkez);
        // The face center must sit within 2 px horizontally and 3 px vertically of its target.
        Assert.InRange(m.x, Screen.width * 0.5f - 2, Screen.width * 0.5f + 2);
        Assert.InRange(m.y, Screen.height * 0.52f - 3, Screen.height * 0.52f + 3);
        Assert.NotNull(o.Alet);
        Assert.NotNull(HediyeEylem.Ornek);
        Assert.NotNull(Arayuz.Ornek);
        Assert.NotNull(o.GetComponent<Olcum>());
    }

    [Fact]
    public void ElleSikmaNoktayiPatlatirSayaciDusurur()
    {
        var o = Baslat();
        string ucan = null;
        o.Ucan += (m, p, kotu) => ucan = m;
        var d = OrtadakiNokta(o);
        // With derin at 1, one squeeze pops the point; DerinNoktaBirkacSikisIster shows that depth
        // 3 needs three.
        d.derin = 1;
        Mouse.current.position.Ayarla(o.Kamera.WorldToScreenPoint(o.Noktalar.Dunya(d)));
        Mouse.current.leftButton.Ayarla(true);
        Assert.True(Bekle(() => !d.var, 120));
        Mouse.current.leftButton.Ayarla(false);
        Assert.Equal(Oyun.NOKTA_SAYISI[1] - 1, o.Noktalar.Aktif);
        Assert.True(o.Sayac < Oyun.MILYON);
        // Patlama: "pit" sesi çalar, yüz irkilir, 0.35 sn içinde "−1" uçar.
        Assert.Contains(Object.FindObjectsByType<AudioSource>(FindObjectsInactive.Exclude, FindObjectsSortMode.None),
            s => s.isPlaying && s.clip.name == "KK_pit");
        Sure(0.1f);
        Assert.True(Sekil("Catik") > 0);
        Sure(0.4f);
        Assert.Equal("−1", ucan);
    }

    [Fact]
    public void KlavyeAletiSurerBoslukSikar()
    {
        var o = Baslat();
        var d = OrtadakiNokta(o);
        d.derin = 1;
        // Fare noktanın solunda durur; D tuşu imleci sağa, noktaya taşır.
        var hedef = (Vector2)o.Kamera.WorldToScreenPoint(o.Noktalar.Dunya(d));
        // The start is 40 px left of the target, so only the D key can bring the cursor onto it.
        Mouse.current.position.Ayarla(hedef - new Vector2(40, 0));
        Oynatici.Kare();
        Keyboard.current.dKey.Ayarla(true);
        // The hold time is 40 px divided by Screen.height × 0.16, the cursor speed in px/s this
        // test assumes; at a height of 1000 that is 160 px/s, giving 0.25 s.
        Sure(40 / (Screen.height * 0.16f));
        Keyboard.current.dKey.Ayarla(false);
        // Space stays held so the squeeze keeps applying until the point pops.
        Keyboard.current.spaceKey.Ayarla(true);
        Assert.True(Bekle(() => !d.var, 120));
    }

    [Fact]
    public void DerinNoktaBirkacSikisIster()
    {
        var o = Baslat();
        var d = OrtadakiNokta(o);
        d.derin = 3;
        // The first two squeezes return false and leave the count unchanged; the third pops the
        // point.
        Assert.False(o.Noktalar.Sik(d, null, 1));
        Assert.False(o.Noktalar.Sik(d, null, 1));
        Assert.Equal(Oyun.NOKTA_SAYISI[1], o.Noktalar.Aktif);
        Assert.True(o.Noktalar.Sik(d, null, 1));
        Assert.Equal(Oyun.NOKTA_SAYISI[1] - 1, o.Noktalar.Aktif);
    }

    [Fact]
    public void PatlayanNoktaMaskedenSilinir()
    {
        var o = Baslat();
        var maske = (Texture2D)o.Deri.maske;
        // Each sum first runs a frame so that mask changes are applied, then adds up the red
        // channel.
        long Toplam() { Oynatici.Kare(); return maske.GetPixels32().Sum(p => (long)p.r); }
        long once = Toplam();
        Assert.True(once > 0);
        foreach (var d in o.Noktalar.CanliListe().Take(10)) o.Noktalar.Patlat(d, null, 1, false);
        // Popping ten points lowers the sum without clearing it.
        Assert.InRange(Toplam(), 1, once - 1);
        o.Noktalar.HepsiniSondur();
        Assert.Equal(0, Toplam());
    }

    [Fact]
    public void TamBakimWinGetirirYeniMusteriGelir()
    {
        var o = Baslat();
        string afis = null;
        // Only the banner text argument is recorded.
        o.Afis += (b, a, k) => afis = b;
        Eylem("TamBakim");
        Assert.True(Bekle(() => o.Win == 1, 900));
        Assert.Equal("WIN!", afis);
        Sure(1);
        // One second after the WIN, the smile weight is above 50.
        Assert.True(Sekil("Gulumse") > 50);
        Assert.True(Bekle(() => o.Oynaniyor, 600));
        Assert.Equal("YENİ MÜŞTERİ", afis);
        // The new customer starts again at the default count and at MILYON.
        Assert.Equal(Oyun.NOKTA_SAYISI[1], o.Noktalar.Aktif);
        Assert.Equal(Oyun.MILYON, o.Sayac);
        // The new customer gets a skin tint other than white.
        Assert.NotEqual(Color.white, o.Deri.tenCarp);
    }

    [Fact]
    public void TemizlikEylemleriEtiketleriyleNoktaToplar()
    {
        var o = Baslat();
        var adlar = new[] { "Salatalik", "Robot", "Vakum", "AltinMaske" };
        // Each action has its own sender so that each label can be found by name.
        foreach (var a in adlar) Eylem(a, 1, "Ad_" + a);
        Sure(1.5f);
        foreach (var a in adlar) Assert.NotNull(GameObject.Find("Etiket_Ad_" + a));
        Assert.NotNull(GameObject.Find("Robot_Ucan"));
        // The cucumber action makes exactly two slices.
        Assert.Equal(2, Object.FindObjectsByType<Transform>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Count(t => t.name == "Salatalik_Dilim"));
        Sure(12);
        // Vakum tek başına 150 nokta toplar; maske 120, robot 25, salatalık 12.
        Assert.True(o.Noktalar.Aktif <= Oyun.NOKTA_SAYISI[1] - 150);
        // After 12 seconds all actions must have finished.
        Assert.False(HediyeEylem.Ornek.Mesgul);
    }

    [Fact]
    public void KameraEylemPlaniniAlirSonraAnaPozaDonerBostaPlanlar()
    {
        var o = Baslat();
        var kam = o.Kamera.transform;
        Eylem("Buhar");
        Oynatici.Kare();
        Assert.True(o.PlandaMi);
        // One frame after Buhar, the camera sits exactly at the wide plan's position.
        Assert.Equal(o.GenisPlan().p, kam.position);
        // The wait limit of 6*60+5 is how long the plan may take to end.
        Assert.True(Bekle(() => !o.PlandaMi, 6 * 60 + 5));
        Oynatici.Kare();
        // After the plan the camera returns close to the main plan, within 0.03.
        Assert.True((kam.position - o.AnaPlan().p).magnitude < 0.03f);
        // Girdi yoksa 10 sn sonra 15 sn birikince boşta planı: önce yan.
        Assert.True(Bekle(() => o.PlandaMi, 30 * 60));
        Assert.Equal(o.YanPlan().p, kam.position);
    }

    [Fact]
    public void BuharVeBuzDeriyeUlasir()
    {
        var o = Baslat();
        // Reads the private field karisim by reflection, so renaming it breaks this test.
        var malz = (Material)typeof(Deri).GetField("karisim", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o.Deri);
        Eylem("Buhar");
        Eylem("BuzKalkan");
        Sure(3.2f);
        Assert.True(HediyeEylem.Ornek.BuharAktif && HediyeEylem.Ornek.KalkanAktif);
        // Both effects must reach full strength after 3.2 s.
        Assert.Equal(1f, malz.GetFloat("_Buhar"), 3);
        Assert.Equal(1f, malz.GetFloat("_Don"), 3);
        // Parlaklık pürüzün tersidir: 0.42 parlak deri 0.58 pürüz.
        Assert.Equal(0.58f, malz.GetFloat("_Puruz"), 3);
        Assert.True(GameObject.Find("Buz_Kalkani"));
        // Buhar süresince noktaları azar azar çıkarır: 50 nokta 13 sn'ye yayılır.
        Assert.InRange(o.Noktalar.Aktif, Oyun.NOKTA_SAYISI[1] - 16, Oyun.NOKTA_SAYISI[1] - 8);
        Sure(15);
        Assert.False(HediyeEylem.Ornek.BuharAktif);
        // After 15 more seconds the steam has ended and 48 to 50 points are gone.
        Assert.InRange(o.Noktalar.Aktif, Oyun.NOKTA_SAYISI[1] - 50, Oyun.NOKTA_SAYISI[1] - 48);
        Assert.Equal(0f, malz.GetFloat("_Buhar"), 3);
    }

    [Fact]
    public void YemekNoktaAcarKalkandaSeker()
    {
        var o = Baslat();
        string ucan = null;
        // Only texts flagged as bad (kotu) are recorded, which is the flag the new point text
        // carries.
        o.Ucan += (m, p, kotu) => { if (kotu) ucan = m; };
        Eylem("Pizza");
        Sure(2);
        Assert.Equal("YENİ NOKTA", ucan);
        int acik = o.Noktalar.Aktif;
        // Food opens between 1 and 50 new points.
        Assert.InRange(acik, Oyun.NOKTA_SAYISI[1] + 1, Oyun.NOKTA_SAYISI[1] + 50);
        Sure(2);
        Eylem("BuzKalkan");
        Eylem("Hamburger");
        Sure(3);
        // With the ice shield on, the hamburger opens no points.
        Assert.Equal(acik, o.Noktalar.Aktif);
    }

    [Fact]
    public void MuzikDongusuCalar()
    {
        Baslat();
        // Single requires exactly one source with the music clip.
        var kaynak = Muzik.Ornek.GetComponentsInChildren<AudioSource>().Single(s => s.clip.name == "KK_SpaMuzik");
        Assert.True(kaynak.isPlaying && kaynak.loop);
        Assert.Equal(32f, kaynak.clip.length, 3);
        // The expected volume is the product 0.35 × 0.55.
        Assert.Equal(0.35f * 0.55f, kaynak.volume, 4);
        // The buffer holds the whole clip, samples × channels floats.
        var veri = new float[kaynak.clip.samples * kaynak.clip.channels];
        kaynak.clip.GetData(veri, 0);
        // The loudest sample in the clip has an absolute value of 0.7.
        Assert.Equal(0.7f, veri.Max(System.Math.Abs), 3);
    }

    [Fact]
    public void OlcumDortSaniyedeBirSatirYazar()
    {
        Baslat();
        var satirlar = new List<string>();
        // The local handler is removed again at the end so that later tests do not collect lines.
        Application.logMessageReceived += Yaz;
        void Yaz(string m, string y, LogType t) { if (m.StartsWith("KK ölçüm")) satirlar.Add(m); }
        // 8.1 s with a line every 4 s gives exactly two lines.
        Sure(8.1f);
        Application.logMessageReceived -= Yaz;
        Assert.Equal(2, satirlar.Count);
        // 16.7 ms is 1000 / 60, which matches fps 60.0 in the same line.
        Assert.StartsWith("KK ölçüm: fps 60.0, en kötü kare 16.7 ms, cpu -1.0 ms", satirlar[1]);
        Assert.EndsWith("nokta " + Oyun.NOKTA_SAYISI[1], satirlar[1]);
    }
}
