/*
 * Builds the main menu, the match-mode picker, the online lobby and the on-screen controls for the
 * manual dealing tutorial. The menus share one selection index, menuIndex, which is set by
 * keyboard keys, on-screen arrow buttons and direct clicks alike. ActivateMenu sets modeSelectFor
 * and re-renders. ModeSelectMenu's rule buttons lead to StartFromModeSelect, which creates a local
 * game or opens the online modal. StartDealingTutorial clears the menu, builds a hidden HUD and
 * starts the DealingSequence coroutine, which shows and waits on those controls.
 * ExitDealingTutorial resets the shared dealing fields and returns to the menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SelvoTec
{
    public partial class LorvevanApp : MonoBehaviour
    {
        /// <summary>
        /// selecting swaps the first button to the play-against-AI label and the tagline to the
        /// mode prompt, and adds Back and Mode buttons. Each choice writes menuIndex before
        /// activating, so mouse clicks and keys act on the same index.
        /// </summary>
        void IllustratedMenu(bool selecting)
        {
            table.SetZoom(false);
            var art = Rect("Cinematic menu art", content, 0,0,1920f,1080f);
            menuArt = art.gameObject.AddComponent<RawImage>();
            menuArt.raycastTarget = false;
            art.gameObject.AddComponent<LorvevanCoverImage>();
            // The gradient texture is built once and cached in menuShade, then reused by
            // ModeSelectMenu. Unity's bool test on the texture also rebuilds it if it was
            // destroyed.
            if(!menuShade)
            {
                const int shadeWidth=256;
                menuShade=new Texture2D(shadeWidth,1,TextureFormat.RGBA32,false);
                for(int i=0;i<shadeWidth;i++)
                {
                    // Alpha runs from .85 at column 0 to 0 at column 175 along a smoothstep curve;
                    // column 87 gives about .42. SmoothStep clamps, so columns 175 to 255 are
                    // fully clear, which darkens only the left side behind the text.
                    float a=Mathf.Lerp(.85f,0,Mathf.SmoothStep(0,1,i/175f));
                    menuShade.SetPixel(i,0,new Color(.012f,.04f,.045f,a));
                }
                menuShade.Apply();
            }
            var shade=Rect("Menu readability gradient",content,0,0,1920f,1080f).gameObject.AddComponent<RawImage>();
            shade.texture=menuShade; shade.raycastTarget=false;
            Picture(content,Resources.Load<Texture2D>("Brand/Lorvevan"),-610,365,400,140);
            Label(content,"MAHJONG",-610,258,535,83,65,white, TextAnchor.MiddleLeft,true);
            Label(content,selecting ? Lang.SELECT_MODE : Lang.TAGLINE,-610,201,535,38,18,gold,TextAnchor.MiddleLeft,true);
            menuHeading = Label(content,"",-610,139,535,45,29,gold,TextAnchor.MiddleLeft,true);
            // Fixed at four entries, matching artKeys, ModeHeadings and ModeDetails, which
            // ApplyMenuSelection indexes by menuIndex.
            menuChoices = new Button[4];
            string[] labels = new[]{selecting?Lang.BTN_PLAY_AI:Lang.BTN_START,Lang.BTN_ONLINE,Lang.BTN_TUTORIAL,Lang.BTN_OPTIONS};
            for(int i=0;i<4;i++)
            {
                // Copy the loop variable so each lambda captures its own index rather than the
                // final value of i.
                int index=i;
                // Rows step down by 76 from y 57: 57, -19, -95, -171.
                var choice=Button(content,labels[index],-610,57-index*76,550,66,
                    () => { menuIndex=index; ApplyMenuSelection(); ActivateMenu(); });
                var im=choice.GetComponent<Image>(); im.sprite=InkSprite(); im.type=Image.Type.Simple;
                // Unity navigation is turned off so the EventSystem cannot move focus separately
                // from menuIndex.
                choice.navigation=new Navigation{mode=Navigation.Mode.None};
                menuChoices[index]=choice;
            }
            menuDescription = Label(content,"",-610,-299,535,103,22,white,TextAnchor.MiddleLeft,false);
            Button(content,"ATAS",-823,-400,110,45,()=>MoveMenu(-1)).GetComponentInChildren<Text>().fontSize=16;
            Button(content,"BAWAH",-692,-400,110,45,()=>MoveMenu(1)).GetComponentInChildren<Text>().fontSize=16;
            Button(content,"PILIH",-487,-400,240,45,ActivateMenu,true);
            var hintBar=Box(content,0,-500,1920f,54,new Color(.015f,.045f,.045f,.88f));
            hintBar.raycastTarget=false;
            Label(hintBar.transform,"↑ / ↓  PILIH MODE     ENTER  MULAI",-510,0,810,40,17,muted,TextAnchor.MiddleLeft,false);
            if(selecting)
            {
                Button(content,Lang.BTN_BACK,786,447,225,48,()=>{ playSetup=false; menuIndex=0; Render(); });
                Button(content,Lang.BTN_MODE,710,-499,365,40,MatchOptions).GetComponentInChildren<Text>().fontSize=16;
            }
            else Label(hintBar.transform,"PAN  ·  WEN  ·  YUNG",654,0,480,40,18,gold,TextAnchor.MiddleRight,true);
            // Run once at the end so the art, heading and highlight match the current menuIndex
            // when the screen first appears.
            ApplyMenuSelection();
        }
        public void MoveMenu(int delta)
        {
            // Keep both the direct controls and EventSystem navigation on
            // one selection.
            if(game.State!=null || IntroActive || modal) return;
            // Clear EventSystem focus so no previously clicked button stays selected apart from
            // menuIndex.
            EventSystem.current?.SetSelectedGameObject(null);
            // Adding 4 before the modulo keeps the result non-negative: at index 0 with delta -1,
            // (0-1+4)%4 = 3 wraps to the last entry.
            menuIndex=(menuIndex+delta+4)%4;
            ApplyMenuSelection(); Click();
        }
        void MenuKeys()
        {
            // Arrow keys and WASD are the only navigation scheme.
            if(game==null||game.State!=null||IntroActive||modal||!menuArt)return;
            // Each branch returns, so only one key is acted on per frame.
            if(UnityEngine.Input.GetKeyDown(KeyCode.UpArrow)||UnityEngine.Input.GetKeyDown(KeyCode.W)){MoveMenu(-1);return;}
            if(UnityEngine.Input.GetKeyDown(KeyCode.DownArrow)||UnityEngine.Input.GetKeyDown(KeyCode.S)){MoveMenu(1);return;}
            if(UnityEngine.Input.GetKeyDown(KeyCode.Return)||UnityEngine.Input.GetKeyDown(KeyCode.KeypadEnter)) ActivateMenu();
        }
        void ApplyMenuSelection()
        {
            // menuArt only exists while the illustrated menu is on screen, so calls from other
            // screens do nothing.
            if(!menuArt)return;
            menuArt.texture=Resources.Load<Texture2D>("MenuArt/"+artKeys[menuIndex]);
            menuHeading.text=ModeHeadings[menuIndex];
            menuDescription.text=ModeDetails[menuIndex];
            for(int i=0;i<menuChoices.Length;i++)
            {
                bool selected=i==menuIndex;
                // The selected choice gets an orange fill with dark text; the others get dark teal
                // with light text.
                menuChoices[i].GetComponent<Image>().color=selected?new Color(.95f,.57f,.20f):new Color(.025f,.11f,.105f,.91f);
                menuChoices[i].GetComponentInChildren<Text>().color=selected?new Color(.055f,.09f,.08f):new Color(.94f,.95f,.91f);
            }
        }
        void ActivateMenu()
        {
            if(game.State!=null||IntroActive||modal)return;
            switch(menuIndex){
                // modeSelectFor 1 leads to the battle variant and 2 to the online variant; Render
                // rebuilds the screen with that value set.
                case 0: modeSelectFor=1; menuIndex=0; Render(); break;
                case 1: modeSelectFor=2; menuIndex=0; Render(); break;
                case 2: TutorialChoice(); break;
                case 3: GameSettings(); break;
            }
        }
        /// <summary>
        /// Uses the same layout as IllustratedMenu but offers three rule modes. The current
        /// game.RuleMode is highlighted, and a click stores the mode and continues at once.
        /// </summary>
        void ModeSelectMenu()
        {
            table.SetZoom(false);
            var art=Rect("Mode select art",content,0,0,1920f,1080f).gameObject.AddComponent<RawImage>();
            string sub=modeSelectFor==2?"Online":"Battle";
            art.texture=Resources.Load<Texture2D>("MenuArt/"+sub);
            art.raycastTarget=false;
            art.gameObject.AddComponent<LorvevanCoverImage>();
            if(!menuShade)
            {
                const int shadeWidth=256;
                menuShade=new Texture2D(shadeWidth,1,TextureFormat.RGBA32,false);
                for(int i=0;i<shadeWidth;i++)
                {
                    float a=Mathf.Lerp(.85f,0,Mathf.SmoothStep(0,1,i/175f));
                    menuShade.SetPixel(i,0,new Color(.012f,.04f,.045f,a));
                }
                menuShade.Apply();
            }
            var shade=Rect("Mode select gradient",content,0,0,1920f,1080f).gameObject.AddComponent<RawImage>();
            shade.texture=menuShade; shade.raycastTarget=false;
            Picture(content,Resources.Load<Texture2D>("Brand/Lorvevan"),-610,365,400,140);
            Label(content,"MAHJONG",-610,258,535,83,65,white,TextAnchor.MiddleLeft,true);
            Label(content,Lang.MATCH_MODE,-610,201,535,38,18,gold,TextAnchor.MiddleLeft,true);
            Label(content,modeSelectFor==2?Lang.MENU_ONLINE:Lang.MENU_BATTLE,-610,139,535,45,29,gold,TextAnchor.MiddleLeft,true);
            string[] modes=new[]{"chicken","house","joker"};
            string[] rules=new[]{Lang.Get("MODE_CHICKEN_BTN"),Lang.Get("MODE_HOUSE_BTN"),Lang.Get("MODE_JOKER_BTN")};
            for(int i=0;i<3;i++)
            {
                string mode=modes[i];string ruleName=rules[i];
                // A plain string match, so a RuleMode other than these three leaves no button
                // highlighted.
                bool selected=game.RuleMode==mode;
                var choice=Button(content,ruleName,-610,57-i*76,550,66,()=>
                {
                    game.RuleMode=mode;
                    StartFromModeSelect();
                });
                var im=choice.GetComponent<Image>();im.sprite=InkSprite();im.type=Image.Type.Simple;
                im.color=selected?new Color(.95f,.57f,.20f):new Color(.025f,.11f,.105f,.91f);
                choice.GetComponentInChildren<Text>().color=selected?new Color(.055f,.09f,.08f):new Color(.94f,.95f,.91f);
            }
            // Back sits at y -171, the slot of a fourth choice, and clears modeSelectFor so Render
            // shows the main menu again.
            Button(content,Lang.BTN_BACK,-610,-171,550,66,()=>{ modeSelectFor=0; menuIndex=0; Render(); });
            var hintBar=Box(content,0,-500,1920f,54,new Color(.015f,.045f,.045f,.88f));
            hintBar.raycastTarget=false;
            Label(hintBar.transform,"PAN  ·  WEN  ·  YUNG",654,0,480,40,18,gold,TextAnchor.MiddleRight,true);
        }

        void StartFromModeSelect()
        {
            // modeSelectFor is read before it is cleared, so the choice survives the reset that
            // keeps the next Render from showing this picker.
            int op = modeSelectFor;
            modeSelectFor = 0;
            // The online branch renders first, which rebuilds the screen without the picker, then
            // opens the lobby modal on top. Any other value creates a local game; the online
            // buttons pass true as the second argument instead.
            if(op==2){ Render(); OnlineMenu(); }
            else game.Create(CleanName(), false);
        }
        void OnlineMenu()
        {
            // Restore the last room after a client restart.
            if(string.IsNullOrEmpty(roomCode) && PlayerPrefs.GetString("lorvevan-last-room-server","")==game.ServerUrl)
                roomCode=PlayerPrefs.GetString("lorvevan-last-room","");

            RectTransform p=Modal(Lang.ONLINE_TITLE);
            Label(p,Lang.ONLINE_ACCOUNT,0,268,810,43,27,gold,TextAnchor.MiddleCenter,true);
            // The two create buttons swap x positions so the active choice is always on the left.
            // If the player is not signed in, room creation is deferred through pendingLogin and
            // QuickLogin.
            Button(p,Lang.BTN_PRIVATE,game.PublicRoom?210:-210,198,380,58,()=>{ game.PublicRoom=false; if(!profile.SignedIn){ pendingLogin=PendingLogin.CreateOnline; QuickLogin(); return; } Destroy(modal.gameObject); game.Create(CleanName(),true); },!game.PublicRoom);
            Button(p,Lang.BTN_PUBLIC,game.PublicRoom?-210:210,198,380,58,()=>{ game.PublicRoom=true; if(!profile.SignedIn){ pendingLogin=PendingLogin.CreateOnline; QuickLogin(); return; } Destroy(modal.gameObject); game.Create(CleanName(),true); },game.PublicRoom);
            // The callback stores every edit in roomCode, so Join reads the latest text.
            Input(p,roomCode,Lang.INPUT_CODE,-116,115,558,s=>roomCode=s);
            // Sign-in is checked before the blank-code check, and the modal closes only once both
            // pass.
            Button(p,Lang.BTN_JOIN,298,115,190,55,()=>{ if(!profile.SignedIn){ pendingLogin=PendingLogin.JoinOnline; QuickLogin(); return; } if(String.IsNullOrWhiteSpace(roomCode)){ ShowError(Lang.ERR_ROOM_EMPTY);return;}Destroy(modal.gameObject);game.Join(CleanName(),roomCode); });
            Label(p,Lang.PUBLIC_ROOMS,0,52,810,32,18,gold,TextAnchor.MiddleCenter,false);
            // The refresh callback redraws only if the modal is still open. The next line draws at
            // once with whatever game.PublicRooms already holds, which may be null.
            game.ListRooms(()=>{if(modal)RenderPublicRooms(p);});
            RenderPublicRooms(p);
            Button(p,profile.SignedIn?"PROFIL · "+profile.Username:Lang.BTN_LOGIN,0,-280,790,50,ProfilePanel);
        }
        void RenderPublicRooms(Transform p)
        {
            // Public rooms stay in a fixed four-row window so the create/join
            // controls above do not move whenever the server list changes.
            JArray rooms=game.PublicRooms;
            // The old container is found by name and destroyed before a new one is made, so
            // repeated refreshes replace the rows rather than stacking them.
            var drawn=p.Find("Public rooms");if(drawn)Destroy(drawn.gameObject);p=Rect("Public rooms",p,0,0,960,720);
            if(rooms==null||rooms.Count==0){Label(p,Lang.NO_PUBLIC,0,-15,790,40,20,muted,TextAnchor.MiddleCenter,false);return;}
            int shown=0;
            foreach(JToken r in rooms)
            {
                if(shown>=4)break;
                // A room counts as full when open is 0 or less; seats reads, for example, 3/4 for
                // three humans.
                string rc=(string)r["code"]; int humans=(int)r["humans"]; bool full=(int)r["open"]<=0; string seats=$"{humans}/4";
                // A missing or unknown ruleMode falls through to the MIN POIN label.
                string ruleMode=(string)r["ruleMode"]??""; string ruleName=ruleMode=="chicken"?"CHICKEN":ruleMode=="joker"?"JOKER":"MIN POIN";
                string roomInfo=$"{r["owner"]}  ·  {ruleName}  ·  {seats}  ·  {((bool)r["playing"]?"BERMAIN":"MENUNGGU")}";
                // Rows sit 52 apart: -10, -62, -114, -166 for the four visible rooms.
                float top=-10-shown*52;
                // In a full room, leave the name unobstructed and show no action.
                if(!full)Button(p,"GABUNG",315,top,140,44,()=>{ if(!profile.SignedIn){pendingLogin=PendingLogin.JoinOnline;roomCode=rc;QuickLogin();return;}Destroy(modal.gameObject);game.Join(CleanName(),rc);});
                // Full rooms get a wider, centered, muted label; open rooms shift left to 560 wide
                // to clear the GABUNG button at x 315.
                Label(p,roomInfo,full?0:-50,top,full?700:560,42,21,full?muted:white,TextAnchor.MiddleLeft,false);shown++;
            }
            if(shown==0)Label(p,Lang.NO_PUBLIC,0,-15,790,40,20,muted,TextAnchor.MiddleCenter,false);
        }

        // ===================== DEALING TUTORIAL (manual) =====================
        public bool DealingActive { get; private set; }

        // Displays seat as ARAH (USER actual seat always shows ANDA)
        string SeatName(int rel) { return rel==0?"ANDA":rel==1? "KANAN" : rel==2? "SEBERANG" : "KIRI"; }

        /// <summary>
        /// DealingActive is set before the coroutine starts because WaitTap and WaitNext only loop
        /// while it is true.
        /// </summary>
        void StartDealingTutorial()
        {
            if (game.State != null || game.Busy || game.InputPending) return;
            if (modal) Destroy(modal.gameObject);
            // content is nulled right away because Destroy only takes effect at the end of the
            // frame.
            if (content) Destroy(content.gameObject); content = null;
            DealingActive = true;
            BuildDealingHUD();
            dealingRoutine = StartCoroutine(DealingSequence());
        }

        void ExitDealingTutorial()
        {
            // Clearing DealingActive first lets any pending wait loop end. The -1 stack fields and
            // null collections are the unset state that InitDealingWall and the Buntut helpers
            // expect.
            DealingActive = false;
            if (dealingRoutine != null) StopCoroutine(dealingRoutine);
            dealingRoutine = null;
            table.tutorialDrivesDice = false;
            windTilePos = null;
            buntutMoveStack = -1; buntutDestStack = -1; dealingDeck = null; dealingTileFaces = null; dealingRemovedSlots = null;
            buntutTaken = 0; currentBuntutStack = -1; buntutConsumedWallSlots = null;
            if (dealingRoot) Destroy(dealingRoot.gameObject);
            table.Preview();
            playSetup = false; menuIndex = 0; Render();
        }

        /// <summary>
        /// Offers the dealing practice, the play practice, or cancel; each choice closes the modal
        /// before starting.
        /// </summary>
        void TutorialChoice()
        {
            RectTransform p = Modal("PILIH LATIHAN");
            Label(p, "Pilih latihan yang ingin dicoba.", 0, 180, 810, 40, 25, white);
            Button(p, "LATIHAN BAGI TILE\nBelajar proses pembagian tile dari awal", 0, 80, 810, 80, () => { Destroy(modal.gameObject); StartDealingTutorial(); }, true);
            Button(p, "LATIHAN MAIN\nBuang tile, PONG, CHOW, HU", 0, -30, 810, 80, () => { Destroy(modal.gameObject); StartTutorial(); }, false);
            Button(p, "BATAL", 0, -150, 810, 55, () => Destroy(modal.gameObject));
        }

        /// <summary>
        /// Projects a world point to the screen, then into dealingRoot's local space. The null
        /// camera argument treats the canvas as an overlay. Returns zero when the table has no
        /// camera.
        /// </summary>
        Vector2 ProjWorld(Vector3 w)
        {
            if (!table.Camera) return Vector2.zero;
            Vector3 sp = table.Camera.WorldToScreenPoint(w);
            Vector2 loc;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(dealingRoot, new Vector2(sp.x, sp.y), null, out loc);
            return loc;
        }

        /// <summary>
        /// Seat 0 is in front at z -4.2, 1 right at x 4.8, 2 across at z 4.8, 3 left at x -4.8, all
        /// 1.2 above the table surface, in the same order as SeatName.
        /// </summary>
        Vector3 SeatWorld(int r)
        {
            float y = table.SurfaceY + 1.2f;
            return r == 0 ? new Vector3(0, y, -4.2f) : r == 1 ? new Vector3(4.8f, y, 0) : r == 2 ? new Vector3(0, y, 4.8f) : new Vector3(-4.8f, y, 0);
        }

        /// <summary>
        /// Every control is created hidden at the origin. dealingSeatBtns and the other arrays are
        /// filled by index, so they must already hold four slots.
        /// </summary>
        void BuildDealingHUD()
        {
            if (dealingRoot) Destroy(dealingRoot.gameObject);
            dealingRoot = Rect("Dealing tutorial", canvasRoot, 0, 0, 1920f, 1080f);

            Image topBanner = Box(dealingRoot, 0, 490, 1500, 60, new Color(0.025f, 0.1f, 0.095f, 0.93f));
            topBanner.raycastTarget = false;
            dealingInstruction = Label(topBanner.transform, "", 0, 0, 1400, 50, 21, white);
            Button(topBanner.transform, "KELUAR", 695, 10, 100, 28, ExitDealingTutorial);

            dealingCounter = Label(dealingRoot, "", 0, 50, 400, 120, 72, gold, TextAnchor.MiddleCenter, true);
            dealingCounter.raycastTarget = false;
            dealingCounter.gameObject.SetActive(false);
            dealingFeedback = Label(dealingRoot, "", 0, 425, 900, 30, 20, new Color(.4f, 1f, .5f), TextAnchor.MiddleCenter, true);
            dealingFeedback.raycastTarget = false;

            for (int i = 0; i < 4; i++)
            {
                int rel = i;
                Image b = Box(dealingRoot, 0, 0, 175, 55, new Color(0.06f, 0.28f, 0.25f, 0.92f));
                b.raycastTarget = true;
                Button bt = b.gameObject.AddComponent<Button>();
                // A seat tap records its relative seat in dealingUserChoice and ends the current
                // wait, so the sequence can read the choice after WaitTap returns.
                bt.onClick.AddListener(() => { dealingUserChoice = rel; dealingWaiting = false; Click(); });
                Label(b.transform, "", 0, 0, 165, 50, 18, white, TextAnchor.MiddleCenter, true);
                dealingSeatBtns[i] = bt;
                dealingSeatRects[i] = b.rectTransform;
                b.gameObject.SetActive(false);
            }

            for (int i = 0; i < 4; i++)
            {
                dealingWindHud[i] = Label(dealingRoot, "", 0, 0, 140, 26, 15, gold, TextAnchor.MiddleCenter, true);
                dealingWindHud[i].raycastTarget = false;
                dealingWindHud[i].gameObject.SetActive(false);
                dealingCountTexts[i] = Label(dealingRoot, "", 0, 0, 80, 28, 20, new Color(1f, .9f, .5f), TextAnchor.MiddleCenter, true);
                dealingCountTexts[i].raycastTarget = false;
                dealingCountTexts[i].gameObject.SetActive(false);
            }

            Image d = Box(dealingRoot, 0, 0, 200, 55, new Color(0.78f, 0.58f, 0.22f, 0.9f));
            d.raycastTarget = true;
            dealingDiceBtn = d.gameObject.AddComponent<Button>();
            // The dice and wall buttons only end the wait; they record no choice.
            dealingDiceBtn.onClick.AddListener(() => { dealingWaiting = false; Click(); });
            Label(d.transform, "LEMPAR DADU", 0, 0, 190, 45, 19, new Color(0.08f, 0.1f, 0.09f), TextAnchor.MiddleCenter, true);
            dealingDiceRect = d.rectTransform;
            d.gameObject.SetActive(false);

            Image w = Box(dealingRoot, 0, 0, 180, 55, new Color(0.94f, 0.56f, 0.18f, 0.9f));
            w.raycastTarget = true;
            dealingWallBtn = w.gameObject.AddComponent<Button>();
            dealingWallBtn.onClick.AddListener(() => { dealingWaiting = false; Click(); });
            Label(w.transform, "AMBIL TILE", 0, 0, 170, 45, 19, new Color(0.08f, 0.1f, 0.09f), TextAnchor.MiddleCenter, true);
            dealingWallRect = w.rectTransform;
            w.gameObject.SetActive(false);

            // Arrow on top of everything
            dealingArrow = Rect("DealPointer", dealingRoot, 0, 0, 48, 48);
            var arrow = dealingArrow.gameObject.AddComponent<LorvevanPointerArrow>();
            arrow.color = gold;
            arrow.raycastTarget = false;
            dealingArrow.gameObject.SetActive(false);
        }

        /// <summary>
        /// Wind labels and count texts are left alone here; ShowWinds and RefreshCounts manage
        /// them.
        /// </summary>
        void HideAll()
        {
            dealingCounter.gameObject.SetActive(false);
            dealingDiceBtn.gameObject.SetActive(false);
            dealingWallBtn.gameObject.SetActive(false);
            dealingArrow.gameObject.SetActive(false);
            dealingFeedback.text = "";
            for (int i = 0; i < 4; i++) dealingSeatBtns[i].gameObject.SetActive(false);
        }

        void ShowSeats(bool show)
        {
            for (int i = 0; i < 4; i++)
            {
                // Seats stay hidden until dealingWinds is assigned; each label shows the wind
                // above the seat direction.
                dealingSeatBtns[i].gameObject.SetActive(show && dealingWinds != null);
                if (show && dealingWinds != null)
                {
                    Text t = dealingSeatBtns[i].GetComponentInChildren<Text>();
                    if (t) t.text = dealingWinds[i] + "\n" + SeatName(i);
                }
            }
        }

        void ShowWinds(bool show)
        {
            for (int i = 0; i < 4; i++)
            {
                dealingWindHud[i].gameObject.SetActive(show);
                if (show && dealingWinds != null) dealingWindHud[i].text = dealingWinds[i];
            }
        }

        void RefreshCounts()
        {
            if (dealingCount == null) return;
            for (int i = 0; i < 4; i++)
            {
                // Seats holding zero tiles hide their counter instead of showing 0.
                bool v = dealingCount[i] > 0;
                dealingCountTexts[i].gameObject.SetActive(v);
                if (v) dealingCountTexts[i].text = $"{dealingCount[i]}";
            }
        }

        // Wait for user to tap the currently active seat/btn
        IEnumerator WaitTap()
        {
            // Waits one frame at a time until a button clears the flag or the tutorial exits.
            dealingWaiting = true;
            while (DealingActive && dealingWaiting) yield return null;
        }

        // Wait with NEXT button
        IEnumerator WaitNext()
        {
            dealingWaiting = true;
            // The temporary LANJUT button exists only for this wait and is destroyed after it.
            var btn = Button(dealingRoot, "LANJUT ▶", 680, 460, 150, 38, () => { dealingWaiting = false; }, true);
            while (DealingActive && dealingWaiting) yield return null;
            if (btn) Destroy(btn.gameObject);
        }

        void InitDealingWall()
        {
            // Draw order over the 72 stacks: 54 up to 71, 53 down to 36, 18 up to 35, then 17 down
            // to 0.
            int[] order = new int[72]; int i=0;
            for (int n=54;n<=71;n++) order[i++]=n;
            for (int n=53;n>=36;n--) order[i++]=n;
            for (int n=18;n<=35;n++) order[i++]=n;
            for (int n=17;n>=0;n--) order[i++]=n;
            int breakIndex = Array.IndexOf(order,dealingBreakStack);
            dealingWallOrder = new List<int>();
            // Takes the 65 stacks after the break, wrapping at 72, which leaves out the break
            // stack and the six before it in order. For example, break stack 5 sits at order index
            // 66, so the list starts 4, 3, 2, 1, 0, 54.
            for (int k=1;k<=65;k++) dealingWallOrder.Add(order[(breakIndex+k)%72]);
            // dealingHead is the index in dealingWallOrder of the next stack to draw from;
            // RemainingSlots counts from it.
            dealingHead=0;
            dealingCount=new int[4];
            dealingRemovedSlots=new HashSet<int>();
        }

        /// <summary>
        /// Stack s owns wall slots 2s and 2s+1. The result is the undrawn slots not in
        /// dealingRemovedSlots, plus the unconsumed slots of the seven Buntut stacks, except the
        /// one being moved. The HashSet removes duplicates, so the array order is not fixed.
        /// </summary>
        int[] RemainingSlots()
        {
            HashSet<int> remaining=new HashSet<int>();
            for(int i=dealingHead;i<dealingWallOrder.Count;i++)
            {
                int s=dealingWallOrder[i];
                if(!dealingRemovedSlots.Contains(s*2))remaining.Add(s*2);
                if(!dealingRemovedSlots.Contains(s*2+1))remaining.Add(s*2+1);
            }
            // Include the 7 live Buntut stacks.
            for(int j=0;j<7;j++)
            {
                int s=BuntutStack(j);
                if(s==buntutMoveStack)continue;
                if(buntutConsumedWallSlots==null || !buntutConsumedWallSlots.Contains(s*2))remaining.Add(s*2);
                if(buntutConsumedWallSlots==null || !buntutConsumedWallSlots.Contains(s*2+1))remaining.Add(s*2+1);
            }
            return remaining.ToArray();
        }

        // The stack j places behind the break in draw order: up TUNG's wall to stack 17, then round the corner to 35, 34, ...
        int BuntutStack(int j)
        {
            // Example: break stack 15 gives 15, 16, 17 for j 0 to 2; j 3 gives 18, so it returns
            // 53-18 = 35, and j 6 gives 32.
            int s=dealingBreakStack+j;
            return s<=17?s:53-s;
        }

        void PlaceBuntutTiles()
        {
            // Places the Buntut tiles using the current buntutTaken count.
            PlaceBuntutDynamic(buntutTaken);
        }

        void PlaceBuntutDynamic(int taken)
        {
            // -1 means no Buntut stack is chosen yet, so nothing is placed.
            if (currentBuntutStack < 0) return;
            Vector3 basePos = table.WallPosition(currentBuntutStack * 2, 0);
            // An even taken count shows two tiles and an odd one shows one: 0 gives 2, 1 gives 1,
            // 2 gives 2.
            int count = 2 - (taken % 2);
            for (int j = 0; j < count; j++)
                table.Place($"buntut:{j}", "E", basePos, Quaternion.Euler(-90, 0, 0), true, 0.64f, false, 0.1872f * (2 + j));
        }
    }
}
