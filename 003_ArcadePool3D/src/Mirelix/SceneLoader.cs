using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirelix
{
    /// <summary>
    /// Loads scenes by build index for the lobby and menus.
    /// </summary>
    public class SceneLoader : MonoBehaviour
    {
        public static SceneLoader Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        public void LoadScene(int scene)
        {
            SceneManager.LoadScene(scene);
        }
    }
}
