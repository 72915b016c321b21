using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// TMP_Text のフォントを「プリセット保持つきで」差し替える共有ヘルパー。
///
/// TMP_Text.font を差し替えると、元フォントの preset material（Outline 付き等）の
/// 見た目が失われる。本ヘルパーは preset 名 "{FontName} {Preset}" から suffix を解読し、
/// 新フォント側の同名 preset material を探すか、元 preset を複製して新フォントの
/// テクスチャ / metrics 系 property だけ差し替えた material を生成して適用する。
/// </summary>
public static class TMPFontSwapHelper
{
    private static readonly string[] FontSpecificTextureProps =
    {
        "_MainTex", // glyph atlas
    };

    private static readonly string[] FontSpecificFloatProps =
    {
        "_TextureWidth",
        "_TextureHeight",
        "_GradientScale",
        "_WeightNormal",
        "_WeightBold",
        "_ScaleRatio_A",
        "_ScaleRatio_B",
        "_ScaleRatio_C",
    };

    /// <summary>
    /// Keyed by font instance ID and preset suffix, so every text sharing a font and preset gets
    /// one material instance.
    /// </summary>
    private static readonly Dictionary<string, Material> _materialCache = new Dictionary<string, Material>();

    /// <summary>
    /// For example, instance ID 1234 with suffix "Outline" gives the key "1234|Outline"; a null
    /// suffix gives "1234|".
    /// </summary>
    private static string CacheKey(int fontID, string suffix) => fontID + "|" + (suffix ?? string.Empty);

    /// <summary>
    /// TMP_Text のフォントを新フォントへ差し替える。現在の material 名から preset の suffix を
    /// 解読できた時は、新フォントでもその preset に相当する material を適用する。
    ///
    /// 重要: 解読した suffix と元 material は TMPPresetMemory に保存する。
    /// これにより 2 回目以降の切替で、現在の material から suffix を解読できない場合でも
    /// 保存済みの preset 情報を使え、プリセットが失われない。
    /// </summary>
    public static void SwapFontPreservingPreset(TMP_Text tmp, TMP_FontAsset newFont)
    {
        if (tmp == null || newFont == null) return;

        // The memory is fetched before detection, so the component's first-time initialisation
        // sees the material as it is before this swap.
        var mem = TMPPresetMemory.GetOrCreate(tmp);

        // Runtime Clone が適用済みの場合の誤判定を防ぐため、
        // Clone 名の material はスキップする。
        if (!IsRuntimeClone(tmp.fontSharedMaterial))
        {
            // Only a non-empty suffix overwrites the stored one, so a default material after an
            // earlier swap never erases a remembered preset.
            string detected = GetPresetSuffix(tmp.fontSharedMaterial, tmp.font);
            if (!string.IsNullOrEmpty(detected))
            {
                mem.Suffix = detected;
                mem.OriginalMaterial = tmp.fontSharedMaterial;
            }
        }

        // Returns before the font is assigned, so a call with the current font only refreshes the
        // remembered preset.
        if (tmp.font == newFont) return; // フォントが変わらなければ material は触らない
        tmp.font = newFont;

        // Without a remembered preset, whatever material the font assignment left in place stays.
        if (string.IsNullOrEmpty(mem.Suffix)) return;
        var mat = GetOrCreateMaterial(newFont, mem.Suffix, mem.OriginalMaterial);
        if (mat != null) tmp.fontSharedMaterial = mat;
    }

    /// <summary>TMP preset 名の解読（suffix を返す。不明なら空）。</summary>
    public static string GetPresetSuffix(Material mat, TMP_FontAsset font)
    {
        if (mat == null || font == null) return "";
        string matName  = mat.name;
        string fontName = font.name;
        if (string.IsNullOrEmpty(matName) || string.IsNullOrEmpty(fontName)) return "";
        // A material named exactly like its font is the font's own default material, which is not
        // a preset.
        if (matName == fontName) return ""; // asset.material（default インスタンス相当）
        string prefix = fontName + " ";
        // For example, font "Noto" with material "Noto Outline" gives "Outline"; "Other Outline"
        // gives "".
        return matName.StartsWith(prefix) ? matName.Substring(prefix.Length) : "";
    }

    /// <summary>preset material キャッシュをクリアする。</summary>
    public static void ClearCache() => _materialCache.Clear();

    /// <summary>
    /// 新フォント用の preset material を取得または生成する。
    /// 優先順: キャッシュ → ロード済みの同名 preset material → Runtime Clone
    /// </summary>
    private static Material GetOrCreateMaterial(TMP_FontAsset font, string suffix, Material template)
    {
        if (font == null || string.IsNullOrEmpty(suffix)) return null;
        string key = CacheKey(font.GetInstanceID(), suffix);
        // The null check also rejects cached materials that Unity has destroyed, letting them be
        // rebuilt below.
        if (_materialCache.TryGetValue(key, out var cached) && cached != null) return cached;

        // ロード済み material を HideFlags 問わず検索
        var existing = FindPresetOnFont(font, suffix);
        if (existing != null) { _materialCache[key] = existing; return existing; }

        // template（原 preset）の Shader を継承し、新 font の texture / metrics 関連
        // property だけ差し替えた material を生成キャッシュする。
        if (template != null)
        {
            var cloned = CreateRuntimeClone(template, font, suffix);
            if (cloned != null) { _materialCache[key] = cloned; return cloned; }
        }

        // Reached when no preset exists for the new font and no template was remembered; the
        // caller then keeps the font's default material.
        return null;
    }

    /// <summary>
    /// ロード済みの全 Material から、指定フォントに対する指定 preset の Material を探す。
    /// HideFlags の付いた Material も対象にする。
    /// フォントの標準テクスチャが取得できる場合は、それを参照している Material だけを返す。
    /// </summary>
    public static Material FindPresetOnFont(TMP_FontAsset font, string suffix)
    {
        if (font == null || string.IsNullOrEmpty(suffix)) return null;
        string materialName = font.name + " " + suffix; // TMP preset 命名規約: "{FontName} {Preset}"
        Texture defaultTex = font.material != null ? font.material.mainTexture : null;

        // FindObjectsOfTypeAll also returns hidden and asset-only materials, which a scene-only
        // search would miss.
        var all = Resources.FindObjectsOfTypeAll<Material>();
        foreach (var m in all)
        {
            if (m == null || m.name != materialName) continue;
            // font の標準テクスチャを参照している material のみ採用
            if (defaultTex == null || m.mainTexture == defaultTex)
                return m;
        }
        return null;
    }

    /// <summary>
    /// template（原 preset）の Shader と property を引き継ぎ、新 font の texture / metrics 系 property のみ
    /// font.material 側の値で上書きした Runtime Clone を生成する。
    /// 色・Outline・Underlay などその他の property は template と同じに保つ。
    /// </summary>
    private static Material CreateRuntimeClone(Material template, TMP_FontAsset targetFont, string suffix)
    {
        if (template == null || targetFont == null || targetFont.material == null) return null;
        if (template.shader == null) return null;

        // The "(Runtime Clone)" suffix is what IsRuntimeClone looks for, so the swap never reads a
        // clone's name as a preset.
        var clone = new Material(template.shader)
        {
            name = targetFont.name + " " + suffix + " (Runtime Clone)",
            hideFlags = HideFlags.DontUnloadUnusedAsset,
        };
        // 元の preset と同一でなければならない property（色・Padding・render state）
        clone.CopyPropertiesFromMaterial(template);
        // その後、新フォント固有の値で上書き（テクスチャ参照と metrics 系）
        var targetMat = targetFont.material;
        // Atlas and metrics are copied after CopyPropertiesFromMaterial; reversing the order would
        // put the template font's atlas back.
        foreach (var propName in FontSpecificTextureProps)
        {
            if (targetMat.HasProperty(propName))
                clone.SetTexture(propName, targetMat.GetTexture(propName));
        }
        foreach (var propName in FontSpecificFloatProps)
        {
            if (targetMat.HasProperty(propName))
                clone.SetFloat(propName, targetMat.GetFloat(propName));
        }
        Debug.Log($"[TMPFontSwapHelper] Runtime-cloned preset: {clone.name}");
        return clone;
    }

    /// <summary>名前が "(Runtime Clone)" で終わる material かどうかを判定する。</summary>
    private static bool IsRuntimeClone(Material mat)
    {
        return mat != null && !string.IsNullOrEmpty(mat.name) && mat.name.EndsWith("(Runtime Clone)");
    }
}
