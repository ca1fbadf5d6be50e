/*
 * Runs the login screen: guest entry, VK, Google Play, registration and login by mail and
 * password. Input handlers store the typed values in private strings. TryRegistration and TryEnter
 * check them locally, then send requests through NetworkManager, whose replies are comma-separated
 * strings starting with "ok" or "error". Every successful reply goes through EnterToGame, which
 * stores the session hash, login and avatar path, may persist credentials, and shows the main
 * screen. The screen's BoxCollider is on during requests and panel transitions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class UIScreenLoader : UIScreen {
	public static UIScreenLoader runtime;

	/// <summary>
	/// Form inputs, updated on each change and checked only on submit.
	/// </summary>
	private string _regNick = string.Empty;
	private string _regMail = string.Empty;
	private string _regPass = string.Empty;

	private string _enterMail = string.Empty;
	private string _enterPass = string.Empty;

	public List<TweenPosition> buttonsTweens;
	public GameObject objToDisable;


	private BoxCollider _collider;

	public GameObject regstContainer;
	public List<TweenPosition> buttonsReginTweens;
	public UILabel _errorRegNick, _errorRegMail, _errorRegPass;

	/// <summary>
	/// Credentials reused by "enter as" and persisted after login; filled from stored settings when
	/// the screen is shown.
	/// </summary>
	private string saveMail = string.Empty;
	private string savePass = string.Empty;

	public GameObject enterAsContainer;
	public List<TweenPosition> buttonsEnterAsTweens;
	public UILabel _errorEnterMail, _errorEnterPass;
	public UILabel _errorEnter, _txtEnterAs;
	public GameObject btnChangePl;
	public GameObject btnSaveData;

	public VkRegistration _vkRegit;
	
	protected override void Awake() {
		base.Awake();
		runtime = this;
		_collider = GetComponent<BoxCollider>();
	}

	public override void BeforeShow() {
		base.BeforeShow();
		objToDisable.SetActive(false);
		// Unity cannot start coroutines on an inactive object.
		if (gameObject.activeSelf) {
			StartCoroutine(StartingLoader());
			StartCoroutine(CheckSaveNick());
		}
	}

	/// <summary>
	/// After half a second it shows the main buttons and rewinds every tween set.
	/// </summary>
	IEnumerator StartingLoader() {
		yield return new WaitForSeconds(0.5f);
		SoundManager.Instance.OpenList();
		buttonsTweens.ForEach(a => a.gameObject.SetActive(true));
		buttonsTweens.ForEach(a => a.ResetToBeginning());
		buttonsReginTweens.ForEach(a => a.ResetToBeginning());
		buttonsEnterAsTweens.ForEach(a => a.ResetToBeginning());
	}

	IEnumerator ColliderTurnOff() {
		_collider.enabled = true;
		yield return new WaitForSeconds(1f);
		_collider.enabled = false;
	}

	/// <summary>
	/// Polls every half second until PlayerConf exists. It offers the stored account only when both
	/// the saved mail and password are non-empty.
	/// </summary>
	IEnumerator CheckSaveNick() {
		while (PlayerConf.Instance == null) {
			yield return new WaitForSeconds(0.5f);
		}
		saveMail = PlayerConf.Instance.CheckEnterMail();
		savePass = PlayerConf.Instance.CheckEnterPass();
		if (saveMail.Length > 0 && savePass.Length > 0) {
			_txtEnterAs.text = "Войти как... " + saveMail;
			btnChangePl.SetActive(true);
		}
	}

	public override void BeforeHide() {
		base.BeforeHide();
		objToDisable.SetActive(true);
	}

	/// <summary>
	/// Hides the main buttons, then shows the sixth tween's object and its children as the VK
	/// panel, so buttonsTweens needs at least six entries.
	/// </summary>
	public void BtnVKClicked() {
		//тут вк.кликонул и появилась реги вк
		_vkRegit.OpenVk();

		buttonsTweens.ForEach(a => a.gameObject.SetActive(false));
		buttonsTweens[5].gameObject.SetActive(true);
		foreach (Transform obj in buttonsTweens[5].transform) {
			obj.gameObject.SetActive(true);
		}
		SoundManager.Instance.ClickOn();
	}

	public void VkCancel() {
		_vkRegit.Cancel();
		foreach (Transform obj in buttonsTweens[5].transform) {
			obj.gameObject.SetActive(false);
		}
		buttonsTweens.ForEach(a => a.gameObject.SetActive(true));
		buttonsTweens[5].gameObject.SetActive(false);
		SoundManager.Instance.ClickOn();
	}

	public void VkPageNext() {
		_vkRegit.NextPage();
		SoundManager.Instance.ClickOn();
	}

	public void VkPagePrev() {
		_vkRegit.PrevPage();
		SoundManager.Instance.ClickOn();
	}

	public void VkPageRefresh() {
		_vkRegit.Refresh();
		SoundManager.Instance.ClickOn();
	}

	public void VkCode(string code) {
		NetworkManager.Instance.EnterVk(ResultEnterVk, code);
	}

	/// <summary>
	/// On "ok", typed credentials replace the saved ones only when non-empty. On "error", unless VK
	/// was cancelled, it resends with the second field as the code, repeating until success or
	/// cancel.
	/// </summary>
	private void ResultEnterVk(object sender, AnswerWebParams sendparams) {
		string[] readparams = sendparams.text.Split(',');
		if (readparams[0] == "ok") {
			if (_enterMail.Length > 0) {
				saveMail = _enterMail;
			}
			if (_enterPass.Length > 0) {
				savePass = _enterPass;
			}
			EnterToGame(sendparams.text);
			_vkRegit.Cancel();
		}
		else if (readparams[0] == "error") {
			if (!_vkRegit.IsVkCancel()) {
				#region повторим попытку зайти
				NetworkManager.Instance.EnterVk(ResultEnterVk, readparams[1]);
				#endregion
			}

		}
		_collider.enabled = false;
	}

	/// <summary>
	/// With VK open the collider turns off at once; otherwise after one second.
	/// </summary>
	public void BtnClick() {
		if (_vkRegit.IsVkOpen()) {
			var box = GetComponent<BoxCollider>();
			if (box != null) {
				box.enabled = false;
			}
		}
		else {
			StartCoroutine(CancelBlocking());
		}
	}

	private IEnumerator CancelBlocking() {
		yield return new WaitForSeconds(1);
		var box = this.GetComponent<BoxCollider>();
		if (box != null) {
			box.enabled = false;
		}

	}

	public void BtnFBClicked() {
		Debug.Log("BtnFBClicked");

		SoundManager.Instance.ClickOn();
	}

	public void BtnOKClicked() {
		Debug.Log("BtnOKClicked");

		SoundManager.Instance.ClickOn();
	}

	public void BtnGuestClicked() {
		UIScreenMain.runtime.Show();
		Hide();

		UIScreenManager.runtime._mManager.set_hash("test1");
		SoundManager.Instance.ClickOn();
	}

	public void BtnEnterGooglePlay() {
		if (GooglePlayConnection.State == GPConnectionState.STATE_DISCONNECTED || GooglePlayConnection.State == GPConnectionState.STATE_UNCONFIGURED) {
			SA_Singleton<GooglePlayConnection>.Instance.Connect();
		}
		SoundManager.Instance.ClickOn();
	}

	//---------------------------------------registration
	#region Registration
	//--------изменить форму----------------------
	public void RegistrationShow(string btnName) {
		StartCoroutine(ColliderTurnOff());
		// Only the registration button opens the form; any other name goes back to the main
		// buttons.
		if (btnName == "btnRegistration") {
			//спрятать кнопки
			HideMainBtsSHowRegistration();
		}
		else {
			//показать кнопки
			HideRegistration();
		}
		SoundManager.Instance.ClickOn();
	}

	private void HideMainBtsSHowRegistration() {
		buttonsTweens.ForEach(a => a.PlayReverse());
		regstContainer.SetActive(true);
		buttonsReginTweens.ForEach(a => a.PlayForward());
		SoundManager.Instance.OpenList();
	}

	private void HideRegistration() {
		buttonsReginTweens.ForEach(a => a.PlayReverse());
		buttonsTweens.ForEach(a => a.PlayForward());
		SoundManager.Instance.OpenList();
	}

	/// <summary>
	/// Checks stop at the first failure, in this order: nick, mail, empty password, password under
	/// 8 characters. Example: a nick with an empty mail shows only the mail message.
	/// </summary>
	public void TryRegistration() {
		SoundManager.Instance.ClickOn();
		if (_regNick.Length == 0) {
			_errorRegNick.text = "Вы забыли ввести ник";
			return;
		}
		if (_regMail.Length == 0) {
			_errorRegMail.text = "Почту так же нужно ввести";
			return;
		}
		if (_regPass.Length == 0) {
			_errorRegPass.text = "Пароль не должен быть пустой";
			return;
		}
		if (_regPass.Length < 8) {
			_errorRegPass.text = "Пароль слишком короткий";
			return;
		}

		_collider.enabled = true;
		NetworkManager.Instance.RegistrNewUser(RegistraionResult, _regNick, _regMail, _regPass);
	}

	private void RegistraionResult(object sender, AnswerWebParams sendparams) {
		string[] readparams = sendparams.text.Split(',');
		//parameters - 0 - ok/error; 1 - hash; 2 - login; 3 - img
		if (readparams[0] == "ok") {
			saveMail = _regMail;
			savePass = _regPass;
			EnterToGame(sendparams.text);
		}
		else {
			// The second field is an error code from 1 to 4 shown under the mail or password
			// field; other codes show nothing.
			if (readparams[1] == "1") {
				_errorRegMail.text = "Почта уже используется";
			}
			if (readparams[1] == "2") {
				_errorRegPass.text = "Пароль меньше 8 символов";
			}
			if (readparams[1] == "3") {
				_errorRegMail.text = "Неверный формат почты";
			}
			if (readparams[1] == "4") {
				_errorRegMail.text = "Логин меньше 3х символов";
			}
		}

		_collider.enabled = false;
	}


	//----------изменения в строках------------------
	public void RegistrationChangeNick(string nick) {
		_errorRegNick.text = string.Empty;
		_regNick = nick;
	}

	public void RegistrationChangeMail(string mail) {
		_errorRegMail.text = string.Empty;
		_regMail = mail;
	}

	public void RegistrationChangePass(string pass) {
		_errorRegPass.text = string.Empty;
		_regPass = pass;
	}
	#endregion //Registration


	//---------------------------------------enter as
	#region EnterAs
	public void EnterAsShow(string btnName) {
		StartCoroutine(ColliderTurnOff());
		// The enter-as button logs in at once with saved credentials, or opens the form without
		// them. Change-user always opens the form, and any other name returns to the main buttons.
		if (btnName == "btnEnterAs") {
			if (saveMail.Length > 0 && savePass.Length > 0) {
				NetworkManager.Instance.EnterUser(EnterResult, saveMail, savePass);
			}
			else {
				buttonsTweens.ForEach(a => a.PlayReverse());
				enterAsContainer.SetActive(true);
				buttonsEnterAsTweens.ForEach(a => a.PlayForward());
			}
		}
		else if (btnName == "btnChangeUser") {
			buttonsTweens.ForEach(a => a.PlayReverse());
			enterAsContainer.SetActive(true);
			buttonsEnterAsTweens.ForEach(a => a.PlayForward());
		}
		else {
			buttonsEnterAsTweens.ForEach(a => a.PlayReverse());
			buttonsTweens.ForEach(a => a.PlayForward());
		}
		_errorEnter.text = string.Empty;
		SoundManager.Instance.OpenList();
	}

	private void EnterResult(object sender, AnswerWebParams sendparams) {
		string[] readparams = sendparams.text.Split(',');
		// Saved credentials stay as they are when the form was not used, as in the automatic
		// login.
		if (readparams[0] == "ok") {
			if (_enterMail.Length > 0) {
				saveMail = _enterMail;
			}
			if (_enterPass.Length > 0) {
				savePass = _enterPass;
			}
			EnterToGame(sendparams.text);
		}
		else if (readparams[0] == "error") {
			_errorEnter.text = "Не подходит логин/пароль";
		}
		_collider.enabled = false;
	}

	public void TryEnter() {
		SoundManager.Instance.ClickOn();
		_errorEnter.text = string.Empty;
		// Same ordered checks as registration, without the nick.
		if (_enterMail.Length == 0) {
			_errorEnterMail.text = "Почту так же нужно ввести";
			return;
		}
		if (_enterPass.Length == 0) {
			_errorEnterPass.text = "Пароль не должен быть пустой";
			return;
		}
		if (_enterPass.Length < 8) {
			_errorEnterPass.text = "Пароль слишком короткий";
			return;
		}
		_collider.enabled = true;
		NetworkManager.Instance.EnterUser(EnterResult, _enterMail, _enterPass);
	}


	public void EnterMail(string mail) {
		_errorEnterMail.text = string.Empty;
		_errorEnter.text = string.Empty;
		_enterMail = mail;
	}

	public void EnterPass(string pass) {
		_errorEnterPass.text = string.Empty;
		_errorEnter.text = string.Empty;
		_enterPass = pass;
	}
	#endregion //EnterAs

	//----------save data----------------------------
	#region SaveData
	public void DontSaveData() {
		// While btnSaveData is active, credentials are not stored, because EnterToGame saves only
		// while it is inactive.
		btnSaveData.SetActive(!btnSaveData.activeSelf);
		if (btnSaveData.activeSelf) {
			SoundManager.Instance.Check();
		}
		else {
			SoundManager.Instance.UnCheck();
		}
	}
	#endregion //SaveData

	//----------переход в игру----------------------
	private void EnterToGame(string txt) {
		// Expects at least four fields: status, session hash, login and avatar path.
		string[] readparams = txt.Split(',');
		
		UIScreenManager.runtime._mManager.set_hash(readparams[1]);
		GlobalData.user_login = UIScreenManager.runtime._mManager._myLogin = readparams[2];
		GlobalData.pathAva = readparams[3];

		if (!btnSaveData.activeSelf && saveMail.Length > 0) {
			PlayerConf.Instance.SaveParam(PlayerConf.SaveConf.Mail, saveMail);
			PlayerConf.Instance.SaveParam(PlayerConf.SaveConf.Passward, savePass);
		}
		UIScreenMain.runtime.Show();
		Hide();
	}

}
