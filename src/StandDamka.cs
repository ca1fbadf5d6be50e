/*
 * A stand that copies pieces onto itself and lets the player pick one piece type with two clicks.
 * The first click highlights a piece. A click on a piece of a different type moves the highlight.
 * A click on the same type confirms it and returns that type. Enabling or disabling the stand also
 * shows or hides its "back" child and all copies.
 */
using UnityEngine;
using System.Collections.Generic;

public class StandDamka : MonoBehaviour {
	public bool _ativate;
	public Camera _camera ;
	Transform trBack;
	public List<Shape> _figures;
	public List<Transform> _trPos;
	public GlobalData.FIGURE_COLOR _colorType;
	public Material  mWhite;
	public Material mWhiteToon;
	public Material  mBlack;
	public Material mBlackToon;
	Shape _selFigure;
	List<Shape> _newFigures = new List<Shape>();
	public bool _showKing = true;
	/// <summary>
	/// trBack is only found in Start, so on the first enable it is still null and only the (empty)
	/// copy list is touched.
	/// </summary>
	void OnEnable(){
		_ativate = true;
		if(trBack!=null){
			trBack.gameObject.SetActive(_ativate);
		}	
		foreach (Shape go in _newFigures) {
			go.gameObject.SetActive(_ativate);				
		}
	}
	void OnDisable(){
		_ativate = false;
		_selFigure = null;
		if(trBack!=null){
			trBack.gameObject.SetActive(_ativate);
		}
		foreach (Shape go in _newFigures) {
			go.gameObject.SetActive(_ativate);				
		}
	}
	// Use this for initialization
	void Start () {
		trBack = transform.FindChild("back");
		trBack.gameObject.SetActive(_ativate);
		int idx = 0;		
		// With exactly 12 figures, only those of this stand's colour are copied, and kings only
		// when _showKing is set. Any other count copies every figure and recolours its "core" mesh
		// instead.
		if(_figures.Count == 12){
			foreach (Shape fig in _figures) {
				if(fig._colorType == _colorType){
					if((fig._figure == GlobalData.FIGURE.King && _showKing) || fig._figure != GlobalData.FIGURE.King){
						GameObject go = Instantiate(fig.gameObject, Vector3.zero, fig.transform.rotation) as GameObject;
						go.name = "StandDamka";
						go.transform.parent = transform;
						// idx counts only the copies actually placed, so _trPos needs one entry
						// per copy.
						go.transform.position = _trPos[idx].position;
						if(_colorType == GlobalData.FIGURE_COLOR.Black){
							go.transform.rotation = Quaternion.Euler(90,180,0);
						}
						_newFigures.Add(go.GetComponent<Shape>());
						idx++;
					}
				}
			}
		}else{
			foreach (Shape fig in _figures) {
				GameObject go = Instantiate(fig.gameObject, Vector3.zero, fig.transform.rotation) as GameObject;
				go.name = "StandDamka";
				go.transform.parent = transform;
				go.transform.position = _trPos[idx].position;
				go.transform.FindChild("core").GetComponent<MeshRenderer>().sharedMaterial = (_colorType == GlobalData.FIGURE_COLOR.White)?go.GetComponent<Shape>().mWhite:go.GetComponent<Shape>().mBlack;
				_newFigures.Add(go.GetComponent<Shape>());
				idx++;
			}
		}
	}
	/// <summary>
	/// Returns FIGURE.No unless the click confirms the current selection.
	/// </summary>
	public GlobalData.FIGURE SelectFigure(){
		GlobalData.FIGURE fResult = GlobalData.FIGURE.No;
		RaycastHit hit;
		Ray ray = _camera.ScreenPointToRay(Input.mousePosition);
		// The ray reaches 300 units. Only hits on a Shape whose parent is named "StandDamka" or
		// "StandDamka2d" count.
		if (Physics.Raycast(ray, out hit, 300f)){
			Shape sh = hit.collider.gameObject.GetComponent<Shape>();
			if(sh != null && sh.transform.parent != null){
				if(sh.transform.parent.name == "StandDamka" || sh.transform.parent.name == "StandDamka2d"){
					if(_selFigure == null){
						//shape select
						if(sh.GetComponent<Renderer>() != null){
							if(_colorType == GlobalData.FIGURE_COLOR.White){
								sh.GetComponent<Renderer>().sharedMaterial = mWhiteToon;
							}else if(_colorType == GlobalData.FIGURE_COLOR.Black){
								sh.GetComponent<Renderer>().sharedMaterial = mBlackToon;
							}
						}else{
							Transform frame = sh.transform.FindChild("sel");
							if(frame!=null){
								frame.gameObject.SetActive(true);
							}
						}
						_selFigure = sh;
						
					}else if(_selFigure != null && sh._figure != _selFigure._figure){
						//unselect current object
						//select 
						CancelSelection();
						
						if(sh.GetComponent<Renderer>() != null){
							if(_colorType == GlobalData.FIGURE_COLOR.White){
								sh.GetComponent<Renderer>().sharedMaterial = mWhiteToon;
							}else if(_colorType == GlobalData.FIGURE_COLOR.Black){
								sh.GetComponent<Renderer>().sharedMaterial = mBlackToon;
							}
						}else{
							Transform frame = sh.transform.FindChild("sel");
							if(frame!=null){
								frame.gameObject.SetActive(true);
							}
						}
						_selFigure = sh;
					}else{
						//next
						CancelSelection();
						fResult = sh._figure;
					}					
				}				
			}
		}
		return fResult;
	}
	/// <summary>
	/// Undoes the highlight by restoring the piece's own mWhite or mBlack, or by hiding its "sel"
	/// child, then clears the selection.
	/// </summary>
	void CancelSelection(){
		if(_selFigure!=null){
			if(_selFigure.GetComponent<Renderer>() != null){
				if(_colorType == GlobalData.FIGURE_COLOR.White){
					_selFigure.GetComponent<Renderer>().sharedMaterial = _selFigure.mWhite;
				}else if(_colorType == GlobalData.FIGURE_COLOR.Black){
					_selFigure.GetComponent<Renderer>().sharedMaterial = _selFigure.mBlack;
				}
			}else{
				Transform frame = _selFigure.transform.FindChild("sel");
				if(frame!=null){
					frame.gameObject.SetActive(false);
				}
			}
			_selFigure = null;
		}
	}
}
