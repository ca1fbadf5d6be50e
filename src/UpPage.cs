/*
 * Drives a top-bar panel. On start it sets the sound and music button sprites from GlobalData and
 * fills the version label. If an object tagged MainManager exists, it starts two endless polling
 * coroutines that post forms to GlobalData.URL with the manager's hash: one writes the online
 * player count into a label, the other updates a message badge and the message page's notification
 * count. Button handlers toggle sound, music and a fullscreen flag that Update applies, save a
 * screenshot, and open the message panel.
 */
using UnityEngine;
using System.Collections;

public class UpPage : MonoBehaviour {
	
	public UILabel _versionTXT;
	public UILabel _txtCommonPlayers = null;
	
	public UIButton _sprResize;
	public UIButton _btnSound;
	public UIButton _btnMusic;
	
	public Transform trMessNotif = null;
	
	public Sounds _sound;
	
	//PRIVATE
	bool bFullScreenLock = false;
	private bool _bLooping = true;
	
	public MessagerPage _messPages = null;
	public Transform _trMessages;
	public Transform _trMessShort;
	
	MainManager _mManager;
	void Start () {
		GameObject go = GameObject.FindGameObjectWithTag("MainManager");
		if(go!=null) {
			_mManager = go.GetComponent<MainManager>();
			// The player count is first requested after 3 seconds and the message count after 15;
			// both coroutines call _mManager.GetHash, so they start only when the manager was
			// found.
			StartCoroutine( GetNumPlayers(3) );
			StartCoroutine(CheckMessNotifications(15));
		}

		_btnSound.normalSprite = GlobalData.stat_sound ? "btnSoundOn" : "btnSoundOff";
		_btnMusic.normalSprite = GlobalData.stat_music ? "btnMusinOn" : "btnMusicOff";
		
		_versionTXT.fontStyle = FontStyle.Normal;
		_versionTXT.text = "Версия: "+GlobalData._version;
	}
	
	//Количество игроков
	IEnumerator GetNumPlayers(float delayTime) {
		// A request is sent only while GlobalData.isOnLine is true, but the wait at the end runs
		// either way, so the poll period stays at delayTime; on error the label keeps its previous
		// text.
		yield return new WaitForSeconds(delayTime);
		WWWForm form = null;
		WWW wwwGet = null;
		
		while(_bLooping) {
			if(GlobalData.isOnLine) {
				form = new WWWForm();
				form.AddField("api","user");
				form.AddField("func","online");
				form.AddField("hash", _mManager.GetHash());
                wwwGet = new WWW(GlobalData.URL, form);
				yield return wwwGet;
				
				if(wwwGet.error != null){
					Debug.Log("online Error: " + wwwGet.error);
				}else{
					_txtCommonPlayers.text = wwwGet.text;
				}
				wwwGet.Dispose();
			}
            yield return new WaitForSeconds(delayTime);
		}
	}

	//Сохранение скрина
	public void OnClickScreenShot () {
		StartCoroutine(ScreeAndSave());
	}

	IEnumerator ScreeAndSave () {
		yield return new WaitForSeconds(1.0f);
		// Reading pixels after WaitForEndOfFrame captures the fully rendered frame; the PNG is
		// then handed to the page as a base64 data URI through ExternalEval.
		yield return new WaitForEndOfFrame();
	   var tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
	   tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
	   tex.Apply();
	   var bytes = tex.EncodeToPNG();
	   Destroy(tex);
	   Application.ExternalEval("document.location.href='data:image/octet-stream;filename=screenshot.png;base64," + System.Convert.ToBase64String(bytes) + "'");
	   SoundManager.Instance.SceenShort();
	   yield return null;
	}
	
	public void OnOpenMess() {
		// The first and last branches do the same; the short-message view opens only when there
		// are no notifications, the loaded scene is WebPlaying and _trMessShort is assigned.
		if(_messPages._numNotifs != 0) {
			_trMessages.gameObject.SetActive(!_trMessages.gameObject.activeSelf);
			_messPages.OpenFullPanel();
		} else if (Application.loadedLevelName == "WebPlaying" && _trMessShort != null) {
			MessagerPage.Instance.OpenShortMsg(-1, MessagerPage.OpenFrom.No);
		} else {
			_trMessages.gameObject.SetActive(!_trMessages.gameObject.activeSelf);
			_messPages.OpenFullPanel();
		}
	}
	
	//Количество сьобщений
	IEnumerator CheckMessNotifications(float delayTime) {
		yield return new WaitForSeconds(delayTime);
		WWWForm form = null;
		WWW wwwGet = null;
		
		while(_bLooping) {
			if(GlobalData.isOnLine) {
				form = new WWWForm();
				form.AddField("api", "user");
				form.AddField("func", "message_count");
				form.AddField("hash", _mManager.GetHash());
                wwwGet = new WWW(GlobalData.URL, form);
				yield return wwwGet;
				
				if(wwwGet.error != null){
					Debug.Log("get_message_count Error: " + wwwGet.error);
				}else{
					// An empty reply changes nothing, and "0" zeroes the count and hides the
					// badge; any other reply, for example "3", shows 3 on the badge, sets
					// _numNotifs to 3 and replays the scale tween from its start.
					if(wwwGet.text.Length > 0) {
						if(wwwGet.text != "0") {
							trMessNotif.gameObject.SetActive(true);
							trMessNotif.FindChild("txt").GetComponent<UILabel>().text = wwwGet.text;
							_messPages._numNotifs = int.Parse(wwwGet.text);
							TweenScale tween = trMessNotif.GetComponent<TweenScale>();
							tween.ResetToBeginning();
							tween.PlayForward();
						} else {
							_messPages._numNotifs = 0;
							trMessNotif.gameObject.SetActive(false);
						}
					}
				}
				wwwGet.Dispose();
			}
			yield return new WaitForSeconds(delayTime);
		}
	}

	//Развернуть или свернуть поле
	public void Resize() {
		// Only sets a flag; the next Update flips GlobalData.fuulscreen once and clears the flag,
		// so each call gives exactly one toggle.
		bFullScreenLock = true;
	}
	
	void Update() {
		if (bFullScreenLock) {
			GlobalData.fuulscreen = !GlobalData.fuulscreen;
			if (GlobalData.fuulscreen) {
				_sprResize.normalSprite = "btnResizeOn";
				// Fullscreen takes the last entry of Screen.resolutions, while windowed mode is a
				// fixed 760 by 800.
				Screen.SetResolution(Screen.resolutions[Screen.resolutions.Length - 1].width, Screen.resolutions[Screen.resolutions.Length - 1].height, true);
			}
			else {
				_sprResize.normalSprite = "btnResizeOff";
				Screen.SetResolution(760, 800, false);
			}
			bFullScreenLock = false;
		}
	}
	//SOUND---------------
	public void SoundToggle(){
		GlobalData.stat_sound = !GlobalData.stat_sound;
		SettingPage.Instance.SaveSound(GlobalData.stat_sound);
		_btnSound.normalSprite = GlobalData.stat_sound ? "btnSoundOn" : "btnSoundOff";
	}

	public void MusicToggle(){
		// Unlike the sound toggle, this also starts or stops the _sound player immediately.
		GlobalData.stat_music = !GlobalData.stat_music;
		SettingPage.Instance.SaveMusic(GlobalData.stat_music);
		_btnMusic.normalSprite = GlobalData.stat_music ? "btnMusinOn" : "btnMusicOff";
		if(GlobalData.stat_music){
			_sound.play();
		}else{
			_sound.stop();
		}
	}
}
