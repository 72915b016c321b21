/*
 * Declares enums only, with no behavior: one internal rotation direction in TalnoTec, and in
 * Mirelix the option sets for layout position, scaling anchor, jackpot increments, random source,
 * dialog answers, win animation, lamp flashing, easing curves, win-line flashing, display and
 * multiline modes, sound versus music, and slot audio cues.
 */
using UnityEngine;

namespace TalnoTec
{
	internal enum RotDir { Counter, ClockWise};
}

namespace Mirelix
{
	public enum Position
	{
		LeftMiddleOut = 0, RightMiddleOut, MiddleBottomOut, MiddleTopOut, LeftMiddleIn, RightMiddleIn, MiddleBottomIn, MiddleTopIn, CustomPosition, AsIs, Center
	};
	public enum ScaleType
	{
		CenterXY = 0, CenterX, CenterY, Top, Bottom, Left, Right
	}
	public enum JackPotIncType
	{
		Const, Percent
	}
	public enum RNGType 
	{
		Unity, MersenneTwister
	}
	public enum MessageAnswer 
	{
		None = 0, Yes, Cancel, No
	}
	public enum WinAnimType
	{
		AlphaFade = 0, Move, Scale
	}	 
	public enum LampsFlash
	{
		Random, All, Sequence, NoneEnabled, NoneDisabled 
	}
	public enum EaseAnim
	{
		/// <summary>
		/// EaseLinear is pinned to 0, the default for an unset field. The later members count up
		/// from it, so reordering them changes their numeric values.
		/// </summary>
		EaseLinear = 0, 
		EaseInSine, 
		EaseOutSine, 
		EaseInOutSine,
		EaseInQuad, 
		EaseOutQuad,
		EaseInOutQuad,
		EaseInCubic,
		EaseOutCubic,
		EaseInOutCubic,
		EaseInQuart,
		EaseOutQuart,
		EaseInOutQuart,
		EaseInQuint,
		EaseOutQuint,
		EaseInOutQuint,
		EaseInExpo,
		EaseOutExpo,
		EaseInOutExpo,
		EaseInCirc,
		EaseOutCirc,
		EaseInOutCirc, 
		EaseInBack,
		EaseOutBack,
		EaseInOutBack,
		EaseInElastic,
		EaseOutElastic,
		EaseInOutElastic,
		EaseInBounce,
		EaseOutBounce,
		EaseInOutBounce
	}

	public enum WinLineFlashing { All = 0, Sequenced, None };

	[ExecuteInEditMode]
	public enum DisplayMode { None, Display, DisplaySelected };
	public enum MultilineType { Parallel, NormalPreserveSpacing, NormalNotPreserveSpacing };
	internal enum SoundMusic { Sound, Music };

	/// <summary>
	/// Every cue has an explicit number, so inserting or reordering members does not shift the
	/// values already in use.
	/// </summary>
	public enum SlotCueKey
	{
		SpinBegin = 0,
		WinLanded = 1,
		Loose = 2,
		BigBonus = 3,
		SpinBonus = 4,
		JackpotChance = 5,
		JackpotWon = 6,
		FreeGamesBegin = 7,
		FreeGamesEnd = 8,
		BigBonusEnd = 9,
		SpinBonusEnd = 10,
		JackpotChanceEnd = 11,
		JackpotWonEnd = 12,
		BonusGame = 13,
	}
}
