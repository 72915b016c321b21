/*
 * Sealed concrete form of ButtonScaleOnClickBase, adding no members.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace FenmeLia.Shared.Views
{
    public sealed class SharedButtonScaleOnClick : ButtonScaleOnClickBase
    {
    }
}
