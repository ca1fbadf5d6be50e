// The board games' prefabs: Checkers with its giveaway and two-step variants (one CheckersManager,
// told apart by its game id), Reversi, and Backgammon long and short. Each manager has its inspector settings
// and the boards (3D and 2D), cells, pieces, captured-piece trays and dice that the code reads.
// A cell's collider lies just under the cell, so that a ray cast up from the cell meets only the piece on it.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    static partial void BoardGames(Dictionary<GlobalData.GAME_TYPE, GameObject> games)
    {
        Boards.CheckersParts parts = new Boards.CheckersParts();
        games[GlobalData.GAME_TYPE.Checkers] = Boards.Checkers("CheckersManager", 3, parts);
        games[GlobalData.GAME_TYPE.CheckersGiveaway] = Boards.Checkers("CheckersGiveawayManager", 4, parts);
        games[GlobalData.GAME_TYPE.CheckersTwoSteps] = Boards.Checkers("CheckersTwoStepsManager", 5, parts);
        games[GlobalData.GAME_TYPE.Reversi] = Boards.Reversi();
        Boards.BackgammonParts nards = new Boards.BackgammonParts();
        games[GlobalData.GAME_TYPE.Backgammon] = Boards.Backgammon("BackgammonLongManager", BackgammonManager.BackgammonType.Long, nards);
        games[GlobalData.GAME_TYPE.BackgammonShort] = Boards.Backgammon("BackgammonShortManager", BackgammonManager.BackgammonType.Short, nards);
        GameSceneParts["BoardGames"] = BoardPanels;
    }

    /// <summary>Backgammon's parts of the game panel: the notice of who moves first, and the buttons that
    /// throw the dice and take a move back (Events forwards them to the game).</summary>
    static void BoardPanels(GameScene scene, bool mobile)
    {
        Transform panel = scene.PanelGames.transform;
        ControlElement claim = Node(panel, "NardsClaim").AddComponent<ControlElement>();
        claim._back = Sprite(claim.transform, "back", "back");
        claim._txt = Label(claim.transform, "txt");
        claim._timerView = 2f;
        EventButton(panel, "btnThrowDice", "OnClickThrowDice").SetActive(false);
        EventButton(panel, "btnNadrsCansel", "NardsStepCansel").SetActive(false);
    }

    /// <summary>The parts of the board games' prefabs.</summary>
    static class Boards
    {
        static Material Mat(string name) { return new Material { name = name }; }

        static BoxCollider Box(GameObject go, Vector3 size, Vector3 center)
        {
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.size = size;
            box.center = center;
            return box;
        }

        /// <summary>A piece's own transform (_tr) and the part that is drawn (trBody).</summary>
        static void Body(Shape shape, Transform body)
        {
            shape._tr = shape.transform;
            shape.trBody = body;
        }

        static GameObject SpriteChild(Transform parent, string name, int order, bool active)
        {
            GameObject go = Node(parent, name);
            go.AddComponent<SpriteRenderer>().sortingOrder = order;
            go.SetActive(active);
            return go;
        }

        /// <summary>An 8x8 board of cells a0..h7 (letter = column, digit = row) as direct children: Cell._x is the
        /// row, _y the column, a renderer lit for hints and a collider for clicks and ray casts.</summary>
        static GameObject Board8(string name, Vector3 position, float step)
        {
            GameObject board = Host.NewAsset(name);
            board.transform.position = position;
            for (int row = 0; row < 8; row++)
                for (int col = 0; col < 8; col++)
                {
                    GameObject go = Node(board.transform, GlobalData.strLines[col] + row);
                    go.transform.localPosition = new Vector3((col - 3.5f) * step, 0f, (row - 3.5f) * step);
                    Cell cell = go.AddComponent<Cell>();
                    cell._x = row;
                    cell._y = col;
                    go.AddComponent<MeshRenderer>().enabled = false;
                    Box(go, new Vector3(step, step * 0.04f, step), new Vector3(0f, -step * 0.05f, 0f));
                }
            return board;
        }

        // ---------------------------------------------------------------- Checkers

        public class CheckersParts
        {
            public GameObject Desc = Board8("CheckersDesc", new Vector3(693.6f, 175.1f, -913f), 0.5f);
            public GameObject Desc2d = Board8("CheckersDesc2d", new Vector3(692.82f, 178f, -919.2f), 2.5f);
            public Shape Pawn = Pawn3d();
            public Shape White2d = Pawn2d(GlobalData.FIGURE_COLOR.White), Black2d = Pawn2d(GlobalData.FIGURE_COLOR.Black);
            public GameObject Tray = Tray("ShotDownList", new Vector3(696.1f, 175.1f, -913f), 0.25f);
            public GameObject Tray2d = Tray("ShotDownList2d", new Vector3(705.6f, 178f, -919.2f), 1.25f);
            public Material White = Mat("mWhite"), WhiteToon = Mat("mWhiteToon"), Black = Mat("mBlack"), BlackToon = Mat("mBlackToon");
        }

        /// <summary>The 3D piece: a root Shape with its materials and a child "core" (Shape, mesh, collider) that
        /// clicks and ray casts meet. A king is the same piece turned 90 degrees.</summary>
        static Shape Pawn3d()
        {
            Shape pawn = Prefab<Shape>("Pawn");
            pawn._figure = GlobalData.FIGURE.Pawn;
            pawn.mWhite = Mat("mWhite");
            pawn.mBlack = Mat("mBlack");
            GameObject core = Node(pawn.transform, "core");
            core.AddComponent<MeshRenderer>();
            Shape coreShape = core.AddComponent<Shape>();
            coreShape._figure = GlobalData.FIGURE.Pawn;
            Body(coreShape, core.transform);
            Body(pawn, core.transform);
            Box(core, new Vector3(0.4f, 0.1f, 0.4f), Vector3.zero);
            return pawn;
        }

        /// <summary>A 2D piece of one colour: sprites "image" (pawn), "damka" (king) and "sel" (selection).</summary>
        static Shape Pawn2d(GlobalData.FIGURE_COLOR color)
        {
            Shape pawn = Prefab<Shape>("Pawn2d" + color);
            pawn._figure = GlobalData.FIGURE.Pawn;
            pawn._colorType = color;
            Box(pawn.gameObject, new Vector3(2f, 0.18f, 2f), new Vector3(0f, 0.1f, 0f));
            Body(pawn, SpriteChild(pawn.transform, "image", 1, true).transform);
            SpriteChild(pawn.transform, "damka", 1, false);
            SpriteChild(pawn.transform, "sel", 2, false);
            return pawn;
        }

        /// <summary>A tray for captured pieces: twelve pawn places in two rows and four figure places.</summary>
        static GameObject Tray(string name, Vector3 position, float step)
        {
            shotDownList tray = Prefab<shotDownList>(name);
            tray.transform.position = position;
            tray._pawnPlaces = new List<Transform>();
            tray._figurePlaces = new List<Transform>();
            for (int i = 0; i < 12; i++)
                tray._pawnPlaces.Add(Place(tray.transform, "pawn" + i, new Vector3((i % 2) * step, 0f, (i / 2 - 2.5f) * step)));
            for (int i = 0; i < 4; i++)
                tray._figurePlaces.Add(Place(tray.transform, "figure" + i, new Vector3(2.5f * step, 0f, (i - 1.5f) * step)));
            return tray.gameObject;
        }

        static Transform Place(Transform parent, string name, Vector3 local)
        {
            Transform t = Node(parent, name).transform;
            t.localPosition = local;
            return t;
        }

        public static GameObject Checkers(string name, int id, CheckersParts parts)
        {
            CheckersManager manager = Prefab<CheckersManager>(name);
            manager._id = id;
            manager._DescPrefab = parts.Desc;
            manager._Desc2dPrefab = parts.Desc2d;
            manager._figures = new List<Shape> { parts.Pawn };
            manager._figures2d = new List<Shape> { parts.White2d, parts.Black2d };
            manager.mWhite = parts.White;
            manager.mWhiteToon = parts.WhiteToon;
            manager.mBlack = parts.Black;
            manager.mBlackToon = parts.BlackToon;
            manager.prefabShotDownList = parts.Tray;
            manager._posShDownBlack = new Vector3(691.1f, 175.1f, -913f);
            manager.prefabShotDown2DList = parts.Tray2d;
            manager._posShDownBlack2D = new Vector3(678.4f, 178f, -919.2f);
            return manager.gameObject;
        }

        // ---------------------------------------------------------------- Reversi

        public static GameObject Reversi()
        {
            ReversiManager manager = Prefab<ReversiManager>("Reversi");
            manager._DescPrefab = Board8("ReversiDesc", new Vector3(693.6f, 175.1f, -913f), 0.5f);
            manager._shapeBlack = Chip("ChipBlack");
            manager._shapeWhite = Chip("ChipWhite");
            manager.mReversi = Mat("mReversi");
            manager.mBlackToon = Mat("mBlackToon");
            manager.mWhiteToon = Mat("mWhiteToon");
            return manager.gameObject;
        }

        /// <summary>A chip: black face up; a white chip is the same chip turned over on z.</summary>
        static GameObject Chip(string name)
        {
            Shape chip = Prefab<Shape>(name);
            chip.gameObject.AddComponent<MeshRenderer>();
            Body(chip, chip.transform);
            Box(chip.gameObject, new Vector3(0.44f, 0.06f, 0.44f), Vector3.zero);
            return chip.gameObject;
        }

        // ---------------------------------------------------------------- Backgammon

        public class BackgammonParts
        {
            public GameObject Desc = NardsDesc3d(), Desc2d = NardsDesc2d();
            public Shape Checker = Checker3d();
            public Shape White2d = Checker2d(GlobalData.FIGURE_COLOR.White), Black2d = Checker2d(GlobalData.FIGURE_COLOR.Black);
            public GameObject DicePos01 = Host.NewAsset("DicePos01"), DicePos02 = Host.NewAsset("DicePos02"), DiceParent = DiceParent();
            public AnimationClip[] Anims = DiceAnims();
        }

        /// <summary>Where the columns of a backgammon board are, in its "Colliders" space: points 1-12 along the
        /// near edge (z below 0), 13-24 along the far edge, the trays 0 and 25 at the sides and the bar 26 in the
        /// middle; the cells of a column run from its edge towards the middle.</summary>
        static Vector3 NardsColumn(int n, float half, float depth, out float dir)
        {
            float width = half / 6f;
            dir = n == 0 || (n >= 1 && n <= 12) ? 1f : -1f;
            if (n == 26) return Vector3.zero;
            if (n == 0) return new Vector3(half + width, 0f, -depth);
            if (n == 25) return new Vector3(-half - width, 0f, depth);
            float x = n <= 12 ? half - (n - 0.5f) * width : -half + (n - 12.5f) * width;
            return new Vector3(x, 0f, dir * -depth);
        }

        static void NardsCell(Transform column, int n, int j, Vector3 local)
        {
            GameObject go = Node(column, j.ToString());
            go.transform.localPosition = local;
            Cell cell = go.AddComponent<Cell>();
            cell._x = n;
            cell._y = j;
        }

        /// <summary>The 3D board: Colliders/0..26, each with cells 0..14 (Cell._x = column, _y = place) and a "Quad"
        /// (hint renderer, collider, QuadInput) under the cells.</summary>
        static GameObject NardsDesc3d()
        {
            GameObject desc = Host.NewAsset("DescBackgammon3d");
            desc.transform.position = new Vector3(693.5f, 178.5f, -913.45f);
            Transform colliders = Node(desc.transform, "Colliders").transform;
            for (int n = 0; n < 27; n++)
            {
                Transform col = Node(colliders, n.ToString()).transform;
                col.localPosition = NardsColumn(n, 0.45f, 0.6f, out float dir);
                for (int j = 0; j < 15; j++)
                    NardsCell(col, n, j, new Vector3(0f, 0.1f, n == 26 ? (j - 7f) * 0.038f : dir * (0.02f + 0.038f * j)));
                GameObject quad = Node(col, "Quad");
                quad.transform.localPosition = new Vector3(0f, 0f, n == 26 ? 0f : dir * 0.3f);
                quad.AddComponent<MeshRenderer>().enabled = false;
                Box(quad, new Vector3(0.075f, 0.01f, 0.6f), Vector3.zero);
                quad.AddComponent<QuadInput>();
            }
            return desc;
        }

        /// <summary>The 2D board: the same columns drawn in the board's x-y plane (turned to face the top-down
        /// camera, scaled down); a checker sits on its cell, and a "Quad" lies under each column.</summary>
        static GameObject NardsDesc2d()
        {
            GameObject desc = Host.NewAsset("DescBackgammon2d");
            desc.transform.position = new Vector3(693.5f, 178.6f, -913.45f);
            desc.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            desc.transform.localScale = new Vector3(0.06f, 0.06f, 0.06f);
            Transform colliders = Node(desc.transform, "Colliders").transform;
            for (int n = 0; n < 27; n++)
            {
                Transform col = Node(colliders, n.ToString()).transform;
                Vector3 p = NardsColumn(n, 10.8f, 10.8f, out float dir);
                col.localPosition = new Vector3(p.x, p.z, 0f);
                for (int j = 0; j < 15; j++)
                    NardsCell(col, n, j, new Vector3(0f, n == 26 ? (j - 7f) * 0.6f : dir * (0.3f + 0.6f * j), 0f));
                GameObject quad = Node(col, "Quad");
                quad.transform.localPosition = new Vector3(0f, n == 26 ? 0f : dir * 4.5f, 1.7f);
                quad.AddComponent<MeshRenderer>().enabled = false;
                Box(quad, new Vector3(1.8f, 9f, 0.2f), Vector3.zero);
                quad.AddComponent<QuadInput>();
            }
            return desc;
        }

        /// <summary>The 3D checker: Shape with its body renderer ("body") and a collider on the root.</summary>
        static Shape Checker3d()
        {
            Shape checker = Prefab<Shape>("Checker");
            GameObject body = Node(checker.transform, "body");
            body.AddComponent<MeshRenderer>();
            Body(checker, body.transform);
            Box(checker.gameObject, new Vector3(0.07f, 0.03f, 0.038f), Vector3.zero);
            return checker;
        }

        /// <summary>A 2D checker of one colour, turned like the 2D board, with its "sel" sprite.</summary>
        static Shape Checker2d(GlobalData.FIGURE_COLOR color)
        {
            Shape checker = Prefab<Shape>("Checker2d" + color);
            checker.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            checker._colorType = color;
            Body(checker, SpriteChild(checker.transform, "image", 1, true).transform);
            SpriteChild(checker.transform, "sel", 2, false);
            Box(checker.gameObject, new Vector3(1.6f, 0.58f, 0.2f), Vector3.zero);
            return checker;
        }

        /// <summary>A die's parent with the die ("dice"): mesh, collider for the click that throws, body and the
        /// animation that shows the roll. It rests until thrown.</summary>
        static GameObject DiceParent()
        {
            GameObject parent = Host.NewAsset("DiceParent");
            GameObject dice = Node(parent.transform, "dice");
            dice.AddComponent<MeshRenderer>();
            Box(dice, new Vector3(0.1f, 0.1f, 0.1f), Vector3.zero);
            dice.AddComponent<Rigidbody>();
            dice.AddComponent<Animation>();
            dice.AddComponent<Dice>().bFlying = false;
            return parent;
        }

        /// <summary>The roll animations: four clips for each face, in face order.</summary>
        static AnimationClip[] DiceAnims()
        {
            AnimationClip[] anims = new AnimationClip[24];
            for (int i = 0; i < anims.Length; i++)
            {
                AnimationCurve curve = new AnimationCurve();
                curve.AddKey(0f, 0f);
                curve.AddKey(1f + 0.1f * (i % 4), 0f);
                anims[i] = new AnimationClip { name = "dice" + (i / 4 + 1) + "_" + (i % 4) };
                anims[i].SetCurve("", typeof(Transform), "localPosition.y", curve);
            }
            return anims;
        }

        public static GameObject Backgammon(string name, BackgammonManager.BackgammonType type, BackgammonParts parts)
        {
            BackgammonManager manager = Prefab<BackgammonManager>(name);
            manager.gameObject.tag = "Backgammon";
            manager._type = type;
            manager._DescPrefab = parts.Desc;
            manager._Desc2dPrefab = parts.Desc2d;
            manager._prefabDicePos01 = parts.DicePos01;
            manager._prefabDicePos02 = parts.DicePos02;
            manager._figures = new List<Shape> { parts.Checker };
            manager._figures2d = new List<Shape> { parts.White2d, parts.Black2d };
            manager.mWhite = Mat("mWhite");
            manager.mWhiteToon = Mat("mWhiteToon");
            manager.mBlack = Mat("mBlack");
            manager.mBlackToon = Mat("mBlackToon");
            manager.matDice01 = Mat("matDice01");
            manager.matDice02 = Mat("matDice02");
            manager.matDescSelNormal = Mat("matDescSelNormal");
            manager.matDescDouble = Mat("matDescDouble");
            manager.prefabDiceParent = parts.DiceParent;
            manager._diceAnimControls = Add<DiceAnimControls>(manager.transform, "DiceAnimControls");
            manager._diceAnimControls._anims = parts.Anims;
            return manager.gameObject;
        }
    }
}
