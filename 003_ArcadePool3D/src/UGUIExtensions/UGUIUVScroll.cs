/*
 * Scrolls a UI Graphic's texture by accumulating speed times frame time into a UV offset wrapped
 * to [0,1). Awake resolves the mode once: a RawImage scrolls through its uvRect, while any other
 * Graphic gets its own copy of its material and moves that copy's texture offset. Update writes
 * the offset to whichever target was resolved, and OnDestroy frees the copied material.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UGUIExtensions
{
    /// <summary>
    /// UI の Graphic (RawImage / Image 等) に載せたテクスチャを UV スクロールさせる。
    /// RawImage は uvRect、それ以外は複製したマテリアルのテクスチャオフセットを動かす。
    /// </summary>
    [AddComponentMenu("UI/Effects/UGUI UV Scroll")]
    [DisallowMultipleComponent]
    public class UGUIUVScroll : MonoBehaviour
    {
        public enum ScrollTarget
        {
            /// <summary>RawImage があれば uvRect、なければ Graphic のマテリアルオフセット。</summary>
            Auto = 0,
            RawImageUvRect = 1,
            MaterialOffset = 2,
        }

        [Tooltip("1 秒あたりにスクロールする UV 量。(1,0)=1秒で横一周。負値で逆方向。")]
        [SerializeField] private Vector2 speed = new Vector2(0.1f, 0f);

        [Tooltip("Auto: RawImage は uvRect、それ以外はマテリアルオフセットを使う。")]
        [SerializeField] private ScrollTarget target = ScrollTarget.Auto;

        [Tooltip("MaterialOffset モードで動かすシェーダのテクスチャプロパティ名 (Built-in/UI: _MainTex, URP: _BaseMap)。")]
        [SerializeField] private string textureProperty = "_MainTex";

        [Tooltip("Time.timeScale / ポーズを無視してスクロールする (UI 演出向け)。")]
        [SerializeField] private bool useUnscaledTime = false;

        [Tooltip("RawImage のテクスチャ Wrap Mode を実行時に Repeat へ強制する (そのテクスチャ実体に影響)。")]
        [SerializeField] private bool forceRepeatWrap = true;

        private RawImage _rawImage;
        private Graphic _graphic;
        private Material _instancedMaterial;
        private int _texPropId;
        private Vector2 _offset;
        private ScrollTarget _resolved;

        private void Awake()
        {
            _graphic = GetComponent<Graphic>();
            _rawImage = _graphic as RawImage;
            // The property id is cached here, so later edits to textureProperty do not take
            // effect.
            _texPropId = Shader.PropertyToID(textureProperty);

            _resolved = target;
            if (_resolved == ScrollTarget.Auto)
            {
                _resolved = _rawImage != null ? ScrollTarget.RawImageUvRect : ScrollTarget.MaterialOffset;
            }

            // An explicit RawImageUvRect on a non-RawImage falls through to the material branch,
            // as does an explicit MaterialOffset on a RawImage.
            if (_resolved == ScrollTarget.RawImageUvRect && _rawImage != null)
            {
                _offset = _rawImage.uvRect.position;
                if (forceRepeatWrap && _rawImage.texture != null)
                {
                    // This sets the wrap mode on the texture itself, so every user of that texture
                    // sees Repeat.
                    _rawImage.texture.wrapMode = TextureWrapMode.Repeat;
                }
            }
            else if (_graphic != null)
            {
                _resolved = ScrollTarget.MaterialOffset;
                // ★ 重要: マテリアルの実体を複製して割り当てる。
                // UI のデフォルトマテリアルは共有されるため、
                // 直接書き換えると同じマテリアルを使う別 UI も滑り出す。
                _instancedMaterial = new Material(_graphic.material);
                _graphic.material = _instancedMaterial;
                // If the shader lacks the property, the offset starts at zero and Update never
                // writes it.
                if (_instancedMaterial.HasProperty(_texPropId))
                {
                    _offset = _instancedMaterial.GetTextureOffset(_texPropId);
                }
            }
        }

        private void Update()
        {
            float dt = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            _offset += speed * dt;
            // UV オフセットは [0,1) に折り返しておく。
            _offset.x = Mathf.Repeat(_offset.x, 1f);
            _offset.y = Mathf.Repeat(_offset.y, 1f);

            // With neither a RawImage target nor a copied material, the offset still advances but
            // is written nowhere.
            if (_resolved == ScrollTarget.RawImageUvRect && _rawImage != null)
            {
                Rect uv = _rawImage.uvRect;
                uv.position = _offset;
                _rawImage.uvRect = uv;
            }
            else if (_instancedMaterial != null && _instancedMaterial.HasProperty(_texPropId))
            {
                _instancedMaterial.SetTextureOffset(_texPropId, _offset);
            }
        }

        private void OnDestroy()
        {
            if (_instancedMaterial != null)
            {
                // DestroyImmediate covers teardown outside play mode, where Destroy is not
                // allowed.
                if (Application.isPlaying) Destroy(_instancedMaterial);
                else DestroyImmediate(_instancedMaterial);
            }
        }

        /// <summary>実行時にパララックス等で速度を変えるための明示API。</summary>
        public void SetSpeed(Vector2 uvPerSecond)
        {
            speed = uvPerSecond;
        }
    }
}
