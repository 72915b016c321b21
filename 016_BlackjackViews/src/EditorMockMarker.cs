/*
 * Empty component used only as a tag, at most one per GameObject.
 */
using UnityEngine;

namespace Blackjack.Views
{
    [DisallowMultipleComponent]
    public sealed class EditorMockMarker : MonoBehaviour
    {
    }
}
