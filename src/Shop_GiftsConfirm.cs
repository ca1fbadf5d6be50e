/*
 * Gift confirmation panel: SetGifts rebuilds the gift list from the shop tiles picked and totals
 * their prices, and an add-user panel lists pickable receivers. Picking one puts it in a single
 * receiver slot and sends any previous receiver back to the pickable list. Buying sends the first
 * gift and first receiver, identified by their object names parsed as integers, and the server
 * reply chooses the popup text.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class Shop_GiftsConfirm : MonoBehaviour {
	
	public UIScrollView scroll;
	public GameObject prefab_Reciever;
	public UIGrid grid_recievers;
	public UISprite bg_grid_recievers;
	public List<Shop_RecieverGridItem> itemsRecievers;

	public GameObject prefab_gift;
	public UIGrid grid_gifts;
	public UISprite bg_grid_gifts;
	public List<Shop_GiftsConfirm_Gift> itemsGifts;

	public UIToggle toggle_private;
	public UIToggle toggle_invite;
	public UIToggle toggle_anonym;

	public UIInput input_msg;
	public GameObject btn_buy;
	public UILabel lbl_btn_buy_price;

	public GameObject go_addUser;
	public List<UITweener> tweens_addUser;
	public GameObject prefab_AddUser;
	public UIGrid grid_addUser;
	public UIScrollView scroll_addUser;
	public List<Shop_UserSelectGridItem> itemsAddUser;
	public UIInput input_adduser;

	void Start () {
		input_adduser.onChange.Add(new EventDelegate(Input_addUser_changed));
	}


	public void Clear () {
		itemsGifts.ForEach(a => { Destroy(a.gameObject); });
		itemsGifts.Clear();

		itemsRecievers.ForEach(a => { Destroy(a.gameObject); });
		itemsRecievers.Clear();

		input_msg.value = input_msg.defaultText;
		UpdateRecieversBg();
		UpdateGiftsBg();
		grid_gifts.repositionNow = true;
		grid_recievers.repositionNow = true;
		scroll.ResetPosition();
	}

	void UpdateRecieversBg () {
		// Two receivers per row: with 3 children and a cell height of 100 the rows are ceil(1.5) =
		// 2, so the background's bottom edge sits 200 units below its anchor.
		bg_grid_recievers.bottomAnchor.absolute = -(int)(Mathf.Ceil(grid_recievers.transform.childCount / 2.0f) * grid_recievers.cellHeight);
	}

	public void SetGifts (List<Shop_GiftGridItem> gifts) {
		itemsGifts.ForEach(a => { Destroy(a.gameObject); });
		itemsGifts.Clear();
		
		for (int i = 0; i < gifts.Count; i++) {
			Shop_GiftGridItem i_gift = gifts[i];
			GameObject gift = (GameObject)Instantiate(prefab_gift);
			gift.transform.parent = grid_gifts.transform;
			gift.transform.localScale = Vector3.one;
			Shop_GiftsConfirm_Gift i_conf_gift = gift.GetComponent<Shop_GiftsConfirm_Gift>();

			i_conf_gift.lbl_price.text = i_gift.price.ToString();
			i_conf_gift.icon.gameObject.SetActive(false);
			i_conf_gift.transform.FindChild("texture2d").GetComponent<UITexture>().mainTexture = i_gift.transform.FindChild("texture2d").GetComponent<UITexture>().mainTexture;
			// The clone takes the source tile's name, which BtnBuyClicked later parses as the
			// goods id.
			gift.name = i_gift.name;
			
			itemsGifts.Add(i_conf_gift);
		}

		// The buy button shows the sum of all selected gift prices.
		lbl_btn_buy_price.text = gifts.Sum(a => { return a.price; }).ToString("F0");
		
		grid_gifts.repositionNow = true;
		UpdateGiftsBg();
	}

	void UpdateGiftsBg () {
		bg_grid_gifts.bottomAnchor.absolute = -(int)(Mathf.Ceil(itemsGifts.Count / 3f) * grid_gifts.cellHeight);
	}

	public void MessageChanged () {
	}
	
	public void AddRecieverBtn () {
		OpenAddUserPanel();
		input_adduser.isSelected = true;
	}

	public void OpenAddUserPanel () {
		go_addUser.SetActive(true);
		// Dropping the close callback stops a still-running reverse tween from deactivating the
		// panel after it has been reopened.
		tweens_addUser[0].onFinished = new List<EventDelegate>();
		tweens_addUser.ForEach(a => { a.PlayForward(); });
	}

	public void CloseAddUserPanel () {
		// Only the first tween carries the callback, so the panel is deactivated once that one
		// finishes reversing; the list must not be empty.
		tweens_addUser[0].onFinished = new List<EventDelegate>(){new EventDelegate(() => { go_addUser.SetActive(false); })};
		tweens_addUser.ForEach(a => { a.PlayReverse(); });
	}

	public void AddReciever (Shop_UserSelectGridItem item) {
		// Only one receiver is kept: any current one is recreated as a pickable entry with its
		// name, label and avatar before its object is destroyed.
		itemsRecievers.ForEach(a => {
			Shop_UserSelectGridItem asg = AddUser();
			asg.lbl_name.text = a.lbl_name.text;
			asg.name = a.name;
			asg.avatar.mainTexture = a.avatar.mainTexture;
		    Destroy(a.gameObject);
		});
		itemsRecievers.Clear();
		
		GameObject rec = (GameObject)Instantiate(prefab_Reciever);
		rec.transform.parent = grid_recievers.transform;
		rec.transform.localScale = Vector3.one;
		Shop_RecieverGridItem rgi = rec.GetComponent<Shop_RecieverGridItem>();
		itemsRecievers.Add(rgi);
		rec.name = item.name;
		
		rgi.lbl_name.text = item.lbl_name.text;
		rgi.avatar.mainTexture = item.avatar.mainTexture;
		
		grid_recievers.repositionNow = true;
		UpdateRecieversBg();
		CloseAddUserPanel();

		// After the pick, the chosen entry leaves the pickable list, the search text is cleared,
		// and entries hidden by the filter are shown again.
		RemoveUser(item);
		input_adduser.value = string.Empty;
		itemsAddUser.Do(a => { a.gameObject.SetActive(true); });
		grid_addUser.repositionNow = true;
	}

	public void RemoveReceiver (Shop_RecieverGridItem item) {
		itemsRecievers.Remove(item);
		// Deactivating first hides the tile at once, since Destroy only takes effect at the end of
		// the frame.
		item.gameObject.SetActive(false);
		Destroy (item.gameObject);
		grid_recievers.repositionNow = true;
		UpdateRecieversBg();

		Shop_UserSelectGridItem asg = AddUser();
		asg.lbl_name.text = item.lbl_name.text;
		asg.name = item.name;
	}

	public Shop_UserSelectGridItem AddUser () {
		GameObject go = (GameObject)Instantiate(prefab_AddUser);
		go.name = ((grid_addUser.transform.childCount + 1)).ToString ("D5")+ go.name;
		go.transform.parent = grid_addUser.transform;
		go.transform.localScale = Vector3.one;
		UIWidget uiWid = go.GetComponent<UIWidget>();
		// Stretches across the scroll view with a 17 unit inset per side; top and bottom stay free
		// for the grid.
		uiWid.leftAnchor.Set(scroll_addUser.transform, 0, 17);
		uiWid.rightAnchor.Set(scroll_addUser.transform, 1, -17);
		uiWid.topAnchor.target = null;
		uiWid.bottomAnchor.target = null;
		Shop_UserSelectGridItem sg = go.GetComponent<Shop_UserSelectGridItem>();
		itemsAddUser.Add(sg);
		return sg;
	}

	public void UserReposition () {
		grid_addUser.repositionNow = true;
		scroll_addUser.SetDragAmount(0, 0, true);
	}

	public void RemoveUser (Shop_UserSelectGridItem item) {
		Destroy (item.gameObject);
		grid_addUser.repositionNow = true;
		scroll_addUser.ResetPosition();
		itemsAddUser.Remove(item);
	}

	public void BtnBuyClicked () {
		// With no receiver yet, buying opens the picker instead of sending anything.
		if (itemsRecievers.Count == 0) { 
			OpenAddUserPanel();
			return;
		}
		// int.Parse throws if either name is not a plain integer.
		int friend_net_id = int.Parse(itemsRecievers[0].name);
		int good_net_id = int.Parse(itemsGifts[0].name);

		NetworkManager.Instance.GiftSend(GiftSend, good_net_id ,friend_net_id, input_msg.value);

		SA_Singleton<AndroidGoogleAnalytics>.Instance.SendEvent("Shop", "buyGift", good_net_id.ToString());

		UnityEngine.Analytics.Analytics.CustomEvent("Shop", new Dictionary<string, object>(){{"buyGift", good_net_id.ToString()}});
	}
	
	void GiftSend (System.Object sender, AnswerWebParams wwwGet) {
		UIScreenShop.runtime.CloseGiftsConfirm(true);
		
		string popupText = string.Empty;
		// The reply text ok or not_money selects a success or insufficient-funds message; any
		// other reply is treated as an error and logged.
		if (wwwGet.text == "ok") {
			popupText = "Подарок отправлен успешно";
		} else if (wwwGet.text == "not_money") {
			popupText = "Недостаточно дельфинов!";
		} else {
			popupText = "Ошибка.Подарок не отправлен!";
			Debug.Log("sendGift error: "+wwwGet.text);
		}
		
		UIScreenShop.runtime.ShowMsgFromGiftSending(popupText);

		SoundManager.Instance.SendMessage();
	}

	public void Input_addUser_changed () {
		// String.Contains is case-sensitive, and an empty search string matches every name.
		itemsAddUser.Do(a => { a.gameObject.SetActive(a.lbl_name.text.Contains(input_adduser.value)); });
		grid_addUser.Reposition();
		scroll_addUser.ResetPosition();
	}

	void LateUpdate () {
		if (Input.GetKeyDown(KeyCode.Backspace) && input_adduser.isSelected && string.IsNullOrEmpty(input_adduser.value) && itemsRecievers.Count > 0) {
			RemoveReceiver(itemsRecievers[itemsRecievers.Count - 1]);
		}
	}
}
