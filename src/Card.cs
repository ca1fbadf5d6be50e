using UnityEngine;

/// <summary>
/// Card.cs
/// Общий класс для всех карт. Содержит информацию о карте и данные при двжении по столу.
/// </summary>

public class Card : MonoBehaviour {
  /// <summary>
  /// Type of card.
  /// </summary>
	public GlobalData.CARD _type;
  /// <summary>
  /// Suit of card
  /// </summary>
	public GlobalData.CARD_SUIT _suit;
  /// <summary>
  /// Card type - player or AI
  /// </summary>
	public GlobalData.CARD_SIMPLE _cadrType;
  /// <summary>
  /// Transform component.
  /// </summary>
	public Transform	tr;
  /// <summary>
  /// Is card shown.
  /// </summary>
	public bool			bShow;
  /// <summary>
  /// If this is true - player can move this card
  /// </summary>
	public bool			bCanMove = true;
  /// <summary>
  /// Is this card newly bought
  /// </summary>
	public bool			bNewCard = true;
  /// <summary>
  /// Помечаем, что это не явная карта, а болванка базовой колоды
  /// </summary>
	public bool			bBolvanka = true;
  /// <summary>
  /// Current place of card.
  /// </summary>
	public Place		_place;
  /// <summary>
  /// Local position and rotation captured by SaveState; nothing in this class restores them, so
  /// they hold whatever was last saved.
  /// </summary>
  public Vector3 oldPos;
  public Vector3 oldRot;

/// <summary>
/// Get component
/// </summary>
	void Awake(){
		tr = transform;
		// Cards start face down: 90 degrees on X is the same pose HideCard sets, so bShow starts
		// false to match.
		tr.eulerAngles = new Vector3(90f, 0f, 0f);
		bShow = false;		
	}
	
  /// <summary>
  /// Reset state of card - both position and flag bNewCard
  /// </summary>
	public void ResetState(){
		// Detach before zeroing so the position is in world space, not relative to an old parent.
		tr.parent = null;
		tr.position = Vector3.zero;
		tr.localScale = Vector3.one;
		// Resets rotation and bShow together, so a reused card never keeps a face-up flag.
		HideCard();
		bCanMove = true;
		bNewCard = true;
		bBolvanka = true;
		_place = null;
	}
	
  /// <summary>
  /// Поворачиваем карту лицом вниз.
  /// </summary>
	public void HideCard(){
		tr.eulerAngles = new Vector3(90f, 0f, 0f);
		bShow = false;
	}

  /// <summary>
  /// Анимированное скрытие карты
  /// </summary>
	public void HideSlowly(float timer){
		bShow = false;
		// Relative rotation by half a turn on Y, so it only hides correctly when the card starts
		// face up; bShow drops at once, before the animation ends.
		iTween.RotateBy(gameObject, iTween.Hash("y", -0.5, "easeType", "easeInOutBack", "time", timer));
	}
	
  /// <summary>
  /// Показываем карту
  /// </summary>
	public void ShowCard(){
		if (bShow)
			return;
		// Face up is -90 on X, the mirror of the 90 used for face down.
		tr.eulerAngles = new Vector3(-90f, 0f, 0f);
		bShow = true;
	}
	
  /// <summary>
  /// Анимированно показываем карту
  /// </summary>
	public void SlowlyShowCard(){
		if (bShow)
			return;
		bShow = true;
		// Also a relative half turn, after a 0.3 second delay; bShow is set before the turn
		// completes, so a second call during the delay is ignored.
		iTween.RotateBy(gameObject, iTween.Hash("y", -0.5, "easeType", "easeInOutBack", "delay", 0.3));
	}
  /// <summary>
  /// Узнаем масть карты в виде строки
  /// </summary>
  public string GetTrumpForServer(){
    // NoTrump, AllTrumps and any other suit give an empty string.
    string k = string.Empty;
    if (_suit == GlobalData.CARD_SUIT.Clubs)
      k = "c";
    else if (_suit == GlobalData.CARD_SUIT.Diamonds)
      k = "d";
    else if (_suit == GlobalData.CARD_SUIT.Hearts)
      k = "h";
    else if (_suit == GlobalData.CARD_SUIT.Peaks)
      k = "s";
    return k;
  }
  /// <summary>
  /// Получаем масть от сервера
  /// </summary>
  public static GlobalData.CARD_SUIT GetSuit(string serverSuit) {
    GlobalData.CARD_SUIT suit = GlobalData.CARD_SUIT.NoTrump;
    if (serverSuit == "c") {
      suit = GlobalData.CARD_SUIT.Clubs;
    }
    else if (serverSuit == "d") {
      suit = GlobalData.CARD_SUIT.Diamonds;
    }
    else if (serverSuit == "h") {
      suit = GlobalData.CARD_SUIT.Hearts;
    }
    else if (serverSuit == "s") {
      suit = GlobalData.CARD_SUIT.Peaks;
    }
    else if (serverSuit == "a") {
      // "a" has no counterpart in GetTrumpForServer, so AllTrumps does not round-trip.
      suit = GlobalData.CARD_SUIT.AllTrumps;
    }
    // Unknown, empty or null codes all give NoTrump; the match is case sensitive, so "C" is
    // NoTrump.
    return suit;
  }

  public void SaveState() {
    oldPos = tr.localPosition;
    oldRot = tr.localEulerAngles;
  }

}
