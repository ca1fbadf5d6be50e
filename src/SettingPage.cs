/*
 * Runs the settings panel: it loads per-user options from the server, keeps them in a SaveData
 * struct, and posts them back whenever one changes. Start finds the manager and controls, reads
 * the card type from PlayerConf and starts ReadParams. ReadParams waits until the manager has a
 * hash, then applies the help, view, music and sound values from "user_params_get". For an empty
 * reply it stores defaults and opens the tutorial instead. Every server save goes through
 * SaveParams, which waits until the first read has returned. Card type and the dice options are
 * kept locally through PlayerConf. OnOpen, OnClose and TweenPosFinish slide the panel, coordinated
 * by _bOpenClose.
 */
using UnityEngine;
using System.Collections;

public class SettingPage : MonoBehaviour
{
	/// <summary>
	/// Sent to the server as "showHelp;_2d_3d;music;sound", each field 0 or 1, for example
	/// "1;0;1;1".
	/// </summary>
	[System.Serializable]
	private struct SaveData
	{
		public byte showHelp;
		public byte _2d_3d;
		public byte music;
		public byte sound;
	}
	
	static SettingPage instance = null;
	public static SettingPage Instance { get { return instance; } }

	public Transform trPanel;

	// 01: Deleted! Now 2D only...
	public Transform tab01; 
	private UIToggle btn3d, btn2d;

	/// <summary>
	/// Flipped by ToggleAnim. In this class it only drives the On/Off labels.
	/// </summary>
	public bool bAnimOn = true;
	private Transform btnAnimSel;

	/// <summary>
	/// True selects the card back under trCard01; false selects the one under trCard02.
	/// </summary>
	public bool bCardType = true;
	private Transform trCard01, trCard02;

	public Transform tab02;

	// If nard online
	public Transform tabNards;
	/// <summary>
	/// Flag for automatic dice animation. It is copied to BackgammonManager when the switch knob
	/// finishes moving.
	/// </summary>
	public bool animAutoZars = false;
	private Transform trAutoZars;
	private UIToggle toggleZars3D, toggleZars2D;

	MainManager _mManager;
	TweenPosition _tweenPos;
	/// <summary>
	/// True only from OnClose until its tween finishes.
	/// </summary>
	bool _bOpenClose = false;

	SaveData _sData;
	/// <summary>
	/// Set once the first read request has returned, whether it succeeded or failed. SaveParams
	/// waits on it.
	/// </summary>
	bool _firstReed = false;

	void Awake ()
	{
		instance = this;
	}
	
	void Start ()
	{
		_sData = new SaveData();

		if( _mManager == null ) {
			GameObject goManager = GameObject.FindGameObjectWithTag("MainManager");
			if( goManager != null ) {
				_mManager = goManager.GetComponent<MainManager>();
			}
		}
		
		_tweenPos = trPanel.GetComponent<TweenPosition>();
		// 0.5 seconds is both the initial delay and the retry interval while waiting for a hash.
		StartCoroutine(ReadParams(0.5f)); // get setting parameters

		// first tab params
		tab01 = trPanel.FindChild("tab01");
		btn3d = tab01.FindChild("btn3d").GetComponent<UIToggle>();
		btn2d = tab01.FindChild("btn2d").GetComponent<UIToggle>();		
		btn3d.value = !GlobalData.showAs2D;
		btn2d.value = GlobalData.showAs2D;

		btnAnimSel = tab01.FindChild("btnAnimSel");

		trCard01 = tab01.FindChild("backClassicRussian");
		trCard02 = tab01.FindChild("backDolphin");
		int type = 0;
		if( _mManager != null ) {
			if( PlayerConf.Instance.GetParam( ref type, PlayerConf.SaveConf.CardType ) ) {
				// A stored 0 or any value above 1 means the first card back, and only 1 means the
				// second. For example, a stored 2 gives true.
				bCardType = (type == 0 || type > 1) ? true : false; 
			}
			// SetCardsType writes the choice back to PlayerConf, so a stored 2 is rewritten as 0
			// here.
			SetCardsType(bCardType ? trCard01.name : trCard02.name);
		}

		// 02: new tab with changing of language interface
		tab02 = trPanel.FindChild("tab02");

		// 03
		tabNards = trPanel.FindChild("tabNards");

		// Both tabs start hidden, and OnOpen picks which one to show.
		tab01.gameObject.SetActive(false);
		tab02.gameObject.SetActive(false);

		if( tabNards != null ) {
			tabNards.gameObject.SetActive(false);
			trAutoZars = tabNards.FindChild("trAutoZars");
			toggleZars3D = tabNards.FindChild("btn3d").GetComponent<UIToggle>();
			toggleZars2D = tabNards.FindChild("btn2d").GetComponent<UIToggle>();
			// The dice toggles start at 3D, whatever value is stored in PlayerConf.
			toggleZars3D.value = true;
			toggleZars2D.value = false;
			Debug.Log("SettingPage in tabNards");
		}
	}

	/// <summary>
	/// Gets and reeds 'user_params_get'
	/// </summary>
	IEnumerator ReadParams(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		if( _mManager == null )
			yield break;

		// The request needs the hash, so this retries every waitTime until the hash is non-empty.
		while( string.IsNullOrEmpty(_mManager.GetHash()) ) {
			yield return new WaitForSeconds(waitTime);
			Debug.Log("ReadParams");
		}
		
		// reed user parameters
		WWWForm form = new WWWForm();
		form.AddField("api", "user");
		form.AddField("func", "user_params_get");
		form.AddField("hash", _mManager.GetHash());
		
		WWW	www = new WWW( GlobalData.URL, form );
		
		yield return www;
		// Set even on error, so saves queued in SaveParams can go out.
		_firstReed = true;
		if( www.error != null )
		{
			Debug.Log("user_params_get=" + www.error);
		}
		else // reeded
		{
			if( www.text.Length > 0 ) 
			{
				Debug.Log("user_params_get=" + www.text);
				// Fields are separated by ';', and the first field is a comma list whose first
				// item is the help level. For example, "1,5;0;1;0" gives help 1, music on and
				// sound off.
				string[] strInfos = www.text.Split(';');
				string[] stat = strInfos[0].Split(',');

				// 0 - help level
				_sData.showHelp = stat[0] == "0" ? (byte)0 : (byte)1;
				// Any value other than "0" counts as 1. A 0 opens the tutorial when a TutorialPage
				// exists.
				if( _sData.showHelp == 0 && TutorialPage.Instance != null ) {
					TutorialPage.Instance.OnOpen();
				}
				// 1 - 2d / 3d
				GlobalData.showAs2D = true;
				// The stored byte is kept for saving, but showAs2D was just set to true, so the
				// toggles always show 2D here.
				_sData._2d_3d = strInfos[1] == "0" ? (byte)0 : (byte)1;				
				btn3d.value = !GlobalData.showAs2D;
				btn2d.value = GlobalData.showAs2D;

				// 2,3 music & sound
				if( strInfos.Length > 2 ) 
				{
					// 2 - music 
					_sData.music = strInfos[2] == "0" ? (byte)0 : (byte)1;					
					// Any value other than "0" turns music on. The up-panel music button sprite is
					// updated, and music starts playing only when it is on.
					GlobalData.stat_music = (strInfos[2] == "0" ? false : true);
					{
						Transform trUpPage = GameObject.FindWithTag("GuiMenuController").transform.FindChild("UpPanel");
						UpPage upPage = trUpPage.GetComponent<UpPage>();
						upPage._btnMusic.normalSprite = GlobalData.stat_music ? "btnMusinOn" : "btnMusicOff";
						if( GlobalData.stat_music )
							SoundManager.Instance._music.play();
					}
					
					// 3 - sound
					_sData.sound = strInfos[3] == "0" ? (byte)0 : (byte)1;
					// Handled like music, but only the button sprite changes.
					GlobalData.stat_sound =  (strInfos[3] == "0" ? false : true);
					{
						Transform trUpPage = GameObject.FindWithTag("GuiMenuController").transform.FindChild("UpPanel");
						UpPage upPage = trUpPage.GetComponent<UpPage>();
						upPage._btnSound.normalSprite = GlobalData.stat_sound ? "btnSoundOn" : "btnSoundOff";
					}
				}
			}
			else // 1st user
			{
				// An empty reply is treated as a new user. Help is set to 0, the view to 0 and
				// music and sound to on; these are saved and the tutorial is opened.
				_sData.showHelp = 0;
				_sData._2d_3d = 0;
				_sData.music = 1;
				_sData.sound = 1;
				
				StartCoroutine(SaveParams());
				if( TutorialPage.Instance != null ) {
					TutorialPage.Instance.OnOpen();
				}
			}
		}

		www.Dispose();
	}

	/// <summary>
	/// Gets the start help.
	/// </summary>
	/// <returns>The start help.</returns>
	public byte GetStartHelp()
	{
		// Returns 0 until a reply or SetHelp supplies a value, since the struct starts zeroed.
		return _sData.showHelp;
	}

	/// <summary>
	/// Sets the help.
	/// 0 - show help
	/// 1 - hight level, dont show help
	/// </summary>
	/// <param name="param">Parameter.</param>
	public void SetHelp(byte param)
	{
		_sData.showHelp = param;
		// Saves on every call, even when the value is unchanged, unlike SaveMusic and SaveSound.
		StartCoroutine(SaveParams());
	}

	/// <summary>
	/// Sets the 2d or 3d.
	/// false - 2d
	/// true - 3d
	/// </summary>
	/// <param name="param">If set to <c>true</c> param.</param>
	public void Set2dOr3d(bool param)
	{
		_sData._2d_3d = param == false ? (byte)0 : (byte)1;
		StartCoroutine (SaveParams());
	}

	/// <summary>
	/// Saves the music.
	/// </summary>
	/// <param name="param">Parameter.</param>
	// 0 - off, 1 - on
	public void SaveMusic(bool param)
	{
		byte val = param == false ? (byte)0 : (byte)1;
		// An unchanged value sends nothing to the server.
		if( _sData.music != val ) {
			_sData.music = val;
			StartCoroutine(SaveParams() );
		}
	}
	public void SaveSound(bool param)
	{
		byte val = param == false ? (byte)0 : (byte)1;
		if( _sData.sound != val ) {
			_sData.sound = val;
			StartCoroutine(SaveParams() );
		}
	}

	/// <summary>
	/// Saves the arams.
	/// </summary>
	IEnumerator SaveParams()
	{
		// StartCoroutine runs this up to the first yield, so the string captures the values at
		// call time. A later change starts its own save.
		string strInfo = string.Format("{0};{1};{2};{3}", 
		                                _sData.showHelp, 
		                                _sData._2d_3d, 
		                                _sData.music, 
		                                _sData.sound);

		// Checks once per second.
		while( _firstReed == false ) {
			yield return new WaitForSeconds(1f);
			Debug.Log("SaveParams");
		}
		
		WWWForm form = new WWWForm();
		form.AddField("api", "user");
		form.AddField("func", "user_params_set");
		form.AddField("hash", _mManager.GetHash());
		form.AddField("value", strInfo);
		
		WWW	www = new WWW( GlobalData.URL, form );
		
		yield return www;
		// Errors are only logged. There is no retry, and _sData keeps the new values.
		if( www.error != null )
		{
			Debug.Log("user_params_set=" + www.error);
		}
		
		www.Dispose();
	}
	
	public void OnOpen()
	{
		_tweenPos.from = new Vector3(0f, Screen.height, 0f);
		_tweenPos.to = Vector3.zero;
		_tweenPos.Play(true);
		
		// Toggles visibility, so calling this while the panel is open hides it at once without
		// tweening out.
		trPanel.gameObject.SetActive(!trPanel.gameObject.activeSelf);
		if( trPanel.gameObject.activeSelf )
		{
			// For game_ss_type 7 or 8 the nards tab opens first, if it exists.
			if( tabNards != null && (GlobalData.game_ss_type == 7 || GlobalData.game_ss_type == 8) ) {
				ShowTab(tabNards.name);
			} else {
				ShowTab(tab01.name);
			}
		}

		SoundManager.Instance.OpenWindow();
	}
	
	public void OnClose()
	{	
		_bOpenClose = true;
		_tweenPos.ResetToBeginning();
		
		_tweenPos.from = trPanel.position;
		_tweenPos.to = new Vector3(0f, Screen.height, 0f);
		_tweenPos.Play(true);
	}
	
	public void TweenPosFinish()
	{
		_tweenPos.enabled = false;
		// Only a closing tween hides the panel.
		if( _bOpenClose ) {
			trPanel.gameObject.SetActive(false);
			_bOpenClose = false;

			_tweenPos.ResetToBeginning();
		}
	}

	public void ShowTab(string strName)
	{
		// Matches on tab names, so an unknown name changes nothing. Showing tab01 also resyncs the
		// view toggles.
		if( strName == tab01.name ) {
			tab01.gameObject.SetActive(true);
			tab02.gameObject.SetActive(false);
			if( tabNards != null )
				tabNards.gameObject.SetActive(false);

			btn3d.value = !GlobalData.showAs2D;
			btn2d.value = GlobalData.showAs2D;
		}
		else if( strName == tab02.name ) {
			if( tabNards != null )
				tabNards.gameObject.SetActive(false);
			tab01.gameObject.SetActive(false);
			tab02.gameObject.SetActive(true);
		}
		else
			if( tabNards != null && strName == tabNards.name ) {
			tab01.gameObject.SetActive(false);
			tab02.gameObject.SetActive(false);
			tabNards.gameObject.SetActive(true);
		}
	}
	
	public void SetView2D() 
	{
		// Set2dOr3d(true) stores 1 in _2d_3d and starts a save, then the toggles are synced to
		// showAs2D.
		GlobalData.showAs2D = true;
		Set2dOr3d(GlobalData.showAs2D);
		
		btn3d.value = !GlobalData.showAs2D;
		btn2d.value = GlobalData.showAs2D;
	}
	
	public void SetView3D() 
	{
		// Like SetView2D, this sets showAs2D to true and stores 1 in _2d_3d.
		GlobalData.showAs2D = true;
		Set2dOr3d(GlobalData.showAs2D);
		
		btn3d.value = !GlobalData.showAs2D;
		btn2d.value = GlobalData.showAs2D;
	}
	
	/// <summary>
	/// Toggle the animation.
	/// Nard, Zars - auto or by click
	/// </summary>
	public void ToggleAnimAutoZars()
	{		
		animAutoZars = !animAutoZars;
		
		// Moves the knob 18 local units left for off or right for on, over 0.3 seconds. The
		// callback then updates the labels and saves the flag.
		GameObject goSel = trAutoZars.FindChild("sel").gameObject;
		if( animAutoZars == false ) // -18px Off
		{
			iTween.MoveTo(goSel,iTween.Hash("x",-18,"time",0.3f,"isLocal",true,"easeType", iTween.EaseType.linear, 
			                                "onComplete","onCompletAutoZars","onCompleteTarget",gameObject));
		}
		else // +18px On
		{			
			iTween.MoveTo(goSel,iTween.Hash("x",18,"time",0.3f,"isLocal",true,"easeType", iTween.EaseType.linear, 
			                                "onComplete","onCompletAutoZars","onCompleteTarget",gameObject));
		}
	}
	private void onCompletAutoZars()
	{
		GameObject goOn = trAutoZars.FindChild("txtOn").gameObject;
		GameObject goOff = trAutoZars.FindChild("txtOff").gameObject;

		// Pushes the flag to BackgammonManager and stores it under ZarAuto as 1 or 0.
		BackgammonManager.Instance.animAutoZars = animAutoZars;
		goOn.SetActive(animAutoZars);
		goOff.SetActive(!animAutoZars);		
		PlayerConf.Instance.SaveParam(PlayerConf.SaveConf.ZarAuto, (animAutoZars ? 1 : 0) );
	}
	public void SetZars2dOr3d(string strName)
	{
		// Any name other than btn3d's selects 2D dice. The result is saved as Zar2D3D, with 1
		// meaning 2D, mirrored on btn3d and btn2d, and the dice are redrawn.
		BackgammonManager.Instance._show2dZaras = (strName == btn3d.name) ? false : true; 
		PlayerConf.Instance.SaveParam(PlayerConf.SaveConf.Zar2D3D, (BackgammonManager.Instance._show2dZaras ? 1 : 0));

		btn3d.value = !BackgammonManager.Instance._show2dZaras;
		btn2d.value = BackgammonManager.Instance._show2dZaras;

		BackgammonManager.Instance.ShowZars();
	}
	
	/// <summary>
	/// Toggle the animation.
	/// OLD  <== NEW
	/// OLD - off, NEW - on.
	/// </summary>
	public void ToggleAnim()
	{		
		bAnimOn = !bAnimOn;

		// Same knob motion as the dice switch, but its callback only updates the labels.
		GameObject goSel = btnAnimSel.FindChild("sel").gameObject;
		if( bAnimOn == false ) // -18px Off
		{
			iTween.MoveTo(goSel,iTween.Hash("x",-18,"time",0.3f,"isLocal",true,"easeType", iTween.EaseType.linear, 
			                                "onComplete","onCompletToggleAnim","onCompleteTarget",gameObject));
		}
		else // +18px On
		{			
			iTween.MoveTo(goSel,iTween.Hash("x",18,"time",0.3f,"isLocal",true,"easeType", iTween.EaseType.linear, 
			                                "onComplete","onCompletToggleAnim","onCompleteTarget",gameObject));
		}
	}
	private void onCompletToggleAnim()
	{
		GameObject goOn = btnAnimSel.FindChild("txtOn").gameObject;
		GameObject goOff = btnAnimSel.FindChild("txtOff").gameObject;

		goOn.SetActive(bAnimOn);
		goOff.SetActive(!bAnimOn);		
	}

	/// <summary>
	/// Sets the type of the cards.
	/// classic or dolphin
	/// </summary>
	public void SetCardsType( string strName )
	{
		// The first card back is stored as 0 and the second as 1. A name matching neither leaves
		// both the highlight and the stored value unchanged.
		if( trCard01.name == strName ) {
            trCard01.FindChild("sel").GetComponent<UISprite>().enabled = true;
            trCard02.FindChild("sel").GetComponent<UISprite>().enabled = false;
            PlayerConf.Instance.SaveParam( PlayerConf.SaveConf.CardType, 0 );
        }else if( trCard02.name == strName ) {
            trCard01.FindChild("sel").GetComponent<UISprite>().enabled = false;
            trCard02.FindChild("sel").GetComponent<UISprite>().enabled = true;
            PlayerConf.Instance.SaveParam( PlayerConf.SaveConf.CardType, 1 );
        }
	}
}
