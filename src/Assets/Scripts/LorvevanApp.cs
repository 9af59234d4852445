/*
 * Sets up the app in Start: fonts, the 3D table, the game service whose Changed event triggers
 * Render, synthesized sounds, the profile service, and a canvas scaled to a 1080-unit height whose
 * safe-area child becomes `canvasRoot`. Update polls the social, tutorial, dealing and menu
 * systems, refreshes the toast and turn timer, and handles Escape. Render destroys and rebuilds
 * the whole screen on each call, but defers while a drag, drop or press is active. The Rect, Box,
 * Label and Button helpers place UI on a 1920×1080 layout and push content outward by ExtraWidth
 * on wider screens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jint;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = System.Random;

namespace SelvoTec {
 public partial class LorvevanApp : MonoBehaviour {
  /// <summary>
  /// `content` is the screen rebuilt by every Render and `modal` the single open dialog. `toast`
  /// and `timer` are replaced on each Render, so Update always writes to the labels now on screen.
  /// </summary>
  GameService game; TableScene table; RectTransform canvasRoot, content, modal; Font font, cjkFont; Text toast, timer;
  /// <summary>
  /// With the scaler matching height, the canvas stays 1080 tall and grows in width with the aspect
  /// ratio. The extra width beyond 1920 is capped at 680: a 2340-wide canvas gives 420.
  /// </summary>
  float ExtraWidth => canvasRoot ? Mathf.Clamp(canvasRoot.rect.width - 1920f, 0f, 680f) : 0f;
  /// Re-flow the current layout after the window size changes.
  public void RefreshViewport() { renderedVersion=-100; Render(); }
  /// <summary>
  /// `dragging`, `dropPending` and `uiPressed` make Render defer, and `renderPending` records that
  /// a deferred render is owed.
  /// </summary>
  string selected; bool dragging, renderPending, dropPending, uiPressed;
  Image dropZone;
  MusicPlayer music;
  AudioSource audioSource;
  AudioClip clickSound, discardSound;
  Sprite rounded;
  float toastUntil;
  string tileCallText; float tileCallUntil;
  string ruleExpanded; int menuIndex; RawImage menuArt; Text menuHeading, menuDescription; Button[] menuChoices; Sprite inkSprite; Texture2D menuShade;
  RectTransform dealingRoot; Coroutine dealingRoutine; int dealingHead, dealingBreakStack, dealingUserChoice; bool dealingWaiting;
  List<int> dealingWallOrder; int[] dealingCount; string[] dealingWinds; int[] dealingOrder; Vector3[] windTilePos;
  List<string> dealingDeck; List<string>[] dealingTileFaces; HashSet<int> dealingRemovedSlots;
  int buntutTaken, currentBuntutStack; HashSet<int> buntutConsumedWallSlots;
  Text dealingInstruction, dealingCounter, dealingFeedback; RectTransform dealingArrow; Button dealingDiceBtn; RectTransform dealingDiceRect; Button dealingWallBtn; RectTransform dealingWallRect;
  JObject lastSoundState; AudioSource effects, voices; bool speaking, playSetup; int modeSelectFor;
  RectTransform introRoot, introStage; Image introBackground;
  ProfileService profile; Text profileStatus; string pendingNickname; PendingLogin pendingLogin; bool ratingBusy, pointDetailOpen; string resultExpandedPlayer;
  RectTransform chatPanel, chatBody; InputField chatInput; Text socialNotice; bool socialBusy; float nextSocialPoll; long socialCursor; string socialRoom;
  RectTransform guidePanel; ScrollRect guideScroll; bool guideAdvice; Sprite circle; Font windFont;
  RectTransform tutorialRoot, tutorialMarker, tutorialArrow; Text tutorialMessage; Button flowerTarget; Coroutine tutorialRoutine; bool tutorialTransition, flowerTouched;
  string guideTitle, guideText, guideKind, guideId; JObject guideAction; bool guideAccepted;
  RectTransform venueResults; Text venueStatus; bool venueBusy; int venueRequest;

  void Start(){
   Application.targetFrameRate=60; Screen.sleepTimeout=SleepTimeout.NeverSleep;
   // Non-WebGL builds are locked to landscape.
   if(Application.platform!=RuntimePlatform.WebGLPlayer) Screen.orientation=ScreenOrientation.LandscapeLeft;
   // Resources.Load returns null for a missing asset, so the built-in font takes its place.
   font=Resources.Load<Font>("Brand/Inter")??Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
   cjkFont=Resources.Load<Font>("Brand/NotoSansCJKsc-Regular");
   Lang.Init();
   rounded=RoundSprite();
   table=new GameObject("Lorvevan 3D table").AddComponent<TableScene>(); table.Build();
   // Every state change from the game service rebuilds the screen, and failures go to the toast.
   game=gameObject.AddComponent<GameService>(); game.Changed += Render; game.Failed += ShowError;
   var updater=gameObject.AddComponent<AutoUpdater>();
   // The updater removes itself through the completion callback.
   updater.CheckForUpdate(game.ServerUrl, ()=>Destroy(updater));
   audioSource=gameObject.AddComponent<AudioSource>();
   clickSound=MakeClick();
   discardSound=MakeDiscard();
   // Voice announcements default to on when no preference is saved.
   voiceAnnounce=PlayerPrefs.GetInt("lorvevan-voice",1)==1;
   music=gameObject.AddComponent<MusicPlayer>();
   profile=gameObject.AddComponent<ProfileService>(); profile.Changed+=ProfileChanged; profile.Failed+=ProfileError;
   var canvasObject=new GameObject("Lorvevan interface",typeof(Canvas),typeof(CanvasScaler),typeof(GraphicRaycaster));
   var canvas=canvasObject.GetComponent<Canvas>(); canvas.renderMode=RenderMode.ScreenSpaceOverlay;
   // A height match of 1 keeps the layout 1080 units tall on every aspect ratio.
   var scaler=canvasObject.GetComponent<CanvasScaler>(); scaler.uiScaleMode=CanvasScaler.ScaleMode.ScaleWithScreenSize; scaler.referenceResolution=new Vector2(1920,1080); scaler.matchWidthOrHeight=1f;
   canvasRoot=canvasObject.GetComponent<RectTransform>();
   new GameObject("EventSystem",typeof(UnityEngine.EventSystems.EventSystem),typeof(UnityEngine.EventSystems.StandaloneInputModule));
   // Keep hardware cutouts out of the playfield on every phone aspect ratio.
   var safe=new GameObject("Safe area",typeof(RectTransform));
   safe.transform.SetParent(canvasRoot,false);
   var safeRect=safe.GetComponent<RectTransform>();
   // The safe area is turned into anchor fractions, so 80 px of cutout on a 2400-px-wide screen
   // gives xMin 0.033.
   safeRect.anchorMin=new Vector2(Screen.safeArea.xMin/Screen.width,Screen.safeArea.yMin/Screen.height);
   safeRect.anchorMax=new Vector2(Screen.safeArea.xMax/Screen.width,Screen.safeArea.yMax/Screen.height);
   safeRect.offsetMin=safeRect.offsetMax=Vector2.zero;
   // From here on every screen, dialog and ExtraWidth measure lives inside the safe area.
   canvasRoot=safeRect;
   gameObject.AddComponent<DisplaySettings>();
   // No game state exists yet, so this first Render takes the menu path.
   Render();
   var launchArgs=Environment.GetCommandLineArgs();
   // The quick-launch argument starts a local game at once and skips the intro.
   if(launchArgs.Contains("-lorvevanQuick")) game.Create(CleanName(),false);
   else BeginIntro();
   if(launchArgs.Contains("-lorvevanVerify")) gameObject.AddComponent<InteractionQa>();
   if(launchArgs.Contains("-lorvevanCapture")||launchArgs.Contains("-lorvevanGameplayCapture")) StartCoroutine(Capture());
  }

  void Update(){
   // Background presence updates even while the player is in another room.
   SocialUpdate();
   TutorialUpdate();
   DealingUpdate();
   MenuKeys();
   // Under the verify argument the intro can't be skipped by key.
   if(IntroActive && !Environment.GetCommandLineArgs().Contains("-lorvevanVerify")) {
    // Any intentional key skips the cinematic
    if(UnityEngine.Input.GetKeyDown(KeyCode.Escape)||UnityEngine.Input.GetKeyDown(KeyCode.Space)) EndIntro();
   }
   if(table) table.MachineSound=sound;
   if(toast && Time.unscaledTime>toastUntil) toast.text="";
   if(timer && game.State!=null){
    // Milliseconds left are rounded up to whole seconds and never go below zero: 1500 ms shows 2,
    // and a past deadline shows 0.
    long due=(long?)game.State["due"]??0L, seconds=Math.Max(0,(due-game.ServerNow+999)/1000);
    // Tutorial text wins over a connection message, which wins over the busy text, which wins over
    // the countdown.
    timer.text=game.TutorialMode ? Lang.STATUS_NOTIME : !string.IsNullOrEmpty(game.ConnectionMessage) ? game.ConnectionMessage : game.Busy ? Lang.STATUS_BUSY : Lang.Get("STATUS_SEC",seconds);
   }
   // Escape closes the topmost layer first, the guide, then a dialog, and only then opens the game
   // settings. During the intro the same key press also ends the intro.
   if(UnityEngine.Input.GetKeyDown(KeyCode.Escape)) {
    if(guidePanel) Destroy(guidePanel.gameObject);
    else if(modal) Destroy(modal.gameObject);
    else if(game.State!=null) GameSettings();
   }
  }

  /// Promotional screenshot of the menu or of a running table, saved beside the game before quitting.
  IEnumerator Capture(){
   // A gameplay capture creates a game and waits 10 s for it to settle; a menu capture waits 5 s.
   bool play=Environment.GetCommandLineArgs().Contains("-lorvevanGameplayCapture");
   if(play) { game.Create("Anda",false); yield return new WaitForSeconds(10); }
   else yield return new WaitForSeconds(5);
   var cam=Camera.main;
   var rootCanvas=canvasRoot.GetComponentInParent<Canvas>();
   // An overlay canvas isn't drawn by the camera, so it is switched to camera space to appear in
   // the capture.
   rootCanvas.renderMode=RenderMode.ScreenSpaceCamera;rootCanvas.worldCamera=cam;rootCanvas.planeDistance=1;
   Canvas.ForceUpdateCanvases();
   var texture=new RenderTexture(1600,900,24); cam.targetTexture=texture; cam.Render();
   RenderTexture.active=texture;
   var image=new Texture2D(1600,900,TextureFormat.RGB24,false); image.ReadPixels(new Rect(0,0,1600,900),0,0); image.Apply();
   // The PNG is written one folder above the data path, named for the capture kind, and its path
   // is logged.
   var path=Path.GetFullPath(Path.Combine(Application.dataPath,"../SelvoTec-"+(play?"gameplay":"preview")+".png")); File.WriteAllBytes(path,image.EncodeToPNG()); Debug.Log("LORVEVAN_CAPTURE_SAVED "+path);
   cam.targetTexture=null;RenderTexture.active=null;Destroy(texture);Destroy(image);
   // The short wait lets the save and the log finish before the app quits.
   yield return new WaitForSeconds(2); Application.Quit();
  }

  // MARK: Native drawing helpers

  Color SeatColor(int seat)=>new[]{new Color(.88f,.8f,1f,.98f),new Color(.66f,.94f,.87f,.98f),new Color(.76f,.87f,1f,.98f),new Color(1f,.79f,.7f,.98f)}[seat%4];

  /// <summary>
  /// Builds a 64-px white square with rounded corners of radius 12. A pixel is cleared when it lies
  /// in a corner square and farther than 12 from the corner's centre: at (0,0) dx=dy=12,
  /// 288&gt;144, so it is clear; at (8,8) dx=dy=4, 32, so it stays white. The 14-px border lets
  /// sliced images stretch without warping the corners.
  /// </summary>
  Sprite RoundSprite(){
   const int size=64;var texture=new Texture2D(size,size,TextureFormat.RGBA32,false);
   for(int y=0;y<size;y++) for(int x=0;x<size;x++){
    float dx=Mathf.Max(12-x,x-51), dy=Mathf.Max(12-y,y-51);
    texture.SetPixel(x,y,dx>0f&&dy>0f&&dx*dx+dy*dy>144f?Color.clear:Color.white);
   }
   texture.Apply();
   return Sprite.Create(texture,new Rect(0,0,size,size),Vector2.one*.5f,100f,0,SpriteMeshType.FullRect,new Vector4(14,14,14,14));
  }

  // The click is synthesized in code instead of shipping a sound asset.
  AudioClip MakeClick(){
   // 1800 samples at 24 kHz give a 75 ms tap: a sine that decays with a time constant of 240
   // samples, at 0.1 peak.
   const int n=1800;var data=new float[n];
   for(int i=0;i<n;i++) data[i]=Mathf.Sin(i*0.64f)*Mathf.Exp(-i/240f)*0.1f;
   var clip=AudioClip.Create("Porcelain tap",n,1,24000,false);clip.SetData(data,0);return clip;
  }

  AudioClip MakeDiscard(){
   // 3600 samples give 150 ms. Two sines are mixed with a short pulse (20 of every 97 samples),
   // all decaying over 600 samples.
   const int n=3600;var data=new float[n];
   for(int i=0;i<n;i++){data[i]=(Mathf.Sin(i*.42f)*.12f+Mathf.Sin(i*.78f)*.06f+((i%97)<20?.03f:0f))*Mathf.Exp(-i/600f);}
   var clip=AudioClip.Create("Tile discard",n,1,24000,false);clip.SetData(data,0);return clip;
  }

  /// <summary>
  /// This plays nothing when sound is turned off or the clip wasn't created.
  /// </summary>
  void PlayDiscard(string face=null){
   if(!sound) return;
   if(discardSound) audioSource.PlayOneShot(discardSound);
  }

  /// <summary>
  /// The tile name is shown for 1.5 s whenever announcements are on, even when sound is off and no
  /// clip plays.
  /// </summary>
  void AnnounceTile(string face){
   if(!voiceAnnounce||face==null) return;
   if(sound) audioSource.PlayOneShot(TileVoice.GetClip(face));
   tileCallText=TileVoice.GetName(face); tileCallUntil=Time.unscaledTime+1.5f;
  }

  /// <summary>
  /// The three kong variants share one call, and win and self-draw share the hu call. The clip is
  /// loaded from Resources on each call; if it is missing, only the text is shown, for 2 s.
  /// </summary>
  void AnnounceAction(string action){
   if(!voiceAnnounce) return;
   string text=null;string clipName=null;
   if(action=="pung"){text="PONG!";clipName="call_pong";}
   else if(action=="chow"){text="CHOW!";clipName="call_chow";}
   else if(action=="kong"||action=="concealed-kong"||action=="added-kong"){text="KONG!";clipName="call_kong";}
   else if(action=="win"||action=="self-draw"){text="HU!";clipName="call_hu";}
   if(text==null) return;
   if(sound&&clipName!=null){
    var clip=Resources.Load<AudioClip>("Audio/Tiles/"+clipName);
    if(clip) audioSource.PlayOneShot(clip);
   }
   tileCallText=text;tileCallUntil=Time.unscaledTime+2f;
  }

  void PlayVoice(string action){
   if(!voiceAnnounce || !sound) return;
   // Claim actions map to the pong text, self-draw to hu, and the two kong declarations to kong.
   // The text goes to the toast through ShowError, not to an audio clip.
   string key=action=="claim-discard"||action=="claim-added-kong-win" ? "PONG" : action=="declare-self-draw" ? "HU" : (action=="declare-concealed-kong"||action=="declare-added-kong") ? "KONG" : null;
   if(key!=null) ShowError(Lang.Get("VOICE_"+key));
  }

  void Click(){
   if(sound) audioSource.PlayOneShot(clickSound);
  }

  /// <summary>
  /// Full-width elements on the screen root grow by ExtraWidth. Elements at |x|≥650 move outward by
  /// half of it, either when they sit above y=-310 or when they are small. Children of a wide,
  /// short bar have their x scaled: with ExtraWidth 420, x=800 becomes 975.
  /// </summary>
  RectTransform Rect(string name,Transform parent,float x,float y,float w,float h){
   if(parent==content){
    if(Mathf.Abs(x)>=650f && (y>-310f || w<=280f && h<=60f)) x+=Mathf.Sign(x)*ExtraWidth*.5f;
    if(w>=1800f) w+=ExtraWidth;
   } else if(parent is RectTransform rect && rect.parent==content){
    if(rect.rect.width>=1800f && rect.rect.height<100f) x*=1f+ExtraWidth/1920f;
   }
   var rt=new GameObject(name,typeof(RectTransform)).GetComponent<RectTransform>();
   // All anchors and pivots sit at the centre, so x and y are offsets from the parent's centre.
   rt.SetParent(parent,false); rt.anchorMin=rt.anchorMax=rt.pivot=Vector2.one*.5f;
   rt.sizeDelta=new Vector2(w,h); rt.anchoredPosition=new Vector2(x,y); return rt;
  }

  Image Box(Transform p,float x,float y,float w,float h,Color color){
   var image=Rect("Panel",p,x,y,w,h).gameObject.AddComponent<Image>();
   // Sliced mode with the rounded sprite keeps the corner radius fixed at any box size.
   image.sprite=rounded; image.type=Image.Type.Sliced; image.color=color; return image;
  }

  Text Label(Transform p,string text,float x,float y,float w,float h,int size,Color color,TextAnchor align=TextAnchor.MiddleLeft,bool bold=false){
   var t=Rect(text,p,x,y,w,h).gameObject.AddComponent<Text>();
   // The CJK font is used only for Chinese and only when it loaded.
   t.font = Lang.Current=="zh"&&cjkFont ? cjkFont : font;
   t.text=text; t.fontSize=size; var bg=p.GetComponent<Image>();
   // On a light background (all channels above 0.6) the text turns dark so it stays readable,
   // whatever colour was asked for.
   bool lightChrome=bg && bg.color.r>.6f && bg.color.g>.6f && bg.color.b>.6f;
   t.color=lightChrome ? new Color(.18f,.12f,.31f) : color; t.alignment=align; t.fontStyle=bold?FontStyle.Bold:FontStyle.Normal;
   t.horizontalOverflow=HorizontalWrapMode.Wrap; t.verticalOverflow=VerticalWrapMode.Truncate;
   // Labels don't take raycasts, so they never block the buttons beneath them.
   t.raycastTarget=false; return t;
  }

  Button Button(Transform p,string text,float x,float y,float w,float h,Action action,bool primary=false){
   var box=Box(p,x,y,w,h,primary?new Color(.94f,.56f,.18f):new Color(.06f,.24f,.23f));
   var shadow=box.gameObject.AddComponent<Shadow>(); shadow.effectColor=new Color(.045f,.025f,.12f,.5f); shadow.effectDistance=new Vector2(0f,-5f);
   var button=box.gameObject.AddComponent<Button>();
   box.gameObject.AddComponent<LorvevanPressGuard>().Owner=this;
   var colors=button.colors;colors.highlightedColor=new Color(1.1f,1.08f,.98f);colors.pressedColor=new Color(.8f,.8f,.7f);colors.disabledColor=new Color(.5f,.5f,.5f,.5f);button.colors=colors;
   // The click sound plays before the button's action.
   button.onClick.AddListener(()=>{Click();action();});
   // Buttons narrower than 160 get a smaller font.
   Label(box.transform,text,0,0,w-18,h,w<160?18:23,primary?new Color(.08f,.1f,.09f):white,TextAnchor.MiddleCenter,true);
   return button;
  }

  InputField Input(Transform p,string value,string placeholder,float x,float y,float w,Action<string> changed){
   var box=Box(p,x,y,w,61,new Color(.055f,.025f,.1f));
   var field=box.gameObject.AddComponent<InputField>();
   var text=Label(box.transform,"",0,0,w-30,55,23,white);
   var hint=Label(box.transform,placeholder,0,0,w-30,55,23,muted);
   // Input is capped at 120 characters, and each change is passed on to the callback.
   field.textComponent=text; field.placeholder=hint; field.text=value; field.characterLimit=120;
   field.onValueChanged.AddListener(s=>changed(s));return field;
  }

  void ShowError(string s){
   // The profile status label, when present, also shows the message.
   if(profileStatus) profileStatus.text=s;
   if(!toast) return;
   // The message stays for 8 s, after which Update blanks the toast.
   toast.text=s;toastUntil=Time.unscaledTime+8;
  }

  // MARK: Rendering

  void Header(){
   // The bar is 1850 wide, so Rect widens it with the screen and spreads its children.
   var bar=Box(content,0,499,1850,58,new Color(.035f,.11f,.105f,.98f));
   Picture(bar.transform,Resources.Load<Texture2D>("Brand/Lorvevan"),-816,0,130,44);
   Label(bar.transform,Lang.MAHJONG,-626,0,240,38,20,white);
   // Mode, round wind and hand number of the current match.
   var matchState=game.State?["match"] as JObject;
   // The online mode also shows the room code, beside the round wind and hand number.
   if(matchState!=null) Label(bar.transform,(game.TutorialMode?Lang.MODE_GUIDE:game.Online?Lang.MODE_ONLINE+" · "+(string)game.State["code"]:Lang.MODE_AI)+"  /  "+Lang.Get("WIND_FMT",Wind((string)matchState["roundWind"]))+"  /  "+Lang.Get("HAND_FMT",matchState["handNumber"]),-70,0,620,40,17,gold,TextAnchor.MiddleCenter);
   // Show the currently rolled Joker tile on every client.
   var jokerFace=game.JokerFace;
   // The joker badge is drawn only when a joker face has been rolled.
   if(!string.IsNullOrEmpty(jokerFace)){
    var jg=Box(bar.transform,200,0,180,44,new Color(.55f,.18f,.08f,.95f));
    Label(jg.transform,"JOKER",-42,0,70,40,13,white,TextAnchor.MiddleRight,true);
    FaceCard(jg.transform,jokerFace,40,0,32,40,false);
   }
   timer=Label(bar.transform,"",450,0,155,36,16,gold,TextAnchor.MiddleCenter);
   // Match chatter is not useful while studying the tutorial, so its button is hidden.
   if(!TutorialActive) Button(bar.transform,Lang.BTN_CHAT,600,0,155,42,OpenChat);
   Button(bar.transform,Lang.BTN_SETTINGS,800,0,212,42,GameSettings);
   toast=Label(content,"",0,-505,1500,32,20,gold,TextAnchor.MiddleCenter);
   // Call label (Pong/Chow/Kong/Hu) shown briefly after a call
   if(tileCallText!=null&&Time.unscaledTime<tileCallUntil){
    var cc=Box(content,0,340,400,80,new Color(.08f,.03f,.14f,.95f));
    Label(cc.transform,tileCallText,0,0,380,70,42,gold,TextAnchor.MiddleCenter,true);
   }
  }

  public void Render(){
   // While dragging, dropping or pressing, the call only records that a render is owed; the
   // drag-ending methods render it later.
   if(!canvasRoot)return; if(dragging||dropPending||uiPressed){renderPending=true;return;}renderPending=false;
   if(content)Destroy(content.gameObject);
   content=Rect("Screen",canvasRoot,0,0,1920,1080);
   var state=game.State; ObserveSounds(state);
   if(game.State!=null) Header();
   else toast=Label(content,"",0,-495,1600,42,23,white,TextAnchor.MiddleCenter);
   // Keep open panels above the freshly built screen.
   if(guidePanel) guidePanel.SetAsLastSibling();
   if(modal) modal.SetAsLastSibling();
   if(state==null){
    if(guidePanel) Destroy(guidePanel.gameObject);
    // With no state, the dealing screen keeps control if active; otherwise the menu is drawn and
    // any intro stays on top.
    if(DealingActive) return; Menu(); if(introRoot) introRoot.SetAsLastSibling();return;
   }
   // A new state version clears the selection and rebuilds the 3D table; a version of -100 forces
   // the rebuild.
   if(renderedVersion!=(int?)state["version"]){selected=null;renderedVersion=(int?)state["version"]??0;RenderTable();}
   // Preparation is checked before the lobby, and the lobby before play.
   if(state["preparation"]!=null&&state["preparation"].Type!=JTokenType.Null){ Preparation(); return; }
   if(state["match"]==null||state["match"].Type == JTokenType.Null){ Lobby(); return; }
   // A failure while drawing play is only logged, so the result and reactions can still be drawn.
   try { Playing(); } catch(Exception e) { Debug.LogError("Playing crash: "+e.Message+"\n"+e.StackTrace); }
   // Show the settlement once the hand is no longer being played.
   string phase=null;
   try{ phase=(string)state["match"]?["phase"]; }catch{}
   // The result screen appears once the phase leaves playing, except in the tutorial.
   if(phase!=null&&phase!="playing"&&!TutorialActive) Result();
   DrawReactions();
  }

  void PlaySetup(){
   IllustratedMenu(true);
  }

  string CleanName(){
   // The name is trimmed and cut to 24 characters; a blank name gets the default.
   if(!string.IsNullOrWhiteSpace(playerName)) return playerName.Trim().Substring(0,Math.Min(24,playerName.Trim().Length));
   return "Pemain";
  }

  string Name(string id){
   // An id with no matching seat is shown as is.
   return game.State?["seats"]?.FirstOrDefault(s=>(string)s["id"]==id)?["name"]?.ToString() ?? id;
  }
 }
}
