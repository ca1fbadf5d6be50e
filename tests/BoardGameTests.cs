using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The board games (Checkers with its giveaway and two-step variants, Reversi, long and short
/// Backgammon) played from the start against the server's scripts, and the rules the client decides itself.</summary>
public class BoardGameTests : PlayerTest
{
    const string Info = "UI Root/GameInfo", End = "GUI/GameGUI/panelEnd/gs_stat/txt";

    /// <summary>The row of a table in the web or mobile table list, by the table's id (the row's name holds it).</summary>
    static string Row(string grid, string table)
    {
        return grid + "/" + Commands.Find(grid).transform.Cast<Transform>().First(r => r.name.Split(',')[1] == table).name;
    }

    static MainManager Manager { get { return Commands.Find("MainManager").GetComponent<MainManager>(); } }

    void SignIn(string mail, string password)
    {
        Do("call UI Root/Loader UIScreenLoader.EnterMail " + mail, "call UI Root/Loader UIScreenLoader.EnterPass " + password,
           "call UI Root/Loader UIScreenLoader.TryEnter", "wait 4");
    }

    /// <summary>The web build: a random game of that type from its tables page, until its first lines are shown.</summary>
    void WebRandomGame(int type)
    {
        Boot(false);
        Do("wait 3", "call MainMenu MainMenuPage.OnClickGame " + type, "wait 2.5", "call UI Root/TablesPage TablesPage.OpenRandomTab",
           "call UI Root/TablesPage TablesPage.RunRandomGame");
        Do("wait 6");
    }

    /// <summary>The mobile build: a random game of the table game that the roulette shows.</summary>
    void MobileRandomGame(string game)
    {
        Boot(true);
        SignIn("tester@example.com", "tester123");
        Do("click UI Root/Main/btnTable", "wait 1");
        Do("click " + Roulette(game), "wait 2", "call " + Info + " UIScreenGameInfo.Btn_RandomGamePlayClicked");
        Do("wait 6");
    }

    /// <summary>A click on the board, as the start makes it.</summary>
    void Press(string path) { Do("click " + path); }

    /// <summary>The piece on a checkers or reversi cell, as the game's ray casts find it.</summary>
    static Shape At(string cell)
    {
        return Physics.Raycast(Commands.Find(cell).transform.position, Vector3.up, out RaycastHit hit) ? hit.collider.GetComponent<Shape>() : null;
    }

    /// <summary>"White Pawn", "Black No" (a king, or a reversi chip), or "" for an empty cell.</summary>
    static string Piece(string cell)
    {
        Shape shape = At(cell);
        return shape == null ? "" : shape._colorType + " " + shape._figure;
    }

    /// <summary>The pieces in each captured-pieces tray of that name (white's first).</summary>
    static int[] Taken(string tray)
    {
        return Host.Roots().Where(r => r.name == tray).Select(r => r.transform.Cast<Transform>().Count(c => c.GetComponent<Shape>() != null)).ToArray();
    }

    /// <summary>The backgammon board's points that hold checkers, e.g. "6b2" for two black checkers on point 6
    /// (26 is the bar), and the places they take on their points must run from 0 without a gap.</summary>
    static string Points()
    {
        Transform columns = Commands.Find("Desc2d/Colliders").transform;
        return string.Join(" ", Enumerable.Range(0, 27).Select(n =>
        {
            Shape[] shapes = columns.Find(n.ToString()).GetComponentsInChildren<Shape>();
            foreach (Shape s in shapes) Assert.Equal(n, s.transform.parent.GetComponent<Cell>()._x);
            Assert.Equal(Enumerable.Range(0, shapes.Length), shapes.Select(s => s.transform.parent.GetComponent<Cell>()._y).OrderBy(y => y));
            return shapes.Length == 0 ? null : n + (shapes[0]._colorType == GlobalData.FIGURE_COLOR.White ? "w" : "b") + shapes.Length;
        }).Where(p => p != null));
    }

    /// <summary>The face a die shows on top: the die's faces 1-6 lie on its local +z, -y, -x, +x, +y and -z sides.</summary>
    static int Face(string die)
    {
        Vector3[] sides = { Vector3.forward, Vector3.down, Vector3.left, Vector3.right, Vector3.up, Vector3.back };
        Transform t = Commands.Find(die).transform;
        return System.Array.FindIndex(sides, side => t.TransformDirection(side).y > 0.99f) + 1;
    }

    // ------------------------------------------------------------------ checkers

    [Fact]
    public void CheckersGameTakesThreePiecesAndCrownsTheLastJumpOnTheWeb()
    {
        WebRandomGame(3);
        Assert.Equal(24, Host.Roots().Count(r => r.name == "pawn"));
        Press("desc/e2");
        Press("desc/f3");
        Do("wait 5");
        Press("desc/f3");
        Press("desc/d5");
        Do("wait 6");
        Press("desc/g2");
        Press("desc/f3");
        Do("wait 5");
        // One path of two jumps, clicked cell by cell along the hints.
        Press("desc/f3");
        Press("desc/d5");
        Press("desc/b7");
        Do("wait 10");

        Assert.Equal(new[] { "White No", "", "", "", "Black Pawn" }, new[] { "desc/b7", "desc/d5", "desc/f3", "desc/e4", "desc/d7" }.Select(Piece));
        Assert.True(At("desc/b7").transform.Find("damka").gameObject.activeSelf);
        Assert.Equal(new[] { 1, 3 }, Taken("ShotDownList2d(Clone)"));
        Assert.Equal(20, Host.Roots().Count(r => r.name == "pawn"));
        Assert.Equal("Победа!", Text(End));
    }

    [Fact]
    public void CheckersGameComesBackOnTheWebWithThePlayerOnHisOwnSeat()
    {
        Boot(false, "hash_arkady");
        Do("wait 6");
        Assert.Equal(1, GlobalData.game_u);
        Press("desc/g2");
        Press("desc/f3");
        Do("wait 3");
        Assert.Contains("games/3/do_hod hash=hash_arkady gid=3003 hod=2-6,3-5 -> ok", Log.ToString());
        Assert.Equal("White Pawn", Piece("desc/f3"));
    }

    [Fact]
    public void GiveawayMatchPlaysItsSecondGameOnAFreshBoardOnMobile()
    {
        MobileRandomGame("Шашки\nподдавки");
        Press("desc/c2");
        Press("desc/d3");
        Do("wait 5");
        Press("desc/d3");
        Press("desc/b5");
        // Ivan takes back, the first game ends, and the second starts with the colours changed.
        Do("wait 14");
        Assert.Single(Host.Roots(), r => r.name == "desc");
        Assert.Equal(24, Host.Roots().Count(r => r.name == "pawn"));
        Assert.Equal(new[] { "White Pawn", "", "Black Pawn" }, new[] { "desc/d3", "desc/c2", "desc/b5" }.Select(Piece));
        // The player, black now, sees the board from his own side.
        Assert.Equal(180f, GameObject.FindGameObjectWithTag("GameCamera2D").transform.eulerAngles.y, 1);
        Press("desc/b5");
        Press("desc/c4");
        Do("wait 8");

        Assert.Equal(new[] { "White Pawn", "", "" }, new[] { "desc/b5", "desc/c4", "desc/d3" }.Select(Piece));
        Assert.Equal(new[] { 0, 1 }, Taken("ShotDownList2d(Clone)"));
        Assert.Equal("Ничья!", Text(End));
    }

    [Fact]
    public void TwoStepCheckersGameComesBackAfterSigningInAndGoesOn()
    {
        Boot(true);
        SignIn("zlata@example.com", "zlatapass1");
        Do("wait 4");
        Assert.Equal(GlobalData.GAME_TYPE.CheckersTwoSteps, Manager._game);
        Assert.Equal(new[] { "White Pawn", "White Pawn", "Black Pawn", "Black Pawn", "" }, new[] { "desc/d3", "desc/f3", "desc/c4", "desc/e4", "desc/b5" }.Select(Piece));
        Press("desc/d3");
        Press("desc/b5");
        Do("wait 5");
        Press("desc/d1");
        Press("desc/c2");
        Do("wait 8");

        Assert.Equal(new[] { "White Pawn", "", "", "White Pawn", "" }, new[] { "desc/b5", "desc/c4", "desc/d3", "desc/c2", "desc/d1" }.Select(Piece));
        Assert.Equal(new[] { 0, 1 }, Taken("ShotDownList2d(Clone)"));
        // The score table: the players' names once, the restored score, the game's.
        Assert.Equal(new[] { "Zlata Ivan", "0 0", "1 0" }, Commands.Find("GUI/GameGUI/panelCount/grid").transform.Cast<Transform>()
            .Select(r => r.Find("chet_1").GetComponent<UILabel>().text + " " + r.Find("chet_2").GetComponent<UILabel>().text));
        Assert.Equal("Победа!", Text(End));
    }

    // ------------------------------------------------------------------ reversi

    [Fact]
    public void ReversiGameComesBackAfterSigningInAndEachTapPlacesAChipThatTurnsItsLines()
    {
        Boot(true);
        SignIn("lada@example.com", "ladapass1");
        Do("wait 4");
        const string Desc = "ReversiDesc(Clone)/";
        Assert.Equal(new[] { "White No", "Black No", "Black No", "" }, new[] { "e2", "c5", "f5", "b6" }.Select(c => Piece(Desc + c)));
        Press(Desc + "b6");
        // Ivan passes, the turn comes back.
        Do("wait 6");
        Assert.Equal(new[] { "White No", "White No", "White No" }, new[] { "b6", "c5", "d4" }.Select(c => Piece(Desc + c)));
        Press(Desc + "g3");
        Do("wait 8");

        Assert.Equal(new[] { "White No", "White No", "Black No" }, new[] { "g3", "f3", "f5" }.Select(c => Piece(Desc + c)));
        Assert.Equal(new[] { "7", "4" }, new[] { Text("GUI/GameGUI/my/txtCount"), Text("GUI/GameGUI/3/txtCount") });
        Assert.Equal("Победа!", Text(End));
    }

    // ------------------------------------------------------------------ backgammon

    [Fact]
    public void LongBackgammonOnTheWebThrowsByAClickOnADieAndMovesByTheLargerDieWithATakeBack()
    {
        WebRandomGame(8);
        const string M = "BackgammonLongManager(Clone)", P = "Desc2d/Colliders/";
        Assert.Equal("12b15 24w15", Points());
        Do("wait 3");
        // The opening roll 5-3: the player's die is the higher one.
        Assert.Equal("Вы ходите первые!", Text("panelGames/NardsClaim/txt"));
        Press("dice01Parent/dice1");
        Do("wait 2");
        Press(P + "24/14/Checker2dWhite(Clone)");
        Do("wait 3");
        Press(P + "19/0/Checker2dWhite(Clone)");
        // Ivan plays 6-6 from his head, then the player's roll 4-1 comes.
        Do("wait 12");
        Assert.Equal("6b2 12b13 16w1 24w14", Points());
        Press("dice01Parent/dice1");
        Do("wait 2");
        Press(P + "24/13/Checker2dWhite(Clone)");
        Do("wait 3");
        Assert.True(Shown("panelGames/btnNadrsCansel"));
        Do("call " + M + " BackgammonManager.StepCansel", "wait 4");
        Assert.Equal("6b2 12b13 16w1 24w14", Points());
        Press(P + "24/13/Checker2dWhite(Clone)");
        Do("wait 3");
        Press(P + "16/0/Checker2dWhite(Clone)");
        Do("wait 10");

        Assert.Equal("6b2 12b13 15w1 20w1 24w13", Points());
        Assert.Equal(new[] { "13", "13" }, new[] { Text("panelGames/txtInfo_01"), Text("panelGames/txtInfo_02") });
        Assert.Equal("Победа!", Text(End));
    }

    [Fact]
    public void ShortBackgammonOnMobileWithSavedAutoDiceEntersFromTheBarAndHits()
    {
        // Saved on an earlier visit: dice thrown by themselves, and drawn flat.
        PlayerPrefs.SetInt(PlayerConf.SaveConf.ZarAuto.ToString(), 1);
        PlayerPrefs.SetInt(PlayerConf.SaveConf.Zar2D3D.ToString(), 1);
        MobileRandomGame("Нарды\nкороткие");
        const string P = "Desc2d/Colliders/";
        Assert.Equal("1b2 6w5 8w3 12b5 13w5 17b3 19b5 24w2", Points());
        Do("wait 5");
        Assert.True(Shown("dice01Parent_2D"));
        Assert.Equal(new[] { 6, 1 }, new[] { Face("dice01Parent_2D/dice"), Face("dice02Parent_2D/dice") });
        Press(P + "24/1/Checker2dWhite(Clone)");
        Do("wait 1");
        Press(P + "18/Quad");
        Do("wait 3");
        Press(P + "6/4/Checker2dWhite(Clone)");
        Do("wait 1");
        Press(P + "5/Quad");
        // Ivan hits the blot on 5 and plays 12-14; the player's 3-1 is thrown at once.
        Do("wait 14");
        Assert.Equal("1b1 5b1 6w4 8w3 12b4 13w5 14b1 17b3 18w1 19b5 24w1 26w1", Points());
        Assert.Equal(new[] { 3, 1 }, new[] { Face("dice01Parent_2D/dice"), Face("dice02Parent_2D/dice") });
        Press(P + "26/0/Checker2dWhite(Clone)");
        Do("wait 1");
        Press(P + "22/Quad");
        Do("wait 3");
        Press(P + "6/3/Checker2dWhite(Clone)");
        Do("wait 1");
        Press(P + "5/Quad");
        Do("wait 10");

        Assert.Equal("1b1 5w1 6w3 8w3 12b4 13w5 14b1 17b3 18w1 19b5 22w1 24w1 26b1", Points());
        Assert.Equal("Победа!", Text(End));
    }

    [Fact]
    public void SpectatorOfLongBackgammonSeesEachSidesCheckersTakeTheirOwnPlaces()
    {
        Boot(false, "test1");
        const string Grid = "UI_RootPanels/panelTables/tab02/tables/grid";
        Do("wait 3", "call MainMenu MainMenuPage.OnClickGame 8", "wait 2.5", "call UI Root/TablesPage TablesPage.OpenTables", "wait 2.5");
        Do("call " + Row(Grid, "64") + "/btn Events.TableBtn Смотреть", "wait 4");
        Assert.Equal(BaseGame.ENTER_STATUS.Guest, Manager._baseGame.enterStatus);
        // From the player's first turn: Ivan's 6-6 puts his second checker on his first one, the player takes back
        // and moves on.
        Do("wait 20");

        Assert.Equal("6b2 12b13 15w1 20w1 24w13", Points());
        Assert.Equal("Победа!", Text(End));
    }

    [Fact]
    public void SpectatorOfShortBackgammonSeesTheHitCheckerGoToTheBar()
    {
        Boot(true);
        SignIn("oleg@example.com", "olegpass1");
        const string Grid = Info + "/middlePanel/GameTable/GamesTableWrapper/grid";
        Do("click UI Root/Main/btnTable", "wait 1");
        Do("click " + Roulette("Нарды\nкороткие"), "wait 2", "call " + Info + " UIScreenGameInfo.SlideToLeft", "wait 1");
        // From the player on the bar: he enters, and hits Ivan's blot on 5.
        Do("click " + Row(Grid, "63") + "/btn_play", "wait 16");
        Assert.Equal(BaseGame.ENTER_STATUS.Guest, Manager._baseGame.enterStatus);

        Assert.Equal("1b1 5w1 6w3 8w3 12b4 13w5 14b1 17b3 18w1 19b5 22w1 24w1 26b1", Points());
    }

    [Fact]
    public void ReplayOfLongBackgammonFromTheBlackSeatKeepsOneSetOfCheckers()
    {
        Boot(false, "hash_ivan");
        const string Page = "GuiMenuController/ProfilePage";
        Do("wait 6", "call " + Page + " ProfilePage.onClickMyAva", "wait 2", "type " + Page + "/_modalProfile/_popupGameType Нарды длинные",
           "wait 1", "call " + Page + " ProfilePage.OnClickTab Tab_4", "wait 1", "call " + Page + " ProfilePage.OnSelectGameFromHistory 3008",
           "wait 1", "call " + Page + " ProfilePage.OnLookGameFromHistory");
        Do("wait 12");
        // Ivan's own game: the opening roll 5-3 gives the first move to the other side.
        Assert.Equal("Ходит ваш противник!", Text("panelGames/NardsClaim/txt"));
        Do("wait 25");

        Assert.Equal(BaseGame.ENTER_STATUS.History, Manager._baseGame.enterStatus);
        Assert.Equal("6b2 12b13 15w1 20w1 24w13", Points());
    }
}
