/*
 * Card-game screen that runs countdown timers for the player and for the opponent slots in the
 * list. Update drives up to three timers. A single-turn timer follows ChangeTurnState and a
 * multi-slot timer follows TurnOnMany, and both count turnTime. A separate green timer, set by
 * FrameSetGreen, counts turnTimeGreen. Seat numbers from the game are mapped to opponent slot
 * indexes from the player's own seat and the player count. Each timer counts down from
 * TurnDuration, draining its sprite fill and showing the seconds left.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
    
public class UIScreenCards : UIScreen
{	
	[Serializable]
	public class Opponent_Visual
	{
		public UISprite timer_sprite;
		public UILabel timer_label;
		public UILabel cards_count;
		/// <summary>
		/// Marks a slot whose timer the multi-slot mode updates.
		/// </summary>
		public bool haveHod;
	}
	
	public enum TurnState
	{
		Opponent,
		Player,
	}
	
	/// <summary>
	/// Turn length in seconds; each timer's fill runs from 1 toward 0 over this span.
	/// </summary>
	private static readonly float TurnDuration = 120;
	
	public static UIScreenCards runtime;
	
	public UISprite plTimerSprite;
	public UILabel plTimerLabel;
	
	public TurnState turnState;
	public float turnTime = 0;
	
	/// <summary>
	/// Green-timer state, kept apart from turnState so that TurnOffAll and TurnOnMany leave the
	/// player's timer visible while it is green.
	/// </summary>
	private TurnState turnStateGreen = TurnState.Opponent;
	private float turnTimeGreen = 0;
	private int opponentPrev = -1;
	/// <summary>
	/// -1 means no opponent slot holds the green timer.
	/// </summary>
	private int opponentGreen = -1;
	
	public List<Opponent_Visual> opponents;
	
	public int curOpponentInd = 0;

	private int _cachedClickedCardDepth;
	
	protected override void Awake()
	{
        base.Awake();
        runtime = this;
		GlobalData.IsMobile = true;
	}

	public override void BeforeShow()
	{
		// Forgets the previously lit slot, so the first ChangeTurnState after showing does not
		// hide a slot from earlier.
		opponentPrev = -1;
		base.BeforeShow();
	}

	public bool IsShow()
	{
		return gameObject.activeSelf;
	}

	void OnEnable()
	{
		if (UIScreenManager.runtime != null)
		{
			UIScreenManager.runtime.CommonScreen.SetActive(false);
			UIScreenManager.runtime.SwitchToLandscape();
		}
	}
	
	public void ResetPrevOpponent()
	{
		foreach (Opponent_Visual opp in opponents)
		{
			opp.timer_label.gameObject.SetActive(false);
			opp.timer_sprite.spriteName = "timer";
			opp.timer_sprite.gameObject.SetActive(false);
		}
		opponentGreen = -1;
		turnTimeGreen = 0;
	}
	
	/// <summary>
	/// Timer mode for Update: 0 updates no turn timer, 1 updates the single timer chosen by
	/// ChangeTurnState, and 2 updates every timer shown by TurnOnMany.
	/// </summary>
	byte _oneByOne = 0;
	public void ChangeTurnState(TurnState state)
	{
		_oneByOne = 1;
		// Hides the opponent timer lit by the previous call, if any.
		if (opponentPrev != -1)
		{
			opponents[opponentPrev].timer_label.gameObject.SetActive(false);
			opponents[opponentPrev].timer_sprite.gameObject.SetActive(false);
			opponentPrev = -1;
		}
		for (int i = 0; i < opponents.Count; i++)
		{
			// In opponent state only slot curOpponentInd is lit, and Update reads the same index,
			// so it must be set to a valid slot before this call.
			if (state == TurnState.Opponent && i == curOpponentInd)
			{
				opponents[i].timer_label.gameObject.SetActive(true);
				opponents[i].timer_sprite.gameObject.SetActive(true);
				opponentPrev = i;
			}
		}
		plTimerLabel.gameObject.SetActive(state == TurnState.Player);
		plTimerSprite.gameObject.SetActive(state == TurnState.Player);
		turnState = state;
		turnTime = 0;
	}
	
	public void TurnOffAll()
	{
		for (int i = 0; i < opponents.Count; i++)
		{
			// Slots showing the green sprite are kept, so turning everything off does not cut off
			// the green timer.
			if (opponents[i].timer_sprite.spriteName != "timerGreen")
			{
				opponents[i].timer_label.gameObject.SetActive(false);
				opponents[i].timer_sprite.gameObject.SetActive(false);
				opponents[i].haveHod = false;
			}
		}
		opponentPrev = -1;
		// The player's sprite reverts to the plain timer, but stays visible while the green timer
		// is on the player.
		plTimerSprite.spriteName = "our_timer";
		if (turnStateGreen != TurnState.Player)
		{
			plTimerLabel.gameObject.SetActive(false);
			plTimerSprite.gameObject.SetActive(false);
		}
		turnTime = 0;
	}
	
	public void RestartTimers()
	{
		opponentGreen = -1;
		turnTimeGreen = 0; 
		turnTime = 0;
	}
	
	public void TurnOnMany(int[] pl, bool bPlayer, int myPos, int numPls)
	{
		_oneByOne = 2;
		
		foreach (int num in pl)
		{
			int resPos = -1;
			// Each seat number is mapped to an opponent slot as seen from seat myPos; with two
			// players the only opponent is slot 1. With four players from seat 2: seat 1 maps to
			// slot 2, seat 3 to slot 0, and seat 4 to slot 1.
			if (numPls == 2)
				resPos = 1;
			else if (numPls == 3)
			{
				if (myPos == 1)
					resPos = num == 2 ? 0 : (num - 1);
				else if (myPos == 2)
					resPos = num == 1 ? 2 : 0;
				else if (myPos == 3)
					resPos = num == 1 ? 0 : 2;
			}
			else if (numPls == 4)
			{
				if (myPos == 1)
					resPos = num - 2;
				else if (myPos == 2)
					resPos = num == 1 ? 2 : num == 3 ? 0 : 1;
				else if (myPos == 3)
					resPos = num == 4 ? 0 : num == 2 ? 2 : 1;
				else if (myPos == 4)
					resPos = num == 1 ? 0 : num == 2 ? 1 : 2;
			}
			// A seat that matches no case keeps -1 and is skipped.
			if (resPos > -1)
			{
				opponents[resPos].timer_label.gameObject.SetActive(true);
				opponents[resPos].timer_sprite.gameObject.SetActive(true);
				opponents[resPos].haveHod = true;
			}
		}
		if (turnStateGreen != TurnState.Player)
		{
			plTimerLabel.gameObject.SetActive(bPlayer);
			plTimerSprite.gameObject.SetActive(bPlayer);
		}
	}
	
	public void FrameSetGreen(int pl, bool bPlayer, int myPos, int numPls)
	{
		// Each opponent slot resets to the plain sprite, so exactly one slot shows green after the
		// branch below, or none when the player holds it.
		for (int i = 0; i < opponents.Count; i++)
		{
			// Every opponent loses the green sprite; the new green slot gets it back below.
			opponents[i].timer_sprite.spriteName = "timer";
		}
		if (bPlayer)
		{
			plTimerLabel.gameObject.SetActive(true);
			plTimerSprite.spriteName = "our_timerGreen";
			plTimerSprite.gameObject.SetActive(true);
			turnStateGreen = TurnState.Player;
			opponentGreen = -1;
		}
		else
		{
			// Same seat-to-slot mapping as in TurnOnMany, applied to one seat.
			if (numPls == 2)
				opponentGreen = 1;
			else if (numPls == 3)
			{
				if (myPos == 1)
					opponentGreen = pl == 2 ? 0 : (pl - 1);
				else if (myPos == 2)
					opponentGreen = pl == 1 ? 2 : 0;
				else if (myPos == 3)
					opponentGreen = pl == 1 ? 0 : 2;
			}
			else if (numPls == 4)
			{
				if (myPos == 1)
					opponentGreen = pl - 2;
				else if (myPos == 2)
					opponentGreen = pl == 1 ? 2 : pl == 3 ? 0 : 1;
				else if (myPos == 3)
					opponentGreen = pl == 4 ? 0 : pl == 2 ? 2 : 1;
				else if (myPos == 4)
					opponentGreen = pl == 1 ? 0 : pl == 2 ? 1 : 2;
			}
			opponents[opponentGreen].timer_label.gameObject.SetActive(true);
			opponents[opponentGreen].timer_sprite.spriteName = "timerGreen";
			opponents[opponentGreen].timer_sprite.gameObject.SetActive(true);
			opponents[opponentGreen].haveHod = true;
			plTimerSprite.spriteName = "our_timer";
			turnStateGreen = TurnState.Opponent;
		}
		turnTimeGreen = 0;
	}
	
	public override void BackButtonClicked()
	{
		// If no object carries the GameGUI tag, nothing happens.
		GameObject go = GameObject.FindGameObjectWithTag("GameGUI");
		if (go != null)
		{
			GameGuiMobile gg = go.transform.GetComponent<GameGuiMobile>();
			gg.GiveUpShow();
		}
	}

	public void ChatClose()
	{
		GameObject go = GameObject.FindGameObjectWithTag("GameGUI");
		if (go != null)
		{
			GameGuiMobile gg = go.transform.GetComponent<GameGuiMobile>();
			gg.ChatOff();
		}
	}

	public void GoToMainPage()
	{
		UIScreenGameInfo.runtime.BackButtonClicked();
		UIScreenManager.runtime.Back();
	}
	
	void Update()
	{
		// turnTime advances every frame in every mode; ChangeTurnState, TurnOffAll and
		// RestartTimers set it back to 0.
		turnTime += Time.deltaTime;
		if (_oneByOne == 1)
		{
			UILabel timer = plTimerLabel;
			UISprite sprite = plTimerSprite;
			if (turnState == TurnState.Opponent)
			{
				timer = opponents[curOpponentInd].timer_label;
				sprite = opponents[curOpponentInd].timer_sprite;
			}
			// After 30 seconds the fill is 1 - 30/120 = 0.75 and the label shows "90".
			sprite.fillAmount = 1 - (turnTime / TurnDuration);
			timer.text = (TurnDuration - turnTime).ToString("F0");
		}
		else if (_oneByOne == 2)
		{
			if (plTimerLabel.gameObject.activeSelf)
			{
				plTimerSprite.fillAmount = 1 - (turnTime / TurnDuration);
				plTimerLabel.text = (TurnDuration - turnTime).ToString("F0");
			}
			foreach (Opponent_Visual opp in opponents.Where(opp => opp.haveHod))
			{
				opp.timer_label.text = (TurnDuration - turnTime).ToString("F0");
				opp.timer_sprite.fillAmount = 1 - (turnTime / TurnDuration);
			}
		}
		// The green timer runs whenever an opponent slot or the player holds it, independent of
		// _oneByOne.
		if (opponentGreen != -1 || turnStateGreen == TurnState.Player)
		{
			turnTimeGreen += Time.deltaTime;
			UILabel timer = plTimerLabel;
			UISprite sprite = plTimerSprite;
			if (turnStateGreen == TurnState.Opponent)
			{
				// If the green index is beyond the list, the error is logged and the player's
				// widgets are written instead.
				if (opponents.Count > opponentGreen)
				{
					timer = opponents[opponentGreen].timer_label;
					sprite = opponents[opponentGreen].timer_sprite;
				} else
				{
					Debug.Log("error: opponentGreen=" + opponentGreen + " ,opponents.Count=" + opponents.Count);
				}
			} else
			{
				// While the player holds the green timer, the player's widgets are re-shown every
				// frame.
				plTimerLabel.gameObject.SetActive(true);
				plTimerSprite.gameObject.SetActive(true);
			}
			sprite.fillAmount = 1 - (turnTimeGreen / TurnDuration);
			timer.text = (TurnDuration - turnTimeGreen).ToString("F0");
		}
	}
}
