using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class BoardScratch : PlayerTest
{
    static void ClickAt(BaseGame game, GameObject target, string button = "Fire1", int hold = 6)
    {
        Camera cam = game._camera2d.gameObject.activeInHierarchy ? game._camera2d : game._camera;
        Input.mousePosition = cam.WorldToScreenPoint(target.transform.position);
        Host.Run(0.25f);
        Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 1000f);
        if (hit.collider != null) hit.collider.gameObject.SendMessage("OnMouseDown", null, SendMessageOptions.DontRequireReceiver);
        for (int i = 0; i < hold; i++) { Input.Press(button); Host.Frame(); }
        if (hit.collider != null) hit.collider.gameObject.SendMessage("OnMouseUp", null, SendMessageOptions.DontRequireReceiver);
        Host.Frame();
    }

    [Fact]
    public void Scratch()
    {
        if (!File.Exists("/tmp/boards/scratch.txt")) return;
        string[] script = File.ReadAllLines("/tmp/boards/scratch.txt");
        string[] first = script[0].Split(' ');
        bool mobile = first[0] == "mobile";
        if (Environment.GetEnvironmentVariable("AUTODICE") == "1") { PlayerPrefs.SetInt("ZarAuto", 1); PlayerPrefs.SetInt("Zar2D3D", 1); }
        if (first.Length > 1) Boot(mobile, first[1]); else Boot(mobile);
        using StreamWriter w = new StreamWriter("/tmp/boards/out.txt");
        foreach (string line in script[1..])
        try
        {
            if (line.StartsWith("run "))
            {
                string[] a = line.Split(' ');
                Commands.Find("MainManager").GetComponent<MainManager>().RunGame(int.Parse(a[1]), a.Length > 3 ? a[3] : "", Enum.Parse<BaseGame.ENTER_STATUS>(a[2]));
                Host.Frame();
            }
            else if (line == "3d") GlobalData.showAs2D = false;
            else if (line.StartsWith("ray "))
            {
                foreach (string cellPath in line.Substring(4).Split(' '))
                {
                    Transform c = Commands.Find(cellPath).transform;
                    bool hit = Physics.Raycast(c.position, Vector3.up, out RaycastHit h);
                    Shape sh = hit ? h.collider.GetComponent<Shape>() : null;
                    w.WriteLine("ray " + cellPath + " -> " + (hit ? h.collider.name + " " + (sh != null ? sh._colorType + " " + sh._figure : "") : "none"));
                }
            }
            else if (line.StartsWith("peek "))
            {
                string[] a = line.Split(' ');
                Component c = Commands.Find(a[1]).GetComponents<Component>().First(x => x.GetType().Name == a[2]);
                foreach (string f in a[3..])
                {
                    object v = c.GetType().GetField(f, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)?.GetValue(c);
                    w.WriteLine("peek " + f + " = " + (v is Component cc ? cc.name : v));
                }
                w.WriteLine("mouse " + Input.mousePosition + " 3d_click " + GlobalData.game_3d_click + " t " + Time.time);
            }
            else if (line.StartsWith("gid ")) { string[] g = line.Split(' '); GlobalData.game_ss_idnt = int.Parse(g[1]); GlobalData.game_ss_type = int.Parse(g[2]); GlobalData.playerId = 1; }
            else if (line == "clips")
            {
                for (int i = 0; i < 500 && !Host.Roots().Any(r => r.name == "GUI"); i++) Host.Frame();
                Transform pg = Commands.Find("panelGames").transform;
                GameObject nc = pg.Find("NardsClaim").gameObject;
                if (nc.GetComponent<ControlElement>() == null)
                {
                    ControlElement ce = nc.AddComponent<ControlElement>(); ce._timerView = 2f;
                    GameObject t = new GameObject("txt"); t.transform.SetParent(nc.transform, false); ce._txt = t.AddComponent<UILabel>();
                    GameObject b = new GameObject("back"); b.transform.SetParent(nc.transform, false); ce._back = b.AddComponent<UISprite>();
                }
            }
            else if (line.StartsWith("at ") || line.StartsWith("tap ") || line.StartsWith("rat "))
            {
                string[] a = line.Substring(line.IndexOf(' ') + 1).Split(' ', 2);
                ClickAt(Commands.Find(a[0]).GetComponent<BaseGame>(), Commands.Find(a[1]), line[0] == 'r' ? "Fire2" : "Fire1", line[0] == 'a' ? 6 : 1);
            }
            else
            {
                w.WriteLine("> " + line);
                w.Write(Do(line));
            }
        }
        catch (Exception e) { w.WriteLine("! " + line + ": " + e.Message); }
        w.WriteLine("----- log");
        w.Write(Log.ToString());
    }
}
