using System;
using System.Collections.Generic;
using System.Linq;

using ValviVan.GameScreens;

namespace ValviVan.Engine
{
    /**
     * PRIMARY CLASS: ReduceTempoRing
     * DESCENDED FROM: PowerRing
     * PART OF: PowerRingManager, PowerRing
     * MEMBERS:
     * VARIABLES:
     *      NONE
     * FUNCTIONS
     *      ReduceTempoRing (PowerRingManager, GameEngine):
     *              Calls the constructor to PowerRing setting the values.
     *      Activate(void):
     *              Changes the tempo.
     */
    class ReduceTempoRing : PowerRing
    {
        /// <summary>
        /// Rings that pass false to the base constructor score +5 on activation, and those that
        /// pass true score -5.
        /// </summary>
        public ReduceTempoRing(PowerRingManager manager, GameEngine engine) : base(manager, engine, PowerRingType.REDUCETEMPO, false) { }

        public override void Activate()
        {
            engineReference.Score(5);
            // Applies a tempo change of -10 for 10 seconds (10,000 milliseconds).
            engineReference.ModTempo(PowerRingManager.TEMPOMOD, new TimeSpan(0, 0, 0, 0, PowerRingManager.TEMPOMOD_PERSISTENCE));
        }
    }

    /**
     * PRIMARY CLASS: CleanseRing
     * DESCENDED FROM: PowerRing
     * PART OF: PowerRingManager, PowerRing
     * MEMBERS:
     * VARIABLES:
     *      NONE
     * FUNCTIONS
     *      CleanseRing (PowerRingManager, GameEngine):
     *              Calls the constructor to PowerRing setting the values.
     *      Activate(void):
     *              Removes all enemies of the type found behind the ring on its path.
     */
    class CleanseRing : PowerRing
    {
        public CleanseRing(PowerRingManager manager, GameEngine engine) : base(manager, engine, PowerRingType.CLEANSE, false) { }

        public override void Activate()
        {
            engineReference.Score(5);
            // Looks one beat behind the ring on the same path, at totalBeat - 1.
            EnemyType? enemy = engineReference.map.GetEnemy(path, location.totalBeat - 1);
            // If that slot is empty, nothing is cleared, but the 5 points above have already been
            // awarded.
            if (!enemy.HasValue)
                return;
            // Only the type found is passed on, so removal goes by enemy type rather than by this
            // one position.
            engineReference.map.RemoveAll(enemy.Value);
        }
    }

    /**
     * PRIMARY CLASS: AncientCallRing
     * DESCENDED FROM: PowerRing
     * PART OF: PowerRingManager, PowerRing
     * MEMBERS:
     * VARIABLES:
     *      NONE
     * FUNCTIONS
     *      AncientCallRing (PowerRingManager, GameEngine):
     *              Calls the constructor to PowerRing setting the values.
     *      Activate(void):
     *              Gives the player an ancient call.
     */
    class AncientCallRing : PowerRing
    {
        public AncientCallRing(PowerRingManager manager, GameEngine engine) : base(manager, engine, PowerRingType.ANCIENTCALL, false) { }

        public override void Activate()
        {
            engineReference.Score(5);
            engineReference.AwardAncientCall();
        }
    }

    /**
     * PRIMARY CLASS: PointSubtractorRing
     * DESCENDED FROM: PowerRing
     * PART OF: PowerRingManager, PowerRing
     * MEMBERS:
     * VARIABLES:
     *      NONE
     * FUNCTIONS
     *      PointSubtractorRing (PowerRingManager, GameEngine):
     *              Calls the constructor to PowerRing setting the values.
     *      Activate(void):
     *              Takes points away from the player.
     */
    class PointSubtractorRing : PowerRing
    {
        public PointSubtractorRing(PowerRingManager manager, GameEngine engine) : base(manager, engine, PowerRingType.POINTSUBTRACTOR, true) { }

        /// <summary>
        /// The net change is -255 points per activation.
        /// </summary>
        public override void Activate()
        {
            //Mimics the score feedback that catching a ring gives the user.
            engineReference.Score(-5);
            //Takes away from the user's score.
            engineReference.Score(PowerRingManager.POINTSUBTRACT);
        }
    }

    /**
     * PRIMARY CLASS: SpeedSummonRing
     * DESCENDED FROM: PowerRing
     * PART OF: PowerRingManager, PowerRing
     * MEMBERS:
     * VARIABLES:
     *      NONE
     * FUNCTIONS
     *      SpeedSummonRing (PowerRingManager, GameEngine):
     *              Calls the constructor to PowerRing setting the values.
     *      Activate(void):
     *              Spawns a speed enemy.
     */
    class SpeedSummonRing : PowerRing
    {
        public SpeedSummonRing(PowerRingManager manager, GameEngine engine) : base(manager, engine, PowerRingType.SPEEDSUMMON, true) { }

        public override void Activate()
        {
            engineReference.Score(-5);
            // options holds path indices. pick indexes into options, so the chosen path is
            // options[pick], not pick.
            List<int> options = new List<int>(); //options for which paths are uninfested.
            int pick = -1;
            for (int i = 0; i < engineReference.map.PathCount; i++)
            {
                options.Add(i);
            }

            // Each occupied draw removes that path, so the loop ends within PathCount draws with
            // pick on a free path, or with options empty.
            while(options.Count > 0)
            {
                pick = Global.gameProperties.random.Next(options.Count);
                if (engineReference.map.GetEnemy(options[pick].IsDirection(), 0) == null)
                    break;
                else
                    options.RemoveAt(pick);
            }

            // If every path is occupied at beat 0, or PathCount is zero, nothing is summoned, but
            // the -5 above still applies.
            if(options.Count > 0)
                engineReference.rhythm.PutEnemy(EnemyType.BEATCHANGE, options[pick].IsDirection(), 0);
            
        }
    }
    
    /**
     * PRIMARY CLASS: TimeSummonRing
     * DESCENDED FROM: PowerRing
     * PART OF: PowerRingManager, PowerRing
     * MEMBERS:
     * VARIABLES:
     *      NONE
     * FUNCTIONS
     *      TimeSummonRing (PowerRingManager, GameEngine):
     *              Calls the constructor to PowerRing setting the values.
     *      Activate(void):
     *              Spawns a time enemy.
     */
    class TimeSummonRing : PowerRing
    {
        public TimeSummonRing(PowerRingManager manager, GameEngine engine) : base(manager, engine, PowerRingType.TIMESUMMON, true) { }

        public override void Activate()
        {
            engineReference.Score(-5);
            // The enemy's constructor switches to 7/8 before the map places it, so none is made
            // while a time enemy lives (its death would bring back the 7/8 it was made in).
            if (engineReference.map.CountEnemy(EnemyType.TIMECHANGE) > 0)
                return;
            // This is the same free-path search as SpeedSummonRing, but it summons TIMECHANGE
            // instead of BEATCHANGE, and only on lanes that are on in this level.
            List<int> options = new List<int>(); //options for which paths are uninfested.
            int pick = -1;
            for (int i = 0; i < engineReference.map.PathCount; i++)
            {
                if (i >= engineReference.pathsAllowed.Length || engineReference.pathsAllowed[i])
                    options.Add(i);
            }

            while(options.Count > 0)
            {
                pick = Global.gameProperties.random.Next(options.Count);
                if(engineReference.map.GetEnemy(options[pick].IsDirection(),0) == null)
                    break;
                else
                    options.RemoveAt(pick);
            }

            if(options.Count > 0)
                engineReference.rhythm.PutEnemy(EnemyType.TIMECHANGE, options[pick].IsDirection(), 0);
            
        }
    }

    /**
     * PRIMARY CLASS: RotateRing
     * DESCENDED FROM: PowerRing
     * PART OF: PowerRingManager, PowerRing
     * MEMBERS:
     * VARIABLES:
     *      NONE
     * FUNCTIONS
     *      RotateRing (PowerRingManager, GameEngine):
     *              Calls the constructor to PowerRing setting the values.
     *      Activate(void):
     *              Gives the score feedback for catching the ring.
     */
    class RotateRing : PowerRing
    {
        public RotateRing(PowerRingManager manager, GameEngine engine) : base(manager, engine, PowerRingType.ROTATE, true) { }

        public override void Activate()
        {
            engineReference.Score(-5);
        }
    }

    /**
     * PRIMARY CLASS: ReverseRing
     * DESCENDED FROM: PowerRing
     * PART OF: PowerRingManager, PowerRing
     * MEMBERS:
     * VARIABLES:
     *      NONE
     * FUNCTIONS
     *      ReverseRing (PowerRingManager, GameEngine):
     *              Calls the constructor to PowerRing setting the values.
     *      Activate(void):
     *              Gives the score feedback for catching the ring.
     */
    class ReverseRing : PowerRing
    {
        public ReverseRing(PowerRingManager manager, GameEngine engine) : base(manager, engine, PowerRingType.REVERSE, true) { }

        public override void Activate()
        {
            engineReference.Score(-5);
        }
    }
}
