/*
 * Forwards a click on a games list row to UIScreenProfile.runtime.SelectGame, passing the row's
 * label text and game type.
 */
using DarkTonic.MasterAudio;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using UnityEngine.Analytics;

public class Profile_GamesListItem : MonoBehaviour
{
    public UILabel      lbl_name;
    public UISprite     sprite_ico;
    public GlobalData.GAME_TYPE _gameType;

    public void OnClick()
    {
        UIScreenProfile.runtime.SelectGame(lbl_name.text, _gameType, true);
    }
}
