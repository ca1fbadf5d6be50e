/*
 * Drives a daily-quest panel that slides in and out, polls the server for quest state and claims
 * prizes. Start caches the labels and the manager, then starts QuestCheck. After a 5-second wait,
 * QuestCheck launches Checking every delayTime seconds, until a "na" reply clears _bLooping.
 * Checking posts an info request and passes any new, non-empty reply to SetNewState, which lights
 * the task slots, sets the texts and stores the reply in _qInfo. _bOpenClose tells TweenPosFinish
 * whether the finished tween was a close or an open, and _bGetTask lets GetPrize choose between
 * claiming a prize and closing.
 */
using UnityEngine;
using System.Collections;

public class QuestPage : MonoBehaviour
{
	public Transform _trQuest;
	public Transform trIcon, trNotif;

	MainManager _mManager;
	static QuestPage instance = null;
	public static QuestPage Instance { get { return instance; } }

	TweenPosition _tweenPos;
	/// <summary>
	/// True when the last tween started was a close, so TweenPosFinish hides the panel. OnShow
	/// clears it and OnClose sets it.
	/// </summary>
	bool _bOpenClose = true;

	/// <summary>
	/// Keeps the polling loop running, and stops QuestCheck from starting a second loop while one
	/// is active.
	/// </summary>
	bool _bLooping;
	UILabel _txtTitle, _txtTask, _txtOnBtn;

	public Transform _trQ01, _trQ02, _trQ03, _trQ04;
	/// <summary>
	/// Set when an info reply reports a finished task. GetPrize sends a claim only while it is set.
	/// </summary>
	bool _bGetTask;
	/// <summary>
	/// The last state reply applied. Identical replies are skipped by comparing against it, and
	/// OnClose reads its third character for the notification marker.
	/// </summary>
	string _qInfo = string.Empty;

	void Awake ()
	{
		instance = this;
	}
	
	void Start ()
	{
		_tweenPos = _trQuest.GetComponent<TweenPosition>();
		_txtTitle = _trQuest.FindChild("back").FindChild("txtTitle").GetComponent<UILabel>();
		_txtTask = _trQuest.FindChild("back").FindChild("txtTask").GetComponent<UILabel>();
		_txtTask.text = string.Empty;
		_txtOnBtn = _trQuest.FindChild("back").FindChild("btnGet").FindChild("txt").GetComponent<UILabel>();
		_txtOnBtn.text = "Закрыть";

		GameObject goManager = GameObject.FindGameObjectWithTag("MainManager");
		if( goManager != null ) 
		{
			_mManager = goManager.GetComponent<MainManager>();
		}
		
		// QuestCheck exits at once when no MainManager was found, so without one there is no
		// polling.
		StartCoroutine(QuestCheck(15f));
	}

	public void OnShow()
	{
		_bOpenClose = false;
		// The panel starts one screen height above the origin and tweens down to zero.
		_trQuest.position = new Vector3(0f, Screen.height, 0f);
		_tweenPos.from = new Vector3(0f, Screen.height, 0f);
		_tweenPos.to = Vector3.zero;
		_tweenPos.Play(true);
		
		SoundManager.Instance.OpenWindow();
		_trQuest.gameObject.SetActive(true);
	}
	
	public void OnClose()
	{	
		_bOpenClose = true;
		_tweenPos.ResetToBeginning();
		_tweenPos.from = _trQuest.position;
		_tweenPos.to = new Vector3(0f, Screen.height, 0f);
		_tweenPos.Play(true);

		// Replies look like "2-1", with the marker at index 2. "2-1" shows the notification, "2-0"
		// shows the plain icon, and the icon is always set to the opposite of the notification.
		if( _qInfo.Length >= 3 )
		{
			trNotif.gameObject.SetActive(_qInfo[2] == '1' ? true : false);
			trIcon.gameObject.SetActive(!trNotif.gameObject.activeSelf);
		}
	}

	public void TweenPosFinish()
	{
		_tweenPos.enabled = false;
		if( _bOpenClose ) {
			_trQuest.gameObject.SetActive(false);
			_bOpenClose = true;
			_tweenPos.ResetToBeginning();
		}
		else
		{
			// The open tween has finished, so the player has seen the quest and the notification
			// is hidden.
			trNotif.gameObject.SetActive(false);
			trIcon.gameObject.SetActive(!trNotif.gameObject.activeSelf);
		}
	}

	// Get prize what reached!!!
	public void GetPrize()
	{
		// Cleared before the request so a second tap cannot send a second prize claim; the flag
		// comes back if the claim request fails or a later info reply reports a finished task.
		if( _bGetTask ) {
			_bGetTask = false;
			StartCoroutine (GettingPrize());
		} else {
			OnClose();
		}
	}

	IEnumerator GettingPrize()
	{
		// When offline, nothing is sent and _bGetTask stays cleared. Later taps just close the
		// panel until an info reply with a finished task sets the flag again.
		if( !GlobalData.isOnLine )
			yield break;
		
		WWWForm form = new WWWForm();
		form.AddField("api", "quest");
		form.AddField("func", "prize");
		form.AddField("hash", _mManager.GetHash());

		WWW	wwwRequest = new WWW( GlobalData.URL, form );
		
		yield return wwwRequest;
		if( wwwRequest.error != null ) {
			Debug.Log("quest, prize:" + wwwRequest.error);
			// Restores the flag so the player can tap the button again.
			_bGetTask = true;
		} else {
			Debug.Log("quest, prize:" + wwwRequest.text);
			// A successful claim is followed by an info request, so the panel moves on to the next
			// state.
			StartCoroutine (Checking());
		}
		wwwRequest.Dispose();
	}

	IEnumerator QuestCheck(float delayTime)
	{
		if( _mManager == null || _bLooping )
			yield break;
		
		// With the delay of 15 from Start, the first check comes after 5 seconds and then one
		// every 15 seconds.
		yield return new WaitForSeconds(5f);		
		_bLooping = true;
		while( _bLooping )
		{
			// Polls are skipped while the web-playing page is shown, but the loop keeps ticking.
			if( _mManager._page != GlobalData.PAGES.WebPlaying ) {
				StartCoroutine (Checking());	
			}

			yield return new WaitForSeconds(delayTime);
		} // end while()
	}

	IEnumerator Checking()
	{
		if( !GlobalData.isOnLine )
			yield break;

		WWWForm form = new WWWForm();
		form.AddField("api", "quest");
		form.AddField("func", "info");
		form.AddField("hash", _mManager.GetHash());
		
		WWW wwwRequest = new WWW( GlobalData.URL, form );
		
		yield return wwwRequest;
		if( wwwRequest.error != null ) {
			Debug.Log("quest, info:" + wwwRequest.error);
		}
		else {			
			// Only changed, non-empty replies are applied. For example, a repeated "1-0" changes
			// nothing.
			if( wwwRequest.text.Length > 0 && _qInfo != wwwRequest.text) {
				SetNewState(wwwRequest.text);
			}
		}

		wwwRequest.Dispose();
	}

	void SetNewState(string strState)
	{					
		// "na" greys all four slots, hides the notification and ends the polling loop.
		if( strState == "na" ) // User has no any quest for today!!!
		{
			SetTaskState( 1 , false);
			SetTaskState( 2 , false);
			SetTaskState( 3 , false);
			SetTaskState( 4 , false);

			trNotif.gameObject.SetActive(false);
			trIcon.gameObject.SetActive(!trNotif.gameObject.activeSelf);

			_txtTask.text = "На сегодня новых заданий - нет!";
			_txtOnBtn.text = "Закрыть";
			_bLooping = false;
			_bGetTask = false;
		}
		else // has a quest for today
		{
			// The marker is updated only while the panel is hidden, so an open panel does not
			// change under the player.
			if( !_trQuest.gameObject.activeSelf ) {
				trNotif.gameObject.SetActive(strState[2] == '1' ? true : false);
				trIcon.gameObject.SetActive(!trNotif.gameObject.activeSelf);
			}	

			// The digit before the dash picks the active task and greys the slots before it. Slots
			// after it are left as they were.
			if(  strState == "1-0" || strState[0] == '1' ) // first
			{				
				SetTaskState( 1 );
				_txtTitle.text = "Текущее задание";
				_txtTask.text = "Добавьте любого пользователя в приятели - приз дарим [b]5[/b] дельфинов";
				_txtOnBtn.text = "Перейти к выполнению";
			}
			else if( strState == "2-0" || strState[0] == '2' )
			{					
				SetTaskState( 1 , false );
				SetTaskState( 2 );
				_txtTitle.text = "Текущее задание";
				_txtTask.text = "Выиграйте в любую игру 2 раза подряд - приз [b]30[/b] энергии";
				_txtOnBtn.text = "Перейти к выполнению";
			}
			else if( strState == "3-0" || strState[0] == '3' )
			{					
				SetTaskState( 1 , false);
				SetTaskState( 2 , false );
				SetTaskState( 3 );
				_txtTitle.text = "Текущее задание";
				_txtTask.text = "Подарите другу любой подарок - приз [b]30[/b] энергии";
				_txtOnBtn.text = "Перейти к выполнению";
			}
			else if( strState == "4-0" || strState[0] == '4' )
			{
				SetTaskState( 1 , false);
				SetTaskState( 2 , false);
				SetTaskState( 3 , false);
				SetTaskState( 4 );
				_txtTitle.text = "Текущее задание";
				_txtTask.text = "Поставте в игре лайки 3м своим друзьям! - приз [b]2 дня[/b] аккаунт PRO";
				_txtOnBtn.text = "Перейти к выполнению";
			}
			// завершенные задачи 
			if( strState == "1-1" || strState == "2-1" || strState == "3-1" || strState == "4-1" )
			{
				_txtTitle.text = "Поздравляем!";
				_txtTask.text = "Вы выполнили задание, возьмите приз!";
				_txtOnBtn.text = "ЗАБРАТЬ ПРИЗ";
				_bGetTask = true;
			}
		}

		_qInfo = strState;
	}

	void SetTaskState(int num, bool state=true)
	{
		// Any num other than 1, 2 or 3 maps to the fourth slot.
		Transform tr = num == 1 ? _trQ01 : (num == 2 ? _trQ02 : (num == 3 ? _trQ03 : _trQ04));
		
		// An inactive slot hides its light, prize icon and prize text and turns on the gradient of
		// the number label. An active slot reverses each of these.
		if( !state ) { // set grey color
			tr.FindChild("icoLight").gameObject.SetActive(false);
			tr.FindChild("icoPrize").gameObject.SetActive(false);
			tr.FindChild("txtPrize").gameObject.SetActive(false);
			UILabel txtNum = tr.FindChild("txtNum").GetComponent<UILabel>(); 
			txtNum.applyGradient = true;
		} else {		
			tr.FindChild("icoLight").gameObject.SetActive(true);
			tr.FindChild("icoPrize").gameObject.SetActive(true);
			tr.FindChild("txtPrize").gameObject.SetActive(true);
			UILabel txtNum = tr.FindChild("txtNum").GetComponent<UILabel>(); 
			txtNum.applyGradient = false;
		}
	}
}
