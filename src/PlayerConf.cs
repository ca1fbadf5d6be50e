using UnityEngine;

/// <summary>
/// Settings kept on the device (PlayerPrefs, keyed by the SaveConf name): card back, dice view
/// and auto-roll, and the e-mail and password of the last login.
/// </summary>
public class PlayerConf : MonoBehaviour
{
    public enum SaveConf
    {
        CardType,
        Zar2D3D,
        ZarAuto,
        Mail,
        Passward
    }

    public static PlayerConf Instance;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Reads a saved number into value; false, leaving value as it was, when none was saved.
    /// </summary>
    public bool GetParam(ref int value, SaveConf key)
    {
        if (!PlayerPrefs.HasKey(key.ToString()))
        {
            return false;
        }
        value = PlayerPrefs.GetInt(key.ToString());
        return true;
    }

    public void SaveParam(SaveConf key, int value)
    {
        PlayerPrefs.SetInt(key.ToString(), value);
        PlayerPrefs.Save();
    }

    public void SaveParam(SaveConf key, string value)
    {
        PlayerPrefs.SetString(key.ToString(), value);
        PlayerPrefs.Save();
    }

    /// <summary>Saved login e-mail, empty when none.</summary>
    public string CheckEnterMail()
    {
        return PlayerPrefs.GetString(SaveConf.Mail.ToString(), string.Empty);
    }

    /// <summary>Saved login password, empty when none.</summary>
    public string CheckEnterPass()
    {
        return PlayerPrefs.GetString(SaveConf.Passward.ToString(), string.Empty);
    }
}
