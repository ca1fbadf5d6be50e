/*
 * Slider entry tagged with one of three tournament kinds through its public field.
 */
using UnityEngine;

public class GameInfo_Tournament : VerticalSliderItem
{
    public enum TournamentType
    {
        Premium,
        Standard,
        Weekly
    }

    public TournamentType type;
}
