/*
 * Builds five curves once, in the static constructor, and the rest of the game samples them for
 * its difficulty values. Each curve gets its keys in ascending position and Constant pre and post
 * loops. Any position before the first key reads the first value, and any position past the last
 * key reads the last value.
 */
using Microsoft.Xna.Framework;

namespace Glow
{
    /// <summary>
    /// How hard play is: spawning, growth and spin by seconds of play, the effects by score.
    /// </summary>
    public static class DifficultyManager
    {
        /// <summary>
        /// Seconds between spawns.
        /// </summary>
        public static Curve SpawnSpeedCurve { get; private set; }

        /// <summary>
        /// Pixels per second a rect's side grows; up to 15 either way is added to it.
        /// </summary>
        public static Curve GrowthSpeedCurve { get; private set; }

        /// <summary>
        /// Turns per second.
        /// </summary>
        public static Curve RotationSpeedCurve { get; private set; }

        /// <summary>
        /// How strongly a pop flashes the background, 0 to 1.
        /// </summary>
        public static Curve RampageModeCurve { get; private set; }

        /// <summary>
        /// Goes from 0.5 at position 0 to 1 at position 500, and stays 1 for every position beyond
        /// that.
        /// </summary>
        public static Curve TouchAnimationsCurve { get; private set; }

        static DifficultyManager()
        {
            SpawnSpeedCurve = new Curve();
            // Because of the constant loops, any time past 240 s reads 0.45 s, so spawns never
            // come faster than just over two a second.
            SpawnSpeedCurve.PostLoop = CurveLoopType.Constant;
            SpawnSpeedCurve.PreLoop = CurveLoopType.Constant;
            SpawnSpeedCurve.Keys.Add(new CurveKey(0, 1.5f));
            SpawnSpeedCurve.Keys.Add(new CurveKey(30, 1.1f));
            SpawnSpeedCurve.Keys.Add(new CurveKey(60, 0.8f));
            SpawnSpeedCurve.Keys.Add(new CurveKey(120, 0.6f));
            SpawnSpeedCurve.Keys.Add(new CurveKey(240, 0.45f));

            GrowthSpeedCurve = new Curve();
            GrowthSpeedCurve.PostLoop = CurveLoopType.Constant;
            GrowthSpeedCurve.PreLoop = CurveLoopType.Constant;
            // Growth rises by 10 at each key, from 25 to 55. The gaps between keys double after 60
            // s, so growth climbs more slowly later in play.
            GrowthSpeedCurve.Keys.Add(new CurveKey(0, 25));
            GrowthSpeedCurve.Keys.Add(new CurveKey(60, 35));
            GrowthSpeedCurve.Keys.Add(new CurveKey(120, 45));
            GrowthSpeedCurve.Keys.Add(new CurveKey(240, 55));

            RotationSpeedCurve = new Curve();
            RotationSpeedCurve.PostLoop = CurveLoopType.Constant;
            RotationSpeedCurve.PreLoop = CurveLoopType.Constant;
            // A value of 0.05 is one turn every 20 s. At 240 s and beyond, 0.3 is one turn in
            // about 3.3 s.
            RotationSpeedCurve.Keys.Add(new CurveKey(0, 0.05f));
            RotationSpeedCurve.Keys.Add(new CurveKey(60, 0.12f));
            RotationSpeedCurve.Keys.Add(new CurveKey(120, 0.2f));
            RotationSpeedCurve.Keys.Add(new CurveKey(240, 0.3f));

            RampageModeCurve = new Curve();
            RampageModeCurve.PostLoop = CurveLoopType.Constant;
            RampageModeCurve.PreLoop = CurveLoopType.Constant;
            // Both of the first two keys are 0, so the flash stays at 0 up to position 100. From
            // 1000 on it holds at 1, which is the full colour.
            RampageModeCurve.Keys.Add(new CurveKey(0, 0));
            RampageModeCurve.Keys.Add(new CurveKey(100, 0));
            RampageModeCurve.Keys.Add(new CurveKey(300, 0.3f));
            RampageModeCurve.Keys.Add(new CurveKey(600, 0.6f));
            RampageModeCurve.Keys.Add(new CurveKey(1000, 1));

            TouchAnimationsCurve = new Curve();
            TouchAnimationsCurve.PostLoop = CurveLoopType.Constant;
            TouchAnimationsCurve.PreLoop = CurveLoopType.Constant;
            TouchAnimationsCurve.Keys.Add(new CurveKey(0, 0.5f));
            TouchAnimationsCurve.Keys.Add(new CurveKey(500, 1));
        }
    }
}
