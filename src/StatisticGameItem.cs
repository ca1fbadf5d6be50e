/*
 * A click selects this entry's game on the statistics screen, also toggling the games list.
 */
using UnityEngine;

public class StatisticGameItem : MonoBehaviour
{
    public UILabel lbl_name;
    public UISprite sprite_ico;
    public GlobalData.GAME_TYPE _gameType;
    public void OnClick()
    {
        UIScreenStatistics.runtime.SelectGame(lbl_name.text, _gameType, true);
    }
}
