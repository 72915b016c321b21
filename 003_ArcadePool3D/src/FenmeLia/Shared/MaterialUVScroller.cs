/*
 * Scrolls a texture on a Renderer's material by adding speed times frame time to a stored UV
 * offset each frame and writing it back. Awake picks the Renderer, takes either the shared
 * material or a per-renderer copy, resolves the texture property with a fallback to known names,
 * and seeds the offset from the material. If any of those steps fails, the component disables
 * itself and Update does nothing. SetSpeed can change the rate at any time.
 */
using UnityEngine;

namespace FenmeLia.Shared
{
    /// <summary>
    /// マテリアルのテクスチャをUVスクロールさせる(Rendererを持つ対象に付与)。
    /// 左帯・背景などを継続的に動かす演出に使う。
    ///
    /// セットアップ:
    ///   付与先にRendererが必要（Rendererが無ければ自身を無効化する）。
    /// </summary>
    [AddComponentMenu("FenmeLia/Material UV Scroller")]
    [DisallowMultipleComponent]
    public class MaterialUVScroller : MonoBehaviour
    {
        /// <summary>
        /// These names are tried in this order, and only when the configured property name is empty
        /// or missing on the material.
        /// </summary>
        static readonly string[] FallbackNames = { "_BaseMap", "_MainTex" };

        [Header("対象")]
        [Tooltip("未指定なら同じGameObjectのRendererを使用")]
        [SerializeField] Renderer _renderer;
        [Tooltip("スクロールさせるテクスチャプロパティ名 (URP:_BaseMap / Built-in:_MainTex)")]
        [SerializeField] string _propertyName = "_BaseMap";

        [Header("速度 (UV/秒)")]
        [SerializeField] Vector2 _speed = new Vector2(0.1f, 0f);

        [Header("オプション")]
        [Tooltip("共有マテリアルを直接動かす(複数オブジェクトで同期/Drawコール節約)。OFFならインスタンス複製")]
        [SerializeField] bool _useSharedMaterial;
        [Tooltip("Time.timeScaleの影響を受けない(ポーズ中も動く)")]
        [SerializeField] bool _unscaledTime;

        Material _material;
        int _propertyId;
        Vector2 _offset;

        /// <summary>速度をランタイムから変更する用(パララックス等)。</summary>
        public void SetSpeed(Vector2 speed) => _speed = speed;

        void Awake()
        {
            if (_renderer == null)
                _renderer = GetComponent<Renderer>();
            if (_renderer == null)
            {
                enabled = false;
                return;
            }
            // With the shared material, every object using that material scrolls together;
            // otherwise Unity's material accessor gives this renderer its own copy, so other
            // objects are unaffected.
            _material = _useSharedMaterial ? _renderer.sharedMaterial : _renderer.material;
            if (_material == null || !ResolveProperty())
            {
                _material = null;
                enabled = false;
                return;
            }
            // Starting from the material's current offset keeps any authored offset instead of
            // jumping to zero.
            _offset = _material.GetTextureOffset(_propertyId);
        }

        /// <summary>
        /// 指定プロパティを解決する。指定名が無ければURP/Built-in既知名で
        /// フォールバック検索する。
        /// </summary>
        bool ResolveProperty()
        {
            if (!string.IsNullOrEmpty(_propertyName) && _material.HasProperty(_propertyName))
            {
                _propertyId = Shader.PropertyToID(_propertyName);
                return true;
            }
            foreach (string candidate in FallbackNames)
            {
                if (_material.HasProperty(candidate))
                {
                    // Overwrites the serialized name with the fallback that was actually found.
                    _propertyName = candidate;
                    _propertyId = Shader.PropertyToID(candidate);
                    return true;
                }
            }
            return false;
        }

        void Update()
        {
            if (_material == null)
                return;
            float dt = _unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            _offset += _speed * dt;
            // 1周ごとに折り返し（Repeatラップで見た目は連続）
            _offset.x %= 1f;
            _offset.y %= 1f;
            _material.SetTextureOffset(_propertyId, _offset);
        }
    }
}
