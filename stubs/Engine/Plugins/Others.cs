// Stand-in for the UniWebView demo (UniWebDemo) and AdColony (ADCVideoZoneType): only what the scripts name.
using UnityEngine;

public class UniWebDemo : MonoBehaviour
{
    // There is no web view here: the alert goes to the log.
    public void ShowAlertInWebview(float time, bool first)
    {
        Debug.Log("UniWebDemo alert: " + time + (first ? " (first)" : ""));
    }
}

// Used only as a field and parameter type.
public enum ADCVideoZoneType { }
