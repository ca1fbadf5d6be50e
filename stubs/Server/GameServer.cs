// Stand-in for the game server (api.php and the picture site): plain-text replies in the formats the client parses,
// from state seeded by data/seed.json and changed by what the client posts. Games play scripts (see GameScript.cs).
// Real-money billing is not here: the web page and the billing plug-in sell coins, this server never does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class GameServer : IDisposable
{
    readonly string _dataDir;
    readonly ServerData _data;
    readonly object _lock = new object();
    readonly byte[] _png = BlankPng(50, 50);
    HttpListener _listener;
    Thread _thread;

    /// <summary>Running games by (user, game id).</summary>
    readonly Dictionary<(int, int), GameSession> _sessions = new Dictionary<(int, int), GameSession>();
    /// <summary>Random-game searches: user → game type.</summary>
    readonly Dictionary<int, int> _searches = new Dictionary<int, int>();
    /// <summary>user -> the players of the game he searched last (games_go cp), which picks a script variant.</summary>
    readonly Dictionary<int, int> _searchPlayers = new Dictionary<int, int>();
    /// <summary>Games ready to start (a full table): (user, game type).</summary>
    readonly HashSet<(int, int)> _ready = new HashSet<(int, int)>();
    /// <summary>The tournament whose game a user was told to start.</summary>
    readonly Dictionary<int, int> _tournamentGame = new Dictionary<int, int>();
    /// <summary>Spectators by game id.</summary>
    readonly Dictionary<int, List<int>> _guests = new Dictionary<int, List<int>>();

    public int Port { get; private set; }
    public string Url { get { return "http://127.0.0.1:" + Port; } }

    public GameServer(string dataDir)
    {
        _dataDir = dataDir;
        _data = ServerData.Load(Path.Combine(dataDir, "seed.json"));
    }

    /// <summary>Listens on 127.0.0.1:port (0 = a free port).</summary>
    public void Start(int port)
    {
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        Port = port;
        _listener = new HttpListener();
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        _thread = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
        _thread.Start();
    }

    public void Dispose()
    {
        if (_listener == null)
            return;
        _listener.Close();
        _listener = null;
        _thread.Join(2000);
    }

    void Serve()
    {
        HttpListener listener = _listener;
        while (true)
        {
            HttpListenerContext ctx;
            try
            {
                ctx = listener.GetContext();
            }
            catch (Exception)
            {
                return; // stopped
            }
            try
            {
                Respond(ctx);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("server: " + e);
                try { ctx.Response.StatusCode = 500; ctx.Response.Close(); } catch (Exception) { }
            }
        }
    }

    void Respond(HttpListenerContext ctx)
    {
        HttpListenerRequest req = ctx.Request;
        byte[] body;
        if (req.HttpMethod == "POST")
        {
            string posted;
            using (var reader = new StreamReader(req.InputStream, Encoding.UTF8))
                posted = reader.ReadToEnd();
            Dictionary<string, string> form = ParseForm(posted);
            string reply;
            lock (_lock)
                reply = Answer(form);
            Console.Error.WriteLine("server: " + Describe(form) + " -> " + Short(reply));
            body = Encoding.UTF8.GetBytes(reply);
            ctx.Response.ContentType = "text/plain; charset=utf-8";
        }
        else
        {
            Console.Error.WriteLine("server: GET " + req.Url.AbsolutePath + " -> blank png");
            body = _png;
            ctx.Response.ContentType = "image/png";
        }
        ctx.Response.ContentLength64 = body.Length;
        ctx.Response.OutputStream.Write(body, 0, body.Length);
        ctx.Response.Close();
    }

    static Dictionary<string, string> ParseForm(string posted)
    {
        var form = new Dictionary<string, string>();
        foreach (string pair in posted.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = pair.IndexOf('=');
            string key = Uri.UnescapeDataString((eq < 0 ? pair : pair.Substring(0, eq)).Replace('+', ' '));
            form[key] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
        }
        return form;
    }

    static string Describe(Dictionary<string, string> form)
    {
        string name = Get(form, "api") + "/" + (form.ContainsKey("api_2") ? form["api_2"] + "/" : "") + Get(form, "func");
        string rest = string.Join(" ", form.Where(kv => kv.Key != "api" && kv.Key != "api_2" && kv.Key != "func")
            .Select(kv => kv.Key + "=" + kv.Value));
        return Short(name + " " + rest);
    }

    static string Short(string s)
    {
        s = s.Replace("\n", "\\n");
        return s.Length > 200 ? s.Substring(0, 200) + "..." : s;
    }

    static string Get(Dictionary<string, string> form, string key)
    {
        string v;
        return form.TryGetValue(key, out v) ? v : "";
    }

    static int Int(Dictionary<string, string> form, string key, int def = 0)
    {
        int v;
        return int.TryParse(Get(form, key), out v) ? v : def;
    }

    /// <summary>Text that a ';', '|', "&lt;!&gt;" or line split would cut is made harmless.</summary>
    static string Clean(string s)
    {
        return (s ?? "").Replace("<!>", " ").Replace(';', ' ').Replace('|', ' ').Replace('\n', ' ');
    }

    // ------------------------------------------------------------------ dispatch

    string Answer(Dictionary<string, string> f)
    {
        UserRecord me = _data.ByHash(Get(f, "hash"));
        string func = Get(f, "func");
        string api2 = Get(f, "api_2");
        switch (Get(f, "api"))
        {
            case "user": return User(func, f, me);
            case "games":
                if (api2 == "main") return GamesMain(func, f, me);
                if (api2 == "dop") return GamesDop(func, f, me);
                int type;
                if (int.TryParse(api2, out type)) return Game(type, func, f, me);
                break;
            case "stols": return Tables(func, f, me);
            case "tournaments": return Tournaments(func, f, me);
            case "chat": return Chat(func, f, me);
            case "message": return Messages(func, f, me);
            case "shop": return Shop(func, f, me);
            case "gifts": return Gifts(func, f, me);
            case "quest": return Quest(func, me);
        }
        Console.Error.WriteLine("server: unknown api " + Get(f, "api") + "/" + api2);
        return "";
    }

    // ------------------------------------------------------------------ user

    string User(string func, Dictionary<string, string> f, UserRecord me)
    {
        // Sign-in needs no hash.
        switch (func)
        {
            case "glid_auth":
            {
                string mail = Get(f, "mail");
                UserRecord u = _data.Users.FirstOrDefault(x => string.Equals(x.Mail, mail, StringComparison.OrdinalIgnoreCase)
                    && x.Password == Get(f, "password"));
                return u == null ? "error" : SignedIn(u);
            }
            case "glid_reg":
                return Register(Get(f, "login"), Get(f, "mail"), Get(f, "password"));
            case "vk_auth":
            {
                // VK is not reached: a code signs in only if the seed lists it.
                string code = Get(f, "code");
                UserRecord u = _data.Users.FirstOrDefault(x => x.VkCodes.Contains(code));
                return u == null ? "error" : SignedIn(u);
            }
        }
        if (me == null)
            return func == "info" ? "auth_error" : "";
        UserRecord guid = _data.ById(Int(f, "guid", -1));
        string tid = Int(f, "tid").ToString();
        switch (func)
        {
            case "update":
                me.LastSeen = DateTime.UtcNow;
                return "1";
            case "glid_exit":
                me.Online = false;
                me.LastSeen = DateTime.MinValue;
                return "ok";
            case "auth":
                return "ok," + me.Login + "," + me.Ava;
            case "auth_info":
            {
                GameSession live = _sessions.Values.LastOrDefault(s => s.User == me.Id);
                if (live != null)
                    return "1," + live.Type + "," + live.Gid;
                return me.Restore == null ? "" : "1," + me.Restore.Type + "," + me.Restore.Gid;
            }
            case "info":
                return me.Rating + ";" + me.Heat + ";0;" + me.Dolphins + ";" + me.Energy + ";" + me.Pro + ";" + me.Id;
            case "is_admin":
                return me.Admin ? "1" : "0";
            case "online":
                return _data.Users.Count(_data.IsOnline).ToString();
            case "message_count":
                return _data.Messages.Count(m => m.To == me.Id && !m.Read).ToString();
            case "users_list":
                return string.Join(";", _data.Users.Select(u => u.Id + "," + u.Login + "," + u.Ava));
            case "user_params_get":
                return me.Params;
            case "user_params_set":
                me.Params = Get(f, "value");
                return "ok";
            case "bonus":
                return DailyBonus(me);
            case "user_info":
                return guid == null ? "" : guid.Login + ";" + guid.Ava;
            case "info_profile":
                return guid == null ? "" : guid.Login + ";" + guid.Ava + ";" + guid.Rating + ";" + guid.Heat + ";" + guid.Friends.Count
                    + ";" + (guid.Pro > -1 ? 1 : 0) + ";" + (_data.IsOnline(guid) ? 1 : 0) + ";" + Clean(guid.About);
            case "info_profile_stat":
                return guid == null ? "" : Lookup(guid.Stats, tid) ?? "0;0;0;0";
            case "info_profile_achievements":
                return guid == null ? "" : Lookup(guid.Achievements, tid) ?? Lookup(guid.Achievements, "0") ?? "";
            case "users_games_list":
                return guid == null ? "" : Lookup(guid.History, tid) ?? "";
            case "user_top":
                return Top(Int(f, "tid"), Int(f, "list"), me);
            case "friends_add":
                if (guid == null || guid == me)
                    return "error";
                // Friendship goes both ways, as in the seed: each sees the other in his list.
                if (!me.Friends.Contains(guid.Id))
                    me.Friends.Add(guid.Id);
                if (!guid.Friends.Contains(me.Id))
                    guid.Friends.Add(me.Id);
                QuestDone(me, 1);
                return "ok";
            case "friends_del":
                if (guid == null)
                    return "error";
                me.Friends.Remove(guid.Id);
                guid.Friends.Remove(me.Id);
                return "ok";
            case "friends_isset":
                return guid != null && me.Friends.Contains(guid.Id) ? "yes" : "no";
            case "like_isset":
                return guid != null && guid.LikedBy.Contains(me.Id) ? "yes" : "no";
            case "like_add":
                if (guid == null || guid == me)
                    return "error";
                if (!guid.LikedBy.Contains(me.Id))
                {
                    guid.LikedBy.Add(me.Id);
                    guid.Heat++;
                    me.LikesGiven++;
                    if (me.LikesGiven >= 3)
                        QuestDone(me, 4);
                }
                return "ok";
        }
        Console.Error.WriteLine("server: unknown user/" + func);
        return "";
    }

    static string Lookup(Dictionary<string, string> map, string key)
    {
        string v;
        return map.TryGetValue(key, out v) ? v : null;
    }

    static string SignedIn(UserRecord u)
    {
        return "ok," + u.Hash + "," + u.Login + "," + u.Ava;
    }

    /// <summary>glid_reg: "error,N" with 1 mail in use, 2 password shorter than 8, 3 bad mail, 4 login shorter than 3.</summary>
    string Register(string login, string mail, string password)
    {
        int at = mail.IndexOf('@');
        if (at < 1 || mail.IndexOf('.', at) < at + 2 || mail.EndsWith(".") || mail.Contains(' '))
            return "error,3";
        if (_data.Users.Any(u => string.Equals(u.Mail, mail, StringComparison.OrdinalIgnoreCase)))
            return "error,1";
        // Logins also go in ','-separated lists.
        login = Clean(login).Replace(',', ' ').Trim();
        if (login.Length < 3)
            return "error,4";
        if (password.Length < 8)
            return "error,2";
        int id = _data.Users.Max(u => u.Id) + 1;
        var user = new UserRecord
        {
            Id = id, Login = login, Mail = mail, Password = password, Hash = Guid.NewGuid().ToString("N"),
            Ava = "/ava/" + id + ".png", Dolphins = _data.NewUser.Dolphins, Energy = _data.NewUser.Energy, Pro = -1,
            FreeChipsAt = DateTime.UtcNow
        };
        _data.Users.Add(user);
        return SignedIn(user);
    }

    /// <summary>The day of a bonus due (granted now), or "no".</summary>
    string DailyBonus(UserRecord me)
    {
        if (me.BonusTaken || me.BonusDay < 1 || me.BonusDay > _data.Bonus.Count)
            return "no";
        me.BonusTaken = true;
        Grant(me, _data.Bonus[me.BonusDay - 1], me.Pro > -1 ? 2 : 1);
        return me.BonusDay.ToString();
    }

    static void Grant(UserRecord u, Prize p, int times)
    {
        u.Dolphins += p.Dolphins * times;
        u.Energy += p.Energy * times;
        if (p.Pro > 0)
            u.Pro = Math.Max(u.Pro, 0) + p.Pro * times;
    }

    int[] Level(UserRecord u, int tid)
    {
        int[] l;
        return u.Levels.TryGetValue(tid.ToString(), out l) && l.Length == 3 ? l : new[] { 1, 0, 100 };
    }

    /// <summary>Rows "rank;id;login;ava;level;exp;expNext" joined by '|': list 1 the top 100, list 2 around me.</summary>
    string Top(int tid, int list, UserRecord me)
    {
        List<UserRecord> order = _data.Users.Where(u => !u.Staff).OrderByDescending(u => Level(u, tid)[0]).ThenByDescending(u => Level(u, tid)[1])
            .ThenBy(u => u.Id).ToList();
        int mine = order.IndexOf(me);
        int from = list == 1 ? 0 : Math.Max(0, mine - 5);
        int to = list == 1 ? Math.Min(order.Count, 100) : Math.Min(order.Count, mine + 6);
        var rows = new List<string>();
        for (int i = from; i < to; i++)
        {
            UserRecord u = order[i];
            int[] l = Level(u, tid);
            rows.Add((i + 1) + ";" + u.Id + ";" + u.Login + ";" + u.Ava + ";" + l[0] + ";" + l[1] + ";" + l[2]);
        }
        return string.Join("|", rows);
    }

    // ------------------------------------------------------------------ quests

    void QuestDone(UserRecord u, int task)
    {
        if (u.Quest == task + "-0")
            u.Quest = task + "-1";
    }

    string Quest(string func, UserRecord me)
    {
        if (me == null)
            return "";
        if (func == "info")
            return me.Quest;
        if (func == "prize")
        {
            string[] q = me.Quest.Split('-');
            int task;
            if (q.Length != 2 || q[1] != "1" || !int.TryParse(q[0], out task) || task < 1 || task > _data.Quests.Count)
                return "no";
            Grant(me, _data.Quests[task - 1], 1);
            me.Quest = task < _data.Quests.Count ? (task + 1) + "-0" : "na";
            return "ok";
        }
        Console.Error.WriteLine("server: unknown quest/" + func);
        return "";
    }

    // ------------------------------------------------------------------ games/main, games/dop

    int Playing(int type)
    {
        return (type >= 1 && type <= _data.GamesPlayers.Length ? _data.GamesPlayers[type - 1] : 0)
            + _sessions.Values.Count(s => s.Type == type);
    }

    /// <summary>A bet label "100", "2.5k", "10m" in chips.</summary>
    static long BetChips(string bet)
    {
        if (string.IsNullOrEmpty(bet))
            return 0;
        double mul = bet.EndsWith("k") ? 1e3 : bet.EndsWith("m") ? 1e6 : 1;
        double v;
        return double.TryParse(mul > 1 ? bet.Substring(0, bet.Length - 1) : bet, NumberStyles.Float, CultureInfo.InvariantCulture, out v)
            ? (long)(v * mul) : 0;
    }

    string GamesMain(string func, Dictionary<string, string> f, UserRecord me)
    {
        if (me == null)
            return "";
        int tid = Int(f, "tid");
        switch (func)
        {
            case "games_players":
                return string.Join(";", Enumerable.Range(1, 20).Select(Playing));
            case "games_info":
            {
                // "level;players;exp;expNext" as PreLoadGame and ProfilePage read it.
                int[] l = Level(me, tid);
                return l[0] + ";" + Playing(tid) + ";" + l[1] + ";" + l[2];
            }
            case "games_go":
                if (me.Energy < BetChips(Get(f, "chips")))
                    return "energy_low";
                _searches[me.Id] = tid;
                _searchPlayers[me.Id] = Int(f, "cp");
                return "ok";
            case "games_check":
                if (_ready.Remove((me.Id, tid)))
                    return "ok";
                if (_searches.ContainsKey(me.Id) && _searches[me.Id] == tid)
                {
                    // The opponents are the script's: the game starts as soon as there is one.
                    if (GameScript.Load(_dataDir, tid) == null)
                    {
                        Console.Error.WriteLine("server: no script data/games/" + tid + ".txt: no opponent is found");
                        return "0";
                    }
                    _searches.Remove(me.Id);
                    return "ok";
                }
                return _data.Tables.Any(t => t.Tid == tid && t.Seats.Contains(me.Id)) ? "0" : "-1";
            case "games_exit":
                _searches.Remove(me.Id);
                return "ok";
        }
        Console.Error.WriteLine("server: unknown games/main/" + func);
        return "";
    }

    string GamesDop(string func, Dictionary<string, string> f, UserRecord me)
    {
        if (me == null)
            return "";
        int gid = Int(f, "gid");
        switch (func)
        {
            case "info":
            {
                // "nick,avatarPath,userId" of the player on seat u; "" for a seat the game does not have.
                int seat = Int(f, "u");
                GameSession s;
                _sessions.TryGetValue((me.Id, gid), out s);
                GameScript script = s != null ? s.Script : GameScript.Load(_dataDir, Int(f, "tid"), gid, 0);
                if (script == null || seat < 1 || seat > script.NumPlayers)
                    return "";
                UserRecord u = s != null && s.Seat == seat ? me
                    : seat <= script.Players.Length ? _data.ById(script.Players[seat - 1]) : null;
                return u == null ? "AI,,0" : u.Login + "," + u.Ava + "," + u.Id;
            }
            case "guests":
            {
                List<int> ids;
                return _guests.TryGetValue(gid, out ids) ? string.Join(",", ids) : "";
            }
        }
        Console.Error.WriteLine("server: unknown games/dop/" + func);
        return "";
    }

    // ------------------------------------------------------------------ games/<type>

    string Game(int type, string func, Dictionary<string, string> f, UserRecord me)
    {
        if (me == null)
            return "";
        int gid = Int(f, "gid");
        GameSession session;
        _sessions.TryGetValue((me.Id, gid), out session);
        int players;
        _searchPlayers.TryGetValue(me.Id, out players);
        GameScript script = session != null ? session.Script : GameScript.Load(_dataDir, type, gid, players);
        switch (func)
        {
            case "init":
            {
                if (script == null)
                {
                    Console.Error.WriteLine("server: no script data/games/" + type + ".txt: the game does not start");
                    return "";
                }
                session = StartSession(me, type, script, 0);
                int tour;
                if (_tournamentGame.TryGetValue(me.Id, out tour))
                {
                    session.Tournament = tour;
                    _tournamentGame.Remove(me.Id);
                }
                return script.Init;
            }
            case "do_wait":
                return session != null ? session.Wait(Int(f, "lid", -1)) : script != null ? script.Steps(Int(f, "lid", -1), script.Count) : "";
            case "do_hod":
                return session != null && session.Move(Get(f, "hod")) ? "ok" : "error";
            case "do_view":
                return session != null ? session.View(Get(f, "hod")) : "";
            case "exit":
                EndGame(me, gid, session);
                return "ok";
            case "init_guest":
                if (script == null)
                    return "";
                if (!_guests.ContainsKey(gid))
                    _guests[gid] = new List<int>();
                if (!_guests[gid].Contains(me.Id))
                    _guests[gid].Add(me.Id);
                return Mine(script.Guest, me);
            case "init_history":
                if (script == null)
                    return "";
                return Mine(script.History, me);
            case "init_restart":
                if (script == null)
                    return "";
                StartSession(me, type, script, script.ResumeAfter(script.RestoreLid()));
                me.Restore = null;
                return Mine(script.Restore, me);
        }
        Console.Error.WriteLine("server: unknown games/" + type + "/" + func);
        return "";
    }

    static string Mine(string state, UserRecord me)
    {
        return state.Replace("{me}", me.Id.ToString());
    }

    GameSession StartSession(UserRecord me, int type, GameScript script, int cursor)
    {
        var session = new GameSession(script, me.Id, type, cursor);
        _sessions.Remove((me.Id, session.Gid));
        _sessions[(me.Id, session.Gid)] = session;
        return session;
    }

    /// <summary>The user leaves game gid (exit or give up): his session ends, as do his seat and spectating.</summary>
    void EndGame(UserRecord me, int gid, GameSession session)
    {
        _sessions.Remove((me.Id, gid));
        if (session != null && session.Tournament != -1)
        {
            TournamentRecord t = _data.Tournaments.FirstOrDefault(x => x.Id == session.Tournament);
            if (t != null)
                t.Done.Add(me.Id);
        }
        foreach (TableRecord t in _data.Tables.Where(t => t.GameId == gid && gid != 0).ToList())
            Stand(t, me);
        List<int> guests;
        if (_guests.TryGetValue(gid, out guests))
            guests.Remove(me.Id);
    }

    // ------------------------------------------------------------------ stols (tables)

    static string TableLine(TableRecord t)
    {
        return t.Id + "," + t.Max + "," + t.Seats.Count(s => s != 0) + "," + string.Join(",", t.Seats) + "," + t.GameId + "," + t.Bet;
    }

    void Stand(TableRecord t, UserRecord me)
    {
        for (int i = 0; i < t.Seats.Length; i++)
            if (t.Seats[i] == me.Id)
                t.Seats[i] = 0;
        _ready.Remove((me.Id, t.Tid));
        if (t.Seats.All(s => s == 0))
            _data.Tables.Remove(t);
        else if (t.Seats.Count(s => s != 0) < t.Max)
            t.GameId = 0;
    }

    /// <summary>A full table starts its game (when the game type has a script).</summary>
    void CheckFull(TableRecord t)
    {
        if (t.Seats.Count(s => s != 0) < t.Max)
            return;
        GameScript script = GameScript.Load(_dataDir, t.Tid);
        if (script == null)
            return;
        t.GameId = script.Gid;
        foreach (int uid in t.Seats.Where(s => s != 0))
            _ready.Add((uid, t.Tid));
    }

    string Tables(string func, Dictionary<string, string> f, UserRecord me)
    {
        if (me == null)
            return "";
        TableRecord table = _data.Tables.FirstOrDefault(t => t.Id == Int(f, "sid", -1));
        switch (func)
        {
            case "list":
            {
                int tid = Int(f, "tid");
                return string.Join(";", _data.Tables.Where(t => t.Tid == tid).Select(TableLine));
            }
            case "create":
            {
                string bet = Get(f, "chips");
                if (me.Energy < BetChips(bet))
                    return "energy_low";
                foreach (TableRecord t in _data.Tables.Where(t => t.Seats.Contains(me.Id)).ToList())
                    Stand(t, me);
                var created = new TableRecord
                {
                    Id = _data.Tables.Count == 0 ? 1 : _data.Tables.Max(t => t.Id) + 1,
                    Tid = Int(f, "tid"), Max = Math.Clamp(Int(f, "cp", 2), 1, 4), Bet = bet.Length == 0 ? "0" : bet
                };
                created.Seats[0] = me.Id;
                _data.Tables.Add(created);
                CheckFull(created);
                return "ok," + created.Id;
            }
            case "add":
            {
                if (table == null || table.Seats.Contains(me.Id))
                    return "error";
                int free = Array.IndexOf(table.Seats, 0);
                if (free < 0 || free >= table.Max)
                    return "error";
                if (me.Energy < BetChips(table.Bet))
                    return "energy_low";
                foreach (TableRecord t in _data.Tables.Where(t => t.Seats.Contains(me.Id)).ToList())
                    Stand(t, me);
                table.Seats[free] = me.Id;
                CheckFull(table);
                return "ok";
            }
            case "exit":
                if (table != null)
                    Stand(table, me);
                return "ok";
            case "info":
                return table == null ? "" : TableLine(table);
        }
        Console.Error.WriteLine("server: unknown stols/" + func);
        return "";
    }

    // ------------------------------------------------------------------ tournaments

    string Tournaments(string func, Dictionary<string, string> f, UserRecord me)
    {
        if (me == null)
            return "";
        int tid = Int(f, "tid");
        TournamentRecord t = _data.Tournaments.FirstOrDefault(x => x.Id == tid);
        switch (func)
        {
            case "get_list":
                // tid is a game type here.
                return string.Join(";", _data.Tournaments.Where(x => x.Tid == tid).Select(x => x.Id + "," + x.Max + "," + x.Players.Count));
            case "go":
                if (t == null || t.Players.Count >= t.Max)
                    return "error";
                if (!t.Players.Contains(me.Id))
                    t.Players.Add(me.Id);
                t.Done.Remove(me.Id);
                if (t.Players.Count == t.Max)
                    foreach (int uid in t.Players)
                        t.Ready.Add(uid);
                return "ok";
            case "exit":
                if (t != null)
                {
                    t.Players.Remove(me.Id);
                    t.Ready.Remove(me.Id);
                }
                return "ok";
            case "check":
                // Over for him: played out, or the tournament has its winner.
                if (t == null || t.Done.Contains(me.Id) || t.Winner != 0)
                    return "not";
                if (t.Ready.Remove(me.Id))
                {
                    _tournamentGame[me.Id] = t.Id;
                    return "ok";
                }
                return "wait";
            case "get_info":
            {
                if (t == null)
                    return "";
                // "max,winner;a,b|c,d[;later rounds]": the first round pairs the players in order, 0 = empty.
                var pairs = new List<string>();
                for (int i = 0; i + 1 < t.Max; i += 2)
                    pairs.Add(Seat(t, i) + "," + Seat(t, i + 1));
                return t.Max + "," + t.Winner + ";" + string.Join("|", pairs) + string.Concat(t.Rounds.Select(r => ";" + r));
            }
        }
        Console.Error.WriteLine("server: unknown tournaments/" + func);
        return "";
    }

    static int Seat(TournamentRecord t, int i)
    {
        return i < t.Players.Count ? t.Players[i] : 0;
    }

    // ------------------------------------------------------------------ chat

    string People(IEnumerable<UserRecord> users)
    {
        return string.Join(";", users.Select(u => u.Id + "," + u.Login + "," + u.Ava));
    }

    string Chat(string func, Dictionary<string, string> f, UserRecord me)
    {
        if (me == null)
            return "";
        int gt = Int(f, "gt");
        int gid = Int(f, "gid");
        switch (func)
        {
            case "get_chat":
            {
                // "|id;time;login;text;avaPath;userId|...|", oldest first; the first read gets the last 30.
                int lid = Int(f, "lid");
                List<ChatRecord> lines = _data.Chat.Where(c => c.Gt == gt && c.Gid == gid && c.Id > lid).ToList();
                if (lid <= 0)
                    lines = lines.Skip(Math.Max(0, lines.Count - 30)).ToList();
                if (lines.Count == 0)
                    return "not";
                return "|" + string.Join("|", lines.Select(c =>
                {
                    UserRecord u = _data.ById(c.User);
                    return c.Id + ";" + c.Time + ";" + (u == null ? "" : u.Login) + ";" + c.Text + ";" + (u == null ? "" : u.Ava) + ";" + c.User;
                })) + "|";
            }
            case "add_chat":
            {
                string text = Clean(Get(f, "text"));
                if (text.Trim().Length == 0)
                    return "error";
                _data.Chat.Add(new ChatRecord
                {
                    Id = _data.Chat.Count == 0 ? 1 : _data.Chat.Max(c => c.Id) + 1, Gt = gt, Gid = gid, User = me.Id,
                    Time = DateTime.Now.ToString("HH:mm", CultureInfo.InvariantCulture), Text = text
                });
                return "ok";
            }
            case "get_chat_list":
            {
                // list 1 all, 2 friends, 3 team: the users online.
                int list = Int(f, "list");
                string people = People(_data.Users.Where(u => _data.IsOnline(u) && (list != 2 || me.Friends.Contains(u.Id))));
                return people.Length == 0 ? "not" : people;
            }
            case "get_footer_list":
                return People(Footer(Int(f, "list"), me).Where(u => Int(f, "online") == 0 || _data.IsOnline(u)));
        }
        Console.Error.WriteLine("server: unknown chat/" + func);
        return "";
    }

    /// <summary>The footer tabs: 1 this chat, 2 friends (FriendListPage and the contacts ask list 2), 3 open chat,
    /// 4 rating, 5 stars (heat), 6 visitors, 7 who gave me gifts.</summary>
    IEnumerable<UserRecord> Footer(int list, UserRecord me)
    {
        switch (list)
        {
            case 2: return me.Friends.Select(_data.ById).Where(u => u != null);
            case 4: return _data.Users.OrderByDescending(u => u.Rating);
            case 5: return _data.Users.OrderByDescending(u => u.Heat);
            case 6: return _data.Users.Where(u => u != me);
            case 7: return _data.SentGifts.Where(g => g.To == me.Id).Select(g => _data.ById(g.From)).Where(u => u != null).Distinct();
            default: return _data.Users.Where(_data.IsOnline);
        }
    }

    // ------------------------------------------------------------------ private messages

    string MessageLine(MessageRecord m, UserRecord shown)
    {
        return m.Id + "<!>" + shown.Id + "<!>" + shown.Login + "<!>" + shown.Ava + "<!>" + m.Date + "<!>" + m.Text;
    }

    string Messages(string func, Dictionary<string, string> f, UserRecord me)
    {
        if (me == null)
            return "";
        int uid = Int(f, "uid");
        switch (func)
        {
            case "get_list":
            {
                // One record per partner: his last message with him and the unread count,
                // "id<!>partnerId<!>login<!>ava<!>date<!>text<!>0<!>unread".
                var rows = new List<string>();
                foreach (IGrouping<int, MessageRecord> talk in _data.Messages.Where(m => m.From == me.Id || m.To == me.Id)
                    .GroupBy(m => m.From == me.Id ? m.To : m.From))
                {
                    UserRecord partner = _data.ById(talk.Key);
                    if (partner == null)
                        continue;
                    MessageRecord last = talk.OrderBy(m => m.Id).Last();
                    rows.Add(MessageLine(last, partner) + "<!>0<!>" + talk.Count(m => m.To == me.Id && !m.Read));
                }
                return string.Join(";", rows);
            }
            case "get_user_list":
            {
                // The talk with uid, oldest first; reading it marks his messages read.
                var rows = new List<string>();
                foreach (MessageRecord m in _data.Messages.Where(m => (m.From == me.Id && m.To == uid) || (m.From == uid && m.To == me.Id))
                    .OrderBy(m => m.Id))
                {
                    if (m.To == me.Id)
                        m.Read = true;
                    rows.Add(MessageLine(m, _data.ById(m.From) ?? me));
                }
                return string.Join(";", rows);
            }
            case "add_item":
            {
                string text = Clean(Get(f, "text"));
                if (text.Trim().Length == 0 || _data.ById(uid) == null)
                    return "error";
                _data.Messages.Add(new MessageRecord
                {
                    Id = _data.Messages.Count == 0 ? 1 : _data.Messages.Max(m => m.Id) + 1, From = me.Id, To = uid, Text = text,
                    Date = DateTime.Now.ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture)
                });
                return "ok";
            }
        }
        Console.Error.WriteLine("server: unknown message/" + func);
        return "";
    }

    // ------------------------------------------------------------------ shop (paid in game coins only)

    string Shop(string func, Dictionary<string, string> f, UserRecord me)
    {
        if (me == null)
            return "";
        int price = Int(f, "price");
        switch (func)
        {
            case "bonus":
            {
                // Free chips. type 1: "-1" not available, "0" ready, N = seconds left; type 2 takes them ("ok").
                if (me.FreeChipsAt == DateTime.MaxValue)
                    return "-1";
                int left = (int)Math.Ceiling((me.FreeChipsAt - DateTime.UtcNow).TotalSeconds);
                if (left > 0)
                    return left.ToString();
                if (Int(f, "type") != 2)
                    return "0";
                me.Energy += _data.FreeChips.Amount;
                me.FreeChipsAt = DateTime.UtcNow.AddSeconds(_data.FreeChips.Period);
                return "ok";
            }
            case "shop_energy":
                // [dolphins, chips]; "nm" = not enough dolphins (or no such item).
                if (price < 1 || price > _data.Shop.Energy.Count || me.Dolphins < _data.Shop.Energy[price - 1][0])
                    return "nm";
                me.Dolphins -= _data.Shop.Energy[price - 1][0];
                me.Energy += _data.Shop.Energy[price - 1][1];
                return "ok";
            case "shop_pro":
                // [dolphins, days].
                if (price < 1 || price > _data.Shop.Pro.Count || me.Dolphins < _data.Shop.Pro[price - 1][0])
                    return "nm";
                me.Dolphins -= _data.Shop.Pro[price - 1][0];
                me.Pro = Math.Max(me.Pro, 0) + _data.Shop.Pro[price - 1][1];
                return "ok";
        }
        Console.Error.WriteLine("server: unknown shop/" + func);
        return "";
    }

    // ------------------------------------------------------------------ gifts

    string Gifts(string func, Dictionary<string, string> f, UserRecord me)
    {
        if (me == null)
            return "";
        switch (func)
        {
            case "get_items_list":
            {
                int cat = Int(f, "cat");
                return string.Join(";", _data.Gifts.Where(g => g.Cat == cat).Select(g => g.Id + "," + g.Name + "," + g.Price + "," + g.Image));
            }
            case "add_item":
            {
                GiftRecord gift = _data.Gifts.FirstOrDefault(g => g.Id == Int(f, "gid"));
                UserRecord to = _data.ById(Int(f, "uid"));
                if (gift == null || to == null)
                    return "error";
                if (me.Dolphins < gift.Price)
                    return "not_money";
                me.Dolphins -= gift.Price;
                _data.SentGifts.Add(new SentGiftRecord { Gift = gift.Id, From = me.Id, To = to.Id, Text = Clean(Get(f, "text")) });
                QuestDone(me, 3);
                return "ok";
            }
            case "get_items":
            {
                int uid = Int(f, "uid");
                return string.Join(";", _data.SentGifts.Where(s => s.To == uid)
                    .Select(s => _data.Gifts.FirstOrDefault(g => g.Id == s.Gift)).Where(g => g != null).Select(g => g.Name + "," + g.Image));
            }
        }
        Console.Error.WriteLine("server: unknown gifts/" + func);
        return "";
    }

    // ------------------------------------------------------------------ pictures

    /// <summary>A white RGB PNG of the given size.</summary>
    static byte[] BlankPng(int width, int height)
    {
        var raw = new byte[height * (width * 3 + 1)];
        for (int i = 0; i < raw.Length; i++)
            raw[i] = (byte)(i % (width * 3 + 1) == 0 ? 0 : 255);
        byte[] idat;
        using (var ms = new MemoryStream())
        {
            using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true))
                z.Write(raw, 0, raw.Length);
            idat = ms.ToArray();
        }
        var png = new MemoryStream();
        png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
        var ihdr = new byte[13];
        BigEndian(ihdr, 0, (uint)width);
        BigEndian(ihdr, 4, (uint)height);
        ihdr[8] = 8;  // bit depth
        ihdr[9] = 2;  // colour type RGB
        Chunk(png, "IHDR", ihdr);
        Chunk(png, "IDAT", idat);
        Chunk(png, "IEND", new byte[0]);
        return png.ToArray();
    }

    static void Chunk(Stream s, string type, byte[] data)
    {
        var head = new byte[8];
        BigEndian(head, 0, (uint)data.Length);
        Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
        s.Write(head, 0, 8);
        s.Write(data, 0, data.Length);
        uint crc = 0xFFFFFFFF;
        for (int i = 4; i < 8 + data.Length; i++)
        {
            crc ^= i < 8 ? head[i] : data[i - 8];
            for (int k = 0; k < 8; k++)
                crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
        }
        var tail = new byte[4];
        BigEndian(tail, 0, ~crc);
        s.Write(tail, 0, 4);
    }

    static void BigEndian(byte[] b, int at, uint v)
    {
        b[at] = (byte)(v >> 24);
        b[at + 1] = (byte)(v >> 16);
        b[at + 2] = (byte)(v >> 8);
        b[at + 3] = (byte)v;
    }
}
