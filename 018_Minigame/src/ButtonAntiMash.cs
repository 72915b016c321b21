/*
 * Blocks repeated clicks on the Button on this GameObject. A click listener records a cooldown
 * deadline in unscaled time. LateUpdate turns interactable off until that deadline passes, then
 * turns it back on only if this component was the one that turned it off.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shell 共通ボタン連打防止。Button のクリック直後に interactable を一時無効化することで、
/// シーン遷移や同一ハンドラの多重処理を安定して防ぐ（コード側ハンドラ以外の付け忘れ対策にもなる）。
/// </summary>
[RequireComponent(typeof(Button))]
[DefaultExecutionOrder(10000)]
[DisallowMultipleComponent]
public sealed class ButtonAntiMash : MonoBehaviour
{
    [SerializeField, Tooltip("クリック後にボタンが非インタラクティブに固定される秒数。")]
    private float cooldownSeconds = 0.5f;

    private Button btn;
    private float availableAt;
    private bool weDisabledIt;

    private void Awake()
    {
        btn = GetComponent<Button>();
        btn.onClick.AddListener(OnClickInternal);
    }

    private void OnClickInternal()
    {
        // Unscaled time keeps the cooldown running while Time.timeScale is 0. With 0.5 s, a click
        // at 3.0 s locks the button until 3.5 s.
        availableAt = Time.unscaledTime + cooldownSeconds;
    }

    private void LateUpdate()
    {
        if (btn == null)
        {
            return;
        }

        if (Time.unscaledTime < availableAt)
        {
            if (btn.interactable)
            {
                btn.interactable = false;
                // The flag keeps the later restore from re-enabling a button that other code had
                // disabled.
                weDisabledIt = true;
            }
        }
        else if (weDisabledIt)
        {
            btn.interactable = true;
            weDisabledIt = false;
        }
    }
}
