/*
 * Plain data holders passed between the connection layer and the game: a person, a live event with
 * its looked-up action and raw payload, a status line, and the result of a code check.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObneRex
{
    public class KKKisi
    {
        public string Id;
        public string Ad;
        public string Avatar;
    }

    public class KKOlay
    {
        public string Tur;       // chat, gift, member
        public KKKisi Kisi;
        public string Metin;
        public int Adet;
        public string HediyeAd;
        public long HediyeId;
        public int Jeton;
        public string HediyeResim;
        /// <summary>
        /// Filled in by KKBaglanti from the settings before the event reaches listeners.
        /// </summary>
        public string Aksiyon;
        public Dictionary<string, object> Ham;
    }

    public class KKDurum
    {
        public string Metin;
        public bool Ok;
        public string Durum;
    }

    public class KKKodSonucu
    {
        public bool Gecerli;
        public bool Demo;
        public bool Tum;
        public bool Ag;   // ağ hatası: bekleyip yeniden denenir
        public string Neden;
        public Dictionary<string, object> Ham;
    }
}
