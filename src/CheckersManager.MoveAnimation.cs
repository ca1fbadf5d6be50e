/*
 * Plays out a move that has already been decided. MoveShape turns the cell list in MovingParams
 * into one hop per pair of neighbouring cells and starts a MovingAnimation coroutine for each hop,
 * 0.5 s apart. In 3D the piece bounces while its parent slides to the target. In 2D the sprite
 * grows, is drawn on top and slides. A promotion hop adds the king change and delays the later
 * hops and the finish by 0.45 s. FinishAnimation then calls onCompleteMoving, which clears the
 * bPlayingAnim and _waitingStep flags set here and sends captured pieces to the shot-down lists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public partial class CheckersManager : BaseGame {
	
	// перемещение шашки
	void MoveShape(Shape shape, MovingParams mParam)
	{
		// A null shape returns before either flag is set, so bPlayingAnim and _waitingStep keep
		// their previous values.
		if(shape == null)
			return;

		// j counts the hops already scheduled. plusdelay is the extra wait added once a promotion
		// hop is scheduled.
		int j = 0;
		Cell first = null;
		bPlayingAnim = true;
		_waitingStep = true;
		bool bSecond = false;
		float plusdelay = 0;

		// doSteps holds the starting cell first, so each hop runs from the previous cell to the
		// current one. With three cells there are two hops, starting 0 s and 0.5 s after this
		// call.
		foreach(Cell cl in mParam.doSteps)
		{
			if(!bSecond){
				first = cl;
				bSecond = true; 
				continue;
			}

			Vector3 vFrom = new Vector3(first.transform.position.x, shape.transform.position.y, first.transform.position.z);
			Vector3 vTo = new Vector3(cl.transform.position.x, shape.transform.position.y, cl.transform.position.z);
			// A hop is a promotion only when a king was recorded and this hop ends on its
			// damkaPlace cell.
			bool bDamka = mParam.shDamka == null ? false : (cl._x == mParam.damkaPlace._x && cl._y == mParam.damkaPlace._y) ? true : false;
			first = cl;

			SoundManager.Instance.PlaySound(_gGUI.clips[4]);
			StartCoroutine(MovingAnimation(shape.gameObject, vFrom, vTo, 0.5f * j + plusdelay, mParam, bDamka));

			// The plusdelay check lets only the first promotion hop add the 0.45 s.
			if(bDamka && plusdelay < 0.1f)
				plusdelay = 0.45f;

			j++;
			// Once j reaches the number of captured pieces, the capture sound is queued for this
			// hop and for each later one. With one capture and two hops it is queued twice.
			if(mParam.killFigure.Count > 0 && mParam.killFigure.Count <= j){
				StartCoroutine(PlaySoundEat());
			}
		}
		// Four cells without promotion give 0.5 * 3 + 0.4 = 1.9 s. That is after the last hop,
		// which starts at 1.0 s and takes 0.2 s.
		float finishDelay = 0.5f * (mParam.doSteps.Count - 1) + 0.4f + plusdelay;
		StartCoroutine(FinishAnimation(finishDelay, mParam));
	}

	IEnumerator PlaySoundEat()
	{
		yield return new WaitForSeconds(0.1f);
		SoundManager.Instance.PlaySound02(_gGUI.clips[5]);
	}

	IEnumerator MovingAnimation(GameObject obj, Vector3 vFrom, Vector3 vTo, float delay, MovingParams mParam, bool bDamka)
	{
		yield return new WaitForSeconds(delay);

		float timeMov = 0.2f;
		// In 3D obj bounces ±0.5 on z while its parent is moved to vTo; onCompleteUp puts obj back
		// at its local origin.
		GameObject core = _showAs2D ? null : obj;

		// twin animation
		if(core != null)
		{	
			iTween.MoveBy(core, iTween.Hash("z", 0.5f, "time", timeMov/2, "easeType", iTween.EaseType.easeOutQuad));
			iTween.MoveBy(core, iTween.Hash("z", -0.5f, "time", timeMov/2, "delay", timeMov/2, "easeType", iTween.EaseType.easeInCubic, 
			                               "onComplete", "onCompleteUp", "oncompleteparams", core, "onCompleteTarget", this.gameObject));
			iTween.MoveTo(core.transform.parent.gameObject, iTween.Hash("position", vTo, "time", timeMov, "easeType", iTween.EaseType.linear));
		}
		else{
			// The higher sorting order keeps the moving sprite above the others until
			// onCompletMove2d sets it back to 1.
			obj.transform.FindChild("image").GetComponent<SpriteRenderer>().GetComponent<Renderer>().sortingOrder = 2;
			iTween.ScaleTo(obj, iTween.Hash("scale", new Vector3(1.2f, 1.2f, 1.2f), "time", timeMov/2));
			iTween.ScaleTo(obj, iTween.Hash("scale", Vector3.one, "time", timeMov/2, "delay", timeMov/2));
			iTween.MoveTo(obj, iTween.Hash("position", vTo, "time", timeMov, "easeType", iTween.EaseType.linear,
			                               "onComplete", "onCompletMove2d", "oncompleteparams", obj, "onCompleteTarget", this.gameObject));
		}

		// The king step waits timeMov * 2 + delay counted from here, after delay was already
		// waited above. With delay 0.5 it begins 1.4 s after MoveShape.
		if(bDamka)
		{
			if(!_showAs2D)
				StartCoroutine(AnimRolling(obj, vFrom.y, timeMov * 2 + delay));
			else{
				yield return new WaitForSeconds(timeMov * 2 + delay);
				iTween.ScaleTo(obj, iTween.Hash("scale", new Vector3(1.2f, 1.2f, 1.2f), "time", timeMov/2));
				yield return new WaitForSeconds(timeMov/2);
				obj.transform.FindChild("damka").gameObject.SetActive(true);
				obj.transform.FindChild("image").gameObject.SetActive(false);
				obj.transform.FindChild("sel").GetComponent<SpriteRenderer>().GetComponent<Renderer>().sortingOrder = 3;
				iTween.ScaleTo(obj, iTween.Hash("scale", Vector3.one, "time", timeMov/2, "delay", timeMov/2));
			}
			// In 3D this sound plays at once because AnimRolling runs separately. In 2D it plays
			// after the image swap.
			SoundManager.Instance.PlaySound(_gGUI.clips[7]);
		}
		yield return null;
	}

	// anim damki vertical
	IEnumerator AnimRolling(GameObject obj, float startY, float delay)
	{
		yield return new WaitForSeconds(delay);
		// Lifts the piece 0.3 above startY, turns it to 90 degrees about x (the pose CreateFigure
		// gives a loaded king), and lowers it again 0.3 s after start.
		float elev = 0.3f;
		float y = startY + elev;
		iTween.MoveTo(obj, iTween.Hash("y", y, "time", 0.125f, "easetype", "easeInCubic"));
		iTween.RotateTo(obj, iTween.Hash("x", 90, "delay", 0.125f, "time", 0.45f, "easeType", "easeOutElastic"));
		iTween.MoveTo(obj, iTween.Hash("y", startY, "delay", 0.1f+0.2f, "time", 0.125f, "easetype", "easeInCubic"));
		yield return null;
	}

	// довершаем анимацию
	IEnumerator FinishAnimation(float delay, MovingParams mParam)
	{
		yield return new WaitForSeconds(delay);
		onCompleteMoving(mParam);
	}

	void onCompletMove2d(GameObject obj)
	{
		obj.transform.FindChild("image").GetComponent<SpriteRenderer>().GetComponent<Renderer>().sortingOrder = 1;

	}

	void onCompleteUp(GameObject core)
	{
		core.transform.localPosition = vZero;
	}

	void onCompleteMoving(MovingParams mParam)
	{
		// The bPlayingAnim check makes a second call for the same move do nothing.
		if(!bPlayingAnim)
			return;

		bPlayingAnim = _waitingStep = false;
		// When _line is 2 the selection is dropped. FindCellUnderShape then restarts the path from
		// the selected piece's new cell, or does nothing once the selection is gone.
		if(_line == 2)
			CancelSelection();
		CancelHints();
		ClearSteps();
		FindCellUnderShape(_selFigure);
		
		if(_showAs2D){
			// Each captured piece goes to the list of its own color. AddPawn is tried first, and
			// AddFigure is used when it returns false.
			foreach(Shape sh in mParam.killFigure){
				if(sh._colorType == GlobalData.FIGURE_COLOR.White){
					if(!_shDown2DWhite.AddPawn(sh.gameObject))
						_shDown2DWhite.AddFigure(sh.gameObject);
				}
				else if(!_shDown2DBlack.AddPawn(sh.gameObject))
					_shDown2DBlack.AddFigure(sh.gameObject);
				
				SoundManager.Instance.PlaySound02(_gGUI.clips[6]);
			}
		}
		else{
			foreach(Shape sh in mParam.killFigure){
				if(sh._colorType == GlobalData.FIGURE_COLOR.White){
					if(!_shDownListWhite.AddPawn(sh.gameObject))
						_shDownListWhite.AddFigure(sh.gameObject);
				}
				else if(!_shDownListBlack.AddPawn(sh.gameObject))
					_shDownListBlack.AddFigure(sh.gameObject);
				
				SoundManager.Instance.PlaySound02(_gGUI.clips[6]);
			}
		}
		mParam.killFigure.Clear();
	}
}
