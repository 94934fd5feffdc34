/*
 * Blends the source texture through a shader into a mip-mapped sRGB render texture, then assigns
 * that result as _BaseMap on each listed renderer. Kur creates the material and render texture,
 * then draws. Kirlet marks the state dirty, and LateUpdate redraws it later, with a throttle in
 * play mode. OnDisable frees both GPU objects so that OnEnable rebuilds them.
 */
using UnityEngine;

namespace Spa
{
    [ExecuteAlways]
    public class Deri : MonoBehaviour
    {
        public Texture2D ten;
        public Renderer[] hedef;
        public Shader karisimShader;
        public Texture maske;

        public Vector4 bolge = new Vector4(0, 0, 1, 1);
        public Color tenCarp = Color.white;
        public Color cekirdek = new Color(0.03f, 0.021f, 0.016f, 1f);
        public float buhar;
        public float don;
        public float parlak = 0.42f;

        RenderTexture taban;
        Material karisim;
        MaterialPropertyBlock mpb;
        bool kirli = true;
        float sonCizim = -1;

        void OnEnable() { Kur(); }

        void OnDisable()
        {
            if (taban) { taban.Release(); DestroyImmediate(taban); }
            if (karisim) DestroyImmediate(karisim);
        }

        public void Kur()
        {
            // Without a source texture or target list nothing is created, so Yenile returns early
            // until Kur succeeds.
            if (!ten || hedef == null) return;
            if (!karisimShader) karisimShader = Shader.Find("Hidden/DRAVOLIN/DeriKarisim");
            if (!karisimShader) { Debug.LogError("DRAVOLIN: Hidden/DRAVOLIN/DeriKarisim yok"); return; }
            if (!karisim) karisim = new Material(karisimShader) { hideFlags = HideFlags.HideAndDontSave };
            if (!taban)
            {
                // Sized to the source texture, and mips are built by hand after each blit because
                // autoGenerateMips is off.
                taban = new RenderTexture(ten.width, ten.height, 0,
                    RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB)
                { useMipMap = true, autoGenerateMips = false, anisoLevel = 4, hideFlags = HideFlags.HideAndDontSave, name = "Deri_Taban" };
                taban.Create();
            }
            Yenile();
        }

        /// <summary>Değişiklik var — sonraki uygun karede yeniden çiz.</summary>
        public void Kirlet() { kirli = true; }

        // Oyunda en fazla 0.04 sn'de bir yeniden çiz.
        void LateUpdate()
        {
            if (!kirli) return;
            // In play mode a redraw waits until more than 0.04 s of unscaled time has passed: a
            // draw at 1.00 s allows the next one only after 1.04 s. In edit mode there is no wait.
            if (Application.isPlaying && Time.unscaledTime - sonCizim <= 0.04f) return;
            Yenile();
        }

        public void Yenile()
        {
            if (!karisim || !taban) return;
            kirli = false;
            sonCizim = Time.unscaledTime;
            karisim.SetTexture("_Maske", maske ? maske : Texture2D.blackTexture);
            karisim.SetVector("_Bolge", bolge);
            karisim.SetVector("_TenCarp", new Vector4(tenCarp.r, tenCarp.g, tenCarp.b, 1));
            karisim.SetVector("_Cekirdek", new Vector4(cekirdek.r, cekirdek.g, cekirdek.b, 1));
            karisim.SetFloat("_Buhar", buhar);
            karisim.SetFloat("_Don", don);
            // The shader takes roughness, so a glossiness of 0.42 is sent as 0.58.
            karisim.SetFloat("_Puruz", 1f - parlak);
            Graphics.Blit(ten, taban, karisim);
            taban.GenerateMips();
            if (mpb == null) mpb = new MaterialPropertyBlock();
            foreach (var r in hedef)
            {
                if (!r) continue;
                // The renderer's existing block is read first, so other per-renderer overrides
                // survive and only _BaseMap changes.
                r.GetPropertyBlock(mpb);
                mpb.SetTexture("_BaseMap", taban);
                r.SetPropertyBlock(mpb);
            }
        }
    }
}
