using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Bridge, King, Preference and Pineapple played from the start against their scripts
/// (stubs/Server/data/games/13, 15, 19, 19-4, 20), and the rules the clients decide themselves.</summary>
public class MoreCardGameTests : PlayerTest
{
    const string BridgeBids = "panelGames/BridgeStakesMob/Stakes/", Pref = "panelGames/PreferenceUI/",
        PineUi = "UI Root/panelGames/PineappleUI/";

    void SignIn(string mail, string password, string wait = "wait 4")
    {
        Boot(true);
        Do("call UI Root/Loader UIScreenLoader.EnterMail " + mail, "call UI Root/Loader UIScreenLoader.EnterPass " + password,
           "call UI Root/Loader UIScreenLoader.TryEnter", wait);
    }

    /// <summary>The web build's random game of a type, from the games list.</summary>
    void WebRandomGame(int type, string wait)
    {
        Boot(false);
        Do("wait 2", "call MainMenu MainMenuPage.OnClickGame " + type, "wait 1", "call UI Root/TablesPage TablesPage.OpenRandomTab",
           "wait 1", "call UI Root/TablesPage TablesPage.RunRandomGame", wait);
    }

    /// <summary>The scene's cards, by the card each shows.</summary>
    static Card Face(string face)
    {
        return Host.Roots().SelectMany(r => r.GetComponentsInChildren<Card>()).First(c => c._type.ToString() == face);
    }

    static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

    /// <summary>A card played as a user plays it: a click lifts it, a second click plays it.</summary>
    void PlayCard(string face)
    {
        string path = PathOf(Face(face).transform);
        Do("click " + path, "wait 1", "click " + path, "wait 1");
    }

    /// <summary>The faces in a place ("pl01/all", "pl01/stake", "posClear"...), sorted.</summary>
    static string[] Faces(string path)
    {
        return Commands.Find(path).GetComponentsInChildren<Card>().Select(c => c._type.ToString()).OrderBy(s => s).ToArray();
    }

    static T Manager<T>(string name) where T : Component { return Commands.Find(name).GetComponent<T>(); }

    static object Invoke(object target, string method, params object[] args)
    {
        return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
    }

    static bool ButtonOn(string path) { return Commands.Find(path).GetComponent<UIButton>().enabled; }

    static void AssertWon(string score)
    {
        Assert.Equal("Победа!", Text("GUI/GameGUI/panelEnd/gs_stat/txt"));
        Assert.Equal(score, string.Join(",", Commands.Find("GUI/GameGUI/panelCount/grid").GetComponentsInChildren<UILabel>()
            .Skip(Commands.Find("GUI/GameGUI/panelCount/grid").GetComponentsInChildren<UILabel>().Length - score.Split(',').Length).Select(l => l.text)));
    }

    // ------------------------------------------------------------------ Bridge

    [Fact]
    public void BridgeAuctionMarksThePanelAndTheDeclarerPlaysTheDummy()
    {
        SignIn("tester@example.com", "tester123");
        Do("call MainManager MainManager.RunGame 13 \"\" Player", "wait 14", "click " + BridgeBids + "1_n", "wait 8");
        // 1NT (seat 1), 2C, pass, pass: every bid up to 2C is off, the calls stand in each seat's column.
        Assert.False(ButtonOn(BridgeBids + "2_c"));
        Assert.True(ButtonOn(BridgeBids + "2_d") && ButtonOn(BridgeBids + "n_a"));
        Assert.Equal(new[] { "1БК", "2", "Пас", "Пас" }, Enumerable.Range(1, 4).Select(i => Text("panelGames/BridgeStakesMob/txt_" + i + "/1/txt")));
        Assert.Equal("iconClubs", Commands.Find("panelGames/BridgeStakesMob/txt_2/1/Sprite").GetComponent<UISprite>().spriteName);

        // A refused bid brings the panel back.
        Do("click " + BridgeBids + "3_n", "wait 3");
        Assert.True(Shown("panelGames/BridgeStakesMob"));
        Do("click " + BridgeBids + "2_n", "wait 14");
        Assert.False(Shown("panelGames/BridgeStakesMob"));
        Assert.All(Commands.Find("pl03/all").GetComponentsInChildren<Card>(), c => Assert.True(c.bShow));

        PlayCard("h_2");
        Do("wait 6");
        PlayCard("h_a");
        Do("wait 8");
        PlayCard("s_6");
        Do("wait 3");
        Assert.Equal("all", Face("s_6").transform.parent.name);
        PlayCard("s_a");
        Do("wait 6");
        PlayCard("s_2");
        Do("wait 14");

        Assert.Equal(new[] { "c_2", "c_5", "c_9", "c_k", "d_3", "d_7", "d_q", "h_10", "h_4", "s_6", "s_j" }, Faces("pl01/all"));
        Assert.Equal(new[] { "h_2", "h_5", "h_a", "h_k", "s_2", "s_7", "s_8", "s_a" }, Faces("pl01/stake"));
        Assert.Equal(11, Faces("pl03/all").Length);
        AssertWon("120,0,120,0");
    }

    [Fact]
    public void BridgeSpectatorSeesTheTricksToTheEnd()
    {
        Boot(false, "test1");
        Do("wait 2", "call MainMenu MainMenuPage.OnClickGame 13", "call UI Root/TablesPage TablesPage.OpenTables", "wait 2.5",
           "call UI_RootPanels/panelTables/tab02/tables/grid/1,15,105/btn Events.TableBtn Смотреть", "wait 30");
        foreach (string seat in new[] { "pl01", "pl02", "pl03", "pl04" })
            Assert.Equal(11, Faces(seat + "/all").Length);
        Assert.Equal(new[] { "h_2", "h_5", "h_a", "h_k", "s_2", "s_7", "s_8", "s_a" }, Faces("pl01/stake"));
        AssertWon("120,0,120,0");
    }
}
