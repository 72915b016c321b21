namespace Billiards.Adapters
{
    /// <summary>
    /// Outer-state identifiers of the core flow.
    /// Ordinals must stay aligned with the flow's phase declaration order.
    /// </summary>
    public enum BilliardPhase
    {
        /// <summary>
        /// Explicit values pin the ordinals; reordering or inserting members shifts the phase
        /// mapping.
        /// </summary>
        Matchmaking = 0,
        TurnStart   = 1,
        Hitting     = 2,
        InMotion    = 3,
        Resolving   = 4,
        /// <summary>
        /// Also used for the remote opponent's turn in PvP via OpponentTurnOuter.
        /// </summary>
        AITurn      = 5,
        Resetting   = 6,
        Win         = 7,
        Lose        = 8,
        Pause       = 9,
    }

    /// <summary>
    /// Catalogued presentation events emitted by phase states. Adapters subscribe
    /// per-key to drive SE / VFX / UI without coupling to internal state implementation.
    /// </summary>
    public enum BilliardsEventKey
    {
        /// <summary>
        /// Explicit values keep keys stable for subscribers that store or compare the numbers.
        /// </summary>
        ShotTaken       = 0,
        BreakShot       = 1,
        BallPocketed    = 2,
        BlackBallPocketed = 3,
        CueScratch      = 4,
        Foul            = 5,
        ColorAssigned   = 6,
        TurnChanged     = 7,
        PotContinue     = 8,
        GameWon         = 9,
        GameLost        = 10,
        BallsSettled    = 11,
        FirstImpact     = 12,
        /// <summary>
        /// Append new keys with higher values rather than renumbering existing ones.
        /// </summary>
        CuePlaced       = 13,
    }
}
