/*
 * Lists three player badge kinds: bust, exact 21, natural blackjack.
 */
namespace Blackjack.Views.StateComponents
{
    public enum PlayerBadgeKind
    {
        Bust,       // 21超過
        Nice21,     // 21ぴったり
        NaturalBJ,  // ナチュラルBJ
    }
}
