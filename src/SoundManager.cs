/*
 * Central sound entry point, kept as a static singleton that survives scene loads. Each playback
 * method returns at once while GlobalData.stat_sound is false, so callers need no check of their
 * own; otherwise the call goes to the _sounds player, except PlaySound02, which uses _sounds02.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour {

	/// <summary>
	/// Null until a SoundManager runs Awake; a later instance replaces an earlier one.
	/// </summary>
	public static SoundManager Instance { get; private set; }

	public Sounds _sounds;
	public Sounds _sounds02;
	public Sounds _music;

	void Awake ()
	{
		Instance = this;	
		// Keeps the manager across scene loads so Instance stays valid.
		DontDestroyOnLoad (this);
	}


	public void OpenWindow()
	{
		if (!GlobalData.stat_sound)
			return;

		_sounds.OpenWindow();
	}
	
	public void ClickTab()
	{
		if (!GlobalData.stat_sound)
			return;

		_sounds.ClickTab();
	}

	public void ClickOn()
	{
		if (!GlobalData.stat_sound)
			return;

		_sounds.ClickOn();
	}

	public void GameChoose()
	{
		if (!GlobalData.stat_sound)
			return;

		_sounds.GameChoose();
	}

	public void Check()
	{
		if (!GlobalData.stat_sound)
			return;

		_sounds.Check();
	}	

	public void UnCheck()
	{
		if (!GlobalData.stat_sound)
			return;

		_sounds.UnCheck();
	}	

	public void OpenList()
	{
		if (!GlobalData.stat_sound)
			return;

		_sounds.OpenList();
	}

	public void GetBonus()
	{
		if (!GlobalData.stat_sound)
			return;

		_sounds.GetBonus();
	}

	public void NewMessage()
	{
		if (!GlobalData.stat_sound)
			return;

		_sounds.NewMessage();
	}

	public void SendMessage()
	{
		if (!GlobalData.stat_sound)
			return;

		_sounds.SendMessage();
	}

	public void SceenShort()
	{
		if (!GlobalData.stat_sound)
			return;

		_sounds.SceenShort();
	}	

	public void Buy()
	{
		if (!GlobalData.stat_sound)
			return;

		_sounds.Buy();
	}

	public void RunGame()
	{
		if (!GlobalData.stat_sound)
			return;

		_sounds.RunGame();
	}

	public void GameWin()
	{
		if (!GlobalData.stat_sound)
			return;

		_sounds.GameWin();
	}

	public void GameLose()
	{
		if (!GlobalData.stat_sound)
			return;

		_sounds.GameLose();
	}

	public void PlaySound(AudioClip clip)
	{ 
		if (!GlobalData.stat_sound)
			return;

		_sounds.PlaySound(clip);
	}

	public void PlaySound02(AudioClip clip)
	{ 
		if (!GlobalData.stat_sound)
			return;

		// Plays through the separate _sounds02 player instead of _sounds.
		_sounds02.PlaySound(clip);
	}

	public void SoundCheck(bool state)
	{
		if (!GlobalData.stat_sound)
			return;

		// true plays the Check sound and false plays UnCheck.
		if (state)
			_sounds.Check();
		else
			_sounds.UnCheck();
	}
}
