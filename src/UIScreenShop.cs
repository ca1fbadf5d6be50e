/*
 * Runs a four-page shop screen: coin packs are bought through Google Play on Android or through an
 * external "order" call elsewhere, chip and pro-account packs are bought through NetworkManager,
 * and gifts come from a server list and are sent to contacts through a confirm panel. Start fills
 * each page's grid. Each grid keeps its own selection list, and its Select and Deselect methods
 * fade that page's buy button in or out. _currPage is kept in step with the VerticalSlider through
 * string keys. Server replies are shown in _txtError for a timed period, and profile polling
 * writes to the same label whenever no message is pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Analytics;

public class UIScreenShop : UIScreen
{
	/// <summary>
	/// Set in Awake to the latest instance so other screens can reach this one.
	/// </summary>
	public static UIScreenShop runtime;
	/// <summary>
	/// None is what SliderState produces for an unknown slider key.
	/// </summary>
	enum PageShop{Coins,Fishka,ProAcc,Gifts,None}
	/// <summary>
	/// Starts as Coins, the enum default, so the first SlideEnable in OnEnable finds no change and
	/// sends no request.
	/// </summary>
	PageShop _currPage;
	
	public GameObject state_normal;
	public GameObject state_gift_confirm;
	public Shop_GiftsConfirm giftsConfirm;
	/// <summary>
	/// Guards the three gift list requests in Start. On Android, OnEnable also reads this flag, so
	/// store coin rows are retried only after Start has run.
	/// </summary>
	public bool LoadingAllGifts;

	public VerticalSlider sliderPage;

	/// <summary>
	/// Contact id to preselect as the gift receiver; -1 means none, and the energy and pro openers
	/// reset it.
	/// </summary>
	private int _idUserPreSelect = -1;
	
	/// <summary>
	/// Keeps ReadMyProfile polling; OnDisable clears it, so the loop ends after its current wait.
	/// </summary>
	bool _bLooping;
	
	public UILabel _txtError;
	/// <summary>
	/// Time.time at which Update clears the pending message.
	/// </summary>
	float _timerError;
	/// <summary>
	/// True while a message is pending; it also stops SetMyProfileInfo from overwriting that
	/// message.
	/// </summary>
	bool _bError;
	
	public List<GameObject> IconsHelp;
	public GameObject panelProAccInfo;
	/// <summary>
	/// Timer label of the free chips row, found in Start; FishkaFree and the countdown write into
	/// it.
	/// </summary>
	UILabel _txtFishkaFree;
	/// <summary>
	/// True while FishkaFreeTimerShow is counting; a new countdown exits at once if this is already
	/// set, so only one runs.
	/// </summary>
	bool _isTimersFishkaFree;
	/// <summary>
	/// Free chips state: -1 unavailable, 0 ready to claim, positive values are seconds left,
	/// counted down once per second.
	/// </summary>
	int _timeStarting;
	
	
	protected override void Awake()
	{
		base.Awake();
		
		runtime = this;
	}
	
	public override void Start ()
	{
		base.Start();
		
		// The five amount texts line up by index with the product id lists in both branches below.
		string[] buyCoinTexts = {"5","25 + 3 в подарок","50 + 10 в подарок","100 + 25 в подарок","1000 + 500 в подарок"};
		
		// On Android, coin rows come from Google Play inventory; on other platforms five fixed ids
		// and prices are used.
		if (Application.platform == RuntimePlatform.Android)
		{
			DolphinLoad();
		}
		else
		{
			string[] prodidsEditor = { "item1", "item2", "item3", "item4", "item5" ,};
			string[] prices = { "2 голоса", "10 голосов", "20 голосов", "40 голосов", "400 голосов" };
			
			int i = 0;
			foreach (string p in prodidsEditor)
			{
				Shop_CoinGridItem coinItem = AddCoinsGridItem();
				coinItem.amount = buyCoinTexts[i];
				coinItem.price = prices[i];
				coinItem.name = p;
				i++;
			}
		}
		
		// Each scroll view is moved to its start after its rows are added.
		coinsScroll.ResetPosition();
		coinsScroll.SetDragAmount(0f,0f,true);
		
		// The free row has an empty price and name "0". Its currency icons are hidden and its
		// timer label is kept in _txtFishkaFree; SelectEnergyItem and EnergyBtnBuyClicked both
		// rely on this empty price and name.
		Shop_EnergyGridItem energyItem = AddEnergyGridItem();
		energyItem.amount = "450 бесплатных фишек..";
		energyItem.price = string.Empty;
		energyItem.name = "0";
		energyItem.icoCurrency.gameObject.SetActive(false);
		energyItem.transform.FindChild("right").FindChild("ico_currency").gameObject.SetActive(false);
		_txtFishkaFree = energyItem.transform.FindChild("right").FindChild("timer").GetComponent<UILabel>();

		Shop_EnergyGridItem energyItem1 = AddEnergyGridItem();
		energyItem1.amount = "100 фишек";
		energyItem1.price = "4";
		energyItem1.name = "1";

		Shop_EnergyGridItem energyItem2 = AddEnergyGridItem();
		energyItem2.amount = "500 + 100 в подарок";
		energyItem2.price = "8";
		energyItem2.name = "2";

		Shop_EnergyGridItem energyItem3 = AddEnergyGridItem();
		energyItem3.amount = "1000 + 250 в подарок";
		energyItem3.price = "16";
		energyItem3.name = "3";

		Shop_EnergyGridItem energyItem4 = AddEnergyGridItem();
		energyItem4.amount = "5000 + 1000 в подарок";
		energyItem4.price = "32";
		energyItem4.name = "4";

		Shop_EnergyGridItem energyItem5 = AddEnergyGridItem();
		energyItem5.amount = "10000 + 2000 в подарок";
		energyItem5.price = "400";
		energyItem5.name = "5";
		
		energyGrid.Reposition();
		energyScroll.SetDragAmount(0f,0f,true);

		// Pro row names "1" to "5" are sent to BuyPro as they stand.
		Shop_ProAccGridItem proAccItem1 = AddProAccGridItem();
		proAccItem1.amount = "1 день";
		proAccItem1.price = "25";
		proAccItem1.name = "1";
		
		Shop_ProAccGridItem proAccItem2 = AddProAccGridItem();
		proAccItem2.amount = "3 дня";
		proAccItem2.price = "50";
		proAccItem2.name = "2";
		
		Shop_ProAccGridItem proAccItem3 = AddProAccGridItem();
		proAccItem3.amount = "7 дней";
		proAccItem3.price = "100";
		proAccItem3.name = "3";
				
		Shop_ProAccGridItem proAccItem4 = AddProAccGridItem();
		proAccItem4.amount = "14 дней";
		proAccItem4.price = "150";
		proAccItem4.name = "4";
		
		Shop_ProAccGridItem proAccItem5 = AddProAccGridItem();
		proAccItem5.amount = "30 дней";
		proAccItem5.price = "250";
		proAccItem5.name = "5";

		proAccGrid.Reposition();
		proAccScroll.SetDragAmount(0f,0f,true);
		
		// Sends three gift list requests with arguments 1 to 3, delayed by 0, 0.3 and 0.6 seconds.
		// Each reply is appended to the gift grid by GiftsReadAll.
		if (!LoadingAllGifts)
		{
			LoadingAllGifts = true;
			NetworkManager.Instance.GiftsReadAll(GiftsReadAll,1,0f);
			NetworkManager.Instance.GiftsReadAll(GiftsReadAll,2,0.3f);
			NetworkManager.Instance.GiftsReadAll(GiftsReadAll,3,0.6f);
		}
	}

	public override void BeforeShow ()
	{
		base.BeforeShow ();
		// Each show starts in the normal state, so a confirm panel left open is hidden.
		state_normal.SetActive(true);
		state_gift_confirm.SetActive(false);
	}
	
	void OnEnable() {
		SA_Singleton<AndroidGoogleAnalytics>.Instance.SendView("Shop Page");
		Analytics.CustomEvent("Shop Page", null);

		// Starts profile polling every 3 seconds and syncs the slider with the remembered page.
		_bLooping = true;
		StartCoroutine(ReadMyProfile(3f));
		SlideEnable();

		// On Android, after Start has run, a still-empty coin grid is retried from store
		// inventory. If it stays empty, the error message is held for 5 seconds.
		if (Application.platform == RuntimePlatform.Android && LoadingAllGifts){
			DolphinLoad();

			if (coinsGrid.GetChildList ().Count == 0)
			{
				_txtError.text = "[FF0000FF]У вас нету/неактивирован аккаунт Google Play! Вы не можете совершать покупки.[-]";
				_timerError = Time.time + 5f;
				_bError = true;
			}
		}
	}
	
	void OnDisable() {
		_bLooping = false;
		_isTimersFishkaFree = false;
		_txtError.text = string.Empty;
	}
	
	public void InfoProAcc()
	{
		panelProAccInfo.SetActive(true);
	}
	
	void DolphinLoad()
	{
		// Runs only while the coin grid is empty, so repeat calls from OnEnable add no duplicate
		// rows.
		if (coinsGrid.GetChildList().Count == 0) {
			string[] buyCoinTexts = { "5", "25 + 3 в подарок", "50 + 10 в подарок", "100 + 25 в подарок", "1000 + 500 в подарок" };
			string[] buyIds = { "android.dolphin.5", "android.dolphin.25", "android.dolphin.50", "android.dolphin.100", "android.dolphin.1000" };
			int i = 0;
			// Products with no details are skipped, but i still advances, so each text stays
			// matched to its id.
			foreach (string p in buyIds) {
				GoogleProductTemplate tempItem = SA_Singleton<AndroidInAppPurchaseManager>.Instance.Inventory.GetProductDetails(p);
				if (tempItem != null) {
					Shop_CoinGridItem coinItem = AddCoinsGridItem();
					coinItem.amount = buyCoinTexts[i];
					coinItem.price = ConvertMicrosPrice (tempItem.priceAmountMicros) + " " + tempItem.priceCurrencyCode;
					coinItem.name = p;
				}
				i++;
			}
		}
	}

	/// <summary>
	/// Inserts a point six digits from the end and reparses the result. Example: "1990000" becomes
	/// "1.990000" and then "1.99"; "990000" becomes ".990000", which parses as 0.99. The input
	/// needs at least six characters.
	/// </summary>
	string ConvertMicrosPrice(string priceMicros){
		string strMicsros = new StringBuilder (priceMicros).Insert (priceMicros.Length - 6, ".").ToString ();
		return double.Parse (strMicsros, System.Globalization.CultureInfo.InvariantCulture).ToString (System.Globalization.CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// After the slider moves, it is asked for the next key; an empty key leaves the page state as
	/// it is.
	/// </summary>
	public void SlideToLeft(){
		sliderPage.SlideToLeft ();
		string strNext = sliderPage.GetNextLeftItem ();
		if (strNext.Length > 0) {
			SliderState(strNext);
		}
	}

	public void SlideToRight(){
		sliderPage.SlideToRight ();
		string strNext = sliderPage.GetNextRightItem ();
		if (strNext.Length > 0) {
			SliderState(strNext);
		}
	}

	/// <summary>
	/// Horizontal drags under 5 units are ignored; a positive x delta slides right and a negative
	/// one slides left.
	/// </summary>
	void OnDrag (Vector2 delta)
	{
		if (Mathf.Abs(delta.x) <5f)
		{
			return;
		}

		if (Mathf.Sign(delta.x) > 0)
		{
			SlideToRight();
		}
		else
		{
			SlideToLeft();
		}
	}

	/// <summary>
	/// Maps _currPage back to its slider key; Gifts and None both map to "gifts".
	/// </summary>
	void SlideEnable(){
		string strCurr = (_currPage==PageShop.Coins)?"coins" :
						(_currPage == PageShop.Fishka)?"energy":
						(_currPage == PageShop.ProAcc)?"proAcc":"gifts";
		SliderState (strCurr);
	}
	
	/// <summary>
	/// Only a real page change plays the tab sound. Entering the chips page also requests the free
	/// chips status with argument 1. Help icon 2 is shown only on the pro page, so IconsHelp needs
	/// at least three entries.
	/// </summary>
	void SliderState(string strNext){
		PageShop next = PageShop.None;
		
		if (strNext == "coins") {
			next = PageShop.Coins;
		} else if (strNext == "energy") {
			next = PageShop.Fishka;
		} else if (strNext == "proAcc") {
			next = PageShop.ProAcc;
		} else if (strNext == "gifts") {
			next = PageShop.Gifts;
		}

		if(next != _currPage)
		{
			_currPage = next;
			SoundManager.Instance.ClickTab();
			if (next == PageShop.Fishka)
			{
				NetworkManager.Instance.FishkaGetFree(FishkaFree,1);
			}
			IconsHelp[2].SetActive(_currPage == PageShop.ProAcc);
		}
	}
	
	/// <summary>
	/// Polls user info every delayTime seconds while _bLooping holds. When NetworkManager has no
	/// instance, the request is skipped but the loop keeps waiting.
	/// </summary>
	IEnumerator ReadMyProfile(float delayTime){
		while(_bLooping){
			if(NetworkManager.Instance != null){
				NetworkManager.Instance.GetUserInfo(SetMyProfileInfo);
			}
			yield return new WaitForSeconds(delayTime);
		}
	}
	
	/// <summary>
	/// A reply with a single ';' field is ignored; otherwise at least six fields are read. Field 5
	/// is a day count, field 3 is shown in both layouts, and field 4 is shown only when the day
	/// count is below 0. Example: "a;b;c;120;500;-1" shows 500 and 120.
	/// </summary>
	private void SetMyProfileInfo(object sender, AnswerWebParams wwwGet)
	{
		string[] split = wwwGet.text.Split(';');
		if (split.Length == 1)
		{
			return;
		}
		
		if (!_bError)
		{
			int daysPro = int.Parse(split[5]);
			if (daysPro > -1)
			{
				_txtError.text = "[FF0000FF]Аккаунт Про: [b]" + split[5] + "[/b] дней[-]\n[FEEF52FF]Ваши дельфины: [b]" + split[3] + "[/b][-]";
			}
			else
			{
				_txtError.text = "[ffab6e]Ваши фишки: [b]" + split[4] + "[/b][-]\n[FEEF52FF]Ваши дельфины: [b]" + split[3] + "[/b][-]";
			}
		}
	}
	
	/// <summary>
	/// Sets the page state and the preselected receiver first; the coroutine then positions the
	/// slider.
	/// </summary>
	public void OpenGiftPage(int id)
	{
		SliderState ("gifts");
		_idUserPreSelect = id;

		Show (false);
		StartCoroutine (GiftPageSet ());
	}
	/// <summary>
	/// After 0.15 seconds, item 3 slides fully in and the others half-slide. Item 3 then becomes
	/// current at the origin, with only the left arrow shown.
	/// </summary>
	IEnumerator GiftPageSet(){
		yield return new WaitForSeconds (0.15f);
		
		for (int i =0; i<sliderPage.items.Count; i++) {
			if(i==3){
				sliderPage.items[i].FullSlide(VerticalSliderItem.SlideDirection.RightToLeft,false,true);
			}else{
				sliderPage.items[i].HalfSlide(VerticalSliderItem.SlideDirection.RightToLeft,true,true);
			}
		}
		
		sliderPage.currentItem = sliderPage.items[3];
		sliderPage.currentItem.ResetColor ();
		sliderPage.currentItem.transform.localPosition = Vector3.zero;
		
		sliderPage.arrow_left.SetActive (true);
		sliderPage.arrow_right.SetActive (false);
	}
	
	public void PreSelectIdCancel()
	{
		_idUserPreSelect = -1;
	}
	
	public void OpenEnergyPage()
	{
		SliderState ("energy");
		_idUserPreSelect = -1;
		Show (false);
		StartCoroutine (OpeningErergyPage ());
	}
	/// <summary>
	/// Same layout steps as GiftPageSet, using item 1 and both arrows. The free chips status is
	/// requested before the wait, even when SliderState has just asked for it.
	/// </summary>
	IEnumerator OpeningErergyPage(){
		NetworkManager.Instance.FishkaGetFree(FishkaFree,1);
		
		yield return new WaitForSeconds (0.15f);
		
		for (int i =0; i<sliderPage.items.Count; i++) {
			if(i==1){
				sliderPage.items[i].FullSlide(VerticalSliderItem.SlideDirection.RightToLeft,false,true);
			}else{
				sliderPage.items[i].HalfSlide(VerticalSliderItem.SlideDirection.RightToLeft,true,true); // для смены
			}
		}
		
		sliderPage.currentItem = sliderPage.items[1];
		sliderPage.currentItem.ResetColor ();
		sliderPage.currentItem.transform.localPosition = Vector3.zero;
		
		sliderPage.arrow_left.SetActive (true);
		sliderPage.arrow_right.SetActive (true);
	}
	
	public void OpenProPage()
	{
		SliderState ("proAcc");
		_idUserPreSelect = -1;
		Show (false);
		StartCoroutine (OpeningProPage ());
	}
	/// <summary>
	/// Same layout steps, using item 2 and both arrows.
	/// </summary>
	IEnumerator OpeningProPage(){
		yield return new WaitForSeconds (0.15f);
		
		for (int i =0; i<sliderPage.items.Count; i++) {
			if(i==2){
				sliderPage.items[i].FullSlide(VerticalSliderItem.SlideDirection.RightToLeft,false,true);
			}else{
				sliderPage.items[i].HalfSlide(VerticalSliderItem.SlideDirection.RightToLeft,true,true);//для смены
			}
		}
		
		sliderPage.currentItem = sliderPage.items[2];
		sliderPage.currentItem.ResetColor ();
		sliderPage.currentItem.transform.localPosition = Vector3.zero;
		
		sliderPage.arrow_left.SetActive (true);
		sliderPage.arrow_right.SetActive (true);
	}
	
	/// <summary>
	/// While the gift confirm state is up, back closes it and keeps the chosen gifts selected.
	/// </summary>
	public override void BackButtonClicked ()
	{
		if (state_normal.activeSelf)
		{
			base.BackButtonClicked ();
		}
		else
		{
			CloseGiftsConfirm(false);
		}
	}

	#region Buy coins
	public GameObject prefab_coinItem;
	
	public UIGrid coinsGrid;
	public UIScrollView coinsScroll;
	public List<Shop_CoinGridItem> coinsItems;	
	
	public TweenAlpha tween_coinBtnBuy;
	public UILabel lbl_cointBtnBuy_price;
	
	/// <summary>
	/// Assigning transform.parent keeps the world transform, so local position and scale are reset.
	/// The row is anchored to the scroll view's left and right edges with a 17 unit inset, and its
	/// vertical anchors are cleared so the grid can place it.
	/// </summary>
	Shop_CoinGridItem AddCoinsGridItem()
	{		
		GameObject obj = (GameObject)Instantiate(prefab_coinItem);
		obj.transform.parent = coinsGrid.transform;
		
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localScale = Vector3.one;
		
		UIWidget w = obj.GetComponent<UIWidget>();
		w.leftAnchor.Set(coinsScroll.transform, 0f, 17f);
		w.rightAnchor.Set(coinsScroll.transform, 1f, -17f);		
		w.topAnchor.target = null;
		w.bottomAnchor.target = null;
		
		Shop_CoinGridItem gridItem = obj.GetComponent<Shop_CoinGridItem>();
		coinsItems.Add(gridItem);
		return gridItem;
	}
	
	/// <summary>
	/// Other selected rows are deselected first. The buy button fades in only when no other row was
	/// selected, so switching rows just updates the price.
	/// </summary>
	public void SelectCoinItem(Shop_CoinGridItem item)
	{
		bool anyItemWasSelected = false;
		coinsItems.ForEach(a => 
		{
			if(a.isSelected && a!= item)
			{
				anyItemWasSelected = true;				
				a.Deselect();
			}
		});
		
		item.Select();
		lbl_cointBtnBuy_price.text = item.price;
		
		if(!anyItemWasSelected)
		{
			tween_coinBtnBuy.from = 0;
			tween_coinBtnBuy.to = 1;
			tween_coinBtnBuy.ResetToBeginning();
			tween_coinBtnBuy.PlayForward();
		}
	}
	
	/// <summary>
	/// Null is accepted, which fades out the buy button without touching a row.
	/// </summary>
	public void DeselectCoinItem(Shop_CoinGridItem item)
	{
		if(item != null)
			item.Deselect();

		tween_coinBtnBuy.from = 1;
		tween_coinBtnBuy.to = 0;
		tween_coinBtnBuy.ResetToBeginning();
		tween_coinBtnBuy.PlayForward();
	}
	
	/// <summary>
	/// Only the first selected row is bought. Afterwards any remaining selection is cleared and the
	/// buy button fades out; the request message is held for 1.5 seconds.
	/// </summary>
	public void CoinBtnBuyClicked()
	{
		foreach (Shop_CoinGridItem item in coinsItems.Where(a => a.isSelected))
		{ 
			if (Application.platform == RuntimePlatform.Android)
			{
				UIScreenManager.runtime._GooglePlayMarket.BuyProduct(item.name);
				SA_Singleton<AndroidGoogleAnalytics>.Instance.SendEvent("Shop", "buyCoin", item.name);
				Analytics.CustomEvent("Shop", new Dictionary<string, object> { { "buyCoin", item.name } });
			}
			else
			{
				Application.ExternalCall("order", item.name);
			}
			Debug.Log("try shop: " + item.name);
			item.Deselect();
			
			_txtError.text = "[FF0000FF]Запрос на покупку голосов отправлен![-]";
			_timerError = Time.time + 1.5f;
			_bError = true;
			
			SoundManager.Instance.Buy();
			break;
		}
		
		coinsItems.Where(a=>a.isSelected).Do(a => {a.Deselect();});
		DeselectCoinItem(null);
	}
	#endregion
	
	#region Buy Energy
	public void SlideToCoins()
	{
		SlideToLeft();
	}
	
	public void SlideToParties()
	{
		SlideToRight();
	}
	
	public GameObject prefab_energyItem;
	
	public UIGrid energyGrid;
	public UIScrollView energyScroll;
	public List<Shop_EnergyGridItem> energyItems;	
	
	public TweenAlpha tween_energyBtnBuy;
	public UILabel lbl_energyBtnBuy_price;
	public GameObject btnFishkaBuy;
	public GameObject btnFishkaGet;
	
	/// <summary>
	/// Built the same way as coin rows, but registered in energyItems.
	/// </summary>
	Shop_EnergyGridItem AddEnergyGridItem()
	{		
		GameObject obj = (GameObject)Instantiate(prefab_energyItem);
		obj.transform.parent = energyGrid.transform;
		
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localScale = Vector3.one;
		
		UIWidget w = obj.GetComponent<UIWidget>();
		w.leftAnchor.Set(energyScroll.transform, 0f, 17f);
		w.rightAnchor.Set(energyScroll.transform, 1f, -17f);		
		w.topAnchor.target = null;
		w.bottomAnchor.target = null;
		
		Shop_EnergyGridItem gridItem = obj.GetComponent<Shop_EnergyGridItem>();
		energyItems.Add(gridItem);
		return gridItem;
	}
	
	public void SelectEnergyItem(Shop_EnergyGridItem item)
	{
		bool anyItemWasSelected = false;
		energyItems.ForEach(a => 
		{
			if(a.isSelected && a!= item)
			{
				anyItemWasSelected = true;				
				a.Deselect();
			}
		});
		
		item.Select();
		// An empty price marks the free row. The claim button replaces the buy button, and its
		// label reads as available only when _timeStarting is 0.
		if(item.price.Length == 0)
		{
			btnFishkaBuy.SetActive(false);
			btnFishkaGet.SetActive(true);
			btnFishkaGet.transform.FindChild("lbl_buy").GetComponent<UILabel>().text = _timeStarting == 0 ? "Забрать!" : "Недоступны";
		}
		else
		{
			lbl_energyBtnBuy_price.text = item.price;
			btnFishkaBuy.SetActive(true);
			btnFishkaGet.SetActive(false);
		}
		
		if(!anyItemWasSelected)
		{
			tween_energyBtnBuy.from = 0;
			tween_energyBtnBuy.to = 1;
			tween_energyBtnBuy.ResetToBeginning();
			tween_energyBtnBuy.PlayForward();
		}
	}
	
	/// <summary>
	/// The argument is not used: every selected row is deselected before the button fades out.
	/// </summary>
	public void DeselectEnergyItem(Shop_EnergyGridItem item)
	{
		energyItems.ForEach(a => 
		{
			if(a.isSelected)
			{				
				a.Deselect();
			}
		});
		
		tween_energyBtnBuy.from = 1;
		tween_energyBtnBuy.to = 0;
		tween_energyBtnBuy.ResetToBeginning();
		tween_energyBtnBuy.PlayForward();
	}
	
	/// <summary>
	/// Only the first selected row is handled, and its name must parse as an int. Name 0 claims the
	/// free chips with argument 2, and the reply goes to FishkaFree; any other name is sent to
	/// BuyEnergy.
	/// </summary>
	public void EnergyBtnBuyClicked()
	{
		foreach (Shop_EnergyGridItem item in energyItems.Where(a => a.isSelected))
		{ 
			item.Deselect(); 
			
			int i = int.Parse(item.name);
			switch(i)
			{				
			case 0: //FREE!
				_txtError.text = "[FF0000FF]Запрос отправлен![-]";
				_timerError = Time.time + 1.5f;
				_bError = true;			
				NetworkManager.Instance.FishkaGetFree(FishkaFree,2);
				break;
				
			default:
				NetworkManager.Instance.BuyEnergy(BuyEnergy, item.name);
				SoundManager.Instance.Buy();
				SA_Singleton<AndroidGoogleAnalytics>.Instance.SendEvent("Shop", "buyFishla", item.name);
				Analytics.CustomEvent("Shop", new Dictionary<string, object> { { "buyFishla", item.name } });
				break;
			}
			break;
		}
	}
	
	/// <summary>
	/// Refreshes the main screen's user info and shows the reply text for 1.5 seconds.
	/// </summary>
	private void BuyEnergy(object sender, AnswerWebParams wwwGet)
	{		
		UIScreenMain.runtime.UpdateUserInfo();
		
		_txtError.text = "[FF0000FF]" + wwwGet.text + "[-]";
		_timerError = Time.time + 1.5f;
		_bError = true;
	}
	#endregion
	
	#region Buy pro
	public GameObject prefab_proAccItem;
	
	public UIGrid proAccGrid;
	public UIScrollView proAccScroll;
	public List<Shop_ProAccGridItem> proAccItems;	
	
	public TweenAlpha tween_proAccBtnBuy;
	public UILabel lbl_proAccBtnBuy_price;
	
	/// <summary>
	/// Built the same way as coin rows, but registered in proAccItems.
	/// </summary>
	Shop_ProAccGridItem AddProAccGridItem()
	{		
		GameObject obj = (GameObject)Instantiate(prefab_proAccItem);
		obj.transform.parent = proAccGrid.transform;
		
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localScale = Vector3.one;
		
		UIWidget w = obj.GetComponent<UIWidget>();
		w.leftAnchor.Set(proAccScroll.transform, 0f, 17f);
		w.rightAnchor.Set(proAccScroll.transform, 1f, -17f);		
		w.topAnchor.target = null;
		w.bottomAnchor.target = null;
		
		Shop_ProAccGridItem gridItem = obj.GetComponent<Shop_ProAccGridItem>();
		proAccItems.Add(gridItem);
		return gridItem;
	}
	
	/// <summary>
	/// Same selection rules as SelectCoinItem.
	/// </summary>
	public void SelectProAccItem(Shop_ProAccGridItem item)
	{
		bool anyItemWasSelected = false;
		proAccItems.ForEach(a => 
		{
			if(a.isSelected && a!= item)
			{
				anyItemWasSelected = true;				
				a.Deselect();
			}
		});
		
		item.Select();
		lbl_proAccBtnBuy_price.text = item.price.ToString();
		
		if(!anyItemWasSelected)
		{
			tween_proAccBtnBuy.from = 0;
			tween_proAccBtnBuy.to = 1;
			tween_proAccBtnBuy.ResetToBeginning();
			tween_proAccBtnBuy.PlayForward();
		}
	}
	
	public void DeselectProAccItem(Shop_ProAccGridItem item)
	{
		if(item != null)
			item.Deselect();
		tween_proAccBtnBuy.from = 1;
		tween_proAccBtnBuy.to = 0;
		tween_proAccBtnBuy.ResetToBeginning();
		tween_proAccBtnBuy.PlayForward();
	}
	
	/// <summary>
	/// Only the first selected row is sent; the buy button then fades out in every case.
	/// </summary>
	public void ProAccBtnBuyClicked()
	{
		foreach (Shop_ProAccGridItem item in proAccItems.Where(a => a.isSelected))
		{ 
			item.Deselect();
			NetworkManager.Instance.BuyPro(BuyPro, item.name);
			SA_Singleton<AndroidGoogleAnalytics>.Instance.SendEvent("Shop", "buyPro", item.name);
			Analytics.CustomEvent("Shop", new Dictionary<string, object> { { "buyPro", item.name } });
			SoundManager.Instance.Buy();
			break;
		}
		
		DeselectProAccItem(null);
	}
	
	/// <summary>
	/// The reply needs at least two ';' fields. User info is refreshed unless field 0 is "nm", and
	/// field 1 is shown for 1.5 seconds.
	/// </summary>
	private void BuyPro(object sender, AnswerWebParams wwwGet)
	{
		string[] split = wwwGet.text.Split(';');
		
		if(split[0] != "nm")
		{
			UIScreenMain.runtime.UpdateUserInfo();
		}
		
		_txtError.text = "[FF0000FF]" + split[1] + "[-]";
		_timerError = Time.time + 1.5f;
		_bError = true;
	}
	
	#endregion
	
	#region Gifts
	public GameObject prefab_giftItem;
	
	public UIGrid giftsGrid;
	public UIScrollView giftsScroll;
	public List<Shop_GiftGridItem> giftsItems;	
	
	public TweenAlpha tween_giftsBtnBuy;
	public UILabel lbl_giftsBtnBuy_price;
	
	/// <summary>
	/// Each ';' record holds at least four ',' fields. Field 0 is the gift id and row name, field 2
	/// is the price, and fields 3 and 1 go to LoadGift. Example: "7,a,30,b" makes row "7" priced
	/// 30. A cached texture is shown at once and the placeholder icon is hidden; otherwise LoadGift
	/// gets the row's GameObject.
	/// </summary>
	void GiftsReadAll(object sender, AnswerWebParams wwwGet)
	{
		string[] split = wwwGet.text.Split(';');
		
		foreach(string s in split)
		{
			string[] splitData = s.Split(',');
			Shop_GiftGridItem gridItem = AddGiftGridItem();
			gridItem.name = splitData[0];
			gridItem.price = int.Parse(splitData[2]);
			
			int id = int.Parse(splitData[0]);
			Texture2D text = UIScreenManager.runtime._mManager.GetGift(id);
			if(text != null)
			{
				UITexture ut = gridItem.transform.FindChild("texture2d").GetComponent<UITexture>();
				ut.mainTexture = text;
				gridItem.transform.FindChild("icon").gameObject.SetActive(false);
			}
			else
			{
				UIScreenManager.runtime._mManager.LoadGift(splitData[3], id, gridItem.gameObject, splitData[1]);
			}
		}
		
		giftsGrid.Reposition();
		giftsScroll.SetDragAmount(0f,0f,true);
	}
	
	Shop_GiftGridItem AddGiftGridItem()
	{		
		GameObject obj = (GameObject)Instantiate(prefab_giftItem);
		obj.transform.parent = giftsGrid.transform;
		
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localScale = Vector3.one;
		
		Shop_GiftGridItem gridItem = obj.GetComponent<Shop_GiftGridItem>();
		giftsItems.Add(gridItem);
		return gridItem;
	}
	
	/// <summary>
	/// Every selected gift is cleared before the new one is selected, and the label shows the sum
	/// of prices still selected. The button fades in only when nothing was selected before.
	/// </summary>
	public void SelectGiftItem(Shop_GiftGridItem item)
	{
		bool anyItemWasSelected = giftsItems.Any(a=>a.isSelected == true);
		if(anyItemWasSelected)
		{		
			List<Shop_GiftGridItem> selected = giftsItems.Where(a => a.isSelected).ToList();
			foreach(Shop_GiftGridItem a in selected)
			{		
				a.Deselect();
			}
		}
		
		item.Select();
		List<Shop_GiftGridItem> selectedNow = giftsItems.Where(a => a.isSelected).ToList();
		int sum = selectedNow.Sum(a=>a.price);
		lbl_giftsBtnBuy_price.text = sum.ToString();
		
		if(!anyItemWasSelected)
		{
			tween_giftsBtnBuy.from = 0;
			tween_giftsBtnBuy.to = 1;
			tween_giftsBtnBuy.ResetToBeginning();
			tween_giftsBtnBuy.PlayForward();
		}
	}
	
	/// <summary>
	/// Null is accepted. The button fades out once no gift remains selected; otherwise the label is
	/// set to the sum of the remaining prices.
	/// </summary>
	public void DeselectGiftItem(Shop_GiftGridItem item)
	{
		if(item != null)
			item.Deselect();
		
		List<Shop_GiftGridItem> selectedNow = giftsItems.Where(a => a.isSelected).ToList();
		if (selectedNow.Count == 0)
		{
			tween_giftsBtnBuy.from = 1;
			tween_giftsBtnBuy.to = 0;
			tween_giftsBtnBuy.ResetToBeginning();
			tween_giftsBtnBuy.PlayForward();
		}
		else
		{
			int sum = selectedNow.Sum(a => a.price);
			lbl_giftsBtnBuy_price.text = sum.ToString();
		}
	}
	
	/// <summary>
	/// Switches to the confirm state with the selected gifts. If the contacts screen has not read
	/// friends yet, it is asked to read them; otherwise the receiver list is filled at once.
	/// </summary>
	public void GiftBtnBuyClicked()
	{		
		giftsConfirm.Clear();
		
		List<Shop_GiftGridItem> selectedNow = giftsItems.Where(a => a.isSelected).ToList();
		giftsConfirm.SetGifts(selectedNow);
		
		state_normal.SetActive(false);
		state_gift_confirm.SetActive(true);
		
		if (!UIScreenContacts.runtime.IsFriendsRead())
		{
			UIScreenContacts.runtime.FriendsReadAllAddCallShops();
		}
		else
		{
			FullGiftUsers();
		}
	}

	/// <summary>
	/// Contacts become receiver rows named by their id. When rows already exist, only ids not yet
	/// present are added, so repeat calls add no duplicates. The preselected id is then added as
	/// receiver unless it is -1 or the player's own id; its row is found by GameObject name.
	/// </summary>
	public void FullGiftUsers()
	{
		bool b = giftsConfirm.itemsAddUser.Count == 0;
		foreach (AvaData user in UIScreenManager.runtime._mManager.GetAvaDatas())
		{
			if (b || !giftsConfirm.itemsAddUser.Any(userHave => int.Parse(userHave.name) == user.id))
			{
				Shop_UserSelectGridItem uItem = giftsConfirm.AddUser ();
				uItem.gameObject.name = user.id.ToString ();
				uItem.lbl_name.text = user.login;				
				uItem.avatar.mainTexture = user.textureAva;
			}
		}
		giftsConfirm.UserReposition ();
		
		if (_idUserPreSelect!=-1 && UIScreenManager.runtime._mManager._myId!=_idUserPreSelect)
		{
			Shop_UserSelectGridItem uItem = giftsConfirm.itemsAddUser.Where(itemAll => int.Parse(itemAll.name) == _idUserPreSelect).FirstOrDefault();
			giftsConfirm.AddReciever(uItem);
		}
	}

	/// <summary>
	/// Returns to the normal state and clears the confirm panel. When passed true, every selected
	/// gift is deselected and the buy button fades out.
	/// </summary>
	public void CloseGiftsConfirm(bool resetSelectedGifts)
	{		
		state_gift_confirm.SetActive(false);
		state_normal.SetActive(true);
		
		giftsConfirm.Clear();
		
		if (resetSelectedGifts)
		{
			giftsItems.Where(a => a.isSelected).Do(a =>{a.Deselect();});
			DeselectGiftItem (null);
		}
	}
	
	/// <summary>
	/// Refreshes user info and holds the given text for 1.5 seconds.
	/// </summary>
	public void ShowMsgFromGiftSending(string text)
	{		
		UIScreenMain.runtime.UpdateUserInfo();
		
		_txtError.text = "[FF0000FF]" + text + "[-]";
		_timerError = Time.time + 1.5f;
		_bError = true;
	}
	#endregion
	
	#region FishkaFree
	/// <summary>
	/// Ignores empty replies and replies with fewer than two ';' fields.
	/// </summary>
	void FishkaFree(object sender, AnswerWebParams sendparams)
	{
		if (string.IsNullOrEmpty (sendparams.text))
		{
			return;
		}

		string[] strs = sendparams.text.Split (';');
		if (strs.Length<2)
		{
			return;
		}

		// Field 0 "1" is handled as a status: -1 means unavailable, 0 means ready, and a positive
		// value starts the countdown.
		if (strs[0] == "1")
		{
			int resultInt = int.Parse (strs[1]);
			if (resultInt == -1)
			{
				_txtFishkaFree.text = "Недоступны";
				_isTimersFishkaFree = false;
				_timeStarting = -1;
			}
			else if (resultInt == 0)
			{
				_isTimersFishkaFree = false;
				_txtFishkaFree.text = "Готовы";
				_timeStarting = 0;
			}
			else
			{
				// If a countdown is already running, the new coroutine exits at once and the
				// running one continues from this value.
				_timeStarting = resultInt;
				_txtFishkaFree.text = string.Empty;
				StartCoroutine (FishkaFreeTimerShow ());
			}
		}
		else if (strs[0] == "2")
		{
			// Under field 0 "2", "ok" marks the chips as taken and rechecks the status after 2
			// seconds, -1 marks them unavailable, and any other value is the seconds left. In all
			// three cases analytics are sent and the chip selection is cleared.
			if (strs[1] == "ok")
			{
				_txtFishkaFree.text = "Взяты!";
				UIScreenMain.runtime.UpdateUserInfo ();
				StartCoroutine (FishkaCheckNext ());
				_timeStarting = -1;
			}
			else if (strs[1] == "-1")
			{
				_txtFishkaFree.text = "Недоступны";
				_isTimersFishkaFree = false;
				_timeStarting = -1;
			}
			else
			{
				_timeStarting = int.Parse (strs[1]);
				_txtFishkaFree.text = string.Empty;
				StartCoroutine (FishkaFreeTimerShow ());
			}
			SA_Singleton<AndroidGoogleAnalytics>.Instance.SendEvent("Fishka", "free", strs[0]);
			Analytics.CustomEvent("Fishka", new Dictionary<string, object> { { "free", strs[0] } });
			DeselectEnergyItem(null);
		}
		Debug.Log("free:" + sendparams.text);
	}

	/// <summary>
	/// Ticks once a second and ends with the ready text and 0 once the value drops below 0.
	/// Example: from 2, the label reads 00:00:01, then 00:00:00, then ready. Hours exclude whole
	/// days, so 90000 seconds shows 01:00:00.
	/// </summary>
	IEnumerator FishkaFreeTimerShow()
	{
		if (_isTimersFishkaFree)
		{
			yield break;
		}
		_isTimersFishkaFree = true;
		
		while (_isTimersFishkaFree)
		{
			yield return new WaitForSeconds (1.0f);
			_timeStarting--;
			if (_timeStarting<0)
			{
				_isTimersFishkaFree = false;				
				_timeStarting = 0;
				_txtFishkaFree.text = "Готовы";
				
				yield break;
			}
			TimeSpan nextTimer = TimeSpan.FromSeconds (_timeStarting);
			_txtFishkaFree.text = string.Format ("{0:D2}:{1:D2}:{2:D2}",nextTimer.Hours, nextTimer.Minutes, nextTimer.Seconds);
		}
	}

	/// <summary>
	/// Waits 2 seconds after a claim, then asks for the status again.
	/// </summary>
	IEnumerator FishkaCheckNext()
	{
		yield return new WaitForSeconds(2.0f);
		NetworkManager.Instance.FishkaGetFree(FishkaFree,1);
	}

	/// <summary>
	/// Claims the free chips with argument 2; the reply is handled by FishkaFree.
	/// </summary>
	public void GetFreeFishka()
	{
		NetworkManager.Instance.FishkaGetFree(FishkaFree,2);
	}
	#endregion

	/// <summary>
	/// Clears a pending message once its time has passed, which also lets profile polling write the
	/// label again.
	/// </summary>
	void Update()
	{
		if(_bError && Time.time > _timerError)
		{
			_txtError.text = string.Empty;
			_bError = false;
		}
	}
	
}
