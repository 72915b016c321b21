using UnityEngine;
using TMPro;

/// <summary>
/// TMP_Text に「元の preset Material とその suffix」を記憶させるコンポーネント。
///
/// フォント切替時に解読できた preset 情報を保存し、以降の呼び出しでは保存済みの値を使う。
/// GetPresetSuffix で解読できない material に差し替え済みの
/// 呼び出しが来ても、原 preset の情報は保持される。
///
/// 登録先: 各 TMP_Text の GameObject に 1 個。
/// </summary>
[AddComponentMenu("")]
[DisallowMultipleComponent]
public class TMPPresetMemory : MonoBehaviour
{
    [HideInInspector] public string   Suffix;
    [HideInInspector] public Material OriginalMaterial;

    /// <summary>対象 TMP_Text の GameObject にある本コンポーネントを返す。無ければ追加する。</summary>
    public static TMPPresetMemory GetOrCreate(TMP_Text tmp)
    {
        // Callers receive null here, and SwapFontPreservingPreset has already returned on a null
        // text.
        if (tmp == null) return null;
        var mem = tmp.GetComponent<TMPPresetMemory>();
        if (mem != null) return mem;
        mem = tmp.gameObject.AddComponent<TMPPresetMemory>();
        // 初回作成時に現在の material から解読した値で初期化
        mem.Suffix            = TMPFontSwapHelper.GetPresetSuffix(tmp.fontSharedMaterial, tmp.font);
        // The material is stored even when the suffix is empty, but it is only used once a suffix
        // is set.
        mem.OriginalMaterial  = tmp.fontSharedMaterial;
        return mem;
    }
}
