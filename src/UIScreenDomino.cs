/*
 * A domino screen driving the player's hand display and a turn timer. Clicking a bone rescales
 * every bone by its distance from the clicked one. A turn change either enables bones for the
 * player or disables and shrinks them for the opponent. Update advances a 20-second timer, flips
 * the turn when it runs out, and drives the active side's fill sprite and countdown label.
 * BeforeShow resets the hand and starts on the player's turn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIScreenDomino : UIScreen
{
    public static UIScreenDomino runtime;

    /// <summary>
    /// Indexed by distance from the selected bone, capped at 3; the last entry is the resting size
    /// every bone gets on reset.
    /// </summary>
    private List<Vector3> hand_bones_scales = new List<Vector3>()
    {
        new Vector3(1f, 1f),
        new Vector3(0.85f, 0.85f),
        new Vector3(0.8f, 0.8f),
        new Vector3(0.7f, 0.75f),
    };

    public List<UISprite> hand_bones;
    public UITable hand_table;
    public UISprite hand_selectedBone;

    public UISprite opponent_timer_sprite;
    public UILabel opponent_timer_label;
    public UILabel opponent_bones_count;

    public UISprite player_timer_sprite;
    public UILabel player_timer_label;

    public UILabel lbl_bone_heap_count;

    public enum TurnState
    {
        Opponent,
        Player
    }

    public TurnState turnState;
    public float turnTime;
    private static float TurnDuration = 20f;

    protected override void Awake()
    {
        base.Awake();
        runtime = this;
    }

    public override void BeforeShow()
    {
        base.BeforeShow();

        hand_selectedBone = null;
        hand_bones.Do(a => 
        {
            // Every bone starts at the smallest scale before the table lays them out.
            a.transform.localScale = hand_bones_scales[hand_bones_scales.Count - 1];
        });
        hand_table.Reposition();

        ChangeTurnState(TurnState.Player);
    }

    public void Hand_BoneClicked()
    {
        var clickedBone = UIButton.current.GetComponent<UISprite>();
        hand_bones.Do(a =>
        {
            // With the clicked bone at index 2, a bone at index 7 has distance 5, clamped to 3, so
            // it gets scale (0.7, 0.75); the clicked bone itself gets 1. updateTable makes the
            // table re-lay out while sizes tween.
            int shiftFrom = Mathf.Abs(hand_bones.IndexOf(a) - hand_bones.IndexOf(clickedBone));
            shiftFrom = Mathf.Clamp(shiftFrom, 0, 3);
            var shiftScale = hand_bones_scales[shiftFrom];
            var scaleTween = TweenScale.Begin(a.gameObject, 0.1f, shiftScale);
            scaleTween.updateTable = true;
        });
        hand_selectedBone = clickedBone;
    }

    public void ChangeTurnState(TurnState state)
    {
        opponent_timer_label.gameObject.SetActive(state == TurnState.Opponent);
        opponent_timer_sprite.gameObject.SetActive(state == TurnState.Opponent);

        player_timer_label.gameObject.SetActive(state == TurnState.Player);
        player_timer_sprite.gameObject.SetActive(state == TurnState.Player);

        if (state == TurnState.Opponent)
        {
            hand_bones.Do(a =>
            {
                var btn = a.GetComponent<UIButton>();
                btn.enabled = false;
                a.color = btn.disabledColor;

                var scaleTween = TweenScale.Begin(a.gameObject, 0.1f, hand_bones_scales[hand_bones_scales.Count - 1]);
                scaleTween.updateTable = true;
            });
        }
        if (state == TurnState.Player)
        {
            hand_bones.Do(a => 
            {
                // Each bone is independently made playable at random, with probability 0.8.
                bool canPlay = UnityEngine.Random.value < 0.8f;

                var btn = a.GetComponent<UIButton>();
                btn.enabled = canPlay;

                if (canPlay)
                {
                    a.color = btn.defaultColor;
                }
                else
                {
                    a.color = btn.disabledColor;
                }
            });
        }

        turnState = state;
        // Every turn change restarts the timer from zero.
        turnTime = 0f;
    }

    void Update()
    {
        turnTime += Time.deltaTime;

        // When 20 seconds pass the turn flips and ChangeTurnState zeroes turnTime, so the display
        // below shows the new side starting full.
        if (turnTime >= TurnDuration)
            ChangeTurnState(turnState == TurnState.Opponent ? TurnState.Player : TurnState.Opponent);

        UILabel activeLbl = (turnState == TurnState.Opponent) ? opponent_timer_label : player_timer_label;
        UISprite activeSpr = (turnState == TurnState.Opponent) ? opponent_timer_sprite : player_timer_sprite;

        // At turnTime 5, the fill is 0.75 and the label reads "15"; F0 rounds to a whole number.
        activeSpr.fillAmount = 1 - (turnTime / TurnDuration);
        activeLbl.text = (TurnDuration - turnTime).ToString("F0");
    }

    static Action<UISprite> amg = (a) => 
    {
        // Random.Range with int bounds excludes the upper bound, so the name is "1" through "7".
        a.spriteName = UnityEngine.Random.Range(1, 8).ToString();
    };
}
