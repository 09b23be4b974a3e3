/*
 * Flag set of swipe directions with eight single-bit directions and named unions such as
 * Horizontal or Diagonal, which can be tested against a direction with bitwise AND.
 */
using System;

[Flags]
public enum TKSwipeDirection
{
	Left = 0x01,
	Right = 0x02,
	Up = 0x04,
	Down = 0x08,
	UpLeft = 0x10,
	DownLeft = 0x20,
	UpRight = 0x40,
	DownRight = 0x80,
	
	Horizontal = Left | Right,
	Vertical = Up | Down,
	Cardinal = Horizontal | Vertical,
	
	DiagonalUp = UpLeft | UpRight,
	DiagonalDown = DownLeft | DownRight,
	DiagonalLeft = UpLeft | DownLeft,
	DiagonalRight = UpRight | DownRight,
	Diagonal = DiagonalUp | DiagonalDown,
	
	RightSide = DiagonalRight | Right,
	LeftSide = DiagonalLeft | Left,
	TopSide = DiagonalUp | Up,
	BottomSide = DiagonalDown | Down,
	
	/// <summary>
	/// All sets all eight direction bits, which is 0xFF.
	/// </summary>
	All = Cardinal | Diagonal,
}
