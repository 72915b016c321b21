/*
 * Remembers the horizontal position of the games list across visits and lets callers enable or
 * disable every lobby button at once. The position lives in a static field, so it outlives this
 * component and is restored in Start.
 */
namespace Mirelix {
    using UnityEngine;
    using UnityEngine.UI;

    // Manages buttons and other interface elements
    public class LobbyController : MonoBehaviour
{
        public ScrollRect gamesScroll;
        public bool saveScrollPosition = true;

        private Button[] buttons;
        public static float scrollPosition = 0f;

        void Start()
        {
            // Buttons are cached once here, so SetControlActivity does nothing before Start has
            // run.
            buttons = GetComponentsInChildren<Button>();

            if(saveScrollPosition && gamesScroll)
            {
                gamesScroll.horizontalNormalizedPosition = scrollPosition;
                gamesScroll.onValueChanged.AddListener(GamesScroll_Handler);
            }
        }

        public void SceneLoad(int scene) => SceneLoader.Instance.LoadScene(scene);

        public void GamesScroll_Handler(Vector2 pos2)
        {
            scrollPosition = pos2.x;
        }

        public void SetControlActivity(bool activity)
        {
            if (buttons == null) return;

            foreach (var but in buttons)
            {
                if (!but) continue;
                but.interactable = activity;               
            }
        }
    }
}
