/*
 * Slider entry carrying an opponent count as a plain public integer.
 */
using UnityEngine;

public class GameInfo_Opponents : VerticalSliderItem
{
    public int opponentsCount;
}
