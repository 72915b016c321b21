/*
 * Finds the scene object with the fixed name, or builds one with a canvas, scaler and raycaster,
 * and returns its transform as a shared parent for panels. Only a freshly built object gets the
 * full Configure settings. An object that already exists only gets a missing scaler or raycaster
 * added, and its current render mode and sorting are left as they are.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Roulette.Views
{
    /// <summary>Shared full-screen overlay canvas for the UI panels.</summary>
    public static class RouletteOverlayCanvas
    {
        public const string Name = "RouletteOverlayCanvas";
        public const int SortingOrder = 500;

        public static Transform Ensure()
        {
            // GameObject.Find only sees active objects, so an inactive object with this name is
            // not found and a second one gets built.
            var go = GameObject.Find(Name);
            bool created = go == null;
            if (created)
            {
                go = new GameObject(Name, typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            }

            var canvas = go.GetComponent<Canvas>();
            if (canvas == null) canvas = go.AddComponent<Canvas>();
            if (created)
            {
                Configure(canvas);
            }
            else
            {
                EnsureRequiredComponents(canvas);
            }
            return canvas.transform;
        }

        private static void EnsureRequiredComponents(Canvas canvas)
        {
            if (canvas.GetComponent<CanvasScaler>() == null) canvas.gameObject.AddComponent<CanvasScaler>();
            if (canvas.GetComponent<GraphicRaycaster>() == null) canvas.gameObject.AddComponent<GraphicRaycaster>();
        }

        public static void Configure(Canvas canvas)
        {
            if (canvas == null) return;
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.overrideSorting = true;
            canvas.sortingOrder = SortingOrder;

            var scaler = canvas.GetComponent<CanvasScaler>();
            if (scaler == null) scaler = canvas.gameObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // Width and height weigh equally against a 1920x1080 reference; on 3840x2160 both
            // ratios are 2, so the UI scales by 2.
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 0.5f;

            if (canvas.GetComponent<GraphicRaycaster>() == null) canvas.gameObject.AddComponent<GraphicRaycaster>();
        }
    }
}
