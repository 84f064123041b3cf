/*
 * Maps border collider names to Border values, and maps each Border except None to a direction
 * vector. In that vector, x is horizontal (-1 left, +1 right) and y is vertical (+1 up, -1 down).
 * Corner entries combine both, so TopLeft is (-1, 1).
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class BorderHelper
{
    public static readonly Dictionary<Border, Vector2> sideDirections = new()
    {
        { Border.Left, new Vector2(-1, 0) },    // Left
        { Border.Right, new Vector2(1, 0) },    // Right
        { Border.Top, new Vector2(0, 1) },      // Up
        { Border.Bottom, new Vector2(0, -1) },  // Down
        { Border.TopLeft, new Vector2(-1, 1) }, // UpLeft
        { Border.TopRight, new Vector2(1, 1) }, // UpRight
        { Border.BottomLeft, new Vector2(-1, -1) }, // DownLeft
        { Border.BottomRight, new Vector2(1, -1) }  // DownRight
    };

    /// <summary>
    /// Matching is exact and case-sensitive, so "top" or any unknown name gives Border.None, which
    /// has no entry in sideDirections.
    /// </summary>
    public static Border GetBorder(string colliderName)
    {
        return colliderName switch
        {
            "Top" => Border.Top,
            "Bottom" => Border.Bottom,
            "Left" => Border.Left,
            "Right" => Border.Right,
            "TopLeft" => Border.TopLeft,
            "TopRight" => Border.TopRight,
            "BottomLeft" => Border.BottomLeft,
            "BottomRight" => Border.BottomRight,
            _ => Border.None
        };
    }
}
