using UnityEngine;

/// <summary>
/// Helper functions for UniWebView
/// </summary>
public class UniWebViewHelper {

	/// <summary>
	/// Return the screen height of current device.
	/// </summary>
	public static int screenHeight {
		// Read on each access, so the value follows screen size and orientation changes.
		get 
		{
			return Screen.height;
		}
	}
	
	/// <summary>
	/// Return the screen width of current device.
	/// </summary>
	public static int screenWidth {
		get 
		{
			return Screen.width;
		}
	}
}
