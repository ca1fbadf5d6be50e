/*
 * Slider entry carrying a duration in seconds as a public integer.
 */
using UnityEngine;

public class GameInfo_Time : VerticalSliderItem
{
    public int seconds;
}
