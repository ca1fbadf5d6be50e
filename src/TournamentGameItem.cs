/*
 * A tournament row that mirrors each assigned value into its label. The level gets a prefix word,
 * rewards print as plain numbers and players show as "current/max". The maximum player count is
 * restricted to 16 or 32, and it also chooses the size icon sprite.
 */
using UnityEngine;

public class TournamentGameItem : MonoBehaviour {

    public UISprite sprite_maxPlayersCount;
    public UILabel lbl_level;
    public UILabel lbl_playersCount;
    public UILabel lbl_reward_1_dolph;
    public UILabel lbl_reward_1_energy;
    public UILabel lbl_reward_2_dolph;
    public UILabel lbl_reward_2_energy;
    public UILabel lbl_reward_3_energy;

    int _level;
    int _reward_1_dolph;
    int _reward_1_energy;
    int _reward_2_dolph;
    int _reward_2_energy;
    int _reward_3_energy;
    int _playersCount;
    int _maxPlayersCount;

    public int level
    {
        get { return _level; }
        set
        {
            _level = value;
            // Level 3 is shown as "Уровень 3".
            lbl_level.text = "Уровень " + _level.ToString();
        }
    }

    public int reward_1_dolph
    {
        get { return _reward_1_dolph; }
        set
        {
            _reward_1_dolph = value;
            lbl_reward_1_dolph.text = _reward_1_dolph.ToString();
        }
    }

    public int reward_1_energy
    {
        get { return _reward_1_energy; }
        set
        {
            _reward_1_energy = value;
            lbl_reward_1_energy.text = _reward_1_energy.ToString();
        }
    }

    public int reward_2_dolph
    {
        get { return _reward_2_dolph; }
        set
        {
            _reward_2_dolph = value;
            lbl_reward_2_dolph.text = _reward_2_dolph.ToString();
        }
    }

    public int reward_2_energy
    {
        get { return _reward_2_energy; }
        set
        {
            _reward_2_energy = value;
            lbl_reward_2_energy.text = _reward_2_energy.ToString();
        }
    }

    public int reward_3_energy
    {
        get { return _reward_3_energy; }
        set
        {
            _reward_3_energy = value;
            lbl_reward_3_energy.text = _reward_3_energy.ToString();
        }
    }

    public int playersCount
    {
        get { return _playersCount; }
        set
        {
            _playersCount = value;
            // Players 5 with a max of 16 shows "5/16". The max setter rebuilds the same label, so
            // the order of assignment does not matter once both are set.
            lbl_playersCount.text = string.Format("{0}/{1}", _playersCount, _maxPlayersCount);
        }
    }

    public int maxPlayersCount
    {
        get { return _maxPlayersCount; }
        set
        {
            // Only 16 and 32 are accepted. Any other value is logged as an error and replaced by
            // 16, so 20 is stored, shown and iconed as 16.
            if (value != 16 && value != 32)
            {
                Debug.LogError("Wrong maxPlayersCount for tournament: " + value);
                value = 16;
            }

            _maxPlayersCount = value;
            lbl_playersCount.text = string.Format("{0}/{1}", _playersCount, _maxPlayersCount);

            // After the check above only 16 or 32 can remain, so the else branch means 32.
            if (_maxPlayersCount == 16)
            {
                sprite_maxPlayersCount.spriteName = "tournament_icon_16";
            }
            else
            {
                sprite_maxPlayersCount.spriteName = "tournament_icon_32";
            }
        }
    }

    public void BtnPlayClicked()
    {
        // The play button only logs, identifying the tournament by its level.
        Debug.Log(string.Format("TournamentGameItemClicked(#{0})", _level));
    }
}
