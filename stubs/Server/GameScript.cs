// Stand-in for the game server's game play: no rules, a game plays a script written by the tester.
//
// Script file: data/games/<game type id>.txt (9 = Fool classic, 18 = Domino, ...), and variants for a number of
// players, <type>-<players>.txt (taken by their game id, or for a new game of that many players). One entry a line, "key: value";
// blank lines and lines starting with '#' are skipped.
//   init: 1;500;2                  the init reply "seat;gameId;numPlayers"; gameId names the session
//   players: 1,3                   user id per seat (for games/dop/info); the playing user takes his own seat
//   guest: <state>                 the init_guest reply (start state of a spectator)
//   history: <state>               the init_history reply
//   restore: <state>               the init_restart reply; its '|' field 2 is the lid that play resumes after
//   step: lid;seat;payload;next    one do_wait line, exactly as the game manager parses it
//   expect: <move>                 the player's next move, the "hod" of do_hod ("*" takes any move)
//   view: <from> <reply>           the do_view reply for the hint asked with hod=<from> ("*" = any, "-" = no hod)
//                                  while the next expect is pending
// In guest, history and restore, "{me}" stands for the asking user's id.
//
// A session holds a cursor at the pending expect: do_wait returns the step lines before it whose lid is above the
// asked lid, joined by '\n'; do_hod answers "ok" to the expected move and moves the cursor to the next expect;
// any other move is refused. A spectator or a replay (no session) gets every step line after the asked lid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class GameScript
{
    class Item
    {
        public char Kind;   // 's' step, 'e' expect, 'v' view
        public string Text;
        public string Key;  // view: the hod it answers
        public int Lid;     // step: its lid
    }

    readonly List<Item> _items = new List<Item>();

    public string Init = "";
    public string Guest = "";
    public string History = "";
    public string Restore = "";
    public int[] Players = new int[0];

    /// <summary>The script for a game id, or (gid 0) for a new game of that many players: the type's variant
    /// for a number of players (<type>-<players>.txt, e.g. 19-4.txt) that names that game or has that many
    /// players, else the type's own script.</summary>
    public static GameScript Load(string dataDir, int type, int gid, int players)
    {
        for (int n = 2; n <= 4; n++)
        {
            GameScript variant = Load(dataDir, type, "-" + n);
            if (variant != null && (gid != 0 ? variant.Gid == gid : n == players))
                return variant;
        }
        return Load(dataDir, type);
    }

    /// <summary>The script of a game type (or of its variant), or null when there is none.</summary>
    public static GameScript Load(string dataDir, int type, string variant = "")
    {
        string path = Path.Combine(dataDir, "games", type + variant + ".txt");
        if (!File.Exists(path))
            return null;
        var script = new GameScript();
        foreach (string raw in File.ReadAllLines(path))
        {
            string line = raw.Trim();
            int colon = line.IndexOf(':');
            if (line.Length == 0 || line[0] == '#' || colon < 0)
                continue;
            string key = line.Substring(0, colon).Trim();
            string value = line.Substring(colon + 1).Trim();
            switch (key)
            {
                case "init": script.Init = value; break;
                case "guest": script.Guest = value; break;
                case "history": script.History = value; break;
                case "restore": script.Restore = value; break;
                case "players":
                    script.Players = value.Split(',').Select(s => int.Parse(s.Trim())).ToArray();
                    break;
                case "step":
                    script._items.Add(new Item { Kind = 's', Text = value, Lid = int.Parse(value.Split(';')[0]) });
                    break;
                case "expect":
                    script._items.Add(new Item { Kind = 'e', Text = value });
                    break;
                case "view":
                    int space = value.IndexOf(' ');
                    script._items.Add(new Item { Kind = 'v', Key = space < 0 ? value : value.Substring(0, space),
                        Text = space < 0 ? "" : value.Substring(space + 1).Trim() });
                    break;
                default:
                    throw new FormatException(path + ": unknown key '" + key + "'");
            }
        }
        return script;
    }

    /// <summary>The player's seat: the init reply's first field, a number or backgammon's "white"/"black".</summary>
    public int Seat { get { string s = Init.Split(';')[0]; return s == "white" ? 1 : s == "black" ? 2 : InitField(0); } }
    public int Gid { get { return InitField(1); } }
    public int NumPlayers { get { return InitField(2); } }

    int InitField(int i)
    {
        string[] f = Init.Split(';');
        int v;
        return f.Length > i && int.TryParse(f[i], out v) ? v : 0;
    }

    /// <summary>Index of the first expect at or after 'from', or the end.</summary>
    public int NextExpect(int from)
    {
        int i = from;
        while (i < _items.Count && _items[i].Kind != 'e')
            i++;
        return i;
    }

    /// <summary>The cursor of a game resumed after 'lid': the expects before the last step shown are done.</summary>
    public int ResumeAfter(int lid)
    {
        int last = _items.FindLastIndex(it => it.Kind == 's' && it.Lid <= lid);
        return NextExpect(last + 1);
    }

    /// <summary>The step lines before 'end' whose lid is above 'lid', joined by '\n'.</summary>
    public string Steps(int lid, int end)
    {
        return string.Join("\n", _items.Take(end).Where(it => it.Kind == 's' && it.Lid > lid).Select(it => it.Text));
    }

    public int Count { get { return _items.Count; } }

    public bool Accepts(int cursor, string hod)
    {
        return cursor < _items.Count && (_items[cursor].Text == "*" || _items[cursor].Text == hod);
    }

    /// <summary>The view reply for 'from' among the views before the pending expect at 'cursor'.</summary>
    public string View(int cursor, string from)
    {
        string key = string.IsNullOrEmpty(from) ? "-" : from;
        for (int i = Math.Min(cursor, _items.Count) - 1; i >= 0 && _items[i].Kind != 'e'; i--)
        {
            if (_items[i].Kind == 'v' && (_items[i].Key == "*" || _items[i].Key == key))
                return _items[i].Text;
        }
        return "";
    }

    /// <summary>The lid a restore state resumes after (its '|' field 2).</summary>
    public int RestoreLid()
    {
        string[] f = Restore.Split('|');
        int lid;
        return f.Length > 2 && int.TryParse(f[2], out lid) ? lid : 0;
    }
}

/// <summary>One user's game: a script played from that user's seat.</summary>
public class GameSession
{
    public GameScript Script;
    public int User;
    public int Type;
    public int Gid;
    public int Seat;
    /// <summary>Index of the pending expect in the script.</summary>
    public int Cursor;
    /// <summary>The tournament this game is played in, or -1.</summary>
    public int Tournament = -1;

    public GameSession(GameScript script, int user, int type, int cursor)
    {
        Script = script;
        User = user;
        Type = type;
        Gid = script.Gid;
        Seat = script.Seat;
        Cursor = script.NextExpect(cursor);
    }

    public string Wait(int lid)
    {
        return Script.Steps(lid, Cursor);
    }

    public bool Move(string hod)
    {
        if (!Script.Accepts(Cursor, hod))
            return false;
        Cursor = Script.NextExpect(Cursor + 1);
        return true;
    }

    public string View(string from)
    {
        return Script.View(Cursor, from);
    }
}
