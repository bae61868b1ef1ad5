using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Input;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

using ValviVan;
using ValviVan.Engine;

namespace ValviVan
{
    static class Methods
    {
        /// <summary>
        /// Converts a string to a bool
        /// </summary>
        public static bool IsBool(string str)
        {
            // Only "true" in any letter case gives true; every other string gives false.
            return (str.ToLower() == "true");
        }
        /// <summary>
        /// Forces a number into being an enum Direction
        /// </summary>
        public static Direction IsDirection(this int direction)
        {
            // Adding 8 until non-negative before the modulo keeps the cast in range, since C# %
            // keeps the sign of a negative operand. Example: -2 becomes 6, 10 becomes 2.
            while (direction < 0)
                direction += 8;
            return (Direction)(direction % 8);
        }
        /// <summary>
        /// Returns Element of Enemy
        /// If the enemy is triangle, returns current type
        /// </summary>
        public static Element? EnemyToElement(Enemy enemy)
        {
            EnemyType type = enemy.thisType;
            // The loop lets a triangle enemy be resolved through its current type on a second
            // pass; any type not matched returns null.
            while (true)
            {
                switch (type)
                {
                    case EnemyType.EARTH:
                        return Element.EARTH;
                    case EnemyType.FIRE:
                        return Element.FIRE;
                    case EnemyType.WATER:
                        return Element.WATER;
                    case EnemyType.TRIANGLE:
                        // The cast assumes every enemy tagged TRIANGLE is a TriangleEnemy;
                        // otherwise it throws InvalidCastException.
                        type = ((TriangleEnemy)enemy).currentType;
                        break;
                    default:
                        return null;
                }
            }
        }
    }

}
