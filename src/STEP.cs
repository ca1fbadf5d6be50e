/*
 * A serializable pair of cells; IsReady is true only when both cells are set.
 */
using UnityEngine;

[System.Serializable]
public class STEP {
	public Cell cellFrom;
	public Cell cellTo;
	
	public STEP () {
		
	}
	
	public bool IsReady() {
		if(cellFrom != null && cellTo != null) return true;
		return false;
	}
	
	public void Clear() {
		cellFrom = null;
		cellTo = null;
	}
}
