/*
 * Defines a 3x3 mine layout type and a static table of nineteen ready-made layouts. Each
 * MinePattern pairs a start and goal cell with fixed mine cells and two optional groups of
 * blinking cells. The static constructor builds every layout once, then gathers them into All in
 * declaration order, so a pattern can be picked by name or by index. List fields a pattern leaves
 * unset stay null.
 */
using System.Collections.Generic;
using UnityEngine;

// One mine layout that an encounter can use. `start` and `goal` are local cells in a 3x3 grid, 0,0 is the bottom-left.
[System.Serializable]
public class MinePattern
{
    public Vector2Int start;       // Local start cell.
    public Vector2Int goal;        // Local goal cell.
    /// <summary>
    /// Null when a pattern sets none, as in BlinkingBox and LeapOfFaith, while DiagonalSqueeze uses
    /// an empty list, so readers must handle both.
    /// </summary>
    public List<Vector2Int> mines; // Cells that always hold a mine.

    // Optional blinking cells; group A and group B alternate.
    public List<Vector2Int> blinkGroupA;       
    /// <summary>
    /// Either group can be null; several patterns set only one group or neither.
    /// </summary>
    public List<Vector2Int> blinkGroupB; 
    /// <summary>
    /// Only DiagonalSqueezeHard overrides this, with 0.5.
    /// </summary>
    public float blinkInterval = 1f;          // Seconds per A/B switch.
}

/// <summary>
/// readonly stops the fields being reassigned, but the MinePattern objects and their lists stay
/// mutable and shared, so changing one alters it for every later user.
/// </summary>
public static class MinePatterns
{
    // Built in as plain fields so this reads like a table of shapes.
    public static readonly MinePattern StraightShot;
    public static readonly MinePattern StraightShotR;
    public static readonly MinePattern StraightShotROther;
    public static readonly MinePattern StraightShotROther2;
    public static readonly MinePattern URoute;
    public static readonly MinePattern URouteR;
    public static readonly MinePattern LRoute;
    public static readonly MinePattern Empty; 
    public static readonly MinePattern BlinkingBox;
    public static readonly MinePattern TightSqueeze;
    public static readonly MinePattern TheGate;
    public static readonly MinePattern TheGateMid;
    public static readonly MinePattern LeapOfFaith;
    public static readonly MinePattern Cross;
    public static readonly MinePattern DiagonalSqueeze;
    public static readonly MinePattern ClosingWalls;
    public static readonly MinePattern URouteBlink;
    public static readonly MinePattern URouteRBlink;
    public static readonly MinePattern DiagonalSqueezeHard;
    // Every pattern above, in declaration order.
    public static readonly MinePattern[] All;

    /// <summary>
    /// Runs once before any member is first used; readonly statics can only be assigned here, and
    /// All must be built last or it would hold nulls.
    /// </summary>
    static MinePatterns()
    {
        // Mines fill the left column above the start and the right column below the goal, leaving
        // the middle column free between (0,0) and (2,2).
        StraightShot = new MinePattern
        {
            start = new Vector2Int(0, 0),
            goal = new Vector2Int(2, 2),
            mines = new List<Vector2Int>
            {
                new Vector2Int(2, 0), new Vector2Int(2, 1),
                new Vector2Int(0, 1), new Vector2Int(0, 2),
            },
        };

        // StraightShot's mines with start and goal swapped.
        StraightShotR = new MinePattern
        {
            start = new Vector2Int(2, 2),
            goal = new Vector2Int(0, 0),
            mines = new List<Vector2Int>
            {
                new Vector2Int(2, 0), new Vector2Int(2, 1),
                new Vector2Int(0, 1), new Vector2Int(0, 2),
            },
        };

        // StraightShot mirrored across the middle column: mines at (0,0), (0,1), (2,1) and (2,2),
        // with the middle column free from (2,0) to (0,2).
        StraightShotROther = new MinePattern
        {
            start = new Vector2Int(2, 0),
            goal = new Vector2Int(0, 2),
            mines = new List<Vector2Int>
            {
                new Vector2Int(0, 0), new Vector2Int(2, 1),
                new Vector2Int(0, 1), new Vector2Int(2, 2),
            },
        };

        // StraightShotROther's mines with start and goal swapped.
        StraightShotROther2 = new MinePattern
        {
            start = new Vector2Int(0, 2),
            goal = new Vector2Int(2, 0),
            mines = new List<Vector2Int>
            {
                new Vector2Int(0, 0), new Vector2Int(2, 1),
                new Vector2Int(0, 1), new Vector2Int(2, 2),
            },
        };
        // Mines block the bottom and centre of the middle column, leaving (1,2) as its only free
        // cell.
        URoute = new MinePattern
        {
            start = new Vector2Int(0, 0),
            goal = new Vector2Int(2, 0),
            mines = new List<Vector2Int>
            {
                new Vector2Int(1, 0), new Vector2Int(1, 1),
            },
        };

        // URoute flipped vertically: (1,0) is the middle column's free cell.
        URouteR = new MinePattern
        {
            start = new Vector2Int(0, 2),
            goal = new Vector2Int(2, 2),
            mines = new List<Vector2Int>
            {
                new Vector2Int(1, 2), new Vector2Int(1, 1),
            },
        };

        // URoute's mines with the goal moved to the top-right corner.
        LRoute = new MinePattern
        {
            start = new Vector2Int(0, 0),
            goal = new Vector2Int(2, 2),
            mines = new List<Vector2Int>
            {
                new Vector2Int(1, 0), new Vector2Int(1, 1),
            },
        };

        // URoute's mines crossed from top-left to bottom-right.
        Empty = new MinePattern
        {
            start = new Vector2Int(0, 2),
            goal = new Vector2Int(2, 0),
            mines = new List<Vector2Int>
            {
                new Vector2Int(1, 0), new Vector2Int(1, 1),
            },
        };

        // No fixed mines; (1,0), (1,1) and (2,1) blink in group A and group B stays null.
        BlinkingBox = new MinePattern
        {
            start = new Vector2Int(0, 2),
            goal = new Vector2Int(2, 0),
            blinkGroupA = new List<Vector2Int>
            {
                new Vector2Int(1, 0), new Vector2Int(1, 1), new Vector2Int(2, 1),
            },
        };

        // Four fixed mines leave (2,0), (2,1), (1,2) and (0,2) free, with the centre blinking
        // alone in group B.
        TightSqueeze = new MinePattern
        {
            start = new Vector2Int(2, 0),
            goal = new Vector2Int(0, 2),
            mines = new List<Vector2Int>
            {
                new Vector2Int(0, 0), new Vector2Int(1, 0), new Vector2Int(0, 1), new Vector2Int(2, 2),
            },
            blinkGroupB = new List<Vector2Int>
            {
                new Vector2Int(1, 1),
            },
        };

        // URoute's mines plus a blinking top cell, so every middle-column cell is a mine or a
        // blinker.
        TheGate = new MinePattern
        {
            start = new Vector2Int(0, 0),
            goal = new Vector2Int(2, 0),
            mines = new List<Vector2Int>
            {
                new Vector2Int(1, 0), new Vector2Int(1, 1),
            },
            blinkGroupA = new List<Vector2Int>
            {
                new Vector2Int(1, 2),
            },
        };

        // TheGate with the blinking cell moved to the centre and the top cell fixed.
        TheGateMid = new MinePattern
        {
            start = new Vector2Int(0, 0),
            goal = new Vector2Int(2, 0),
            mines = new List<Vector2Int>
            {
                new Vector2Int(1, 0), new Vector2Int(1, 2),
            },
            blinkGroupA = new List<Vector2Int>
            {
                new Vector2Int(1, 1),
            },
        };

        // The whole middle column blinks in group A, between a start and goal on the middle row.
        LeapOfFaith = new MinePattern
        {
            start = new Vector2Int(0, 1),
            goal = new Vector2Int(2, 1),
            blinkGroupA = new List<Vector2Int>
            {
                new Vector2Int(1, 2), new Vector2Int(1, 0), new Vector2Int(1, 1),
            },
        };

        // Fixed centre mine, vertical neighbours in group A and horizontal neighbours in group B;
        // only the corners are untouched.
        Cross = new MinePattern
        {
            start = new Vector2Int(0, 0),
            goal = new Vector2Int(2, 2),
            mines = new List<Vector2Int>
            {
                new Vector2Int(1, 1),
            },
            blinkGroupA = new List<Vector2Int>
            {
                new Vector2Int(1, 0), new Vector2Int(1, 2),
            },
            blinkGroupB = new List<Vector2Int>
            {
                new Vector2Int(0, 1), new Vector2Int(2, 1),
            },
        };

        // The two groups cover the six cells off the main diagonal, three each, so (0,0), (1,1)
        // and (2,2) never hold a mine.
        DiagonalSqueeze = new MinePattern
        {
            start = new Vector2Int(0, 0),
            goal = new Vector2Int(2, 2),
            mines = new List<Vector2Int> { },
            blinkGroupA = new List<Vector2Int>
            {
                new Vector2Int(2, 0), new Vector2Int(0, 1), new Vector2Int(1, 2),
            },
            blinkGroupB = new List<Vector2Int>
            {
                new Vector2Int(1, 0), new Vector2Int(2, 1), new Vector2Int(0, 2),
            },
        };

        // Fixed mines fill the side columns apart from start and goal, and the whole middle column
        // blinks in group B.
        ClosingWalls = new MinePattern
        {
            start = new Vector2Int(0, 2),
            goal = new Vector2Int(2, 0),
            mines = new List<Vector2Int>
            {
                new Vector2Int(0, 0), new Vector2Int(0, 1), new Vector2Int(2, 1), new Vector2Int(2, 2),
            },
            blinkGroupB = new List<Vector2Int>
            {
                new Vector2Int(1, 0), new Vector2Int(1, 1), new Vector2Int(1, 2),
            },
        };

        // URoute plus the two top corners blinking in group A.
        URouteBlink = new MinePattern
        {
            start = new Vector2Int(0, 0),
            goal = new Vector2Int(2, 0),
            mines = new List<Vector2Int>
            {
                new Vector2Int(1, 0), new Vector2Int(1, 1),
            },
            blinkGroupA = new List<Vector2Int>
            {
                new Vector2Int(0, 2), new Vector2Int(2, 2),
            },
        };

        // URouteR plus the two bottom corners blinking in group A.
        URouteRBlink = new MinePattern
        {
            start = new Vector2Int(0, 2),
            goal = new Vector2Int(2, 2),
            mines = new List<Vector2Int>
            {
                new Vector2Int(1, 2), new Vector2Int(1, 1),
            },
            blinkGroupA = new List<Vector2Int>
            {
                new Vector2Int(0, 0), new Vector2Int(2, 0),
            },
        };

        // The anti-diagonal blinks in group B at half the default interval, with no fixed mines;
        // the centre cell lies on it.
        DiagonalSqueezeHard = new MinePattern
        {
            blinkInterval = 0.5f,
            start = new Vector2Int(0, 0),
            goal = new Vector2Int(2, 2),
            mines = new List<Vector2Int> { },
            blinkGroupB = new List<Vector2Int>
            {
                new Vector2Int(2, 0), new Vector2Int(1, 1), new Vector2Int(0, 2),
            },
        };

        // A pattern's position here is its index, so inserting or reordering entries changes what
        // each index returns.
        All = new MinePattern[]
        {
            StraightShot, StraightShotR, StraightShotROther, StraightShotROther2, URoute, URouteR, LRoute, Empty, BlinkingBox, TightSqueeze, TheGate, TheGateMid, LeapOfFaith, Cross, DiagonalSqueeze,
            ClosingWalls, URouteBlink, URouteRBlink, DiagonalSqueezeHard,
        };
    }
}
