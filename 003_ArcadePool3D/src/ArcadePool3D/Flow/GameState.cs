namespace ArcadePool3D.Flow { public enum GameStateId { Matchmaking, TurnStart, Hitting, InMotion, Resolving, AITurn, Resetting, Win, Lose, Pause } }
