/*
 * Turns raw keyboard and gamepad readings for up to four players into game actions: menu moves,
 * selections, pause, element choices, digits and compass directions. Update must run once per
 * frame before any query, since it copies the current states into the Last arrays and then reads
 * fresh ones. Every "new press" query compares those two snapshots, so a press counts in only the
 * one frame where it went from up to down. The four movement helpers read stick and D-pad input
 * through GetStickAngle and GetDirection. Compass directions go through GetDirectionPressed, which
 * picks one of three gamepad schemes via the static DirectionMethod and falls back to keyboard
 * keys.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace ValviVan
{
	/// <summary>
	/// Helper for reading input from keyboard and gamepad. This class tracks both
	/// the current and previous state of the input devices, and implements query
	/// properties for high level input actions such as "move up through the menu"
	/// or "pause the game".
	/// </summary>
	public class InputState
	{
		#region Fields

		/// <summary>
		/// Matches PlayerIndex One to Four, so an index cast from 0..3 fits both these arrays and
		/// the four explicit players tried when controllingPlayer is null.
		/// </summary>
		public const int MaxInputs = 4;

		/// <summary>
		/// Indexed by (int)PlayerIndex and overwritten on each Update.
		/// </summary>
		public readonly KeyboardState[] CurrentKeyboardStates;
		public readonly GamePadState[] CurrentGamePadStates;

		/// <summary>
		/// The previous frame's snapshot, compared against the Current arrays to find new presses;
		/// until the second Update these hold default states.
		/// </summary>
		public readonly KeyboardState[] LastKeyboardStates;
		public readonly GamePadState[] LastGamePadStates;

		/// <summary>
		/// Becomes true the first time a pad reports connected and is never reset here, so it keeps
		/// reporting a past connection after the pad is unplugged.
		/// </summary>
		public readonly bool[] GamePadWasConnected;

		Direction? lastDirection;

		#endregion

		#region Initialization

		/// <summary>
		/// Constructs a new input state.
		/// </summary>
		public InputState()
		{
			CurrentKeyboardStates = new KeyboardState[MaxInputs];
			CurrentGamePadStates = new GamePadState[MaxInputs];

			LastKeyboardStates = new KeyboardState[MaxInputs];
			LastGamePadStates = new GamePadState[MaxInputs];

			GamePadWasConnected = new bool[MaxInputs];
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Reads the latest state of the keyboard and gamepad.
		/// </summary>
		public void Update(GameTime gameTime)
		{
			// The copy to Last must happen before the new read; swapping the steps would make
			// Current and Last equal, and no new-press query could fire.
			for (int i = 0; i < MaxInputs; i++)
			{
				LastKeyboardStates[i] = CurrentKeyboardStates[i];
				LastGamePadStates[i] = CurrentGamePadStates[i];

				CurrentKeyboardStates[i] = Keyboard.GetState((PlayerIndex)i);
				CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);

				// Only ever sets the flag, so a disconnect later in the session leaves it true.
				if (CurrentGamePadStates[i].IsConnected)
				{
					GamePadWasConnected[i] = true;
				}
			}
		}


		/// <summary>
		/// Helper for checking if a key was newly pressed during this update. The
		/// controllingPlayer parameter specifies which player to read input for.
		/// If this is null, it will accept input from any player. When a keypress
		/// is detected, the output playerIndex reports which player pressed it.
		/// </summary>
		public bool IsNewKeyPress(Keys key, PlayerIndex? controllingPlayer,
											 out PlayerIndex playerIndex)
		{
			// With a player given, only that player's slot is read. With null, players One to Four
			// are tried in order, and short-circuiting stops at the first match, so playerIndex
			// names that player. If none match, playerIndex is left as Four from the last call.
			if (controllingPlayer.HasValue)
			{
				// Read input from the specified player.
				playerIndex = controllingPlayer.Value;

				int i = (int)playerIndex;

				// A new press is "down now and up last frame": a key held across frames gives true
				// on the first frame only, then false.
				return (CurrentKeyboardStates[i].IsKeyDown(key) &&
						LastKeyboardStates[i].IsKeyUp(key));
			}
			else
			{
				// Accept input from any player.
				return (IsNewKeyPress(key, PlayerIndex.One, out playerIndex) ||
						IsNewKeyPress(key, PlayerIndex.Two, out playerIndex) ||
						IsNewKeyPress(key, PlayerIndex.Three, out playerIndex) ||
						IsNewKeyPress(key, PlayerIndex.Four, out playerIndex));
			}
		}

		/// <summary>
		/// Same edge detection and null handling as IsNewKeyPress, applied to gamepad buttons.
		/// </summary>
		public bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer,
										out PlayerIndex playerIndex)
		{
			if (controllingPlayer.HasValue)
			{
				// Read input from the specified player.
				playerIndex = controllingPlayer.Value;

				int i = (int)playerIndex;

				return (CurrentGamePadStates[i].IsButtonDown(button) &&
						LastGamePadStates[i].IsButtonUp(button));
			}
			else
			{
				// Accept input from any player.
				return (IsNewButtonPress(button, PlayerIndex.One, out playerIndex) ||
						IsNewButtonPress(button, PlayerIndex.Two, out playerIndex) ||
						IsNewButtonPress(button, PlayerIndex.Three, out playerIndex) ||
						IsNewButtonPress(button, PlayerIndex.Four, out playerIndex));
			}
		}

		/// <summary>
		/// Level check with no previous-frame test, so it stays true on every frame the key is
		/// held; the direction code uses it for continuous pointing.
		/// </summary>
		public bool IsKeyPress(Keys key, PlayerIndex? controllingPlayer,
											 out PlayerIndex playerIndex)
		{
			if (controllingPlayer.HasValue)
			{
				// Read input from the specified player.
				playerIndex = controllingPlayer.Value;

				int i = (int)playerIndex;

				return (CurrentKeyboardStates[i].IsKeyDown(key));
			}
			else
			{
				// Accept input from any player.
				return (IsKeyPress(key, PlayerIndex.One, out playerIndex) ||
						IsKeyPress(key, PlayerIndex.Two, out playerIndex) ||
						IsKeyPress(key, PlayerIndex.Three, out playerIndex) ||
						IsKeyPress(key, PlayerIndex.Four, out playerIndex));
			}
		}

		/// <summary>
		/// Level check for gamepad buttons, true for each frame the button is held.
		/// </summary>
		public bool IsButtonPress(Buttons button, PlayerIndex? controllingPlayer,
										out PlayerIndex playerIndex)
		{
			if (controllingPlayer.HasValue)
			{
				// Read input from the specified player.
				playerIndex = controllingPlayer.Value;

				int i = (int)playerIndex;

				return (CurrentGamePadStates[i].IsButtonDown(button));
			}
			else
			{
				// Accept input from any player.
				return (IsButtonPress(button, PlayerIndex.One, out playerIndex) ||
						IsButtonPress(button, PlayerIndex.Two, out playerIndex) ||
						IsButtonPress(button, PlayerIndex.Three, out playerIndex) ||
						IsButtonPress(button, PlayerIndex.Four, out playerIndex));
			}
		}

		/// <summary>
		/// Enter and the A button both select; each is edge-triggered, so holding them selects
		/// once.
		/// </summary>
		public bool IsMenuSelect(PlayerIndex? controllingPlayer)
		{
			PlayerIndex playerIndex;

			return IsNewKeyPress(Keys.Enter, controllingPlayer, out playerIndex) ||
					IsNewButtonPress(Buttons.A, controllingPlayer, out playerIndex);
		}

		/// <summary>
		/// Back counts as cancel here, and IsBuyGame also reads Back, so one press of Back can
		/// satisfy both.
		/// </summary>
		public bool IsMenuCancel(PlayerIndex? controllingPlayer)
		{
			PlayerIndex playerIndex;

			return IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
					IsNewButtonPress(Buttons.B, controllingPlayer, out playerIndex) ||
					IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex);
		}


		/// <summary>
		/// controllingPlayer must have a value, because .Value indexes the gamepad arrays before
		/// any null handling can happen.
		/// </summary>
		public bool IsMenuUp(PlayerIndex? controllingPlayer)
		{
			PlayerIndex playerIndex;

			// The stick input fires only when its eight-way sector changes from the previous
			// frame, so holding the stick up moves the menu once rather than on every frame.
			Direction? newdirection = GetNewDirection(controllingPlayer, CurrentGamePadStates[(int)controllingPlayer.Value].ThumbSticks.Left, LastGamePadStates[(int)controllingPlayer.Value].ThumbSticks.Left);

			return IsNewKeyPress(Keys.Up, controllingPlayer, out playerIndex) ||
					(newdirection == Direction.N);
		}

		public bool IsMenuDown(PlayerIndex? controllingPlayer)
		{
			PlayerIndex playerIndex;

			Direction? newdirection = GetNewDirection(controllingPlayer, CurrentGamePadStates[(int)controllingPlayer.Value].ThumbSticks.Left, LastGamePadStates[(int)controllingPlayer.Value].ThumbSticks.Left);

			return IsNewKeyPress(Keys.Down, controllingPlayer, out playerIndex) ||
					(newdirection == Direction.S);
		}

		public bool IsMenuLeft(PlayerIndex? controllingPlayer)
		{
			PlayerIndex playerIndex;

			Direction? newdirection = GetNewDirection(controllingPlayer, CurrentGamePadStates[(int)controllingPlayer.Value].ThumbSticks.Left, LastGamePadStates[(int)controllingPlayer.Value].ThumbSticks.Left);

			return IsNewKeyPress(Keys.Left, controllingPlayer, out playerIndex) ||
					(newdirection == Direction.W);
		}

		public bool IsMenuRight(PlayerIndex? controllingPlayer)
		{
			PlayerIndex playerIndex;

			Direction? newdirection = GetNewDirection(controllingPlayer, CurrentGamePadStates[(int)controllingPlayer.Value].ThumbSticks.Left, LastGamePadStates[(int)controllingPlayer.Value].ThumbSticks.Left);

			return IsNewKeyPress(Keys.Right, controllingPlayer, out playerIndex) ||
					(newdirection == Direction.E);
		}


		/// <summary>
		/// Unlike IsMenuUp, this is a held check: it is true on each frame the key or stick stays
		/// up. It also needs a non-null controllingPlayer.
		/// </summary>
		public bool IsPointUp(PlayerIndex? controllingPlayer)
		{
			PlayerIndex playerIndex;

			return IsKeyPress(Keys.Up, controllingPlayer, out playerIndex) ||
					(GetDirection(controllingPlayer, CurrentGamePadStates[(int)controllingPlayer.Value].ThumbSticks.Left) == Direction.N);
		}

		public bool IsPointDown(PlayerIndex? controllingPlayer)
		{
			PlayerIndex playerIndex;

			return IsKeyPress(Keys.Down, controllingPlayer, out playerIndex) ||
					(GetDirection(controllingPlayer, CurrentGamePadStates[(int)controllingPlayer.Value].ThumbSticks.Left) == Direction.S);
		}

		public bool IsPointLeft(PlayerIndex? controllingPlayer)
		{
			PlayerIndex playerIndex;

			return IsKeyPress(Keys.Left, controllingPlayer, out playerIndex) ||
					(GetDirection(controllingPlayer, CurrentGamePadStates[(int)controllingPlayer.Value].ThumbSticks.Left) == Direction.W);
		}

		public bool IsPointRight(PlayerIndex? controllingPlayer)
		{
			PlayerIndex playerIndex;

			return IsKeyPress(Keys.Right, controllingPlayer, out playerIndex) ||
					(GetDirection(controllingPlayer, CurrentGamePadStates[(int)controllingPlayer.Value].ThumbSticks.Left) == Direction.E);
		}


		/// <summary>
		/// Escape is shared with IsMenuCancel, so a screen that checks both sees one Escape press
		/// as both pause and cancel.
		/// </summary>
		public bool IsPauseGame(PlayerIndex? controllingPlayer)
		{
			PlayerIndex playerIndex;

			return IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
					IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex);
		}

		/// <summary>
		/// Keys.I and Buttons.Y are also mapped to Element.WIND in GetElementPressed.
		/// </summary>
		public bool IsAncientCall(PlayerIndex? controllingPlayer)
		{
			PlayerIndex playerIndex;

			return IsNewKeyPress(Keys.I, controllingPlayer, out playerIndex) ||
					IsNewButtonPress(Buttons.Y, controllingPlayer, out playerIndex);
		}

		public bool IsBuyGame(PlayerIndex? controllingPlayer)
		{
			PlayerIndex playerIndex;

			return IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex);
		}

		/// <summary>
		/// The argument is not read; every digit test passes null, so a new press from any player
		/// counts. Keys are checked from D1 to D9 and then D0, so when two digits go down in the
		/// same frame the lower one in that order wins, e.g. D3 and D0 together return 3.
		/// </summary>
		public int? GetNumberPressed(PlayerIndex? controllingPlayer = null)
		{
			PlayerIndex playerIndex;

			if (IsNewKeyPress(Keys.D1, null, out playerIndex))
			{
				return 1;
			}
			if (IsNewKeyPress(Keys.D2, null, out playerIndex))
			{
				return 2;
			}
			if (IsNewKeyPress(Keys.D3, null, out playerIndex))
			{
				return 3;
			}
			if (IsNewKeyPress(Keys.D4, null, out playerIndex))
			{
				return 4;
			}
			if (IsNewKeyPress(Keys.D5, null, out playerIndex))
			{
				return 5;
			}
			if (IsNewKeyPress(Keys.D6, null, out playerIndex))
			{
				return 6;
			}
			if (IsNewKeyPress(Keys.D7, null, out playerIndex))
			{
				return 7;
			}
			if (IsNewKeyPress(Keys.D8, null, out playerIndex))
			{
				return 8;
			}
			if (IsNewKeyPress(Keys.D9, null, out playerIndex))
			{
				return 9;
			}
			if (IsNewKeyPress(Keys.D0, null, out playerIndex))
			{
				return 0;
			}

			return null;
		}

		/// <summary>
		/// Checks Right Shift across all players and counts only the first frame of a press.
		/// </summary>
		public bool IsManualNotePress()
		{
			PlayerIndex playerIndex;

			return IsNewKeyPress(Keys.RightShift, null, out playerIndex);
		}

		public Element? GetElementPressed(PlayerIndex? controllingPlayer)
		{
			PlayerIndex playerIndex;

			// Checks run Earth, Water, Fire, Wind, and the first hit is returned. If A and X are
			// newly pressed in the same frame, the result is EARTH. Arrow keys here overlap the
			// menu arrows, and A/B overlap menu select and cancel.
			if (IsNewKeyPress(Keys.K, controllingPlayer, out playerIndex) ||
				IsNewKeyPress(Keys.Down, controllingPlayer, out playerIndex) ||
				IsNewButtonPress(Buttons.A, controllingPlayer, out playerIndex))
			{
				return Element.EARTH;
			}
			if (IsNewKeyPress(Keys.J, controllingPlayer, out playerIndex) ||
				IsNewKeyPress(Keys.Left, controllingPlayer, out playerIndex) ||
				IsNewButtonPress(Buttons.X, controllingPlayer, out playerIndex))
			{
				return Element.WATER;
			}
			if (IsNewKeyPress(Keys.L, controllingPlayer, out playerIndex) ||
				IsNewKeyPress(Keys.Right, controllingPlayer, out playerIndex) ||
				IsNewButtonPress(Buttons.B, controllingPlayer, out playerIndex))
			{
				return Element.FIRE;
			}
			if (IsNewKeyPress(Keys.I, controllingPlayer, out playerIndex) ||
				IsNewKeyPress(Keys.Up, controllingPlayer, out playerIndex) ||
				IsNewButtonPress(Buttons.Y, controllingPlayer, out playerIndex))
			{
				return Element.WIND;
			}

			return null;
		}

		/// <summary>
		/// DirectionMethod picks the gamepad scheme: 0 uses GetDirectionPressed1, 1 uses
		/// GetDirectionPressed2, 2 uses GetDirectionPressed3. Any other value leaves selection
		/// null.
		/// </summary>
		public Direction? GetDirectionPressed(PlayerIndex? controllingPlayer)
		{
			Direction? selection = null;

			switch (DirectionMethod)
			{
				case 0: selection = GetDirectionPressed1(controllingPlayer); break;
				case 1: selection = GetDirectionPressed2(controllingPlayer); break;
				case 2: selection = GetDirectionPressed3(controllingPlayer); break;
			}

			// When the chosen pad scheme finds nothing, the keyboard layout is tried, so keyboard
			// and pad work together.
			if (selection == null)
				return GetDirectionPressedPC(controllingPlayer);

			return selection;
		}

		/// <summary>
		/// Two key layouts map to eight directions: W/X-S/D/A/Q/E/Z/C around S, and the numeric
		/// keypad laid out as a compass around 5. Both are held checks, and when several keys are
		/// down the first branch in the order N, S, E, W, NW, NE, SW, SE wins.
		/// </summary>
		Direction? GetDirectionPressedPC(PlayerIndex? controllingPlayer)
		{
			PlayerIndex playerIndex;

			if (IsKeyPress(Keys.W, controllingPlayer, out playerIndex) ||
				IsKeyPress(Keys.NumPad8, controllingPlayer, out playerIndex))
			{
				return Direction.N;
			}
			if (IsKeyPress(Keys.X, controllingPlayer, out playerIndex) ||
				IsKeyPress(Keys.S, controllingPlayer, out playerIndex) ||
				IsKeyPress(Keys.NumPad2, controllingPlayer, out playerIndex))
			{
				return Direction.S;
			}
			if (IsKeyPress(Keys.D, controllingPlayer, out playerIndex) ||
				IsKeyPress(Keys.NumPad6, controllingPlayer, out playerIndex))
			{
				return Direction.E;
			}
			if (IsKeyPress(Keys.A, controllingPlayer, out playerIndex) ||
				IsKeyPress(Keys.NumPad4, controllingPlayer, out playerIndex))
			{
				return Direction.W;
			}
			if (IsKeyPress(Keys.Q, controllingPlayer, out playerIndex) ||
				IsKeyPress(Keys.NumPad7, controllingPlayer, out playerIndex))
			{
				return Direction.NW;
			}
			if (IsKeyPress(Keys.E, controllingPlayer, out playerIndex) ||
				IsKeyPress(Keys.NumPad9, controllingPlayer, out playerIndex))
			{
				return Direction.NE;
			}
			if (IsKeyPress(Keys.Z, controllingPlayer, out playerIndex) ||
				IsKeyPress(Keys.NumPad1, controllingPlayer, out playerIndex))
			{
				return Direction.SW;
			}
			if (IsKeyPress(Keys.C, controllingPlayer, out playerIndex) ||
				IsKeyPress(Keys.NumPad3, controllingPlayer, out playerIndex))
			{
				return Direction.SE;
			}

			return null;
		}

		//logic choice 1: use buttons to determine required directions
		Direction? GetDirectionPressed1(PlayerIndex? controllingPlayer)
		{
			// Up and down are bent into diagonals by a held trigger, and the left trigger is
			// tested first, so with both triggers held Up gives NW. Left and right never bend, and
			// up is tested before down.
			PlayerIndex playerIndex;

			if (IsButtonPress(Buttons.DPadUp, controllingPlayer, out playerIndex) ||
				IsButtonPress(Buttons.LeftThumbstickUp, controllingPlayer, out playerIndex))
			{
				if (IsButtonPress(Buttons.LeftTrigger, controllingPlayer, out playerIndex))
				{
					return Direction.NW;
				}
				else if (IsButtonPress(Buttons.RightTrigger, controllingPlayer, out playerIndex))
				{
					return Direction.NE;
				}
				return Direction.N;
			}
			if (IsButtonPress(Buttons.DPadDown, controllingPlayer, out playerIndex) ||
				IsButtonPress(Buttons.LeftThumbstickDown, controllingPlayer, out playerIndex))
			{
				if (IsButtonPress(Buttons.LeftTrigger, controllingPlayer, out playerIndex))
				{
					return Direction.SW;
				}
				else if (IsButtonPress(Buttons.RightTrigger, controllingPlayer, out playerIndex))
				{
					return Direction.SE;
				}
				return Direction.S;
			}
			if (IsButtonPress(Buttons.DPadRight, controllingPlayer, out playerIndex) ||
				IsButtonPress(Buttons.LeftThumbstickRight, controllingPlayer, out playerIndex))
			{
				return Direction.E;
			}
			if (IsButtonPress(Buttons.DPadLeft, controllingPlayer, out playerIndex) ||
				IsButtonPress(Buttons.LeftThumbstickLeft, controllingPlayer, out playerIndex))
			{
				return Direction.W;
			}

			return null;
		}

		//logic choice 2: use stick
		Direction? GetDirectionPressed2(PlayerIndex? controllingPlayer)
		{
			// Scheme 1. GetDirection snaps the stick or D-pad to one of eight directions, and the
			// result may then be swapped for a neighbouring direction.
			Direction? direction = null;
			float stickangle, oldstickangle;

			// Like every caller of the stick helpers, this indexes by controllingPlayer.Value, so
			// a null player cannot be passed.
			direction = GetDirection(controllingPlayer, CurrentGamePadStates[(int)controllingPlayer.Value].ThumbSticks.Left);
			stickangle = GetStickAngle(CurrentGamePadStates[(int)controllingPlayer.Value].ThumbSticks.Left);
			oldstickangle = GetStickAngle(LastGamePadStates[(int)controllingPlayer.Value].ThumbSticks.Left);
			// The neighbour search runs only when the raw stick angle differs from the previous
			// frame. A stick held perfectly still, or a D-pad-only press, keeps the snapped
			// direction as it is.
			if (direction != null && oldstickangle != stickangle)
			{
				int bestsolution = -1;
				// Starting one above PathLength means any candidate whose GetFirstEnemySpot result
				// is PathLength or less can win. If none does, bestsolution stays -1 and the
				// snapped direction is kept.
				int bestresult = Global.gameProperties.engineReference.map.PathLength + 1;
				int diry;
				int tempresult;
				// Tries the snapped direction and the two values on either side of it, each passed
				// through IsDirection.
				for (diry = (int)direction.Value - 1; diry <= (int)direction.Value + 1; diry++)
				{
					tempresult = Global.gameProperties.engineReference.map.GetFirstEnemySpot(diry.IsDirection());
					// Strict less-than keeps the earliest candidate on ties. Candidates with a
					// false pathsAllowed entry are skipped, however low their result.
					if (tempresult < bestresult && Global.gameProperties.engineReference.pathsAllowed[(int)diry.IsDirection()])
					{
						bestresult = tempresult;
						bestsolution = (int)diry.IsDirection();
					}
				}
				if (bestsolution != -1)
					direction = bestsolution.IsDirection();
			}

			return direction;
		}

		//logic choice 3: buttons, shoulders and triggers to direct it
		Direction? GetDirectionPressed3(PlayerIndex? controllingPlayer)
		{
			// Scheme 2. Cardinal directions come from the D-pad or the left stick as digital
			// buttons, and the shoulders and triggers pick the four diagonals. Checks run in
			// order, so holding Up and a shoulder returns N.
			PlayerIndex playerIndex;

			if (IsButtonPress(Buttons.DPadUp, controllingPlayer, out playerIndex) ||
				IsButtonPress(Buttons.LeftThumbstickUp, controllingPlayer, out playerIndex))
			{
				return Direction.N;
			}
			if (IsButtonPress(Buttons.DPadDown, controllingPlayer, out playerIndex) ||
				IsButtonPress(Buttons.LeftThumbstickDown, controllingPlayer, out playerIndex))
			{
				return Direction.S;
			}
			if (IsButtonPress(Buttons.DPadRight, controllingPlayer, out playerIndex) ||
				IsButtonPress(Buttons.LeftThumbstickRight, controllingPlayer, out playerIndex))
			{
				return Direction.E;
			}
			if (IsButtonPress(Buttons.DPadLeft, controllingPlayer, out playerIndex) ||
				IsButtonPress(Buttons.LeftThumbstickLeft, controllingPlayer, out playerIndex))
			{
				return Direction.W;
			}
			if (IsButtonPress(Buttons.LeftShoulder, controllingPlayer, out playerIndex))
			{
				return Direction.NW;
			}
			if (IsButtonPress(Buttons.RightShoulder, controllingPlayer, out playerIndex))
			{
				return Direction.NE;
			}
			if (IsButtonPress(Buttons.LeftTrigger, controllingPlayer, out playerIndex))
			{
				return Direction.SW;
			}
			if (IsButtonPress(Buttons.RightTrigger, controllingPlayer, out playerIndex))
			{
				return Direction.SE;
			}

			return null;
		}

		public Direction? GetDirectionAdjusted(PlayerIndex? controllingPlayer, Direction? mainDirection)
		{
			// A null input gives null, so a caller can pass the result of GetDirectionPressed
			// straight in.
			if (mainDirection == null)
				return null;

			PlayerIndex playerIndex;

			// Only N and S are bent, into NW/NE or SW/SE, by a held D-pad left or right, with left
			// tested first. Any other direction comes back unchanged.
			if (mainDirection.Value == Direction.N)
			{
				if (IsButtonPress(Buttons.DPadLeft, controllingPlayer, out playerIndex))
				{
					return Direction.NW;
				}
				if (IsButtonPress(Buttons.DPadRight, controllingPlayer, out playerIndex))
				{
					return Direction.NE;
				}
			}
			else if (mainDirection.Value == Direction.S)
			{
				if (IsButtonPress(Buttons.DPadLeft, controllingPlayer, out playerIndex))
				{
					return Direction.SW;
				}
				if (IsButtonPress(Buttons.DPadRight, controllingPlayer, out playerIndex))
				{
					return Direction.SE;
				}
			}
			return mainDirection;
		}

		//working with Directions
		public static int DirectionMethod = 1;
		//0-> buttons, triggers bend up/down into diagonals
		//1-> normal directions; stick always faces toward the best enemy
		//2-> old-style directions, does not have heuristic

		float GetStickAngle(Vector2 stick)
		{
			// Returns the stick angle clockwise from straight up, in the range 0 to 2π. Acos of
			// the normalised Y gives 0..π on the right half, and when X is negative the angle is
			// mirrored to 2π minus that. For example, (1,0) gives π/2 (east) and (-1,0) gives 3π/2
			// (west).
			float finalangle;
			stick.Normalize();
			finalangle = (float)Math.Acos(stick.Y);
			if (stick.X < 0)
			{
				finalangle = (float)(Math.PI - finalangle + Math.PI);
			}
			return finalangle;
		}

		Direction? GetDirection(PlayerIndex? controllingPlayer, Vector2 stick)
		{
			Direction? direction = null;

			float finalangle = GetStickAngle(stick);

			// Divides the circle into eight 45° sectors numbered clockwise from N = 0. For
			// example, an angle of 0.9 rad gives 0.9/0.785 ≈ 1.15, which rounds to 1 (NE). Angles
			// within 22.5° below 2π round to 8, and the next line folds that back to N.
			int dirnum = (int)Math.Round(finalangle / (Math.PI / 4));
			if (dirnum == 8)
				dirnum = 0;

			// A 0.2 dead zone: a smaller deflection gives no stick direction, so only the D-pad
			// can produce a result. The test reads this player's current left stick rather than
			// the stick parameter, and every caller passes that same stick.
			if (CurrentGamePadStates[(int)controllingPlayer.Value].ThumbSticks.Left.Length() < 0.2f)
				dirnum = -1;

			PlayerIndex playerIndex;

			// The diagonal D-pad pairs are tested before the single buttons, so holding Up and
			// Right gives NE, not N. A D-pad match and a stick sector are ORed, so either input
			// can decide the result.
			if ((IsButtonPress(Buttons.DPadUp, controllingPlayer, out playerIndex) && IsButtonPress(Buttons.DPadRight, controllingPlayer, out playerIndex)) || dirnum == 1)
			{
				direction = Direction.NE;
			}
			else if ((IsButtonPress(Buttons.DPadDown, controllingPlayer, out playerIndex) && IsButtonPress(Buttons.DPadRight, controllingPlayer, out playerIndex)) || dirnum == 3)
			{
				direction = Direction.SE;
			}
			else if ((IsButtonPress(Buttons.DPadDown, controllingPlayer, out playerIndex) && IsButtonPress(Buttons.DPadLeft, controllingPlayer, out playerIndex)) || dirnum == 5)
			{
				direction = Direction.SW;
			}
			else if ((IsButtonPress(Buttons.DPadUp, controllingPlayer, out playerIndex) && IsButtonPress(Buttons.DPadLeft, controllingPlayer, out playerIndex)) || dirnum == 7)
			{
				direction = Direction.NW;
			}
			else if (IsButtonPress(Buttons.DPadUp, controllingPlayer, out playerIndex) || dirnum == 0)
			{
				direction = Direction.N;
			}
			else if (IsButtonPress(Buttons.DPadRight, controllingPlayer, out playerIndex) || dirnum == 2)
			{
				direction = Direction.E;
			}
			else if (IsButtonPress(Buttons.DPadDown, controllingPlayer, out playerIndex) || dirnum == 4)
			{
				direction = Direction.S;
			}
			else if (IsButtonPress(Buttons.DPadLeft, controllingPlayer, out playerIndex) || dirnum == 6)
			{
				direction = Direction.W;
			}
			return direction;
		}

		Direction? GetNewDirection(PlayerIndex? controllingPlayer, Vector2 stick, Vector2 oldstick)
		{
			Direction? direction = null;

			// The edge-triggered version of GetDirection. The stick counts only when its sector
			// differs from last frame's sector, where -1 stands for the dead zone, and the D-pad
			// uses new presses.
			float finalangle = GetStickAngle(stick);

			int dirnum = (int)Math.Round(finalangle / (Math.PI / 4));
			if (dirnum == 8)
				dirnum = 0;

			if (stick.Length() < 0.2f)
				dirnum = -1;

			float oldfinalangle = GetStickAngle(oldstick);

			int olddirnum = (int)Math.Round(oldfinalangle / (Math.PI / 4));
			if (olddirnum == 8)
				olddirnum = 0;

			if (oldstick.Length() < 0.2f)
				olddirnum = -1;

			PlayerIndex playerIndex;

			// A D-pad diagonal needs both buttons to go down in the same frame. If one is already
			// held, that branch fails, and the later single-button branch can still fire for the
			// other.
			if ((IsNewButtonPress(Buttons.DPadUp, controllingPlayer, out playerIndex) && IsNewButtonPress(Buttons.DPadRight, controllingPlayer, out playerIndex)) || (dirnum == 1 && olddirnum != dirnum))
			{
				direction = Direction.NE;
			}
			else if ((IsNewButtonPress(Buttons.DPadDown, controllingPlayer, out playerIndex) && IsNewButtonPress(Buttons.DPadRight, controllingPlayer, out playerIndex)) || (dirnum == 3 && olddirnum != dirnum))
			{
				direction = Direction.SE;
			}
			else if ((IsNewButtonPress(Buttons.DPadDown, controllingPlayer, out playerIndex) && IsNewButtonPress(Buttons.DPadLeft, controllingPlayer, out playerIndex)) || (dirnum == 5 && olddirnum != dirnum))
			{
				direction = Direction.SW;
			}
			else if ((IsNewButtonPress(Buttons.DPadUp, controllingPlayer, out playerIndex) && IsNewButtonPress(Buttons.DPadLeft, controllingPlayer, out playerIndex)) || (dirnum == 7 && olddirnum != dirnum))
			{
				direction = Direction.NW;
			}
			else if (IsNewButtonPress(Buttons.DPadUp, controllingPlayer, out playerIndex) || (dirnum == 0 && olddirnum != dirnum))
			{
				direction = Direction.N;
			}
			else if (IsNewButtonPress(Buttons.DPadRight, controllingPlayer, out playerIndex) || (dirnum == 2 && olddirnum != dirnum))
			{
				direction = Direction.E;
			}
			else if (IsNewButtonPress(Buttons.DPadDown, controllingPlayer, out playerIndex) || (dirnum == 4 && olddirnum != dirnum))
			{
				direction = Direction.S;
			}
			else if (IsNewButtonPress(Buttons.DPadLeft, controllingPlayer, out playerIndex) || (dirnum == 6 && olddirnum != dirnum))
			{
				direction = Direction.W;
			}
			return direction;
		}

		#endregion
	}
}
