/*
 * Runs the rules in GlobalData, and the card helpers that use them, on bare GameObjects without
 * booting a build. Test parallelization is turned off for the whole assembly, so tests in every
 * class use Host one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The rules GlobalData carries, through the scripts that use them.</summary>
public class GameRulesTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so Host.Reset runs before every test.
    /// </summary>
    public GameRulesTests()
    {
        Host.Reset();
    }

    [Fact]
    public void RunGameMapsEachServerIdToItsGameAndBack()
    {
        // Ids 1 to 20 map to the names in this order. Each id must survive a round trip through
        // GetGameTypeById and GetGameType, and Non maps to 0.
        MainManager manager = new GameObject("MainManager").AddComponent<MainManager>();
        string[] names = { "Chess", "ChessGiveaway", "Checkers", "CheckersGiveaway", "CheckersTwoSteps", "Corners",
            "BackgammonShort", "Backgammon", "FoolClassic", "FoolTransfer", "Deberch", "Belot", "Bridge", "Thousand",
            "King", "Mahjong", "Reversi", "Domino", "Preference", "Pineapple" };
        for (int id = 1; id <= 20; id++)
        {
            manager.RunGame(id, "", BaseGame.ENTER_STATUS.Player);
            Assert.Equal(names[id - 1], manager._game.ToString());
            Assert.Equal(manager._game, GlobalData.GetGameTypeById(id));
            Assert.Equal(id, GlobalData.GetGameType(manager._game));
        }
        Assert.Equal(0, GlobalData.GetGameType(GlobalData.GAME_TYPE.Non));
    }

    /// <summary>
    /// The cards become children of one fresh "line1" object. Enum.Parse throws on a code the CARD
    /// enum does not have.
    /// </summary>
    static Card[] Row(params string[] codes)
    {
        GameObject row = new GameObject("line1");
        return codes.Select(code =>
        {
            GameObject go = new GameObject(code);
            go.transform.SetParent(row.transform);
            Card card = go.AddComponent<Card>();
            card._type = (GlobalData.CARD)Enum.Parse(typeof(GlobalData.CARD), code);
            return card;
        }).ToArray();
    }

    [Theory]
    [InlineData("NoCombo", "c_2", "d_7", "h_9", "s_j", "c_k")]
    [InlineData("NoCombo", "c_5", "d_5", "h_9")]
    [InlineData("Pair66", "c_6", "d_k", "h_6")]
    [InlineData("PairAA", "s_a", "c_3", "d_a", "h_8", "s_9")]
    [InlineData("Set222", "c_2", "d_2", "h_2")]
    [InlineData("SetQQQ", "c_q", "d_q", "h_q", "s_4", "c_9")]
    [InlineData("Straight", "c_5", "d_6", "h_7", "s_8", "c_9")]
    [InlineData("Straight", "c_a", "d_2", "h_3", "s_4", "c_5")]
    [InlineData("Flush", "h_2", "h_7", "h_9", "h_j", "h_k")]
    [InlineData("FullHouse", "c_3", "d_3", "h_3", "s_k", "c_k")]
    [InlineData("Four", "c_8", "d_8", "h_8", "s_8", "c_2")]
    [InlineData("StraightFlush", "d_9", "d_10", "d_j", "d_q", "d_8")]
    [InlineData("RoyalFlush", "s_10", "s_j", "s_q", "s_k", "s_a")]
    public void CheckCardsComboFindsEachKindOfRow(string combo, params string[] codes)
    {
        Card[] row = Row(codes);
        GlobalData.ComboResult result = GlobalData.CheckCardsCombo(row);
        Assert.Equal(combo, result.ComboType.ToString());
        // For a combo, result.cards must hold the whole row in any order, extra cards included.
        // For example, Pair66 also returns d_k.
        if (result.ComboType != GlobalData.CardCombo.NoCombo)
            Assert.Equal(row.OrderBy(c => c._type), result.cards.OrderBy(c => c._type));
    }

    [Fact]
    public void CheckCardsComboPutsTheCombinationFirst()
    {
        // Among five cards, the three kings come first, ahead of the 4 and the 9.
        GlobalData.ComboResult result = GlobalData.CheckCardsCombo(Row("c_4", "s_k", "d_k", "h_9", "c_k"));
        Assert.Equal(GlobalData.CardCombo.SetKKK, result.ComboType);
        Assert.Equal(new[] { "k", "k", "k" }, result.cards.Take(3).Select(c => c._type.ToString().Substring(2)));
    }

    [Fact]
    public void ServerCardCodesParseAndSortAHand()
    {
        FoolClassic fool = new GameObject("FoolClassic").AddComponent<FoolClassic>();
        // ParseCard is non-public and is called through reflection, so any exception it throws
        // arrives wrapped in TargetInvocationException.
        MethodInfo parse = typeof(BaseGame).GetMethod("ParseCard", BindingFlags.Instance | BindingFlags.NonPublic);
        string[] codes = { "s_a", "c_10", "h_6", "d_q", "c_j", "h_a", "n_a" };
        GlobalData.CARD[] parsed = codes.Select(c => (GlobalData.CARD)parse.Invoke(fool, new object[] { c })).ToArray();
        Assert.Equal(GlobalData.CARD.NoType, parsed[6]);
        Assert.Equal(codes.Take(6), parsed.Take(6).Select(c => c.ToString()));
        Assert.Throws<TargetInvocationException>(() => parse.Invoke(fool, new object[] { "x_1" }));

        List<Card> hand = Row(codes.Take(6).ToArray()).ToList();
        // The bounds are inclusive indices. The hand comes out by suit, then by rank within a
        // suit: c_10 before c_j, and h_6 before h_a.
        new GameObject("Deck").AddComponent<Deck>().SortingCards(hand, 0, hand.Count - 1);
        Assert.Equal(new[] { "c_10", "c_j", "d_q", "h_6", "h_a", "s_a" }, hand.Select(c => c._type.ToString()));
    }
}
