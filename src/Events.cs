/*
 * Routes UI button, hover and tween-finish callbacks to the page and game controllers that do the
 * real work. Most handlers either call a static Instance (ProfilePage, ShopPage, MessagerPage,
 * TablesPage and others) or find a scene object by tag with GameObject.FindWithTag and call a
 * component on it, skipping that call when no object carries the tag. String arguments carry ids,
 * tab names or menu choices set on the button, and several handlers fall back to an object name
 * (own, parent or grandparent) as the id. Many game handlers then hide this button's object or its
 * parent panel, whether or not the game was found.
 */
using UnityEngine;

public class Events : MonoBehaviour 
{
	/// <summary>
	/// Shared target for several handlers: the Preference handlers toggle its active state,
	/// VideoChatClose hides it, and MahjongKombo and TableBtn read its name as a combo key or a
	/// table id.
	/// </summary>
	public Transform trShow;
	/// <summary>
	/// Shown by HoverON and hidden by HoverOff; both throw NullReferenceException if it is left
	/// unassigned.
	/// </summary>
	public GameObject hover;
	/// <summary>
	/// GUI owner for in-game actions; GameChatSend returns early when it is null, but
	/// OnClickProfileFromGame calls it without a check.
	/// </summary>
	public GameGuiBase _GuiBase;
	public int _id = -1;

	public void HoverON()
	{
		hover.gameObject.SetActive(true);
	}
	
	public void HoverOff()
	{
		hover.gameObject.SetActive(false);
	}


	public void SoundClickOn()
	{
		// Of the handlers here, only this one tests SoundManager.Instance for null; the others
		// call it directly and throw if no SoundManager has run Awake yet.
		if (SoundManager.Instance != null)
			SoundManager.Instance.ClickOn();
	}

	public void OnClickProfileFromGame()
	{
		// The parent object's name is the profile id, so the slot holding this button must be
		// named after the user.
		_GuiBase.ShowProfile(transform.parent.name);
	}


	//****************** Profile ***************************************
	public void OnClickCloseProfile()
	{
		ProfilePage.Instance.onCloseProfile();
	}

	public void ProfileTweenPosFinish()
	{
		ProfilePage.Instance.TweenPosFinish();
	}

	public void OnClickProfileGameHistory(string strId)
	{
		ProfilePage.Instance.OnSelectGameFromHistory(strId);
	}

	public void ProfileCloseHistoryItem()
	{
		ProfilePage.Instance.CloseHistoryItem();
	}

	public void ProfileOpenFromMsg()
	{
		ProfilePage.Instance.OpenProfileFromMsg();
	}


	//**************** End Profile ***********************************

	//******Game Chat **********
	public void GameChatSend()
	{
		if (_GuiBase == null)
			return;

		// If the chat object has no ChatPage component, GetComponent returns null and SendMsg
		// throws NullReferenceException.
		ChatPage page = _GuiBase.GetChatobject().GetComponent<ChatPage>();

		page.SendMsg();
	}


	//************* End game chat ***********

	public void LinkToGroupInVC()
	{
		// Application.ExternalEval runs the script in the hosting web page, so this link opens a
		// new tab only in a browser build.
		Application.ExternalEval("window.open('https://www.vk.com/examplegroup', '_blank')");		
		SoundManager.Instance.ClickOn();
	}

	public void LinkToRules()
	{
		SoundManager.Instance.ClickOn();
		MainMenuPage.Instance.OpenRules();
	}


	public void SendError()
	{
		// Opens the short message dialog with the fixed id 33 and the Error origin.
		MessagerPage.Instance.OpenShortMsg(33, MessagerPage.OpenFrom.Error);
	}


	public void StartVideoChat()
	{
		// The click sound plays only when an object tagged videoChat exists; nothing else happens
		// here.
		GameObject gVideo = GameObject.FindWithTag( "videoChat" );

		if ( gVideo != null )
		{
			SoundManager.Instance.ClickOn();
		}
	}

	public void VideoChatClose()
	{ 
		GameObject gVideo = GameObject.FindWithTag( "videoChat" );
		
		if ( gVideo != null )
		{
		}
	
		// trShow is hidden whatever the lookup above finds.
		trShow.gameObject.SetActive(false);
	}

	public void OnShowPanel(GameObject panel)
	{
		// Flips the panel: an active panel is hidden and an inactive one shown.
		panel.SetActive(!panel.activeSelf);
	}


	public void OnClosePanelUp()
	{
		// Hides the parent, meaning the whole panel that holds this button, not just the button.
		transform.parent.gameObject.SetActive(false);
	}

	// look game from history
	public void OnClickProfileLookGameFromHistory()
	{
		ProfilePage.Instance.OnLookGameFromHistory();
	}


	//************* BEGIN AVA **************

	public void OnClickAva()
	{
		// The four avatar handlers all reach onClickAva and differ only in where the id comes
		// from: the parent's name here, the argument in OnClickAvaId and OnClickAvaSendName, and
		// this object's own name in OnClickAvaDownList.
		ProfilePage.Instance.onClickAva(transform.parent.name);
	}

	public void OnClickAvaId(string strId)
	{
		ProfilePage.Instance.onClickAva(strId);
	}

	public void OnClickAvaDownList()
	{
		ProfilePage.Instance.onClickAva(name);
	}

	public void OnClickAvaSendName(string str)
	{
		ProfilePage.Instance.onClickAva(str);
	}

	//************* END AVA ****************
	
	// shop
	//***************** Shop 
	public void ShopOn()
	{
		ShopPage.Instance.ShowShop(true);
	}

	public void ShopGiftOpen()
	{
		ShopPage.Instance.OpenShopGiftFirst();	
	}

	public void GiftFromFriend(string strId)
	{
		FriendListPage.Instance.GiftFromFriend(strId);
	}

	public void ShopOff()
	{
		ShopPage.Instance.ShowShop(false);
	}

	public void ShopFinishTweenPos()
	{		
		ShopPage.Instance.TweenPosFinish();
	}

	public void ShopOpenTab(string strTab)
	{
		ShopPage.Instance.OpenTab(strTab);
	}

	public void ShopSelectGood(GameObject go)
	{
		ShopPage.Instance.SelectGoods(go);
	}		

	public void GiftsSetUser()
	{
		// Calls SetUser with no id; GiftSetUser below passes a parsed numeric id.
		ShopPage.Instance._pageGift.SetUser();
	}


	//*************** End Shop


	//***************** Msg Page
	public void MsgButton()
	{
		ProfilePage.Instance.MsgButton();
	}

	public void MsgShotOpen(string strId)
	{
		// int.Parse throws FormatException on non-numeric text, OverflowException outside the int
		// range and ArgumentNullException on null.
		int idator = int.Parse(strId);

		// The Error origin is passed no matter which button sent the id.
		MessagerPage.Instance.OpenShortMsg(idator, MessagerPage.OpenFrom.Error);
	}

	public void MsgFromFriend(string strId, Transform trBtnMsg)
	{
		FriendListPage.Instance.MsgFromFriend(strId, trBtnMsg);
	}

	public void MsgTweenPosFinish()
	{
		MessagerPage.Instance.TweenPosFinish();
	}

	public void OnChangeInputLogin(string login)
	{
		// The Messager page is found by tag on every call; if the tagged object lacks a
		// MessagerPage component, the call throws.
		GameObject gMsg = GameObject.FindWithTag( "Messager" );
		
		if ( gMsg != null )
		{			
			gMsg.GetComponent<MessagerPage>().TryFindLogin(login);		
		}
	}

	public void ShowTabNotifications()
	{
		GameObject gMsg = GameObject.FindWithTag( "Messager" );

		if ( gMsg != null )
		{			
			gMsg.GetComponent<MessagerPage>().ShowNotifications();		
		}
	}

	public void ShowTabMessages()
	{
		GameObject gMsg = GameObject.FindWithTag( "Messager" );
		
		if ( gMsg != null )
		{			
			gMsg.GetComponent<MessagerPage>().ShowMsgList();		
		}	
	}

	public void OnClothFullMessPanel()
	{
		MessagerPage.Instance.ClothFullPanel();
	}

	public void OnClickMessages()
	{
		// up panel
		GameObject gUpP = GameObject.FindWithTag ("GuiMenuController");
		
		if (gUpP != null)
		{
			// FindChild with a plain name searches only direct children, so UpPanel must sit right
			// under the tagged object.
			Transform UpPanel = gUpP.transform.FindChild("UpPanel");
			
			if (UpPanel != null)
			{
				UpPanel.GetComponent<UpPage>().OnOpenMess();			
			}	
		}
	}

	public void MsgGotoChat(string str)
	{
		GameObject gMsg = GameObject.FindWithTag("Messager");
		
		if (gMsg != null)
		{			
			gMsg.GetComponent<MessagerPage>().GoToChar(str);			
		}
	}

	public void OnClickOnFullMessage(string str)
	{
		MessagerPage.Instance.SelectFullMessage(str);
	}
	
	public void OnClickSendFullMessage()
	{
		MessagerPage.Instance.SendFullMessage();
	}


	// short msg
	public void OnClickChangeUserShortMess(string str)
	{
		MessagerPage.Instance.SelUserToSend(str);	
	}

	public void MsgShortCanselPlayer()
	{
		MessagerPage.Instance.MsgShortCancelPlayer();
	}

	public void MsgShortSetUser()
	{
		MessagerPage.Instance.MsgShortSetPlayer();
	}
	
	public void MessSendSortMess()
	{
		MessagerPage.Instance.SendShortMessage();
	}

	//************** End msg page

	// gifts
	public void GiftsOpen()
	{
		GameObject ggifts = GameObject.FindWithTag( "GiftsPage" ); 
		
		if ( ggifts != null )
		{			
			ggifts.GetComponent<GiftsPage>().OnShowPanel();			
		}	
	}
	
	public void GiftSetUser(string strId)
	{
		// Same parsing rules as MsgShotOpen: non-numeric or out-of-range text throws before
		// SetUser is reached.
		int idator = int.Parse(strId);
		
		ShopPage.Instance._pageGift.SetUser(idator);
	}

	public void GiftsOnClick(string strId)
	{
		GameObject ggifts = GameObject.FindWithTag( "GiftsPage" ); 
		
		if ( ggifts != null )
		{			
			ggifts.GetComponent<GiftsPage>().OnClickOnGift(strId);			
		}	
	}

	public void OnChangeInputLoginGift(string login)
	{
		GameObject ggifts = GameObject.FindWithTag( "GiftsPage" ); 
		
		if ( ggifts != null )
		{			
			ggifts.GetComponent<GiftsPage>().TryFindLogin(login);			
		}	
	}

	public void GiftSend()
	{
		GameObject ggifts = GameObject.FindWithTag( "GiftsPage" ); 
		
		if ( ggifts != null )
		{			
			ggifts.GetComponent<GiftsPage>().OnClickSendGift();			
		}
	}

	// quest page 
	public void QuestOpen()
	{
		QuestPage.Instance.OnShow();
	}

	public void QuestClose()
	{
		QuestPage.Instance.OnClose();
	}

	public void QuestGetPrize()
	{
		QuestPage.Instance.GetPrize();
	}

	public void QuestTweenPosFinish()
	{
		QuestPage.Instance.TweenPosFinish();
	}


	// friend list
	public void FriendListPageOpen()
	{
		FriendListPage.Instance.OnShow();
	}

	public void FriendListPageClose()
	{
		FriendListPage.Instance.OnClose();
	}

	public void FriendListPageTweenPosFinish()
	{
		FriendListPage.Instance.TweenPosFinish();
	}

	public void FriendListPageRemoveFriend(string strId)
	{
		FriendListPage.Instance.RemoveFriend(strId);
	}
	// mahjong
	public void MahjongKombo()
	{
		GameObject goGame = GameObject.FindWithTag( "Mahjong" ); 
		
		if ( goGame != null )
		{			
			// trShow's name is passed as the combo key, so the button's trShow must be named
			// accordingly.
			goGame.GetComponent<MahjongManager>().ShowKombos(trShow.name);	
		}
	}

	// pineapple
	public void PineappleSend1()
	{
		GameObject goGame = GameObject.FindWithTag( "Pineapple" ); 
		
		if ( goGame != null )
		{			
			goGame.GetComponent<PineappleManager>().SendToPl01();	
			
		}

		// This button's own object is hidden even when no Pineapple game was found.
		gameObject.SetActive(false);
	}

	public void PineappleSend2()
	{
		GameObject goGame = GameObject.FindWithTag( "Pineapple" ); 
		
		if ( goGame != null )
		{			
			goGame.GetComponent<PineappleManager>().SendToPl02();	
		}
		
		gameObject.SetActive(false);
	}

	// Рундолет Бридж
	public void BridgeSetStake(string stake)
	{
		GameObject game = GameObject.FindWithTag( "Bridge" ); 
		
		if ( game != null )
		{
			game.GetComponent<BridgeManager>().OnStakes(stake);	
		}		
	}

	//короли
	public void KingInfo()
	{
		// Acts only when GlobalData.game_ss_type equals 15; any other value leaves the click with
		// no effect.
		if (GlobalData.game_ss_type == 15)
		{
			GameObject gGame = GameObject.FindWithTag("King");
			
			if (gGame != null)
			{
				gGame.GetComponent<KingManager>().ShowInfo();
			}	
		}
	}


	// Преферанс
	public void PrefShowPuly()
	{
		trShow.gameObject.SetActive(!trShow.gameObject.activeSelf);
	}

	public void PrefSetStake(string stake)
	{
		GameObject goG = GameObject.FindWithTag("Preference");

		if (goG != null)
		{
			// The string m_m_n routes to NoPrikup and leaves trShow as it is; any other value is
			// passed to OnStakes as a stake and trShow is toggled.
			if (stake == "m_m_n")
			{
				goG.GetComponent<Preference>().NoPrikup();
			}
			else
			{
				goG.GetComponent<Preference>().OnStakes(stake);

				trShow.gameObject.SetActive(!trShow.gameObject.activeSelf);
			}
		}
	}

	public void PrefPassOrVist(string str)
	{
		GameObject goG = GameObject.FindWithTag("Preference");
		
		if (goG != null)
		{
			goG.GetComponent<Preference>().OnPasVist(str);
		}

		// trShow is toggled even when no Preference object exists.
		trShow.gameObject.SetActive(!trShow.gameObject.activeSelf);
	}

	public void PrefDropCards()
	{
		GameObject goG = GameObject.FindWithTag("Preference");
		
		if (goG != null)
		{
			goG.GetComponent<Preference>().OnDropCards();
		}
	}

	// Backgammon
	public void OnClickThrowDice()
	{
		GameObject gNards = GameObject.FindWithTag ("Backgammon");	

		if (gNards != null)
		{
			gNards.GetComponent<BackgammonManager>().OnClickDices();
		}	
	}

	public void NardsStepCansel()
	{
		GameObject gNards = GameObject.FindWithTag ("Backgammon");	
		
		if (gNards != null)
		{
			gNards.GetComponent<BackgammonManager>().StepCansel();
		}	
	}

	// Thousand
	public void ThousandClaimMarjag()
	{
		GameObject gGame = GameObject.FindWithTag("Thousand");

		if (gGame != null)
		{
			gGame.GetComponent<ThousandManager>().OnClickClaimMarjag();
		}

		// Each Thousand menu handler closes its parent panel after forwarding the click, even if
		// the game object is missing.
		transform.parent.gameObject.SetActive(false);
	}

	public void ThousandClickPass()
	{
		GameObject gGame = GameObject.FindWithTag("Thousand");
		
		if (gGame != null)
		{
			gGame.GetComponent<ThousandManager>().OnClickPass();
		}
		
		transform.parent.gameObject.SetActive(false);
	}

	public void ThousandClickStake()
	{
		GameObject gGame = GameObject.FindWithTag("Thousand");
		
		if (gGame != null)
		{
			gGame.GetComponent<ThousandManager>().OnClickStake();
		}
		
		transform.parent.gameObject.SetActive(false);
	}

	public void ThousandClickPlus()
	{
		GameObject gGame = GameObject.FindWithTag("Thousand");
		
		if (gGame != null)
		{
			ThousandManager thManager = gGame.GetComponent<ThousandManager>();

			// The stake lives only in the txtStake label text, which is read back and parsed on
			// every click; non-integer text makes int.Parse throw.
			int stake = int.Parse(thManager.trThousandStakes.FindChild("txtStake").GetComponent<UILabel>().text);

			// The step is 5 and only applies below 300: 290 becomes 295, 295 becomes 300, and 300
			// stays 300.
			if (stake < 300)
			{
				stake += 5;
				thManager.trThousandStakes.FindChild("txtStake").GetComponent<UILabel>().text = stake.ToString();

			}


		}

	}


	public void ThousandClickMinus()
	{
		GameObject gGame = GameObject.FindWithTag("Thousand");
		
		if (gGame != null)
		{
			ThousandManager thManager = gGame.GetComponent<ThousandManager>();
			
			int stake = int.Parse(thManager.trThousandStakes.FindChild("txtStake").GetComponent<UILabel>().text);
			
			// Decreases by 5 only while above _startStake: with a start of 100, 110 goes to 105,
			// then 100, then stays at 100.
			if (stake > thManager._startStake)
			{
				stake -= 5;
				thManager.trThousandStakes.FindChild("txtStake").GetComponent<UILabel>().text = stake.ToString();
				
			}			
			
			
		}
		
	}

	public void ThousandChangeRate()
	{
	}

	public void ThousandDropCards()
	{
		GameObject gGame = GameObject.FindWithTag("Thousand");

		if (gGame != null)
		{
			gGame.GetComponent<ThousandManager>().OnDropCards();
		}
	}

	// FoolClassic
	public void onFoolClassicPass()
	{
		GameObject gGame = GameObject.FindWithTag("FoolClassic");

		if (gGame != null)
		{
			// The game receives the literal choice "no" here and "yes" from onFoolClassicGet.
			gGame.GetComponent<FoolClassic>().OnMenuGetOrNo("no");
		}

		// Unlike the Thousand handlers, the Fool handlers hide this button's own object, not its
		// parent.
		gameObject.SetActive(false);
	}

	public void onFoolClassicGet()
	{
		GameObject gGame = GameObject.FindWithTag("FoolClassic");
		
		if (gGame != null)
		{
			gGame.GetComponent<FoolClassic>().OnMenuGetOrNo("yes");
		}

		gameObject.SetActive(false);
	}

	public void onFoolTranslateCard()
	{
		GameObject gGame = GameObject.FindWithTag("FoolClassic");
		
		if (gGame != null)
		{
			gGame.GetComponent<FoolClassic>().OnMenuTranslate();
		}
		
		gameObject.SetActive(false);		
	}

	public void ArrowToRight()
	{
		GameObject gGame = GameObject.FindWithTag("FoolClassic");

		if (gGame != null)
		{
			// true scrolls the table cards right and false scrolls them left; DominoArrow handlers
			// use the same flag for the player's tiles.
			gGame.GetComponent<FoolClassic>().ScrollTableCards(true);
		}
	}

	public void ArrowToLeft()
	{
		GameObject gGame = GameObject.FindWithTag("FoolClassic");
		
		if (gGame != null)
		{
			gGame.GetComponent<FoolClassic>().ScrollTableCards(false);
		}
	}

	// Домино
	public void DominoArrowToRight()
	{
		GameObject gGame = GameObject.FindWithTag("Domino");
		
		if (gGame != null)
		{
			gGame.GetComponent<DominoManager>().ScrollingMyFishkas(true);
		}
	}

	public void DominoArrowToLeft()
	{
		GameObject gGame = GameObject.FindWithTag("Domino");
		
		if (gGame != null)
		{
			gGame.GetComponent<DominoManager>().ScrollingMyFishkas(false);
		}
	}

	// belot
	public void PassInBelot()
	{
		GameObject gGame = GameObject.FindWithTag("Belot");
		
		if (gGame != null)
		{
			gGame.GetComponent<BelotManager>().Pass();
		}
		
		transform.parent.gameObject.SetActive(false);		
	}

	public void PlayInBelot(string str)
	{
		GameObject gGame = GameObject.FindWithTag("Belot");

		if (gGame != null)
		{
			// "btnPlay" picks play; any other string is taken as a suit choice and passed to
			// ClickMenuSuits.
			if (str == "btnPlay")
			{
				gGame.GetComponent<BelotManager>().PlayInMenuPassOrPlay();
			}
			else
			{
				gGame.GetComponent<BelotManager>().ClickMenuSuits(str);
			}
		}
		
		transform.parent.gameObject.SetActive(false);		
	}

	public void BelotReSetCards()
	{
		// The Belot tag is tried first and Deberch only if that finds nothing, so when both exist
		// Belot wins; both are reached through their shared BaseGame component.
		GameObject goGame = GameObject.FindWithTag( "Belot" ) ?? GameObject.FindWithTag( "Deberch" ); 

		if (goGame == null)
		{
			// When neither game is present the click is only logged.
			Debug.Log("goGame == null");			
		}
		else
		{
			goGame.GetComponent<BaseGame>().ReSetCards();
		}
	}
	
	public void BelotCanselReSetCards()
	{
		GameObject goGame = GameObject.FindWithTag( "Belot" ) ?? GameObject.FindWithTag( "Deberch" ); 
		
		if (goGame == null)
		{
			Debug.Log("goGame == null");			
		}
		else
		{
			goGame.GetComponent<BaseGame>().CanselReSetCards();
		}
	}
	
	public void BelotChange7Yes()
	{
		GameObject goGame = GameObject.FindWithTag( "Belot" ) ?? GameObject.FindWithTag( "Deberch" ); 
		
		if (goGame == null)
		{
			Debug.Log("goGame == null");			
		}
		else
		{
			goGame.GetComponent<BaseGame>().Change7();
		}
	}
	
	public void BelotChange7No()
	{
		GameObject goGame = GameObject.FindWithTag( "Belot" ) ?? GameObject.FindWithTag( "Deberch" ); 
		
		if (goGame == null)
		{
			Debug.Log("goGame == null");			
		}
		else
		{
			goGame.GetComponent<BaseGame>().CanselChange7();
		}
	}

	public void BellaYesBelot()
	{
		GameObject gGame = GameObject.FindWithTag("Belot");
		
		if (gGame != null)
		{
			gGame.GetComponent<BelotManager>().BellaMessage(true);
		}

		transform.parent.gameObject.SetActive(false);				
	}

	public void BellaNonBelot()
	{
		GameObject gGame = GameObject.FindWithTag("Belot");
		
		if (gGame != null)
		{
			gGame.GetComponent<BelotManager>().BellaMessage(false);
		}
		
		transform.parent.gameObject.SetActive(false);			
	}

	// Деберц
	public void PassInDeberch()
	{
		GameObject gGame = GameObject.FindWithTag("Deberch");
		
		if (gGame != null)
		{
			gGame.GetComponent<DeberchManager>().Pass();
		}
		
		transform.parent.gameObject.SetActive(false);		
	}
	
	public void PlayInDeberch(string str)
	{

		GameObject gGame = GameObject.FindWithTag("Deberch");
		
		if (gGame != null)
		{

			// Same rule as in Belot: "btnPlay" selects play, anything else is passed on as a suit.
			if (str == "btnPlay")
			{
				gGame.GetComponent<DeberchManager>().PlayInMenuPassOrPlay();
			}
			else
			{
				gGame.GetComponent<DeberchManager>().PlayInMenuSelectShuit(str);
			}
		}
		
		transform.parent.gameObject.SetActive(false);		
	}
	
	public void BellaYes()
	{
		GameObject gGame = GameObject.FindWithTag("Deberch");
		
		if (gGame != null)
		{
			gGame.GetComponent<DeberchManager>().BellaMessage(true);
		}
		
		transform.parent.gameObject.SetActive(false);				
	}
	
	public void BellaNo()
	{
		GameObject gGame = GameObject.FindWithTag("Deberch");
		
		if (gGame != null)
		{
			gGame.GetComponent<DeberchManager>().BellaMessage(false);
		}
		
		transform.parent.gameObject.SetActive(false);			
	}

	public void PlayInDeberchExchange()
	{
		GameObject gGame = GameObject.FindWithTag("Deberch");
		
		if (gGame != null)
		{
			gGame.GetComponent<DeberchManager>().PlayWithExchange();
		}
		
		transform.parent.gameObject.SetActive(false);		
	}


	// show bonus page
	public void OnShowBonusPanel()
	{
		// find ui root
		GameObject goUI = GameObject.FindWithTag("UI Root");
		
		if (goUI != null)
		{
			// Only modalBonusEveryDay is checked for null; if back, btnGetBonus or txt is missing
			// below it, the chained FindChild calls throw before Open is reached.
			Transform trRekl = goUI.transform.FindChild("modalBonusEveryDay");

			if (trRekl != null)
			{
				// The button caption is changed before the bonus page opens, so the page appears
				// with this text already set.
				trRekl.FindChild("back").FindChild("btnGetBonus").FindChild("txt").GetComponent<UILabel>().text = "Закрыть";

				BonusPage.Instance.Open();

			}

		} 
	}

	// up panel

	public void OnClickResize()
	{
		GameObject gUpP = GameObject.FindWithTag ("UI_RootPanels");
		
		if (gUpP != null)
		{
			Transform UpPanel = gUpP.transform.FindChild("UpPanel");

			if (UpPanel != null)
			{
				UpPanel.GetComponent<UpPage>().Resize();			
			}	
		}

		// The click sound plays even when UpPanel was not found; the same holds for OnClickSound
		// and OnClickMusic.
		SoundManager.Instance.ClickOn();
	}

	public void OnClickSound()
	{
		GameObject gUpP = GameObject.FindWithTag ("UI_RootPanels");
		
		if (gUpP != null)
		{
			Transform UpPanel = gUpP.transform.FindChild("UpPanel");
			
			if (UpPanel != null)
			{
				UpPanel.GetComponent<UpPage>().SoundToggle();			
			}	
		}

		SoundManager.Instance.ClickOn();	
	}

	public void OnClickMusic()
	{
		GameObject gUpP = GameObject.FindWithTag ("UI_RootPanels");
		
		if (gUpP != null)
		{
			Transform UpPanel = gUpP.transform.FindChild("UpPanel");
			
			if (UpPanel != null)
			{
				UpPanel.GetComponent<UpPage>().MusicToggle();			
			}	
		}

		SoundManager.Instance.ClickOn();		
	}

	// tournament PageCTRL
	public void OpenTournamentImg()
	{
		TablesPage.Instance.OpenTournamentImg();
	}

	public void OpenTournamentTab()
	{
		TablesPage.Instance.OpenTournamentTab();	
	}
		
	public void ShowTournamentDetail(string strId)
	{
		TournamentList.Instance.ShowTournamentDetail(strId);
	}

	public void itemTournamentHoverOn(Transform trItem)
	{
		TournamentList.Instance.itemHoverOn(trItem);				
	}
	
	public void itemTournamentHoverOut(Transform trItem)
	{
		TournamentList.Instance.itemHoverOut(trItem);						
	}
		
	// Turnament page
	public void ShowTournamentList()
	{
		TournamentPage.Instance.ShowList();
	}		

	// tournament
	public void TournGoOn(string strId)
	{
		// A comma-separated id is sent whole: "3,7" splits into two parts and "3,7" is passed on,
		// while "3" or an empty string gives one part and the grandparent's name is used. A null
		// strId throws here.
		string[] arrayId = strId.Split(new char[]{','}); 

		if (arrayId.Length > 1)
		{
			TournamentPage.Instance.TournamentComeIn(strId, transform.parent);
		}
		else
		{
			TournamentPage.Instance.TournamentComeIn(transform.parent.parent.name, transform.parent);
		}
	}

	public void TournLookOnTable(string strId)
	{
		string[] arrayId = strId.Split(new char[]{','}); 
		
		if (arrayId.Length > 1)
		{
			TournamentPage.Instance.TournamentGetInfo(strId);
		}
		else
		{
			TournamentPage.Instance.TournamentGetInfo(transform.parent.parent.name);
		}

		SoundManager.Instance.ClickOn();
	}	

	public void TournLookTable(string strId)
	{
		TournamentPage.Instance.TournamentGetInfo(strId);	
		SoundManager.Instance.ClickOn();
	}

	// Tables page
	public void onClickTable()
	{		
		// This object's name is the table id.
		TablesPage.Instance.SelectTable(name);
	}

	public void TableBtn(string strBtn)
	{
		// Exact, case-sensitive match on the button label; any label other than the two checked
		// goes to the watch branch.
		if (strBtn == "Сесть")
		{
			// If joining fails, the table named by trShow is selected and the join is tried once
			// more; the second result is not checked.
			if (!TablesPage.Instance.JointToGame())
			{
				TablesPage.Instance.SelectTable(trShow.name);
				TablesPage.Instance.JointToGame();
			}

			
		}
		else if (strBtn == "Встать")
		{
			TablesPage.Instance.ExitFromMyTable();
		}
		else
		{
			// Same retry pattern for watching: on failure trShow's table is selected and
			// OnTableLookGame runs once more.
			if (!TablesPage.Instance.OnTableLookGame())
			{
				TablesPage.Instance.SelectTable(trShow.name);
				TablesPage.Instance.OnTableLookGame();
			}	
		}
	}

	public void onTableHover()
	{
		GameObject gGui = GameObject.FindWithTag ("UI Root");
		
		if (gGui != null)
		{
			Transform UpPanel = gGui.transform.FindChild("PreloadGame");
			
			if (UpPanel != null)
			{
				// This object's name is passed as the hovered table.
				UpPanel.GetComponent<PreLoadGame>().OnTableHover(name);			
			}	
		}
	}

	public void onTableHoverOut()
	{
		GameObject gGui = GameObject.FindWithTag ("UI Root");
		
		if (gGui != null)
		{
			Transform UpPanel = gGui.transform.FindChild("PreloadGame");
			
			if (UpPanel != null)
			{
				UpPanel.GetComponent<PreLoadGame>().OnTableHoverOut();			
			}	
		}
	}

	// Setting Page
	public void OpenSettingPage()
	{
		SettingPage.Instance.OnOpen();
	}

	public void ProfileTipAddUserOn()
	{
		// The three tip pairs show a profile hint on hover with true and hide it with false.
		ProfilePage.Instance.TipAddUser(true);
	}

	public void ProfileTipAddUserOff()
	{
		ProfilePage.Instance.TipAddUser(false);
	}

	public void ProfileTipMsgOn()
	{
		ProfilePage.Instance.TipMsg(true);
	}
	
	public void ProfileTipMsgOff()
	{
		ProfilePage.Instance.TipMsg(false);
	}	
	
	public void ProfileTipGiftOn()
	{
		ProfilePage.Instance.TipGifts(true);
	}
	
	public void ProfileTipGiftOff()
	{
		ProfilePage.Instance.TipGifts(false);
	}
}
