using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ValviVan.GameScreens;

namespace ValviVan.Engine
{
    class Map
    {
        // The gap between the center and the first beat of every level
        public const int VIS_CENTERGAP = 64;

        // The gap between the start of the first note and the edge of the screen in each direction
        private const int VIS_EDGEGAP = 32;

        // The multiplier that squishes the y position of the screen.  Should be about 0.9, depending on taste.
        // This makes it so the slope of the y equation of the mafs is lower
        private const double VIS_HEIGHTRATIO = 0.9;

        //the highest count any chain can be
        //defined for GameScreen
        public const int MAXCHAIN = 4;

        //use to determine when rings should be removed
        private GameEngine engineReference;

        public int PathLength { get { return map[0].Length; } }
        public int PathCount { get { return map.Length; } }

        public int PATHCOUNT = Global.pathCount;

        //maps one note in the queue to one spot in the visualization
        MapSpot[][] map;

        //animation image for when a power ring falls a note in each position in queue
        // note the "plus" is for additional notes appening later
        // note the "spell" is for when the Tiki has just been hit and a spell has just been cast
        Texture2D beat_one, beat_plus;
        Texture2D beat_one_generic, beat_plus_generic;
        Texture2D[] beat_one_spell, beat_plus_spell;

        // Health displays
        Sprite healthDisplayMiddle;
        SpriteSheet healthDisplayMiddleSheet;

        //variables controlling spot positioning
        int VIS_RADIUS, VIS_DIAGONALRADIUS; //radiuses in the straightish, direct, and diagonal directions
        public int measureSizePixels;
        public Vector2 center;
        int[] path_space; //space between spot visualizations

        public static System.TimeSpan enemyAnimTime;
        public static int enemyAnimHeight = 50;
        

        //static-like references of game properties to avoid fat code
        TimeSignature currentTime;
        NoteSpot pathLength;
        Direction? directionPressed;

        /**
         * Constructor for map class. Genrates the map array based on the path length
         */
        public Map(GameEngine engine)
        {
            // The konami flag doubles the paths to 16; CastSpell treats them as two rings of 8
            // directions.
            if(Global.konami)
            {
                PATHCOUNT = 16;
            }

            enemyAnimTime = new System.TimeSpan(0, 0, 0, 0, 150);

            VIS_RADIUS = (int)(Global.gameProperties.virtualHeight * .5); //linear radius - distance that end of diamonds is from center
            VIS_DIAGONALRADIUS = (int)(VIS_RADIUS * 1.2); //diagonal radius, the distance that end of diamonds is from center

            center = new Vector2(Global.gameProperties.virtualWidth / 2, Global.gameProperties.virtualHeight / 2);

            engineReference = engine;
            currentTime = new TimeSignature(4, 4);
            // Reset runs CastTimeSignature, which replaces this with the longer beats*2+1 length.
            pathLength = new NoteSpot(currentTime.beats * 2, currentTime.beats * 2);
            path_space = new int[PATHCOUNT]; //space between spot visualizations

            Reset();
        }

        /**
         * Reset the whole map
         * Those variables are here in case somebody inserts a reset map button
         */
        public void Reset()
        {
            //construct the map to be empty
            map = new MapSpot[PATHCOUNT][];
            for (int i = 0; i < PATHCOUNT; i++ )
            {
                // Paths start with no spots; CastTimeSignature in Reset fills them.
                map[i] = new MapSpot[0]; //creates nothing in that array
            }
            //again, do any castings
            CastTimeSignature(currentTime);
        }

        /**
         * Load content that is needed for map
         */
        public void LoadContent()
        {
            ContentManager content = Global.gameProperties.content;
            //load beat markers for power rings
            beat_one = content.Load<Texture2D>("Engine/Map/beat_one");
            beat_plus = content.Load<Texture2D>("Engine/Map/beat_plus");
            beat_one_generic = content.Load<Texture2D>("Engine/Map/beat_one_neutral");
            beat_plus_generic = content.Load<Texture2D>("Engine/Map/beat_plus_neutral");

            beat_one_spell = new Texture2D[Global.spellCount];
            beat_one_spell[(int)Element.EARTH] = content.Load<Texture2D>("Engine/Map/beat_one_plant");
            beat_one_spell[(int)Element.FIRE] = content.Load<Texture2D>("Engine/Map/beat_one_fire");
            beat_one_spell[(int)Element.WATER] = content.Load<Texture2D>("Engine/Map/beat_one_blue");
	    beat_one_spell[(int)Element.WIND] = content.Load<Texture2D>("Engine/Map/beat_one_neutral");

            beat_plus_spell = new Texture2D[Global.spellCount];
            beat_plus_spell[(int)Element.EARTH] = content.Load<Texture2D>("Engine/Map/beat_plus_plant");
            beat_plus_spell[(int)Element.FIRE] = content.Load<Texture2D>("Engine/Map/beat_plus_fire");
            beat_plus_spell[(int)Element.WATER] = content.Load<Texture2D>("Engine/Map/beat_plus_water");
	    beat_plus_spell[(int)Element.WIND] = content.Load<Texture2D>("Engine/Map/beat_plus_neutral");

            // Load the displays
            healthDisplayMiddleSheet = Global.gameProperties.content.Load<SpriteSheet>("Engine/Ui/Healthdisplay/healthdisplaymiddle_frames");
            healthDisplayMiddle = new Sprite(healthDisplayMiddleSheet);
        }

        /**
         * Handle input for map if there is any
         */
        public void HandleInput(InputState input)
        {
            if (Config.togglePaths)
            {
                if (input.GetNumberPressed() != null)
                {
                    // Number keys toggle a path on or off only when the number indexes
                    // pathsAllowed, which stays 8 long when the Konami code makes 16 paths.
                    if (input.GetNumberPressed().Value < engineReference.pathsAllowed.Length)
                    {
                        engineReference.pathsAllowed[input.GetNumberPressed().Value] = !engineReference.pathsAllowed[input.GetNumberPressed().Value];
                    }
                }
            }
            directionPressed = input.GetDirectionPressed(engineReference.ControllingPlayer);
        }

        /**
         * Update map (handling time countdown to spawn of notes)
         */
        public void Update(GameTime gameTime)
        {
            foreach(MapSpot[] path in map)
            {
                foreach(MapSpot spot in path)
                {
                    spot.Update(gameTime);
                }
            }

            // code for a sinusoidal grow/shrink animation for enemies
			double enemyStep;
			// enemyStep runs from 0 to 1 around each big beat: past the midpoint it climbs toward
			// 1 as the beat nears, and just after the beat it rises from 0 over half of
			// enemyAnimTime (150 ms), giving a hop curve.
			if (engineReference.rhythm.TimeToNextBig < engineReference.rhythm.TimeFromLastBig)
				enemyStep = 1 - (engineReference.rhythm.TimeToNextBig / enemyAnimTime.TotalMilliseconds) / 2.0;

            else if (engineReference.rhythm.TimeToNextBig < (int)(enemyAnimTime.TotalMilliseconds / 2.0)
                || engineReference.rhythm.TimeFromLastBig < (int)(enemyAnimTime.TotalMilliseconds / 2.0))
				enemyStep = (engineReference.rhythm.TimeFromLastBig / enemyAnimTime.TotalMilliseconds) / 2.0;

			else
				enemyStep = 0;
			

            // Paths beyond the length of pathsAllowed are always treated as allowed.
            for (int p = 0; p < PATHCOUNT; p++)
                if (p >= engineReference.pathsAllowed.Length || engineReference.pathsAllowed[p])
                    for (int q = 0; q < map[p].Length; q++)
                    {
                        MapSpot spot = map[p][q];

                        if (spot.HasEnemy)
                        {
                            if (engineReference.rhythm.TimeToNextBig <= enemyAnimTime.TotalMilliseconds)
                            {
                                // moved makes Move run once per beat; Advance clears it when the
                                // enemy changes spot.
                                if (!map[p][q].enemy.moved)
                                {
                                    map[p][q].enemy.moved = true;
                                    map[p][q].enemy.Move(map[p][q].note);
                                }

                                double direction_step = 2 * Math.PI / PATHCOUNT;
                                double beat_offset = p * direction_step - Math.PI / 2.0;
                                float framesoffset = (float)(-enemyStep * path_space[p]);
                                
                                if(!spot.enemy.frozen)
                                {
                                    spot.enemy.offset = new Vector2((float)(Math.Cos(beat_offset) * framesoffset),
                                       (float)(Math.Sin(beat_offset) * framesoffset) + (float)(enemyAnimHeight * enemyStep * (enemyStep - 1)));

                                    spot.enemy.scale = (float)(1 + -0.4f * enemyStep * (enemyStep - 1));
                                }
                            }
                            else
                            {
                                spot.enemy.offset = Vector2.Zero;
                            }

                            // Set the beat back to normal when the tic comes back
                            if (enemyStep == 1)
                                spot.enemy.offset = Vector2.Zero;

                            // Only remove the enemy after it's fallen flat on it's face
                            if (enemyStep == 0 && spot.enemy.kill)
                            {
                                ReallyRemoveEnemy((Direction)p, q);
                            }
                        }
                    }
        }

        /**
         * Update the healthbar for the tiki
         */
        public void UpdateHealth()
        {
            // Health runs out of 1000; e.g. 500 health with 10 wilt frames picks frame 4, and zero
            // health is held at frame 0.
            healthDisplayMiddle.SetFrame("wilt", (int)Math.Max(0, (Math.Ceiling(healthDisplayMiddleSheet.FrameCount("wilt") * (engineReference.tikiHealth / (double)GameEngine.TIKIHEALTHMAX)) - 1)));
        }

        /**
         * Advance the map a certain value
         */
        public void Advance(int value, TimeSignature signature)
        {
            int enemiesKilledByTiki = 0;
            List<Enemy> reached = new List<Enemy>();
            
            for (int p = 0; p < map.Length; p++)
				if (p >= engineReference.pathsAllowed.Length || engineReference.pathsAllowed[p])
                {

                    MapSpot[] path = map[p];
                    // Walking from the end backwards lets each enemy move into the spot its
                    // neighbour has just left without moving twice in one advance.
                    for (int i = path.Length - 1; i >= 0; i--)
                    {
                        double multiplier = 1;
                        // A BEATCHANGE enemy at the start of the path doubles the note value of
                        // every enemy on that path, so more of them advance on shorter values.
                        if (path[0].enemy != null && path[0].enemy.thisType == EnemyType.BEATCHANGE)
                        {
                            multiplier = 2;
                        }

                        if (path[i].HasEnemy && path[i].enemy.noteValue * multiplier >= value)
                        {
                            // An enemy already at the last spot has reached the figure and is
                            // dropped; only enemies not already marked to die count as damage.
                            if ((i + 1) < path.Length)
                            {
                                // A frozen enemy spends this advance thawing instead of moving.
                                if (!path[i].enemy.frozen)
                                {
                                    // An enemy blocked by another enemy stays where it is for this
                                    // advance.
                                    if (path[i + 1].enemy == null)
                                    {
                                        int next = i + 1;
                                        path[i].enemy.offset = Vector2.Zero;
                                        path[i].enemy.moved = false;
                                        path[next].enemy = path[i].enemy;
                                        path[i].enemy = null;

                                        //ACTIVATE POWERRING
                                        if (path[next].HasPowerRing && path[next].powerRing.isEnemy)
                                        {
                                            path[next].powerRing.Activate();
                                            path[next].powerRing = null;
                                        }
                                    }
								} else
								{
                                    path[i].enemy.Unfreeze();
								}
                            } else
                            {
                                if(!path[i].enemy.kill)
                                {
                                    enemiesKilledByTiki++;
                                }
                                reached.Add(path[i].enemy);
                                path[i].enemy = null;
                            }
                        }
                    }
                }

            // Enemies that reached the figure leave through their Kill once every path has moved,
            // since a time enemy's Kill puts its old signature back and recasts the map.
            reached.ForEach(enemy => enemy.Kill());

            // Damage, the avatar animation and the loss report happen once per advance, however
            // many enemies got through.
            if(enemiesKilledByTiki > 0)
            {
                engineReference.ui.AvatarPlayAnimation("damage");
                engineReference.EnemyDamage(enemiesKilledByTiki);
                engineReference.ReportLoss();
            }
        }


        /**
         * Draw the map, power rings, enemies, etc.
         */
        public void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            for (int p = 0; p < PATHCOUNT; p++)
				if (p >= engineReference.pathsAllowed.Length || engineReference.pathsAllowed[p])
                    for (int i = 0; i < map[p].Length; i++)
                    {
                        MapSpot spot = map[p][i];

                        Texture2D img = null;
                        Texture2D first_img = null;
                        Color color = Color.White;

                        // Spell flashes and held-direction highlights are drawn only in single
                        // play.
                        if (engineReference.runMode == GameEngine.RunMode.PLAY)
                        {
                            if (spot.showTime > TimeSpan.Zero)
                            {
                                color = spot.showColor;
                                img = beat_plus_spell[(int)spot.showElement];
                                if (spot.note.beat == 0)
                                    img = beat_one_spell[(int)spot.showElement];
                            }
                            else
                            {
                                Direction? directionHeld = directionPressed;
                                Direction dir = Methods.IsDirection(p);

                                if (directionHeld == dir && directionHeld != null && engineReference.timeLeft > TimeSpan.Zero)
                                {
                                    img = beat_plus_generic;
                                    if (spot.note.beat == 0)
                                        img = beat_one_generic;
                                }
                            }
                        }

                        first_img = beat_plus;
                        if (spot.note.beat == 0)
                            first_img = beat_one;
                        Vector2 pos = GetBeatSpot(p, i);

                        if (!spot.HasPowerRing)
                        {
                            // Display spell color and stuff
                            if (img != null && i > 0) ScreenManager.alphabatch.Draw(img, pos, null, color, 0, new Vector2(img.Width / 2, img.Height / 2), 0.7f, SpriteEffects.None, 1);
                            // The innermost-index spot uses a black tint, and rings are drawn in
                            // place of the beat marker when present.
                            spriteBatch.Draw(first_img, pos, null, (i == 0 ? Color.Black : Color.White), 0, new Vector2(first_img.Width / 2, first_img.Height / 2), 0.7f, SpriteEffects.None, 0.5f);
                        }
                        else
                        {
                            spot.powerRing.Draw(spriteBatch, pos);
                        }
                    }

            // Draw enemies over the top of the power rings.  Would be an issue having enemies just behind the first beat
            for (int p = 0; p < PATHCOUNT; p++)
				if (p >= engineReference.pathsAllowed.Length || engineReference.pathsAllowed[p])
                    for (int i = 0; i < map[p].Length; i++)
                    {
                        MapSpot spot = map[p][i];
                        Vector2 pos = GetBeatSpot(p, i);

                        // Draw enemy if there is one
                        if (spot.HasEnemy)
                        {
                            spot.enemy.Draw(spriteBatch, pos, (Direction)p);
                        }
                    }

            // Draw health
            healthDisplayMiddle.Draw(spriteBatch, new Vector2(Global.gameProperties.virtualWidth / 2, Global.gameProperties.virtualHeight / 2), Color.White, 0, new Vector2(healthDisplayMiddle.Width / 2, healthDisplayMiddle.Height / 2), 1);
        }

        /**
         * Empty out the map, and cast a new one according to the new time signature
         */
        public void CastTimeSignature(TimeSignature newTime)
        {
            pathLength = new NoteSpot(newTime.beats * 2 + 1, newTime.beats * 2 + 1);
            currentTime = newTime;

            //calculate measureSizePixels here which determines how large the rings are
            measureSizePixels = this.VIS_RADIUS / 2;

            for (int p = 0; p < PATHCOUNT; p++)
            {
                MapSpot[] oldMap = map[p];
                // Path length is twice the beats plus one, so 4/4 gives 9 spots per path; Reset
                // and every recast rebuild all paths at this length.
                map[p] = new MapSpot[pathLength.totalBeat];
                // Labels start at the last beat of the measure and wrap, so for 4 beats the spots
                // read 3,0,1,2,3,0,1,2,3 and index 1 is beat 0.
                int beat = newTime.beats - 1;
                //construct the map to be empty
                for (int i = 0; i < map[p].Length; i++)
                {
                    map[p][i] = new MapSpot(new NoteSpot(beat, i));
                    beat = (beat + 1) % currentTime.beats;
                }

                //If anything changed and the first spot has an enemy, print it again
                for (int i = oldMap.Length - 1; i >= 0; i--)
                {
                    //If something was there and we os old spot 0 tells us it was the first beat
                    //That means there was an enemy we need to spawn on beat 0 of the new map
                    if (oldMap[i].HasEnemy && i == 0)
                    {
                        map[p][i].enemy = oldMap[i].enemy;
                    }
                }
            }
        }

        /**
         * Cast a spell on the map
         */
        public NoteSpot? CastSpell(Element elem, int dir)
        {
            //see if there are any enemies on this direction
            int mapIndex = -1;
            // Each group of 8 paths holds one direction per dir, so with 16 paths both dir and
            // dir+8 are searched; the path searched first wins.
            for (int j = 0; j < Math.Ceiling((float)PATHCOUNT / Global.pathCount); j++)
            {
                // Searching from the end finds the enemy closest to the center first.
                for (int i = map[dir + j * Global.pathCount].Length - 1; i >= 0; i--)
                {
                    if (map[dir + j * Global.pathCount][i].HasEnemy)
                    {
                        mapIndex = i;
                        dir += j * Global.pathCount;
                        //break out of nested for loop.  Seems way easier than introducing a flag.
                        goto breakout;
                    }
                }
            }
        breakout:

            //if not, breakout
            if (mapIndex == -1)
            {
                engineReference.ReportLoss();
                return null;
            }

            //make the mapspot show the fire
            for (int i = map[dir].Length - 1; i >= mapIndex; i--)
            {
                map[dir][i].totalShowTime = TimeSpan.FromMilliseconds(engineReference.rhythm.BigNoteTime);
                map[dir][i].showTime = map[dir][i].totalShowTime;
                map[dir][i].showElement = elem;
            }
            // The spot is kept: killing a time enemy recasts the map, which can leave fewer spots.
            MapSpot spot = map[dir][mapIndex];
            Enemy target = spot.enemy;


            target.HitBy(elem);
            // Only rings not flagged as enemy rings are set off by the player's spell.
            if (spot.HasPowerRing && !spot.powerRing.isEnemy)
            {
                spot.powerRing.Activate();
                spot.powerRing = null;
            }

            return spot.note;
        }

        /**
         * Put a power ring at a beat
         * requires input of type (PowerRing), direction (match up e.g. beat 1 is north, which is dir 7)
         */
        public void PutPowerRing(PowerRing ring, Direction path, int beat)
        {
            if (!map[(int)path][beat].HasPowerRing)
            {
                map[(int)path][beat].powerRing = ring;
            }
        }

        /**
         * Put an enemy at a beat
         * requires input of type, direction, beat
         */
        public void PutEnemy(Enemy enemy, Direction path, int beat)
        {
            if (!map[(int)path][beat].HasEnemy)
            {
                if ((int)path >= engineReference.pathsAllowed.Length || engineReference.pathsAllowed[(int)path])
                    map[(int)path][beat].enemy = enemy;
            }
        }


        /**
         * Remove an enemy at a certain point
         * Done when an enemy is hit by a weapon
         * Time to next note is also reduced by its note 
         */
        public void RemoveEnemy(Direction path, int beat)
        {
            if (map[(int)path][beat].HasEnemy)
            {
                map[(int)path][beat].enemy.kill = true;

                // The phrase length grows by one for every three chain steps, up to 4; e.g. a
                // chain of 7 gives ceil(7/3)-1 = 2. Enemies with no element (the speed and time
                // enemies) play no phrase.
                Element? element = Methods.EnemyToElement(map[(int)path][beat].enemy);
                if (element != null)
                    engineReference.rhythm.SetPhraseLength(Math.Min(MAXCHAIN, (int)Math.Ceiling((float)engineReference.currentChain / 3) - 1),
                        GetBeatSpot((int)path, beat) + new Vector2(0, -20), element.Value);

                // RemoveEnemy only marks the enemy; Update removes it later through
                // ReallyRemoveEnemy.
                if (engineReference.rhythm.notesToPlay == 0)
                    engineReference.rhythm.EnemyNote(4);
            }
        }

        public void ReallyRemoveEnemy(Direction path, int beat)
        {
            if (map[(int)path][beat].HasEnemy)
            {
                Element? e = Methods.EnemyToElement(map[(int)path][beat].enemy);
                if(e != null)
                {
                    engineReference.input.ReportKill(e.Value, path, beat);
                }
                // The spot is cleared before Kill: a time enemy's Kill recasts the map, which can
                // leave fewer spots than beat.
                Enemy killed = map[(int)path][beat].enemy;
                map[(int)path][beat].enemy = null;
                killed.Kill();
				// A BEATCHANGE enemy at the start of the path counts the kills made on its path.
				if(map[(int)path][0].HasEnemy && map[(int)path][0].enemy.thisType == EnemyType.BEATCHANGE)
				{
					((BeatChangeEnemy)map[(int)path][0].enemy).enemiesKilledCount++;
				}
            }
        }

        /**
         * Trigger ancient call
         */
        public void AncientCallResults(float percentage)
        {
            if (percentage >= 1)
            {
                RemoveAll();
            }
            else if (percentage >= .66f)
            {
                // Elements still on have their TRIANGLE enemies turned into that element; elements
                // turned off lose all their enemies.
                bool fire = true, water = true, earth = true;
                // Two random draws turn off one or two of the three elements, since both may land
                // on the same one.
                for (int i = 0; i < 2; i++)
                {
                    int c = Global.gameProperties.random.Next(3);
                    switch (c)
                    {
                        case 0:
                            fire = false;
                            continue;
                        case 1:
                            earth = false;
                            continue;
                        case 2:
                            water = false;
                            continue;
                        default:
                            continue;
                    }
                }
                if (fire)
                    ChangeAll(EnemyType.TRIANGLE, EnemyType.FIRE);
                else
                    RemoveAll(EnemyType.FIRE);

                if (water)
                    ChangeAll(EnemyType.TRIANGLE, EnemyType.WATER);
                else
                    RemoveAll(EnemyType.WATER);

                if (earth)
                    ChangeAll(EnemyType.TRIANGLE, EnemyType.EARTH);
                else
                    RemoveAll(EnemyType.EARTH);
            }
            else if (percentage >= .33f)
            {
                int c = Global.gameProperties.random.Next(3);
                switch (c)
                {
                    case 0:
                        RemoveAll(EnemyType.FIRE);
                        return;
                    case 1:
                        RemoveAll(EnemyType.EARTH);
                        return;
                    case 2:
                        RemoveAll(EnemyType.WATER);
                        return;
                }
            }
        }

        /**
         * Change all the enemies of this type to another type
         */
        public void ChangeAll(EnemyType targetType, EnemyType newType)
        {
            for (int j = 0; j < map.Length; j++)
            {
                MapSpot[] path = map[j];
                for (int i = path.Length - 1; i >= 0; i--)
                {
                    if (path[i].HasEnemy && path[i].enemy.thisType == targetType)
                    {
                        ChangeEnemy(newType, (Direction)j, path[i].note.totalBeat);
                    }
                }
            }
        }

        /**
         * Remove
         */
        public int RemoveAll()
        {
            int count = 0;
            for (int j = 0; j < map.Length; j++)
            {
                count += RemoveOnPath(j);
            }
            return count;
        }
        public int RemoveOnPath(int p)
        {
            int count = 0;
            MapSpot[] path = map[p];
            for (int i = path.Length - 1; i >= 0; i--)
            {
                if (path[i].HasEnemy)
                {
                    count++;
                    RemoveEnemy((Direction)p, path[i].note.totalBeat);
                }
            }
            return count;
        }
        public void RemoveAll(EnemyType type)
        {
            for (int j = 0; j < map.Length; j++)
            {
                MapSpot[] path = map[j];
                for (int i = path.Length - 1; i >= 0; i--)
                {
                    if (path[i].HasEnemy && path[i].enemy.thisType == type)
                    {
                        RemoveEnemy((Direction)j, path[i].note.totalBeat);
                    }
                }
            }
        }

        /**
         * Obtain the enemy type for a given path and time
         */
        public EnemyType? GetEnemy(Direction path, int beat)
        {
            if (!map[(int)path][beat].HasEnemy)
                return null;
            return map[(int)path][beat].enemy.thisType;
        }

        /**
         * Get the nearest occupied enemy spot, from the end of the queue
         */
        public int GetFirstEnemySpot(Direction path)
        {
            // The returned value counts from the center end, 1 for the innermost spot; PathLength
            // + 1 means the path is empty.
            for (int i = 1; i <= PathLength; i++)
            {
                if (GetEnemy(path, PathLength - i).HasValue)
                    return i;
            }
            return PathLength + 1;
        }

        /**
         * Get the direction of specific enemy object
         */
        public Direction GetEnemyDirection(Enemy enemy)
        {
            for (int j = 0; j < map.Length; j++)
            {
                // Go through each spot and see if we are the same.
                foreach (MapSpot spot in map[j])
                {
                    if (spot.enemy == enemy)
                    {
                        return (Direction)j;
                    }
                }
            }
            // Throws when the enemy is not on any path.
            throw(new System.Exception());
        }

        /**
         * Get the location of a specific enemy object
         */
        public NoteSpot GetEnemyLocation(Enemy enemy)
        {

            for (int j = 0; j < map.Length; j++)
            {
                // Go through each spot and see if we are the same.
                foreach (MapSpot spot in map[j])
                {
                    if (spot.enemy == enemy)
                    {
                        return spot.note;
                    }
                }
            }
            throw (new System.Exception());
        }

        /**
         * Change the enemy in a spot on the map
         */
        public void ChangeEnemy(EnemyType newType, Direction path, int beat)
        {
            // The old enemy is dropped and a new one of the given type is placed through the
            // rhythm object.
            if (map[(int)path][beat].HasEnemy)
            {
                map[(int)path][beat].enemy = null;
                engineReference.rhythm.PutEnemy(newType, path, beat);
            }
        }


        public int CountEnemy(EnemyType type)
        {
            int count = 0;
            foreach (MapSpot[] path in map)
            {
                foreach (MapSpot spot in path)
                {
                    if (spot.enemy != null && spot.enemy.thisType == type)
                        count++;
                }
            }
            return count;
        }

        public int CountEnemies()
        {
            int count = 0;
            foreach (MapSpot[] path in map)
            {
                foreach (MapSpot spot in path)
                {
                    if (spot.enemy != null)
                        count++;
                }
            }
            return count;
        }

        /**
         * Speed up an enemy at a certain point
         * Used for roco, water, etc.
         */
        public void SpeedEnemy(Direction path, int beat)
        {
            MapSpot tgt = map[(int)path][beat];
            if (tgt.HasEnemy)
            {
                // Doubling noteValue lets the enemy advance on shorter note values, since Advance
                // moves it when noteValue reaches the value given.
                tgt.enemy.noteValue = tgt.enemy.noteValue * 2;
            }
        }

        /**
         * Push forward the enemy in front.
         * no argument as it is always used toCastSpell
         */
        public void PushEnemy(Direction path, int beat)
        {
            // The enemy moves one spot back toward the start only when that spot is free and beat
            // is above 1; it is frozen where it stands in both cases.
            Enemy pushed = map[(int)path][beat].enemy;
            if (beat > 1 && map[(int)path][beat - 1].enemy == null)
            {
                map[(int)path][beat - 1].enemy = map[(int)path][beat].enemy;
                map[(int)path][beat].enemy = null;
            }
            pushed.Freeze();
        }

        /**
         * Obtain the position of the spot in a path
         */
        public Vector2 GetBeatSpot(int path, int beat)
        {
            double pathStep = 2f * Math.PI / (PATHCOUNT);
            int pathRadius;
                // Odd paths are the diagonals and use the longer radius (1.2 times the straight
                // one) so the figure is a diamond rather than a circle.
                if (path % 2 > 0)
                {
                    pathRadius = VIS_DIAGONALRADIUS - VIS_EDGEGAP; // The distance from the center that the end of the diagonal path is, adjusted by the end gap. 
                }
                else
                {
                    pathRadius = VIS_RADIUS - VIS_EDGEGAP;  // The distance from the center that the end of the linear path is, adjusted by the end gap. 
                }

            //distance between each spot
                path_space[path] = (pathRadius - VIS_CENTERGAP) / map[path].Length;
   
            // Path 0 points straight up (angle -pi/2) and later paths turn clockwise on screen;
            // with 8 paths each step is 45 degrees.
            double pathOffset = path * pathStep - Math.PI / 2.0;
            // Index 0 sits farthest out and the last index sits at VIS_CENTERGAP, so enemies move
            // toward the center as their index rises.
            int beatRadius = (map[path].Length - beat) * path_space[path] + VIS_CENTERGAP;

            // Only the y part is scaled by VIS_HEIGHTRATIO, flattening the layout vertically.
            return center + new Vector2((float)(Math.Cos(pathOffset) * beatRadius),
                              (float)(Math.Sin(pathOffset) * beatRadius * VIS_HEIGHTRATIO));
        }
    }

    /**
     * MapSpot class is a package containing an enemy, power ring, and a note
     */
    class MapSpot
    {
        public TimeSpan showTime, totalShowTime;
        public Element showElement;

        public Enemy enemy;
        public PowerRing powerRing;
        public NoteSpot note;

        public MapSpot(NoteSpot note)
        {
            this.note = note;
            this.enemy = null;
            this.powerRing = null;
        }

        public Color showColor
        {
            get
            {
                // Alpha fades from 1 to 0 as showTime runs down, held at 0 once it passes zero.
                return new Color(1, 1, 1, (float)Math.Max(0, showTime.TotalMilliseconds / totalShowTime.TotalMilliseconds));
            }
        }

        public void Update(GameTime time)
        {
            if (showTime > TimeSpan.Zero)
                showTime -= time.ElapsedGameTime;
        }

        public bool HasEnemy { get { return enemy != null; } }
        public bool HasPowerRing { get { return powerRing != null; } }
    }
    
}
