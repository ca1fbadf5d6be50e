/*
 * Keeps a scrolling NGUI grid of score rows, each built from the 2-, 3- or 4-player prefab by the
 * AddCount overload that matches the number of scores. Avatar slots under trPanelCount are
 * children named players_position, such as "3_2"; GetAvaCount looks them up and ClearAvatars
 * blanks them along with the grid. On mobile, the bar is set to 1 once five or more rows exist and
 * set again 0.1 s later. On desktop it is set to 0, and the background is widened the first time
 * more than five rows exist.
 */
using UnityEngine;

public class CountPart : MonoBehaviour
{
	public Transform trPanelCount;
	// count peoples
	public GameObject _item2PlPrefab;
	public GameObject _item3PlPrefab;
	public GameObject _item4PlPrefab;
	public UIGrid _tableGride;
	public UIScrollView _tableScroll;
	public UIScrollBar _tableScrollBar;

	/// <summary>
	/// Makes the background widening run only once, so the 7-pixel shift never accumulates.
	/// ClearAvatars does not reset it.
	/// </summary>
	private bool _countShift;

	// ClearAvatars
	public void ClearAvatars()
	{
		// make old ava of off
		UITexture bufTxt = trPanelCount.FindChild("2_1").GetComponent<UITexture>();
		bufTxt.mainTexture = null;
		bufTxt = trPanelCount.FindChild("2_2").GetComponent<UITexture>();
		bufTxt.mainTexture = null;
		bufTxt = trPanelCount.FindChild("3_1").GetComponent<UITexture>();
		bufTxt.mainTexture = null;
		bufTxt = trPanelCount.FindChild("3_2").GetComponent<UITexture>();
		bufTxt.mainTexture = null;
		bufTxt = trPanelCount.FindChild("3_3").GetComponent<UITexture>();
		bufTxt.mainTexture = null;
		bufTxt = trPanelCount.FindChild("4_1").GetComponent<UITexture>();
		bufTxt.mainTexture = null;
		bufTxt = trPanelCount.FindChild("4_2").GetComponent<UITexture>();
		bufTxt.mainTexture = null;
		bufTxt = trPanelCount.FindChild("4_3").GetComponent<UITexture>();
		bufTxt.mainTexture = null;
		bufTxt = trPanelCount.FindChild("4_4").GetComponent<UITexture>();
		bufTxt.mainTexture = null;
		// clear grid
		_tableGride.transform.Clear();
	}

	// get panel pla
	public UITexture GetAvaCount(int posPl, int numPls)
	{
		// strRes = (listPeople=4) nick_nick_nick_nick*2_score_score*3*1000*2_score_score*4_0_1_2
		string indexUiTexture = numPls + "_" + posPl;
		// The child name is player count then position; for example, numPls 4 and posPl 2 give
		// "4_2". A missing child is logged and null is returned.
		Transform trPanel_x_x = trPanelCount.FindChild(indexUiTexture);
		if (trPanel_x_x == null)
			Debug.Log("GetAvaCount is error: posPl" + posPl + " numPls=" + numPls);
		else
		{
			UITexture uiPanelAva = trPanel_x_x.GetComponent<UITexture>();
			return uiPanelAva;
		}
		return null;
	}

	private void TryShowScrollBar()
	{
		int childCount = _tableGride.GetChildList().Count;
		// Widens the background to 312 and shifts it 7 right the first time the grid holds more
		// than five rows.
		if (childCount > 5 && !_countShift)
		{
			_countShift = true;
			// resize back
			trPanelCount.FindChild("back").GetComponent<UISprite>().width = 312;
			// shift position back
			trPanelCount.FindChild("back").localPosition += new Vector3(7, 0, 0);
		}
	}

	public void CountRefresh()
	{
		// align
		_tableGride.Reposition();
		// reset postion
		_tableScroll.ResetPosition();
		// The bar goes to 1 with more than five rows, else 0.
		_tableScrollBar.value = _tableGride.GetChildList().Count > 5 ? 1 : 0;
	}

	// add result 2 lines
	public void AddCount(string count1, string count2)
	{
		GameObject item = NGUITools.AddChild(_tableGride.gameObject, _item2PlPrefab);
		// values
		item.transform.FindChild("chet_1").GetComponent<UILabel>().text = count1;
		item.transform.FindChild("chet_2").GetComponent<UILabel>().text = count2;
		_tableGride.repositionNow = true;
		// Desktop always gets 0 here; mobile gets 1 from five rows on.
		_tableScrollBar.value = GlobalData.IsMobile && _tableGride.GetAllChildList().Count >= 5 ? 1 : 0;
		if (!GlobalData.IsMobile)
			TryShowScrollBar();
		else
			StartCoroutine(WaitingAndRefresh());
	}
	// add result 3 lines
	public void AddCount(string count1, string count2, string count3)
	{
		GameObject item = NGUITools.AddChild(_tableGride.gameObject, _item3PlPrefab);
		// values
		item.transform.FindChild("chet_1").GetComponent<UILabel>().text = count1;
		item.transform.FindChild("chet_2").GetComponent<UILabel>().text = count2;
		item.transform.FindChild("chet_3").GetComponent<UILabel>().text = count3;
		_tableGride.repositionNow = true;
		_tableScrollBar.value = GlobalData.IsMobile && _tableGride.GetAllChildList().Count >= 5 ? 1 : 0;
		if (!GlobalData.IsMobile)
			TryShowScrollBar();
		else
			StartCoroutine(WaitingAndRefresh());
	}
	// add result 4 lines
	public void AddCount(string count1, string count2, string count3, string count4)
	{
		GameObject item = NGUITools.AddChild(_tableGride.gameObject, _item4PlPrefab);
		// values
		item.transform.FindChild("chet_1").GetComponent<UILabel>().text = count1;
		item.transform.FindChild("chet_2").GetComponent<UILabel>().text = count2;
		item.transform.FindChild("chet_3").GetComponent<UILabel>().text = count3;
		item.transform.FindChild("chet_4").GetComponent<UILabel>().text = count4;
		_tableGride.repositionNow = true;
		_tableScrollBar.value = GlobalData.IsMobile && _tableGride.GetAllChildList().Count >= 5 ? 1 : 0;
		if (!GlobalData.IsMobile)
			TryShowScrollBar();
		else
			StartCoroutine(WaitingAndRefresh());
	}
	// ScrollView.Reposition()
	public void RepositionCounts()
	{
		// Unlike AddCount, the five-row threshold applies on every platform.
		_tableScrollBar.value = _tableGride.GetAllChildList().Count >= 5 ? 1 : 0;
		_tableGride.repositionNow = true;
	}

	private System.Collections.IEnumerator WaitingAndRefresh()
	{
		// The delay lets the grid reposition before the bar value is applied again.
		yield return new WaitForSeconds(0.1f);
		_tableScrollBar.value = _tableGride.GetAllChildList().Count >= 5 ? 1 : 0;
	}
}
