/*
 * Spins a looped roulette of game entries laid out on an arc, driven by an idle auto spin, finger
 * drags and flings. A pool of at least eight visual items sits at equal angular steps from
 * currentAngle. Update advances that angle, slows it after a release and snaps it to the step
 * grid, then places, recycles and scales the items. When an end item's icon stops being visible,
 * ShiftItems moves it to the other end with the neighbouring info and offsets currentAngle by one
 * step, so the ring never jumps. Drag and press events from the items are forwarded here to OnDrag
 * and OnPress.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public class GameRoulette : MonoBehaviour
{
    public static readonly int MinElementsCount = 5;
    /// <summary>
    /// Scales raw drag deltas before they become an angle; dragSpeedMult halves the measured drag
    /// rate kept for a fling.
    /// </summary>
    private const float dragMult = 0.707f;
    private const float dragSpeedMult = 0.5f;

    public GameObject prefab_RouletteItem;

    public List<GameRouletteItemInfo> itemsInfos = new List<GameRouletteItemInfo>();

    public Transform circle_center;
    public Transform circle_selectedItem;
    public Transform itemsParent;

    /// <summary>
    /// Angular step in degrees between neighbouring items; it is also the snap grid and the width
    /// of the scaling zone around 144 degrees.
    /// </summary>
    public float deltaAngleBetweenItems = 17;

    [SerializeField] private List<GameRouletteItem> visualItems;

    private float currentSpeed;
    /// <summary>
    /// Rotation of the first slot in degrees; item i sits at currentAngle + step * (i + 1), and
    /// ShiftItems moves it by one step on every reorder.
    /// </summary>
    public float currentAngle;
    private float currentSpeedSign;
    private float dragSpeed;
    private bool isPressed = false;
    /// <summary>
    /// Set on the first release and cleared only by Init, so from then on Update runs the
    /// slow-and-snap branch instead of the idle spin.
    /// </summary>
    private bool isWasPressed = false;
    /// <summary>
    /// Kept in local units: Init divides the world distance by lossyScale.x because items are
    /// placed with localPosition.
    /// </summary>
    private float circleRadius;

    private float minScale = 0.8f;
    private float maxSpeed = 500;
    private float speedDumping = 200;
    private float autoSpeed = 10;

    private float _maxDragSpeed;

    void Awake() {

        Init();
    }

    /// <summary>
    /// Tops the pool up to eight items, resets rotation state and the radius, then deals infos onto
    /// the items. New items wait at localPosition 1000 until the next UpdateItemsPositions. With
    /// useHighSpeed the spin starts at maxSpeed / 3, about 166.7 degrees per second. The direction
    /// chosen in either branch is then overwritten to +1.
    /// </summary>
    public void Init(bool useHighSpeed = false) {

        visualItems.RemoveAll(a => a == null);
        while (visualItems.Count < 8) {
            var os = (GameObject)Instantiate(prefab_RouletteItem);
            var item = os.GetComponent<GameRouletteItem>();
            item.transform.parent = itemsParent;
            item.transform.localScale = Vector3.one;
            item.transform.localPosition = Vector3.one * 1000;
            item.transform.localRotation = Quaternion.Euler(0, 0, -30f);
            // Sends drags and presses on any item to this object's OnDrag and OnPress.
            item.eventForwarder_drag.target = gameObject;

            visualItems.Add(item);
        }

        currentAngle = 80f;
        if (useHighSpeed) {
            currentSpeed = maxSpeed * 1f / 3f;
            currentSpeedSign = -Mathf.Sign(currentSpeedSign);
        }
        else {
            currentSpeed = autoSpeed;
            currentSpeedSign = Mathf.Sign(UnityEngine.Random.value - 0.5f);
        }
        currentSpeedSign = 1;
        isPressed = false;
        dragSpeed = 0;
        isWasPressed = false;
        circleRadius = Vector3.Distance(circle_center.transform.position, circle_selectedItem.transform.position) / transform.lossyScale.x;

        UpdateItemsQueue();
    }

    void Update() {
        if (UIScreenManager.runtime.currentScreen != UIScreenMain.runtime) {
            return;
        }
        if (itemsInfos.Count == 0) {
            return;
        }
        if (currentSpeed * currentSpeed > 0.01f) {
            var deltaAngle = currentSpeed * Time.deltaTime;
            currentAngle += deltaAngle * currentSpeedSign;
            currentAngle = ClampAngle(currentAngle);
        }
        // After a release, speed falls by speedDumping per second down to zero, and once below
        // autoSpeed the angle creeps or snaps. rAngle is how far currentAngle + 9 lies past a
        // multiple of the step. Example with step 17: at angle 80, 89 % 17 = 4, which is above 3,
        // so it creeps at autoSpeed. At 93.5 the remainder is 0.5, so the angle drops to 93 and
        // the speed to 0.
        if (isWasPressed && !isPressed) {
            currentSpeed = Mathf.Clamp(currentSpeed - speedDumping * Time.deltaTime, 0, maxSpeed);
            if (currentSpeed < autoSpeed) {
                var rAngle = Mathf.Abs((currentAngle + 9f) % deltaAngleBetweenItems);
                if (Mathf.Abs(rAngle) > 3f) {
                    currentSpeed = autoSpeed;
                    currentSpeedSign = Mathf.Sign(rAngle - deltaAngleBetweenItems * 1f / 8f) * Mathf.Sign(currentAngle);
                }
                else {
                    currentAngle -= rAngle * Mathf.Sign(currentAngle);
                    currentSpeed = 0;
                }
            }
        }
        else if (currentSpeed > autoSpeed) {
            currentSpeed = Mathf.Clamp(currentSpeed - speedDumping * Time.deltaTime, autoSpeed, maxSpeed);
        }
        UpdateItemsPositions();
    }

    /// <summary>
    /// Accepts only drags whose x and y share a sign, and Mathf.Sign counts 0 as positive. Drag
    /// length turns into degrees as length / (2 * radius) * 360, signed against delta.y. Example:
    /// delta (10, 10) scales to about (7.07, 7.07), a length of 10; with radius 100 that is -18
    /// degrees, applied at once.
    /// </summary>
    private void OnDrag(Vector2 delta) {
        if (!enabled || Math.Abs(Mathf.Sign(delta.x) - Mathf.Sign(delta.y)) > 0.1f) {
            return;
        }
        delta *= dragMult;
        var deltaAngle = -Mathf.Sqrt(delta.x * delta.x + delta.y * delta.y) * Mathf.Sign(delta.y) / (circleRadius * 2) * 360;
        dragSpeed = deltaAngle / Time.deltaTime * dragSpeedMult;
        currentAngle += deltaAngle;
        currentSpeedSign = Mathf.Sign(deltaAngle);
    }

    /// <summary>
    /// A press stops the spin. A release sets isWasPressed and, if |dragSpeed| exceeds about 0.316,
    /// flings at that speed and direction. It then clears dragSpeed, so a later release does not
    /// fling again.
    /// </summary>
    private void OnPress(bool pressed) {
        if (!enabled) {
            return;
        }
        if (pressed && !isPressed) {
            _maxDragSpeed = 0;
        }
        _maxDragSpeed = Mathf.Max(Mathf.Abs(_maxDragSpeed), Mathf.Abs(dragSpeed));

        if (isPressed && !pressed) {
            isWasPressed = true;
        }
        if (pressed) {
            currentSpeed = 0;
        }
        isPressed = pressed;
        if (dragSpeed * dragSpeed > 0.1f && !pressed) {
            currentSpeed = Mathf.Abs(dragSpeed);
            currentSpeedSign = Mathf.Sign(dragSpeed);
            dragSpeed = 0;
        }
    }
    

    /// <summary>
    /// Deals infos cyclically: with three infos and eight items the order is 0,1,2,0,1,2,0,1.
    /// </summary>
    void UpdateItemsQueue() {
        if (itemsInfos.Count == 0) {
            return;
        }
        int visualItemIndex = 0;
        for (int i = 0; i < visualItems.Count; i++) {

            visualItems[i].info = itemsInfos[visualItemIndex];

            visualItemIndex++;
            visualItemIndex %= itemsInfos.Count;
        }
    }

    /// <summary>
    /// Positions are set before ShiftItems reorders the list, so a recycled item reaches its new
    /// slot on the next frame.
    /// </summary>
    void UpdateItemsPositions() {
        if (itemsInfos.Count == 0) {
            return;
        }
        for (int i = 0; i < visualItems.Count; i++) {
            var curItem = visualItems[i];
            var curAngle = deltaAngleBetweenItems * (i + 1) + currentAngle;
            curAngle = ClampAngle(curAngle);
            var deltaPos = new Vector3(Mathf.Cos(curAngle * Mathf.Deg2Rad), Mathf.Sin(curAngle * Mathf.Deg2Rad)) * circleRadius;
            curItem.curAngle = curAngle;
            curItem.transform.localPosition = deltaPos + circle_center.transform.localPosition;
        }
        ShiftItems();
        UpdateItemsVisual();
    }

    /// <summary>
    /// Scale is 1 at 144 degrees and falls linearly to minScale one step away. Example with step 17
    /// and angle 152.5: 152.5 - 144 = 8.5, and 8.5 / 17 = 0.5, so the scale is 0.2 * 0.5 + 0.8 =
    /// 0.9. Angles outside 127..161 get 0.8.
    /// </summary>
    void UpdateItemsVisual() {
        for (int i = 0; i < visualItems.Count; i++) {
            var item = visualItems[i];
            float scaleAngle = Mathf.Clamp(item.curAngle, 144 - deltaAngleBetweenItems, 144 + deltaAngleBetweenItems);
            scaleAngle -= 144;
            scaleAngle /= deltaAngleBetweenItems;
            scaleAngle = Mathf.Abs(scaleAngle);
            scaleAngle = 1 - scaleAngle;
            item.transform.localScale = Vector3.one * (((1 - minScale) * scaleAngle) + (minScale));
        }
    }

    /// <summary>
    /// Recycles at most one item per frame, and only once the leaving end's icon is invisible. With
    /// a negative sign the first item takes the info after the last item's info and moves to the
    /// end; adding one step to the angle keeps every other item in place. Infos are matched by
    /// name, so a duplicate name takes its first match. An unmatched name gives index 0 here and
    /// the last info in the other branch.
    /// </summary>
    void ShiftItems() {
        if (currentSpeedSign < 0) {
            var curItem = visualItems[0];
            if (curItem.sprite_icon.isVisible) {
                return;
            }

            int curIndex = itemsInfos.FindIndex(a => a.name == visualItems[visualItems.Count - 1].gameName);
            curIndex++;
            curIndex %= itemsInfos.Count;
            curItem.info = itemsInfos[curIndex];
            visualItems.Add(curItem);
            visualItems.RemoveAt(0);
            currentAngle += deltaAngleBetweenItems;
        }
        else {
            var curItem = visualItems[visualItems.Count - 1];
            if (curItem.sprite_icon.isVisible) {
                return;
            }

            int curIndex = itemsInfos.FindIndex(a => a.name == visualItems[0].gameName);
            curIndex--;
            if (curIndex < 0) {
                curIndex = itemsInfos.Count - 1;
            }
            curItem.info = itemsInfos[curIndex];
            visualItems.Insert(0, curItem);
            visualItems.RemoveAt(visualItems.Count - 1);
            currentAngle -= deltaAngleBetweenItems;
        }
    }

    /// <summary>
    /// Wraps by at most one turn per call: 370 becomes 10, -370 becomes -10 and -20 becomes 340.
    /// </summary>
    private float ClampAngle(float angle) {
        if (Mathf.Abs(angle) > 360) {
            angle = (Mathf.Abs(angle) - 360) * Mathf.Sign(angle);
        }
        else if (angle < 0) {
            angle = 360 + angle;
        }
        return angle;
    }

    /// <summary>
    /// Adding one info reinitializes everything, resetting the angle to 80 and redealing all items.
    /// </summary>
    public void AddItem(GameRouletteItemInfo info) {
        itemsInfos.Add(info);

        Init();
    }

    public void ClearItems() {
        itemsInfos.Clear();

        visualItems.ForEach(a => Destroy(a.gameObject));

        visualItems.Clear();
    }

    public GameRouletteItemInfo AddItem(string gameName, int playersCount, GameRow_TypeButton.GameType gameType) {
        
        return null;
    }

    public void AddItems(IEnumerable<GameRouletteItemInfo> infos) {
        itemsInfos.AddRange(infos);

        Init(true);
    }

    public List<GameRouletteItem> GetItemsByName(string gameName) {
        return visualItems.Where(a => a.gameName == gameName).ToList();
    }

    /// <summary>
    /// Only items now in the pool change; the playersCount setter writes into the shared info and
    /// refreshes the label.
    /// </summary>
    public void UpdateItemInfo(string gameName, int playersCount) {
        visualItems.Where(a => a.gameName == gameName).Do(a => {
            a.playersCount = playersCount;
        });

    }

    public void UpdateItemInfo(GlobalData.GAME_TYPE gameType, int playersCount) {
        visualItems.Where(a => a.gameType == gameType).Do(a => {
            a.playersCount = playersCount;
        });

    }
    private void OnDrawGizmos() {
        if (circle_center != null && circle_selectedItem != null) {
            var curRadius = Vector3.Distance(circle_center.transform.position, circle_selectedItem.transform.position);
            Gizmos.DrawWireSphere(circle_center.transform.position, curRadius);
        }
    }
}

public class GameRouletteItem : MonoBehaviour
{
    private GameRouletteItemInfo _info;

    /// <summary>
    /// Reads and writes go through the shared info object, so a rename here also changes the entry
    /// in itemsInfos. Without an info, get returns empty and set does nothing.
    /// </summary>
    public string gameName {
        get {
            if (_info == null) {
                return string.Empty;
            }
            return _info.name;
        }
        set {
            if (_info == null) {
                return;
            }
            _info.name = value;
            lbl_name.text = value;
        }
    }
    public GlobalData.GAME_TYPE gameType {
        get {
            if (_info == null) {
                return GlobalData.GAME_TYPE.Non;
            }
            return _info.gType;
        }
    }
    public int playersCount {
        get {
            if (_info == null) {
                return -1;
            }
            return _info.playersCount;
        }
        set {
            if (_info == null) {
                return;
            }
            _info.playersCount = value;
            lbl_playersCount.text = value + " игроков";
        }
    }
    /// <summary>
    /// Assigning pushes the name, count and icon into the widgets, with one fixed set of tints for
    /// entries that are not ready and white for ready ones.
    /// </summary>
    public GameRouletteItemInfo info {
        get { return _info; }
        set {
            _info = value;
            if (_info != null) {
                gameName = _info.name;
                playersCount = _info.playersCount;
                sprite_icon.spriteName = _info.icoName;
                if (!info.isReady) {
                    sprite_icon.color = new Color(114 / 255f, 114 / 255f, 114 / 255f, 255 / 255f);
                    lbl_name.color = new Color(165/255f, 99 / 255f, 1 / 255f, 255 / 255f);
                    ico_playersCount.color = new Color(114 / 255f, 114 / 255f, 114 / 255f, 255 / 255f);
                    lbl_playersCount.color = new Color(114 / 255f, 114 / 255f, 114 / 255f, 255 / 255f);
                }
                else {
                    sprite_icon.color = Color.white;
                    lbl_name.color = new Color(247 / 255f, 158 / 255f, 26 / 255f, 255 / 255f);
                    ico_playersCount.color = Color.white;
                    lbl_playersCount.color = Color.white;
                }
            }
        }
    }

    public UISprite sprite_icon;
    public UILabel lbl_name;

    public UISprite ico_playersCount;
    public UILabel lbl_playersCount;

    public UIForwardEvents eventForwarder_drag;

    [HideInInspector]
    public float curAngle;

    /// <summary>
    /// Only ready entries set the global game type and fill the game info screen before showing it.
    /// </summary>
    public void OnClick() {
        Debug.Log("Clicked: " + gameName);
        if (info.isReady) {
            GlobalData.game_ss_type = GlobalData.GetGameType(_info.gType);
            UIScreenGameInfo.runtime.lbl_gameName.text = gameName;
            UIScreenGameInfo.runtime.sprite_gameIcon.spriteName = sprite_icon.spriteName;
            UIScreenGameInfo.runtime.gameType = info.gameType;
            UIScreenGameInfo.runtime.Show();
            SoundManager.Instance.GameChoose();
        }
    }
}

/// <summary>
/// The readonly fields are set only by the full constructor, and Unity's serializer skips readonly
/// fields.
/// </summary>
[Serializable]
public class GameRouletteItemInfo
{
    public string name;
    public readonly string icoName;
    public readonly GlobalData.GAME_TYPE gType;
    public readonly bool isReady;
    public int playersCount;
    public readonly GameRow_TypeButton.GameType gameType;

    public GameRouletteItemInfo() {

    }

    public GameRouletteItemInfo(string name, string icoName, GlobalData.GAME_TYPE gType, int playersCount, GameRow_TypeButton.GameType gameType, bool isReady = true)
        : this() {
        this.name = name;
        this.icoName = icoName;
        this.playersCount = playersCount;
        this.gameType = gameType;
        this.gType = gType;
        this.isReady = isReady;
    }
}
