using UnityEngine;

/// <summary> 
/// Chess Level
/// </summary>

public class ChampLevel : MonoBehaviour {
	/// <summary>
	/// Уровень игры, например "Риск". Сохраняется на сервере при попадании на уровень.
	/// </summary>
	public GlobalData.LEVELS	Level;
	/// <summary>
	/// index
	/// </summary>
	public int 					level = 1;

	/// <summary>
	/// Флаг, сообщающий "закрыт ли данный левел".
	/// </summary>
	[System.NonSerialized]
	public bool					bRemoved = false;

  /// <summary>
  /// Какие levels требуется пройти для открытия данного
  /// </summary>
	public ChampLevel[]			RequiredLevels;

  /// <summary>
  /// Где расположен левел
  /// </summary>
	public CornerPos			Corner;

	/// <summary>
	/// Sprites for this level's map marker.
	/// </summary>
	public Sprite[]				sprLevels;

  /// <summary>
  /// Connected arrow.
  /// </summary>
	// стрелка, управляющая положением камеры
	[System.NonSerialized]
	public GameObject			objArrow;

  /// <summary>
  /// Connected sprite of level.
  /// </summary>
	//спрайт или 3dанимация
	public GameObject			objLevelAnimation;

  /// <summary>
  /// Connected sprites of avatars of player and his opponent.
  /// </summary>
	//спрайты с аватаркой игрока и компьютера
	[System.NonSerialized]
	public GameObject			spriteAvaPlayer, spriteAvaEnemy;

  /// <summary>
  /// На экране отображается именно этот закрытый уровень. Т.е. ему требуется с помощью админки открыть текущий.
  /// Не происходит отсылание запроса на сервер.
  /// </summary>
	[System.NonSerialized]
	public bool					bShowReqLevel = false;
}
