/*
 * Passes a click on this object to whoever set OnClicked, along with the world point that the
 * click's raycast hit.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Roulette.Views
{
    /// <summary>下注熱區:點擊時觸發,回報自身與命中點的世界座標給上層。</summary>
    public sealed class RouletteBetSpot : MonoBehaviour, IPointerClickHandler
    {
        public int BetTypeCode;
        public int Target;
        public Action<RouletteBetSpot, Vector3?> OnClicked;

        public void OnPointerClick(PointerEventData eventData)
        {
            Vector3? world = null;
            // The hit point is sent only when the raycast found an object; otherwise listeners get
            // null, not a zero vector.
            if (eventData != null && eventData.pointerCurrentRaycast.gameObject != null)
                world = eventData.pointerCurrentRaycast.worldPosition;
            OnClicked?.Invoke(this, world);
        }
    }
}
