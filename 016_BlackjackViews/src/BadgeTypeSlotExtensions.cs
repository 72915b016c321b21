/*
 * Maps each badge type to the slot it is shown in: outcomes go to Result, bust and the 21 variants
 * to Role, and turn states to State.
 */
using Blackjack.Logic;

namespace Blackjack.Views
{
    public static class BadgeTypeSlotExtensions
    {
        /// <summary>
        /// Any value not listed falls back to Result, so an unmapped type still gets a slot.
        /// </summary>
        public static BadgeSlot Classify(this BadgeType type) => type switch
        {
            BadgeType.Win => BadgeSlot.Result,
            BadgeType.Lose => BadgeSlot.Result,
            BadgeType.Push => BadgeSlot.Result,
            BadgeType.Bust => BadgeSlot.Role,
            BadgeType.Blackjack => BadgeSlot.Role,
            BadgeType.Nice21 => BadgeSlot.Role,
            BadgeType.TurnEnd => BadgeSlot.State,
            BadgeType.Thinking => BadgeSlot.State,
            _ => BadgeSlot.Result,
        };
    }
}
