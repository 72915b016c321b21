using System;
using UnityEngine;
using UnityEngine.UI;

namespace Mirelix
{
    /// <summary>
    /// A button of the slot scene. ClickEvent fires on each click of the UI Button on the same object.
    /// </summary>
    public class SceneButton : MonoBehaviour
    {
        public event Action ClickEvent;

        private void Awake()
        {
            Button button = GetComponent<Button>();
            if (button) button.onClick.AddListener(Click);
        }

        private void Click()
        {
            ClickEvent?.Invoke();
        }
    }
}
