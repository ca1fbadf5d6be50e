// The tile games' prefabs: Domino (18) and Mahjong (16), each manager with its inspector
// settings and the tile, seat, centre, stock and track prefabs that it instantiates, as the missing
// bundles and the mobile PrebabGames list would hold them. Positions put the seats round the table
// that the managers' cameras look down on.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    static partial void TileGames(Dictionary<GlobalData.GAME_TYPE, GameObject> games)
    {
        games[GlobalData.GAME_TYPE.Domino] = DominoPrefab();
        games[GlobalData.GAME_TYPE.Mahjong] = MahjongPrefab();
    }

    /// <summary>An asset at a world position, with children of the given names.</summary>
    static GameObject TileSpot(string name, Vector3 position, params string[] children)
    {
        GameObject go = Host.NewAsset(name);
        go.transform.position = position;
        foreach (string child in children) Node(go.transform, child);
        return go;
    }

    /// <summary>A tile prefab: a Shape whose _tr is itself, a "body" with the renderer the code
    /// recolours, and a box collider for the pointer (size in the tile's own axes).</summary>
    static Shape TilePrefab(string name, Vector3 box)
    {
        GameObject go = Host.NewAsset(name);
        Shape shape = go.AddComponent<Shape>();
        shape._tr = go.transform;
        shape.trBody = Node(go.transform, "body").transform;
        shape.trBody.gameObject.AddComponent<MeshRenderer>();
        go.AddComponent<BoxCollider>().size = box;
        return shape;
    }

    static GameObject DominoPrefab()
    {
        DominoManager dm = Prefab<DominoManager>("Domino");
        dm.gameObject.tag = "Domino";

        // The 28 tiles, named as SwapDice looks them up: the DOMINO_TYPE name without its '_'
        // ("00".."66"). A tile lies along its x axis, 1.9 long and 0.95 wide.
        DeckOfShapes deck = Prefab<DeckOfShapes>("DeckDomino");
        deck._prefabShapes = new List<GameObject>();
        deck.Shapes = new List<Shape>();
        for (GlobalData.DOMINO_TYPE t = GlobalData.DOMINO_TYPE._00; t <= GlobalData.DOMINO_TYPE._66; t++)
        {
            Shape tile = TilePrefab(t.ToString().Substring(1), new Vector3(1.9f, 0.4f, 0.95f));
            tile._dominoType = t;
            deck._prefabShapes.Add(tile.gameObject);
        }
        dm._prefabDeck = deck.gameObject;

        // Seats (each with the "last" move marker), seat 1 nearest the viewer of the table centre.
        dm._prefabPos01Player = TileSpot("pos01", new Vector3(692.34f, 121.64f, -879.13f), "last");
        dm._prefabPos02Player = TileSpot("pos02", new Vector3(692.26f, 121.64f, -895.85f), "last");
        dm._prefabPos03Player = TileSpot("pos03", new Vector3(702f, 121.64f, -888.5f), "last");
        dm._prefabPos04Player = TileSpot("pos04", new Vector3(683f, 121.64f, -888.5f), "last");
        dm._prefabPosCenter = TileSpot("posCenter", new Vector3(692.5f, 122.5f, -888f), "Left", "Right");
        dm._prefabPosMarket = TileSpot("posMarket", new Vector3(706f, 122f, -882f));
        dm._prefabContainer = TileSpot("container", new Vector3(706f, 122f, -882f));

        // A track marks the next drop point at one end of the chain: clicked by name (track1,
        // track2) when a tile fits both ends.
        GameObject track = TileSpot("track", Vector3.zero, "effects");
        track.AddComponent<BoxCollider>().size = new Vector3(0.95f, 0.4f, 1.9f);
        dm._prefabTrack = track;

        dm.matNormal = new Material { name = "domino" };
        dm.matGray = new Material { name = "dominoGray" };
        return dm.gameObject;
    }

    /// <summary>Mahjong's 34 tile kinds, named as the server's strings name them: bamboo b_1..b_9,
    /// characters c_1..c_9, dots d_1..d_9, winds w_1..w_4, dragons r_1..r_3.</summary>
    static IEnumerable<string> MahjongTileNames()
    {
        foreach (string suit in new[] { "b", "c", "d" })
            for (int i = 1; i <= 9; i++) yield return suit + "_" + i;
        for (int i = 1; i <= 4; i++) yield return "w_" + i;
        for (int i = 1; i <= 3; i++) yield return "r_" + i;
    }

    static GameObject MahjongPrefab()
    {
        MahjongManager mm = Prefab<MahjongManager>("Mahjong");
        mm.gameObject.tag = "Mahjong";

        // One prefab per kind, each kind its own MAHJONG_TYPE value; the deck makes four of each.
        // A tile stands along its y axis (1.125 wide, 1.75 high), its face towards -z.
        DeckOfShapes deck = Prefab<DeckOfShapes>("DeckMahjong");
        deck._prefabShapes = new List<GameObject>();
        deck.Shapes = new List<Shape>();
        int kind = 0;
        foreach (string name in MahjongTileNames())
        {
            Shape tile = TilePrefab(name, new Vector3(1.125f, 1.75f, 0.55f));
            tile._mjgType = (GlobalData.MAHJONG_TYPE)(++kind);
            deck._prefabShapes.Add(tile.gameObject);
        }
        mm._prefabDeck = deck.gameObject;

        mm._prefabPos01Player = TileSpot("pos01", new Vector3(692.26f, 121.7f, -878.3f));
        mm._prefabPos02Player = TileSpot("pos02", new Vector3(692.26f, 121.7f, -896.26f));
        mm._prefabPos03Player = TileSpot("pos03", new Vector3(703.3f, 121.7f, -886.5f));
        mm._prefabPos04Player = TileSpot("pos04", new Vector3(681.9f, 121.7f, -886.5f));

        // The centre: the discard pile ("reset") and the four lines of the wall round it.
        GameObject center = TileSpot("posCenter", new Vector3(692.5f, 121.7f, -887f), "reset");
        Node(center.transform, "line01").transform.localPosition = new Vector3(0f, 0f, 6.5f);
        Node(center.transform, "line02").transform.localPosition = new Vector3(8.5f, 0f, 0f);
        Node(center.transform, "line03").transform.localPosition = new Vector3(0f, 0f, -6.5f);
        Node(center.transform, "line04").transform.localPosition = new Vector3(-8.5f, 0f, 0f);
        mm._prefabPosCenter = center;

        // StartGame moves the scene's "Lights" over the table (GameObject.Find): the prefab's own.
        mm._lights = Node(mm.transform, "Lights");
        return mm.gameObject;
    }
}
