/*
 * Plays an entrance for a list of result elements. On Start every listed group turns transparent
 * and every scale target shrinks, then one DOTween sequence fades and scales each back in from its
 * own delay. The sequence ignores timeScale, is linked to this object and is killed on destroy.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace FenmeLia.Shared.Views
{
    public sealed class SharedResultEntrance : MonoBehaviour
    {
        [SerializeField]
        private Item[] items = Array.Empty<Item>();

        private Sequence seq;

        private void Start()
        {
            // All start states are set before any tween is built, so no element shows at full
            // opacity or size before its delay.
            foreach (var item in items)
            {
                if (item == null)
                {
                    continue;
                }

                if (item.group != null)
                {
                    item.group.alpha = 0f;
                }

                if (item.scaleTarget != null)
                {
                    item.scaleTarget.localScale = Vector3.one * item.fromScale;
                }
            }

            seq = DOTween.Sequence()
                .SetUpdate(true)
                .SetLink(gameObject);

            foreach (var item in items)
            {
                if (item == null)
                {
                    continue;
                }

                if (item.group != null)
                {
                    var cg = item.group;
                    // Insert places each tween at an absolute time, so items overlap freely; e.g.
                    // delay 0.1 with the default 0.35 duration runs from 0.1 s to 0.45 s.
                    seq.Insert(
                        item.delay,
                        DOTween.To(
                                () => cg.alpha,
                                a => cg.alpha = a,
                                1f,
                                item.duration)
                            .SetEase(Ease.OutQuad));
                }

                if (item.scaleTarget != null)
                {
                    // Scales from fromScale (default 0.94) up to 1; 2.2 is the overshoot that
                    // OutBack uses.
                    seq.Insert(
                        item.delay,
                        item.scaleTarget.DOScale(Vector3.one, item.duration)
                            .SetEase(item.backEase ? Ease.OutBack : Ease.OutCubic, 2.2f));
                }
            }
        }

        private void OnDestroy()
        {
            seq?.Kill(false);
        }

        [Serializable]
        public sealed class Item
        {
            public CanvasGroup group;
            public Transform scaleTarget;

            public float delay;

            public bool backEase;

            public float duration = 0.35f;

            public float fromScale = 0.94f;
        }
    }
}
