using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class MoreCardGameTests : PlayerTest
{
    readonly ITestOutputHelper _out;
    public MoreCardGameTests(ITestOutputHelper o) { _out = o; }

    void SignIn(string mail, string pass)
    {
        Do("call UI Root/Loader UIScreenLoader.EnterMail " + mail, "call UI Root/Loader UIScreenLoader.EnterPass " + pass,
           "call UI Root/Loader UIScreenLoader.TryEnter", "wait 4");
    }

    void Run(int type, BaseGame.ENTER_STATUS status = BaseGame.ENTER_STATUS.Player, string state = "")
    {
        Commands.Find("MainManager").GetComponent<MainManager>().RunGame(type, state, status);
    }

    /// <summary>Clicks the card showing face twice (lift, play).</summary>
    void Play(string face)
    {
        Card card = Host.Roots().SelectMany(r => r.GetComponentsInChildren<Card>()).First(c => c._type.ToString() == face && c.transform.parent != null && c.transform.parent.name == "all");
        string path = card.transform.parent.parent.name + "/all/" + card.name;
        Press(card.gameObject); Do("wait 1"); Press(card.gameObject); Do("wait 1");
    }

    /// <summary>What click does for a 3D object (Commands.Click adds a blank UIWidget first, and misses).</summary>
    static void Press(GameObject go)
    {
        Camera cam = Camera.main;
        Input.mousePosition = cam.WorldToScreenPoint(go.transform.position);
        Input.Press("Fire1");
        Host.Frame();
        Host.Frame();
    }

    string Api(string fields)
    {
        using (var http = new System.Net.Http.HttpClient())
        {
            var form = new System.Collections.Generic.Dictionary<string, string>();
            foreach (string kv in fields.Split('&')) form[kv.Split('=')[0]] = kv.Substring(kv.IndexOf('=') + 1);
            return http.PostAsync(Server.Url.TrimEnd('/') + "/api.php", new System.Net.Http.FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
        }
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
            if (w[0] == "#signin") SignIn(w[1], w[2]);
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
                    _out.WriteLine("state " + state);
                }
                Run(int.Parse(w[1]), status, state);
            }
            else if (w[0] == "#play") Play(w[1]);
            else if (w[0] == "#press") Press(Commands.Find(w[1]));
            else if (w[0] == "#log") _out.WriteLine(Log.ToString());
            else if (w[0] == "#ava")
            {
                GameGuiBase g = Commands.Find("GUI/GameGUI").GetComponent<GameGuiBase>();
                foreach (Transform a in new[] { g.trAva_01, g.trAva_02, g.trAva_03, g.trAva_04 })
                    _out.WriteLine("  ava " + a.name + " active=" + a.gameObject.activeInHierarchy + " parent=" + a.parent.name + "/" + a.parent.parent.name + " login=" + (a.Find("txtLogin")?.GetComponent<UILabel>().text ?? a.Find("loginTXT")?.GetComponent<UILabel>().text) + " trump=" + a.Find("trump/txt").GetComponent<UILabel>().text);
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

    [Fact]
    public void Scratch()
    {
        Boot(false);
        Do("wait 2", "call MainMenu MainMenuPage.OnClickGame 13", "wait 1", "call UI Root/TablesPage TablesPage.OpenRandomTab", "wait 1",
           "call UI Root/TablesPage TablesPage.RunRandomGame", "wait 14", "click panelGames/BridgeStakes/Stakes/1_n", "wait 8",
           "click panelGames/BridgeStakes/Stakes/2_n", "wait 14");
        GameObject go = Commands.Find("pl03/all/h_2");
        _out.WriteLine("pos " + go.transform.position + " rot " + go.transform.eulerAngles);
        foreach (Camera cam in Host.Roots().SelectMany(r => r.GetComponentsInChildren<Camera>()).Where(c => c.enabled))
        {
            Vector3 screen = cam.WorldToScreenPoint(go.transform.position);
            bool hit = Physics.Raycast(cam.ScreenPointToRay(screen), out RaycastHit h, 1000f);
            _out.WriteLine(cam.name + " " + cam.transform.position + " screen " + screen + " hit " + (hit ? h.transform.name + " " + h.transform.parent?.name + "/" + h.transform.parent?.parent?.name : "none"));
        }
        BridgeManager b = GameObject.FindWithTag("Bridge").GetComponent<BridgeManager>();
        _out.WriteLine("numPlControl " + b.numPlControl + " bolvan " + b.bolvanPl + " playing " + b._playing + " click " + GlobalData.game_3d_click + " cam " + b._camera.name);
        _out.WriteLine(Log.ToString().Substring(Math.Max(0, Log.ToString().Length - 3000)));
    }
}
