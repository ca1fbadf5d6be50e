using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Admin log panel: the lines given to MainManager.AddLogs, newest last, at most _maxLines. Nothing
/// else calls MainManager.SetLogs, so the page registers itself there.
/// </summary>
public class LogsPage : MonoBehaviour
{
    public UILabel _txtLogs;
    public int _maxLines = 30;

    readonly List<string> _lines = new List<string>();
    MainManager _mManager;

    void Start()
    {
        GameObject go = GameObject.FindGameObjectWithTag("MainManager");
        if (go != null)
        {
            _mManager = go.GetComponent<MainManager>();
            _mManager.SetLogs(this);
        }
    }

    void OnDestroy()
    {
        if (_mManager != null)
            _mManager.SetLogs(null);
    }

    public void AddLogs(string str)
    {
        _lines.Add(str);
        while (_lines.Count > _maxLines)
            _lines.RemoveAt(0);
        _txtLogs.text = string.Join("\n", _lines.ToArray());
    }
}
