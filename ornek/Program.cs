using UnityEngine;

namespace Ornek
{
    /// <summary>
    /// Başlatıcı: Unity oynatıcısının payı. Yer tutucu sahneyi kurar, sahne yüklendi
    /// yöntemlerini (Oyun.Baslat) çağırır ve oyun döngüsünü komut satırıyla çalıştırır.
    /// Çıkış kodu Application.Quit'inkidir.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            Sahne.Kur();
            Oynatici.SahneYuklendi();
            return Oynatici.Calistir();
        }
    }
}
