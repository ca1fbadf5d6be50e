// Stand-in for the game server's database: the state read from data/seed.json, kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

/// <summary>A reward: dolphins (coins), energy (chips) and PRO days.</summary>
public class Prize
{
    public int Dolphins;
    public int Energy;
    public int Pro;
}

public class RestoreRecord
{
    public int Type;
    public int Gid;
}

public class UserRecord
{
    public int Id;
    public string Hash = "";
    public string Login = "";
    public string Mail = "";
    public string Password = "";
    public string Ava = "";
    public string About = "";
    public int Rating;
    public int Heat;
    public int Dolphins;
    public int Energy;
    /// <summary>PRO days left; -1 = no PRO account.</summary>
    public int Pro = -1;
    public bool Admin;
    /// <summary>A staff account (the administration): not ranked in the tops.</summary>
    public bool Staff;
    /// <summary>Shown as online even when it sends nothing (the seeded opponents).</summary>
    public bool Online;
    public List<int> Friends = new List<int>();
    public List<int> LikedBy = new List<int>();
    /// <summary>user_params "help;view;music;sound"; empty = first-time user.</summary>
    public string Params = "";
    /// <summary>Day of the daily bonus due (1..5); 0 = none.</summary>
    public int BonusDay;
    /// <summary>quest/info reply: "na" or "task-done".</summary>
    public string Quest = "na";
    /// <summary>Seconds until the free chips can be taken; -1 = not available.</summary>
    public int FreeChipsIn;
    public RestoreRecord Restore;
    public List<string> VkCodes = new List<string>();
    /// <summary>Per game type ("0" = all): "total;wins;weeklyTourn;standardTourn".</summary>
    public Dictionary<string, string> Stats = new Dictionary<string, string>();
    /// <summary>Per game type ("0" = all): "group,level;...".</summary>
    public Dictionary<string, string> Achievements = new Dictionary<string, string>();
    /// <summary>Per game type: "gameId,date,score,status;...".</summary>
    public Dictionary<string, string> History = new Dictionary<string, string>();
    /// <summary>Per game type: [level, exp, expNext].</summary>
    public Dictionary<string, int[]> Levels = new Dictionary<string, int[]>();

    internal DateTime LastSeen = DateTime.MinValue;
    internal bool BonusTaken;
    internal DateTime FreeChipsAt;
    internal int LikesGiven;
}

public class MessageRecord
{
    public int Id;
    public int From;
    public int To;
    public string Date = "";
    public string Text = "";
    public bool Read;
}

public class ChatRecord
{
    public int Id;
    /// <summary>0 = lobby chat (Gid = chat type); otherwise the game type (Gid = game id).</summary>
    public int Gt;
    public int Gid;
    public int User;
    public string Time = "";
    public string Text = "";
}

public class TableRecord
{
    public int Id;
    /// <summary>Game type.</summary>
    public int Tid;
    public int Max = 2;
    /// <summary>User id per seat (4 seats, 0 = empty).</summary>
    public int[] Seats = new int[4];
    public int GameId;
    /// <summary>The bet label as the client sent it ("0" = none).</summary>
    public string Bet = "0";
}

public class TournamentRecord
{
    public int Id;
    /// <summary>Game type.</summary>
    public int Tid;
    public int Max = 4;
    public List<int> Players = new List<int>();
    /// <summary>Rounds after the first, each "a,b|c,d".</summary>
    public List<string> Rounds = new List<string>();
    public int Winner;

    internal HashSet<int> Ready = new HashSet<int>();
    internal HashSet<int> Done = new HashSet<int>();
}

public class GiftRecord
{
    public int Id;
    public int Cat;
    public string Name = "";
    public int Price;
    public string Image = "";
}

public class SentGiftRecord
{
    public int Gift;
    public int From;
    public int To;
    public string Text = "";
}

public class ShopPrices
{
    /// <summary>shop_energy price code 1..N: [dolphins, chips].</summary>
    public List<int[]> Energy = new List<int[]>();
    /// <summary>shop_pro price code 1..N: [dolphins, PRO days].</summary>
    public List<int[]> Pro = new List<int[]>();
}

public class FreeChips
{
    public int Amount;
    /// <summary>Seconds before they can be taken again.</summary>
    public int Period;
}

public class ServerData
{
    public List<UserRecord> Users = new List<UserRecord>();
    public List<MessageRecord> Messages = new List<MessageRecord>();
    public List<ChatRecord> Chat = new List<ChatRecord>();
    public List<TableRecord> Tables = new List<TableRecord>();
    public List<TournamentRecord> Tournaments = new List<TournamentRecord>();
    public List<GiftRecord> Gifts = new List<GiftRecord>();
    public List<SentGiftRecord> SentGifts = new List<SentGiftRecord>();
    public ShopPrices Shop = new ShopPrices();
    public FreeChips FreeChips = new FreeChips();
    /// <summary>Daily bonus per day 1..N (doubled for PRO).</summary>
    public List<Prize> Bonus = new List<Prize>();
    /// <summary>Quest prize per task 1..N.</summary>
    public List<Prize> Quests = new List<Prize>();
    /// <summary>Players in each game type 1..20 besides the running sessions.</summary>
    public int[] GamesPlayers = new int[20];
    /// <summary>Balances of a user made by glid_reg.</summary>
    public Prize NewUser = new Prize();

    public static ServerData Load(string path)
    {
        var options = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip };
        ServerData data = JsonSerializer.Deserialize<ServerData>(File.ReadAllText(path), options);
        DateTime now = DateTime.UtcNow;
        foreach (UserRecord u in data.Users)
            u.FreeChipsAt = u.FreeChipsIn < 0 ? DateTime.MaxValue : now.AddSeconds(u.FreeChipsIn);
        return data;
    }

    public UserRecord ByHash(string hash)
    {
        return string.IsNullOrEmpty(hash) ? null : Users.FirstOrDefault(u => u.Hash == hash);
    }

    public UserRecord ById(int id)
    {
        return Users.FirstOrDefault(u => u.Id == id);
    }

    public bool IsOnline(UserRecord u)
    {
        return u.Online || (DateTime.UtcNow - u.LastSeen).TotalSeconds < 60;
    }
}
