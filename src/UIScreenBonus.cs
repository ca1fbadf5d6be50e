/*
 * Shows five daily bonus cards with only the current day collectable, and returns to the main
 * screen with the super-bonus effect when a card's collect or close button is pressed.
 * CreateContent must run first: it builds the cards and records the active day, and OnEnable only
 * scrolls to that day and darkens the background once the day is non-zero.
 */
using UnityEngine;
using System.Collections;

public class UIScreenBonus : UIScreen 
{
    public UIScrollView _ScrollView;
    public UIGrid _Grid;
    public UIScrollBar _ScrollBar;
    public UIPanel ScrollPanel;
    public GameObject BackDark;
    public GameObject ItemPrefab;
    /// <summary>
    /// Active day from the last CreateContent call; it stays zero until then, which makes OnEnable
    /// do nothing.
    /// </summary>
    private int _day;
    public GameObject superBonuses;
	
    void OnEnable()
    {
        if (_day != 0)
        {
            StartCoroutine(SetDays(_day));
            UIScreenMain.runtime.UpdateUserInfo();

            //play bg
            BackDark.SetActive(true);
            UIScreenManager.runtime.CommonScreen.SetActive(false);
        }
        
    }

    /// <summary>
    /// Adds five new cards on each call. Day numbers are 1-based while the loop index is 0-based,
    /// so card i stays active only when dayActive is i + 1; every other card loses its collect
    /// button and gets the dark overlay. The bonus sprite depends on whether the player is pro.
    /// </summary>
    public void CreateContent(int dayActive)
    {
        for (int i = 0; i < 5; i++)
        {
            GameObject go = NGUITools.AddChild(_Grid.gameObject, ItemPrefab);
            bool isPro = UIScreenMain.runtime.IsPlayerPro();

            go.transform.FindChild("txtInfoNum").GetComponent<UILabel>().text = (i + 1).ToString() + "-й день";
            UISprite sprBonus = go.transform.FindChild("bonusSize").GetComponent<UISprite>();

            if (i == 0)
            {
                if (dayActive != 1)
                {
                    DeactivateDay(go.transform);
                }
                sprBonus.spriteName = isPro ? "bet400" : "bet200";
            }
            if (i == 1)
            {
                if (dayActive != 2)
                {
                    DeactivateDay(go.transform);
                }
                sprBonus.spriteName = isPro ? "bet800" : "bet400";
            }
            else if (i == 2)
            {
                sprBonus.spriteName = isPro ? "bet1200" : "bet600";
                if (dayActive != 3)
                {
                    DeactivateDay(go.transform);
                }
            }
            else if (i == 3)
            {
                sprBonus.spriteName = isPro ? "bet2000" : "bet1000";
                if (dayActive != 4)
                {
                    DeactivateDay(go.transform);
                }
            }
            else if (i == 4)
            {
                // The fifth card also swaps its icon to the gold sprite.
                go.transform.FindChild("ico").GetComponent<UISprite>().spriteName = "Gold";
                sprBonus.spriteName = isPro ? "bet4" : "bet2";
                if (dayActive != 5)
                {
                    DeactivateDay(go.transform);
                }
            }
            // Collect and close both finish the screen the same way.
            EventDelegate.Add(go.transform.FindChild("btnGet").GetComponent<UIButton>().onClick, HideBonus);
            EventDelegate.Add(go.transform.FindChild("btnClose").GetComponent<UIButton>().onClick, HideBonus);
        }
        _Grid.Reposition();
        _ScrollView.ResetPosition();
        _day = dayActive;
    }

    private void DeactivateDay(Transform tr)
    {
        tr.FindChild("btnGet").gameObject.SetActive(false);
        tr.FindChild("dark").gameObject.SetActive(true);
    }

    /// <summary>
    /// After waiting for the end of the frame, maps day 1 to 5 onto scrollbar values 0 to 1; for
    /// example, day 3 gives 3 * 0.25 - 0.25 = 0.5.
    /// </summary>
    IEnumerator SetDays(int day)
    {
        yield return new WaitForEndOfFrame();
        _ScrollBar.value = day * 0.25f - 0.25f;
    }
    
    public void HideBonus()
    {
        Hide(false);
        BackDark.SetActive(false);
        UIScreenMain.runtime.Show(false);
        ShowSuperBonus();
    }

    //SUPER BONUS
    public void ShowSuperBonus()
    {
        superBonuses.SetActive(true);
        SoundManager.Instance.GameWin(); 
    }
}
