using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

// Temporary (helper cards2): a command-file runner for trying runs; deleted before the report.
public class ScratchCards2 : PlayerTest
{
    readonly ITestOutputHelper _out;
    public ScratchCards2(ITestOutputHelper o) { _out = o; }

    string Api(string fields)
    {
        using (var http = new System.Net.Http.HttpClient())
        {
            var form = new System.Collections.Generic.Dictionary<string, string>();
            foreach (string kv in fields.Split('&')) form[kv.Split('=')[0]] = kv.Substring(kv.IndexOf('=') + 1);
            return http.PostAsync(Server.Url.TrimEnd('/') + "/api.php", new System.Net.Http.FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
        }
    }
    static void Press(GameObject go)
    {
        Input.mousePosition = Camera.main.WorldToScreenPoint(go.transform.position);
        Input.Press("Fire1"); Host.Frame(); Host.Frame();
    }
    [Fact]
    public void ScratchScript()
    {
        string file = Environment.GetEnvironmentVariable("C2_SCRIPT");
        if (file == null) return;
        string[] lines = System.IO.File.ReadAllLines(file);
        Boot(lines[0].StartsWith("mobile"), lines[0].Contains(" ") ? lines[0].Split(' ')[1] : "test_android_2");
        foreach (string raw in lines.Skip(1))
        {
            string line = raw.Trim();
            string[] w = line.Split(' ');
            if (w[0] == "#signin") Do("call UI Root/Loader UIScreenLoader.EnterMail " + w[1], "call UI Root/Loader UIScreenLoader.EnterPass " + w[2], "call UI Root/Loader UIScreenLoader.TryEnter", "wait 4");
            else if (w[0] == "#run")
            {
                var status = (BaseGame.ENTER_STATUS)Enum.Parse(typeof(BaseGame.ENTER_STATUS), w[2]);
                string state = "";
                if (w.Length > 3)
                {
                    GlobalData.game_ss_type = int.Parse(w[1]);
                    GlobalData.game_ss_idnt = int.Parse(w[3]);
                    string func = status == BaseGame.ENTER_STATUS.Guest ? "init_guest" : status == BaseGame.ENTER_STATUS.History ? "init_history" : "init_restart";
                    state = Api("api=games&api_2=" + w[1] + "&func=" + func + "&hash=" + w[4] + "&gid=" + w[3]);
                }
                Commands.Find("MainManager").GetComponent<MainManager>().RunGame(int.Parse(w[1]), state, status);
            }
            else if (w[0] == "#play")
            {
                Card card = Host.Roots().SelectMany(r => r.GetComponentsInChildren<Card>()).First(c => c._type.ToString() == w[1] && c.transform.parent.name == "all");
                Press(card.gameObject); Do("wait 1"); Press(card.gameObject); Do("wait 1");
            }
            else if (w[0] == "#press") Press(Commands.Find(w[1]));
            else if (w[0] == "#pc") Press(Host.Roots().SelectMany(r => r.GetComponentsInChildren<Card>()).First(c => c._type.ToString() == w[1]).gameObject);
            else if (w[0] == "#log") _out.WriteLine(Log.ToString());
            else if (w[0] == "#type") GlobalData.game_ss_type = int.Parse(w[1]);
            else if (w[0] == "#api") _out.WriteLine("api " + Api(w[1]));
            else if (w[0] == "#fields")
            {
                Component c = Commands.Find(w[1]).GetComponents<Component>().First(x => x.GetType().Name == w[2]);
                foreach (string n in w.Skip(3))
                    _out.WriteLine("  " + n + "=" + c.GetType().GetField(n, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(c));
            }
            else if (w[0] == "#cards")
                foreach (Card c in Commands.Find(w[1]).GetComponentsInChildren<Card>())
                    _out.WriteLine("  " + c._type + " show=" + c.bShow + " bolv=" + c.bBolvanka + " local=" + c.transform.localPosition + " parent=" + c.transform.parent.name);
            else
            {
                string o = Do(line);
                if (o.Length > 0) _out.WriteLine("> " + line + "\n" + o);
            }
        }
    }
}
