/*
 * Unity component storing a box kind, index, busy flag and card.
 */
using UnityEngine;
using Sy.Sn;

public class Place : MonoBehaviour
{	
	public GlobalData.BOX _box = GlobalData.BOX.NONE;
	public int _index;
	public bool bBusy = false;
	/// <summary>
	/// Starts null, meaning no card by default.
	/// </summary>
	public Card _card = null;
}
