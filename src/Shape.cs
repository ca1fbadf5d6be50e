/*
 * A board piece that tracks its id, owner, face-up state and game type, and flips face up or down
 * either at once through Euler angles or over time through iTween. In the two backgammon modes, a
 * mouse press followed by pointer movement is reported to BackgammonManager as a drag, and a
 * release is reported as a click. Domino helpers read pip digits from the name of _dominoType and
 * choose which end is on top from the piece's local Y rotation.
 */
using UnityEngine;

public class Shape : MonoBehaviour {
	public enum ShapePos
	{
		No=0,
		vert=1,
		hor=2,
		Vertical = vert, Horiz = hor,
	}
	public int ident = -1;
	public int playerID = -1;
	
	public bool bBolvanka = true;
	public GlobalData.FIGURE _figure;
	public GlobalData.FIGURE_COLOR _colorType	;
	
	public GlobalData.DOMINO_TYPE _dominoType;
	public ShapePos _dominoPos = ShapePos.No;
	
	public bool bShow = false;
	public Cell cellFrom = null;
	
	public Material  mWhite;
	public Material  mBlack;

	public GlobalData.MAHJONG_TYPE _mjgType;
	
	public Transform _tr;
	public Transform trBody;
	
	bool _bMouceDown;
	Vector3 _currPos;
	
	/// <summary>
	/// Detaches the piece, moves it to the origin at unit scale, turns it face down and clears its
	/// id and owner.
	/// </summary>
	public void ResetState(){
		if(_tr==null){
			_tr=transform;
		}
		_tr.parent = null;
		_tr.position = Vector3.zero;
		_tr.localScale = Vector3.one;
		Hide();
		ident = -1;
		playerID = -1;
		bBolvanka = true;
	}
	void Start () {
		if(_tr==null){
			_tr=transform;
		}
	}

	public	void Hide(){	
		if(_tr==null){
			_tr=transform;
		}		
		// X of 180 puts the face down; Show uses 0 to put the face up.
		_tr.eulerAngles = new Vector3(180,0,0);
		bShow = false;
		
	}
	/// <summary>
	/// iTween RotateBy counts in whole turns, so -0.5 is half a turn about Y over timer seconds.
	/// </summary>
	public	void HideSlowly(float timer){	
		bShow = false;
		iTween.RotateBy(gameObject,iTween.Hash("y",-0.5,"time",timer));
	}

	public	void Show(){
		if(bShow){
			return ;
		}
		_tr.eulerAngles = new Vector3(0,0,0);
		bShow = true;
	}
	/// <summary>
	/// Half a turn about X over 0.2 seconds. bShow is set at the start, so a second call during the
	/// turn does nothing.
	/// </summary>
	public	void ShowSlowly(){
		if(bShow){
			return ;
		}
		bShow = true;
		iTween.RotateBy(gameObject,iTween.Hash("x",-0.5,"time",0.2f));
	}


	void OnMouseDown()
	{
		if(GlobalData.game_ss_type == GlobalData.FIGURE_SET_TYPE.BackgammonPlayer || 
		   GlobalData.game_ss_type == GlobalData.FIGURE_SET_TYPE.BackgammonAI){
			_bMouceDown = true;
			_currPos = Input.mousePosition;
		} 
	}
	void OnMouseUp()
	{
		if(GlobalData.game_ss_type == GlobalData.FIGURE_SET_TYPE.BackgammonPlayer || 
		   GlobalData.game_ss_type == GlobalData.FIGURE_SET_TYPE.BackgammonAI){
			BackgammonManager.Instance.OnClicking();
			_bMouceDown = false;
		}
	}
	/// <summary>
	/// A press only starts a drag once the pointer has moved more than sqrt(0.2), about 0.45
	/// pixels. Clearing the flag makes OnDragging fire once per press. Mobile skips this check
	/// entirely.
	/// </summary>
	void Update(){
		if(_bMouceDown && !GlobalData.IsMobile){
			float sqrLen = (Input.mousePosition - _currPos).sqrMagnitude;
			if(sqrLen>0.2f){
				_bMouceDown = false;
				BackgammonManager.Instance.OnDragging();
			}
		}
	}
	/// <summary>
	/// True for the seven doubles, _00 through _66.
	/// </summary>
	public bool IsDiceSame(){
		bool bResult = false;
		if(_dominoType == GlobalData.DOMINO_TYPE._00 || _dominoType == GlobalData.DOMINO_TYPE._11 || _dominoType == GlobalData.DOMINO_TYPE._22){
			bResult = true;
		}else if(_dominoType == GlobalData.DOMINO_TYPE._33 || _dominoType == GlobalData.DOMINO_TYPE._44 || _dominoType == GlobalData.DOMINO_TYPE._55){
			bResult = true;
		}else if(_dominoType == GlobalData.DOMINO_TYPE._66){
			bResult = true;
		}
		return bResult;
	}
	
	/// <summary>
	/// Index 1 or 2 of the enum name is a pip digit. For "_44", pos 1 gives 4. Any other pos, or
	/// _UNKNOWN, returns -1.
	/// </summary>
	public int DominoTypeToInt(int pos){
		int iResult = -1;
		if((pos == 1 || pos ==2) && _dominoType != GlobalData.DOMINO_TYPE._UNKNOWN){
			string sType = _dominoType.ToString();
			iResult = int.Parse(sType[pos].ToString());
		}
		return iResult;
	}
	
	public int GetDominoTop(){
		int iResult = -1;
		
		string sType = _dominoType.ToString();
		
		// Each window is plus or minus 1 degree. At 270 and 180 the first digit is on top, and at
		// 90 and 0/360 the second is. Any other angle gives -1.
		float ang = _tr.localEulerAngles.y;
		if(ang>269 && ang<271){
			iResult = int.Parse(sType[1].ToString());
		}
		else if(ang>89 && ang<91){
			iResult = int.Parse(sType[2].ToString());
		}
		else if(ang>179 && ang<181){
			iResult = int.Parse(sType[1].ToString());
		}
		else if((ang>=0 && ang<2) || (ang>359)){
			iResult = int.Parse(sType[2].ToString());
			} 
		
		return iResult;
	}
	/// <summary>
	/// Mirror of GetDominoTop: in each of the same angle windows it returns the other digit.
	/// </summary>
	public int GetDominoDown(){
		int iResult = -1;
		string sType = _dominoType.ToString();
		
		float ang = _tr.localEulerAngles.y;
		if(ang>269 && ang<271){
			iResult = int.Parse(sType[2].ToString());
		}
		else if(ang>89 && ang<91){
			iResult = int.Parse(sType[1].ToString());
		}
		else if(ang>179 && ang<181){
			iResult = int.Parse(sType[2].ToString());
		}
		else if((ang>=0 && ang<2) || (ang>359)){
			iResult = int.Parse(sType[1].ToString());
		} 
		
		return iResult;
	}
	
	/// <summary>
	/// Only the 90 and 270 windows count as vertical. Any other angle, including in-between ones,
	/// gives false.
	/// </summary>
	public bool IsVert()
	{
		bool bResult = false;
		float ang = _tr.localEulerAngles.y;
		if(ang>269 && ang<271){
			bResult = true;
		}
		else if(ang>89 && ang<91){
			bResult = true;
		}
		return bResult;
	}
	
	
}
