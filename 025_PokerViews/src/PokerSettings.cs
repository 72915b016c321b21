// Poker.Settings is imported by PokerBadgeSpawner; it declares no types of its own.
namespace Poker.Settings
{
}
