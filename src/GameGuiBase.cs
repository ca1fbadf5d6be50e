using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// In-game GUI that the game managers talk to: the web build's GameGUI and the mobile build's
/// GameGuiMobile. Avatar slots trAva_01..04, the end panel and the players' info.
/// </summary>
public abstract class GameGuiBase : MonoBehaviour
{
    /// <summary>
    /// A seated player as the GUI knows him; PlayerInfo(-1) stands for an empty seat.
    /// </summary>
    public class PlayerInfo
    {
        public int idPlayer;
        public int posPl;
        public string nick = string.Empty;

        public PlayerInfo()
        {
        }

        public PlayerInfo(int id)
        {
            idPlayer = id;
        }
    }

    public Transform trAva_01;
    public Transform trAva_02;
    public Transform trAva_03;
    public Transform trAva_04;
    public Transform _panelEnd;
    public Transform _chatNotification;
    public GameObject UI_RootGame;
    public AudioClip[] clips;
    public BaseGame _currGame;
    public List<PlayerInfo> _plsInfo = new List<PlayerInfo>();

    public abstract void InitCounts(int numPls);
    public abstract void InitCounts(int numPls, float delay);
    public abstract void InitCounts(int numPls, string count);
    public abstract void SetNumPlayers(int numPls);
    public abstract void HideLeftAvas(int numPls);
    public abstract void SetMySelf(int posPl, int numPls);
    public abstract void GetUserInfo(int posPl);
    public abstract void LoadUserInfo(int idUser, int posPl);
    public abstract void GameStatusShow(int sid);
    public abstract void SetCountOfGame(string count, bool showCounts = true);
    public abstract void SetActivePlayer(int u);
    public abstract void SetActivePlayer(int[] pls);
    public abstract void SetAvaGreen(int pl);
    public abstract void GiveUpShow();
    public abstract void GameExit();

    // The hooks below are filled in by the GUI that has the element; the other has nothing to show.

    /// <summary>Exit button tip once the game is only watched.</summary>
    public virtual void ChangeTipOnExit()
    {
    }

    /// <summary>A player passed his turn.</summary>
    public virtual void propuskHoda(int currPl)
    {
    }

    /// <summary>Bottom chat bar.</summary>
    public virtual void ShowDownPanel()
    {
    }

    /// <summary>Profile of the avatar slot with that name.</summary>
    public virtual void ShowProfile(string strName)
    {
    }

    /// <summary>The in-game chat page; null where the chat is a screen of its own.</summary>
    public virtual GameObject GetChatobject()
    {
        return null;
    }

    /// <summary>Tiles or cards left in a player's hand.</summary>
    public virtual void SetUserAmount(int posPl, int numBones)
    {
    }

    /// <summary>
    /// Final score ("a,b,...", in seat order) on the end panel: prizes/countItemN/chet_1..N, and the
    /// first word of each seat's nick under its slot prizes/N_seat.
    /// </summary>
    public virtual void GameStatusCounts(string counts)
    {
        string[] scores = counts.Split(',');
        Transform prizes = _panelEnd != null ? _panelEnd.FindChild("prizes") : null;
        if (prizes == null)
        {
            return;
        }
        Transform item = prizes.FindChild("countItem" + scores.Length);
        item.gameObject.SetActive(true);
        for (int i = 1; i <= scores.Length; i++)
        {
            item.FindChild("chet_" + i).GetComponent<UILabel>().text = scores[i - 1];
            PlayerInfo info = _plsInfo.Find(pl => pl.posPl == i);
            if (info != null)
            {
                prizes.FindChild(scores.Length + "_" + i).FindChild("txtName").GetComponent<UILabel>().text = info.nick.Split(' ')[0];
            }
        }
    }

    /// <summary>
    /// Avatar picture of a seat on the end panel: prizes/"numPls_posPl", e.g. prizes/3_2.
    /// </summary>
    public UITexture GetAvaPrize(Transform panel, int posPl, int numPls)
    {
        Transform slot = PrizeSlot(panel, posPl, numPls);
        return slot != null ? slot.GetComponent<UITexture>() : null;
    }

    /// <summary>
    /// Prize of player 1..numPlayers from the end_game line, shown under his slot on the end panel.
    /// </summary>
    public void PrizesSet(int player, int numPlayers, string prize)
    {
        Transform slot = PrizeSlot(_panelEnd, player, numPlayers);
        if (slot == null)
        {
            Debug.Log("PrizesSet: no slot " + numPlayers + "_" + player);
            return;
        }
        slot.gameObject.SetActive(true);
        slot.FindChild("txtPrize").GetComponent<UILabel>().text = prize;
    }

    private Transform PrizeSlot(Transform panel, int posPl, int numPls)
    {
        if (panel == null)
        {
            return null;
        }
        Transform prizes = panel.FindChild("prizes");
        return prizes != null ? prizes.FindChild(numPls + "_" + posPl) : null;
    }
}
