using UnityEngine;

/// <summary>
/// One sound player: the interface clips are played through this object's AudioSource, one at a
/// time, so SoundManager keeps a second player (_sounds02) for a sound that must not cut the first,
/// and a third (_music) whose own clip play() loops. The sound and music switches
/// (GlobalData.stat_sound, stat_music) are checked by the callers.
/// </summary>
public class Sounds : MonoBehaviour
{
    public AudioClip _buy;
    public AudioClip _check;
    public AudioClip _clickOn;
    public AudioClip _clickTab;
    public AudioClip _gameChoose;
    public AudioClip _gameLose;
    public AudioClip _gameWin;
    public AudioClip _getBonus;
    public AudioClip _newMessage;
    public AudioClip _openList;
    public AudioClip _openWindow;
    public AudioClip _runGame;
    public AudioClip _sceenShort;
    public AudioClip _sendMessage;
    public AudioClip _unCheck;

    AudioSource _source;

    /// <summary>
    /// The AudioSource on this object, added when the object has none.
    /// </summary>
    AudioSource Source
    {
        get
        {
            if (_source == null)
            {
                _source = GetComponent<AudioSource>();
                if (_source == null)
                    _source = gameObject.AddComponent<AudioSource>();
            }
            return _source;
        }
    }

    public void Buy() { PlaySound(_buy); }
    public void Check() { PlaySound(_check); }
    public void ClickOn() { PlaySound(_clickOn); }
    public void ClickTab() { PlaySound(_clickTab); }
    public void GameChoose() { PlaySound(_gameChoose); }
    public void GameLose() { PlaySound(_gameLose); }
    public void GameWin() { PlaySound(_gameWin); }
    public void GetBonus() { PlaySound(_getBonus); }
    public void NewMessage() { PlaySound(_newMessage); }
    public void OpenList() { PlaySound(_openList); }
    public void OpenWindow() { PlaySound(_openWindow); }
    public void RunGame() { PlaySound(_runGame); }
    public void SceenShort() { PlaySound(_sceenShort); }
    public void SendMessage() { PlaySound(_sendMessage); }
    public void UnCheck() { PlaySound(_unCheck); }

    /// <summary>
    /// Plays the clip once, cutting the sound this player was playing. No clip, no sound.
    /// </summary>
    public void PlaySound(AudioClip clip)
    {
        if (clip == null)
            return;
        AudioSource source = Source;
        source.Stop();
        source.loop = false;
        source.clip = clip;
        source.Play();
    }

    /// <summary>
    /// Music: loops the clip set on the AudioSource; a second call while it plays does not restart it.
    /// </summary>
    public void play()
    {
        AudioSource source = Source;
        if (source.clip == null || source.isPlaying)
            return;
        source.loop = true;
        source.Play();
    }

    public void stop()
    {
        Source.Stop();
    }
}
