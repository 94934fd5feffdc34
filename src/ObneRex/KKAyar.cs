using System.Collections.Generic;

namespace ObneRex
{
    /// <summary>
    /// Ayar biçimi (Ayarlar.json ve sunucunun "ayar" mesajı):
    /// {"hediye": {"Rose": "Pit"}, "olay": {"like": "Pit"}, "guc": {"Pit": 1.5}, "sure": {"Buhar": 2}}
    /// hediye: hediye adı → aksiyon; olay: hediye dışı olay türü → aksiyon;
    /// guc / sure: aksiyon başına güç ve süre çarpanı (yoksa 1).
    /// </summary>
    public static class KKAyar
    {
        /// <summary>
        /// Varsayılanların üstüne sunucunun ayarları; iç içe nesneler anahtar anahtar birleşir.
        /// Yeni bir sözlük döner, varsayılanlar değişmez.
        /// </summary>
        public static Dictionary<string, object> Birlestir(Dictionary<string, object> varsayilan, Dictionary<string, object> sunucu)
        {
            var s = new Dictionary<string, object>();
            if (varsayilan != null)
                foreach (var p in varsayilan)
                    s[p.Key] = p.Value is Dictionary<string, object> d ? Birlestir(d, null) : p.Value;
            if (sunucu != null)
                foreach (var p in sunucu)
                    s[p.Key] = p.Value is Dictionary<string, object> d && s.TryGetValue(p.Key, out var v) && v is Dictionary<string, object> vd
                        ? Birlestir(vd, d) : p.Value;
            return s;
        }

        /// <summary>Hediye adına göre, diğer olaylarda türüne göre aksiyon; eşleşme yoksa null.</summary>
        public static string AksiyonBul(Dictionary<string, object> ayar, KKOlay o)
        {
            if (o == null) return null;
            return o.Tur == "gift"
                ? KKJson.Str(KKJson.Nesne(ayar, "hediye"), o.HediyeAd ?? "", null)
                : KKJson.Str(KKJson.Nesne(ayar, "olay"), o.Tur ?? "", null);
        }

        public static float Guc(string aksiyon) => Carpan("guc", aksiyon);
        public static float Sure(string aksiyon) => Carpan("sure", aksiyon);

        static float Carpan(string tablo, string aksiyon)
        {
            var b = KKBaglanti.Ornek;
            var ayar = b != null ? b.Ayar : null;
            return (float)KKJson.Sayi(KKJson.Nesne(ayar, tablo), aksiyon ?? "", 1);
        }
    }
}
