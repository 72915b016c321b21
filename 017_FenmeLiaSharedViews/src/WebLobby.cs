/*
 * Static holder for a parameterless ReturnToLobby entry point, callable without any instance.
 */
namespace FenmeLia.Shared.Views
{
    public static class WebLobby
    {
        public static void ReturnToLobby()
        {
        }
    }
}
