using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Spa;
using UnityEngine;
using Xunit;

// Motor durumu süreç boyunca tektir: sahne kuran testler sırayla koşar.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Yer tutucu sahneyi (ornek/Sahne.cs) kurup oyunu kare kare süren testlerin ortak yanı.</summary>
public abstract class SahneTesti : IDisposable
{
    protected SahneTesti()
    {
        // Her test boş PlayerPrefs ile (kayıtlı kod yok) başlar.
        Environment.SetEnvironmentVariable("SPA_VERI", Path.Combine(Path.GetTempPath(), "spa_test_" + Guid.NewGuid().ToString("N")));
        Oynatici.Sifirla();
    }
    public void Dispose() => Oynatici.Sifirla();

    protected static Oyun Baslat(string sunucu = null)
    {
        Ornek.Sahne.Kur(sunucu ?? "http://127.0.0.1:" + BosKapi());
        Oynatici.SahneYuklendi();
        Oynatici.Kare();
        return Oyun.Ornek;
    }

    // Ağ yanıtları döngüye gerçek zamanda gelir: her karede biraz beklenir.
    protected static bool Bekle(Func<bool> kosul, int kare)
    {
        for (int i = 0; i < kare && !kosul(); i++) { Oynatici.Kare(); Thread.Sleep(1); }
        return kosul();
    }

    protected static void Sure(float saniye) { for (int i = 0; i < saniye * 60; i++) Oynatici.Kare(); }

    internal static int BosKapi()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int p = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return p;
    }
}
