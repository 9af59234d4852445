/*
 * Runs a guided table tutorial through one coach-mark overlay, and also offers a venue search
 * modal. DrawTutorial rebuilds the overlay for the current lesson or rule slide, and
 * TutorialUpdate moves its highlight and pointer onto the live target every frame. Rule slides run
 * as coroutines through RuleGuide, which sets the Guiding fields, redraws and then waits for
 * guideAccepted before a short hidden transition. Targets are found either among UI children of
 * content or in table.dynamicRoot, then projected into tutorialRoot space. The venue part builds a
 * modal whose city search or parsed location JSON is handed to FetchVenues.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
namespace SelvoTec{public partial class LorvevanApp:MonoBehaviour{string playerName="Pemain",roomCode="";bool sound=true,voiceAnnounce=true;int renderedVersion=-100;List<string> manualHandOrder=new();int manualHandNum=-1;Color gold=new Color(1,.83f,.35f),muted=new Color(.87f,.91f,1),white=new Color(.97f,.96f,1),panel=new Color(.18f,.12f,.38f,.98f);readonly string[] artKeys={"Battle","Online","Training","Options"};int buntutMoveStack=-1,buntutDestStack=-1;
/// <summary>
/// Each of these per-seat arrays has four slots, the same count as windNames.
/// </summary>
UnityEngine.UI.Button[] dealingSeatBtns=new UnityEngine.UI.Button[4];
RectTransform[]dealingSeatRects=new RectTransform[4];
UnityEngine.UI.Text[]dealingCountTexts=new UnityEngine.UI.Text[4];
UnityEngine.UI.Text[]dealingWindHud=new UnityEngine.UI.Text[4];
Queue<AudioClip>calls=new();
public string IntroPhase {get;private set;}="none";
static readonly string[]windNames={"TUNG","NAN","SHI","PEI"};
readonly Dictionary<string,int>pendingStars=new();
readonly Dictionary<string,HashSet<string>>pendingKudos=new();
readonly List<JObject>chatMessages=new();
readonly HashSet<string>mutedChat=new();readonly HashSet<string>blockedSeats=new();
readonly Dictionary<string,(string label,float until)>reactions=new();
/// <summary>
/// KudosIds/KudosLabels, ReactionIds/ReactionNames and ReportReasons/ReportLabels are parallel
/// pairs of six, matched by index.
/// </summary>
static readonly string[]KudosIds={"sportif","ramah","strategi","cepat","guru","komunikatif"};
static readonly string[]KudosLabels={"Sportif","Ramah","Strategi Jitu","Fast Player","Good Teacher","Komunikatif"};
static readonly string[]ReactionIds={"laugh","wow","angry","sad","clap","hello"};
static readonly string[]ReactionNames={"HAHA!","WOW!","KESEL!","HIKS...","HEBAT!","HALO!"};
static readonly string[]ReportReasons={"kasar","spam","sara","pelecehan","curang","lainnya"};
static readonly string[]ReportLabels={"Kasar","Spam","SARA","Pelecehan","Curang","Lainnya"};
// Guided table tutorial: one reusable coach-mark overlay.
public int TutorialStep{get;private set;}=-1;
/// <summary>
/// Tile id that lesson steps 0, 2 and 4 point at; it is compared against DragTile.TileId.
/// </summary>
string tutorialTile="9s:0";
/// <summary>
/// Eight titles indexed by TutorialStep 0–7; steps 1/2 and 3/4 share a lesson number as action and
/// follow-up, so six lessons span eight steps, and lessonMessages must stay the same length.
/// </summary>
readonly string[]lessonTitles={"01 / 06  •  BUANG TILE","02 / 06  •  COBA PONG","02 / 06  •  SETELAH PONG","03 / 06  •  COBA CHOW","03 / 06  •  SETELAH CHOW","04 / 06  •  BUNGA MILIKMU","05 / 06  •  HU PERTAMAMU","06 / 06  •  SIAP BERMAIN"};
readonly string[]lessonMessages={"Ini giliranmu. Sentuh tile yang ditunjuk, geser sedikit ke atas, lalu lepas.","PONG = tiga tile sama. Dua naga merahmu cocok dengan buangan WEN. Tekan PONG meskipun belum giliranmu.","PONG sudah terbuka. Setelah PONG, langsung buang satu tile tanpa mengambil dari kepala lagi. Geser tile yang ditunjuk.","CHOW = tiga angka berurutan dalam satu jenis, misalnya 2–3–4 bambu. YUNG membuang 4 bambu. Tekan CHOW.","CHOW sudah terbuka. Langsung buang satu tile tanpa mengambil dari kepala lagi. Angin dan naga tidak bisa dijadikan CHOW.","Sentuh bunga yang ditunjuk. Bunga 1 cocok dengan kursi Timur: +1 poin. Bunga dibuka dan diganti otomatis.","PONG naga +2, bunga kursi +1: cukup 3 poin. Tangan sudah lengkap. Tekan HU yang ditunjuk!","Berhasil! Kamu sudah membuang tile, membuka PONG dan CHOW, serta menang dengan HU. Coba satu babak bersama AI."};
/// <summary>
/// True while a RuleGuide slide is showing; it switches the overlay text source and makes
/// TutorialUpdate use RuleTarget instead of the step-based search.
/// </summary>
public bool Guiding {get;private set;}
public string GuideTitle=>guideTitle;
float guideScale=1,guideOpacity=.97f;
string venueCity="";
/// <summary>
/// Destroys any previous overlay first so only one root exists; the message box ignores raycasts so
/// touches still reach the table, and KELUAR exits without starting the AI game.
/// </summary>
void DrawTutorial(){if(tutorialRoot)Destroy(tutorialRoot.gameObject);tutorialRoot=Rect("Guided table tutorial",canvasRoot,0,0,1920,1080);var msg=Box(tutorialRoot,0,330,900,150,new Color(.025f,.1f,.095f,.96f));msg.raycastTarget=false;Label(msg.transform,Guiding?guideTitle:lessonTitles[TutorialStep],-70,48,705,30,20,gold,TextAnchor.MiddleLeft,true);tutorialMessage=Label(msg.transform,Guiding?guideText:lessonMessages[TutorialStep],0,-13,836,88,24,white,TextAnchor.MiddleLeft,false);Button(msg.transform,"KELUAR",368,48,130,34,()=>ExitTutorial(false),false);
// Info slides: an explicit continue button; lessons advance on the real action.
if(Guiding&&guideAction==null)Button(msg.transform,"LANJUT ▶",368,-13,130,42,()=>guideAccepted=true,false);
// Step 7 is the finish screen: it returns before the marker, arrow and touch target are built,
// which is why TutorialUpdate also stops early at step 7.
if(!Guiding&&TutorialStep==7){Button(tutorialRoot,"COBA BERSAMA AI",0,192,450,62,()=>ExitTutorial(true),true);Button(tutorialRoot,"KEMBALI KE MENU",0,115,450,54,()=>ExitTutorial(false),false);return;}
// Target cue: halo + edges + bouncing pointer, re-positioned to each new target by TutorialUpdate.
tutorialMarker=Rect("Tutorial target highlight",tutorialRoot,0,0,90,100);var halo=tutorialMarker.gameObject.AddComponent<Image>();halo.color=new Color(1,.75f,.22f,.08f);halo.raycastTarget=false;
// Four 4-pixel gold bars frame the marker: z>0 gives a full-width horizontal bar on the top or
// bottom edge, otherwise a full-height vertical bar on the left or right; e.g. (0,.5,1,0) anchors
// at y=1, the top edge. The first anchor assignment is overwritten in both branches.
foreach(var e in new[] {new Vector4(0,.5f,1,0),new Vector4(0,-.5f,1,0),new Vector4(.5f,0,0,1),new Vector4(-.5f,0,0,1)}){var edge=Box(tutorialMarker,0,0,1,1,gold);edge.raycastTarget=false;var r=edge.rectTransform;r.anchorMin=r.anchorMax=new Vector2(.5f+e.x,.5f+e.y);if(e.z>0){r.anchorMin=new Vector2(0,.5f+e.y);r.anchorMax=new Vector2(1,.5f+e.y);r.sizeDelta=new Vector2(0,4);}else{r.anchorMin=new Vector2(.5f+e.x,0);r.anchorMax=new Vector2(.5f+e.x,1);r.sizeDelta=new Vector2(4,0);}}
// Drag steps 0, 2 and 4 say swipe up; every other target says touch here.
tutorialArrow=Rect("Tutorial animated pointer",tutorialRoot,0,0,230,125);var arrow=Rect("Pointer arrow",tutorialArrow,0,0,48,48).gameObject.AddComponent<LorvevanPointerArrow>();arrow.color=gold;arrow.raycastTarget=false;Label(tutorialArrow,(!Guiding&&(TutorialStep==0||TutorialStep==2||TutorialStep==4))?"GESER KE ATAS":"SENTUH DI SINI",0,59,230,34,17,white,TextAnchor.MiddleCenter,true);
// An invisible button laid over the target, made only for rule slides and step 5; touches are
// ignored during a transition, while the game is busy or awaiting input, or while a modal is open.
// On a slide it sends guideAction to the game if there is one, then accepts the slide; in step 5
// it only sets flowerTouched.
flowerTarget=null;if(Guiding||TutorialStep==5){flowerTarget=Button(tutorialRoot,"",0,0,100,100,()=>{if(tutorialTransition||game.Busy||game.InputPending||modal)return;if(Guiding){if(guideAction!=null)game.Action(guideAction);guideAccepted=true;return;}flowerTouched=true;},false);flowerTarget.gameObject.name=Guiding?"Tutorial rule touch":"Tutorial flower touch";flowerTarget.GetComponent<Image>().color=Color.clear;}}
/// <summary>
/// Exits when the game has no state and nothing is pending; otherwise hides the cue while busy, in
/// a modal or in transition, and re-raises the overlay to the top sibling so later-drawn content
/// cannot cover it.
/// </summary>
void TutorialUpdate() {if(!TutorialActive)return;if(game.State==null&&!game.Busy&&!tutorialTransition){ExitTutorial(false);return;}if(!tutorialRoot||(!Guiding&&TutorialStep==7))return;bool show=!tutorialTransition&&!modal&&!game.Busy;tutorialMarker.gameObject.SetActive(show);tutorialArrow.gameObject.SetActive(show);if(flowerTarget)flowerTarget.gameObject.SetActive(show);if(!show)return;tutorialRoot.SetAsLastSibling();
// Default size when the target supplies none, as for the 3D flower in step 5.
Vector2 pos=Vector2.zero,size=new Vector2(105,110);bool found=false;
if(Guiding){found=RuleTarget(out pos,out size);}
else if(TutorialStep==0||TutorialStep==2||TutorialStep==4){var tile=content.GetComponentsInChildren<DragTile>().FirstOrDefault(t=>t.TileId==tutorialTile);if(tile){var tr=(RectTransform)tile.transform;RectTransformUtility.ScreenPointToLocalPointInRectangle(tutorialRoot,RectTransformUtility.WorldToScreenPoint(null,tr.position),null,out pos);size=tr.rect.size+Vector2.one*14;found=true;}}
else if(TutorialStep==5){var target=table.dynamicRoot.Find("flower:p0:0");if(target){RectTransformUtility.ScreenPointToLocalPointInRectangle(tutorialRoot,(Vector2)table.Camera.WorldToScreenPoint(target.position+Vector3.up*.12f),null,out pos);found=true;}}
else{string label=TutorialStep==1?"PONG":TutorialStep==3?"CHOW":"HU";var b=content.GetComponentsInChildren<Button>().FirstOrDefault(x=>x.GetComponentInChildren<Text>()?.text==label);if(b){var r=(RectTransform)b.transform;RectTransformUtility.ScreenPointToLocalPointInRectangle(tutorialRoot,RectTransformUtility.WorldToScreenPoint(null,r.position),null,out pos);size=r.rect.size+Vector2.one*14;found=true;}}
// Hides the cue when the target is not on screen yet, such as a button not drawn yet.
tutorialMarker.gameObject.SetActive(found);tutorialArrow.gameObject.SetActive(found);if(!found)return;
// The arrow sits above the target's top edge by 58 units and bobs ±12 on unscaled time; e.g.
// height 110 gives a centre offset of 55+58=113, swinging between 101 and 125. The touch target
// copies the highlight rect.
tutorialMarker.anchoredPosition=pos;tutorialMarker.sizeDelta=size;tutorialArrow.anchoredPosition=pos+new Vector2(0,size.y*.5f+58+Mathf.Sin(Time.unscaledTime*4)*12);if(flowerTarget){var fr=(RectTransform)flowerTarget.transform;fr.anchoredPosition=pos;fr.sizeDelta=size;}}
/// <summary>
/// The first loop also ends if the tutorial is closed; the second waits until the game settles
/// after the sent action, then hides the cue for 0.65 real-time seconds before clearing the guide
/// state.
/// </summary>
IEnumerator RuleGuide(string title,string text,string kind,string id,JObject action=null){Guiding=true;guideTitle=title;guideText=text;guideKind=kind;guideId=id;guideAction=action;guideAccepted=false;Render();DrawTutorial();while(TutorialActive&&!guideAccepted)yield return null;while(game.Busy||game.InputPending)yield return null;tutorialTransition=true;yield return new WaitForSecondsRealtime(.65f);tutorialTransition=false;Guiding=false;guideAction=null;}
/// <summary>
/// Walks the seats p0–p3 in turn order, then a head draw sent as a real action, then points at the
/// drawn hand tile.
/// </summary>
IEnumerator TutorialTableRules(){
yield return RuleGuide("ARAH GILIRAN: BERLAWANAN JARUM JAM","Mulai dari Timur (dealer). Kamu duduk Timur di contoh ini. Sentuh avatarmu, lalu ikuti penunjuk berkeliling meja.","seat","p0");
yield return RuleGuide("TIMUR → SELATAN","Sesudah Timur, giliran Selatan di kananmu: PAN. Putaran pemain dari bawah menuju kanan, atas, lalu kiri.","seat","p1");
yield return RuleGuide("SELATAN → BARAT","Sesudah PAN, giliran Barat di seberang: WEN. Panah mengikuti giliran pemain, bukan arah pengambilan dinding.","seat","p2");
yield return RuleGuide("BARAT → UTARA → TIMUR","Sesudah WEN, giliran Utara di kiri: YUNG, lalu kembali kepadamu. Urutan normal ini bisa dipotong oleh klaim PONG/KONG atau HU.","seat","p3");
yield return RuleGuide("AMBIL BIASA DARI KEPALA","Pada giliran biasa, ambil satu tile dari KEPALA dinding, lalu buang satu. Sentuh ujung yang ditunjuk untuk mengambil tile sungguhan.","head",null,new JObject{["type"]="draw"});
yield return RuleGuide("AMBIL → SUSUN → BUANG","Tile baru sudah masuk tangan. Di meja fisik kamu mengambilnya sendiri; game biasanya mengambil otomatis. Dealer mulai dengan 14 tile, jadi buang dulu.","hand","9s:0");
}
/// <summary>
/// Loads the flower example, then alternates head or tail touches that send draw or replace-flower
/// actions with hand slides that point at each drawn tile.
/// </summary>
IEnumerator TutorialFlowerRules(){
yield return TutorialLoad("Flower");
yield return RuleGuide("CONTOH: TERAMBIL BUNGA","Sekarang coba giliran lain. Sentuh KEPALA untuk mengambil tile. Ujung kepala berubah mengikuti tile yang sudah terambil.","head",null,new JObject{["type"]="draw"});
yield return RuleGuide("BUKA BUNGA DI DEPANMU","Ini bunga, bukan tile untuk CHOW/PONG/pasangan. Di meja fisik, umumkan bunga dan letakkan terbuka di area milikmu, bukan di buangan tengah.","hand","plum:0");
yield return RuleGuide("GANTI BUNGA DARI BUNTUT","Sentuh BUNTUT, ujung berlawanan dari kepala. Bunga akan dibuka dan tile penggantinya diambil dari sini. Pengganti KONG juga dari buntut.","tail",null,new JObject{["type"]="replace-flower"});
yield return RuleGuide("PENGGANTINYA BUNGA LAGI?","Penggantinya ternyata bunga musim! Buka juga, lalu ambil lagi dari buntut. Ulangi sampai mendapat tile biasa; belum perlu membuang.","hand","winter:0");
yield return RuleGuide("AMBIL PENGGANTI SEKALI LAGI","Sentuh ujung BUNTUT yang sekarang. Kepala tetap untuk ambil biasa. Dalam permainan game, pembukaan dan penggantian bunga ini otomatis.","tail",null,new JObject{["type"]="replace-flower"});
yield return RuleGuide("SEKARANG BOLEH MEMBUANG","Penggantinya sudah tile biasa. Dua bunga terbuka di area milikmu, lalu kamu melanjutkan giliran dengan membuang satu tile.","hand","9s:0");
}
// Resolve a rule target to the matching live on-table object, in this
// overlay's canvas coordinates (real seats, hand tiles, real wall stacks).
bool RuleTarget(out Vector2 pos,out Vector2 size){
// Perspective marks targets that live in the 3D table and need the table camera for projection.
pos=Vector2.zero;size=new Vector2(110,110);Transform t=null;bool perspective=false;
// Seat avatars are located by the name pattern "Seat avatar " plus the id.
if(guideKind=="seat")t=content.Find("Seat avatar "+guideId);
else if(guideKind=="hand"){var tile=content.GetComponentsInChildren<DragTile>().FirstOrDefault(q=>q.TileId==guideId);if(tile){t=tile.transform;size=((RectTransform)t).rect.size+Vector2.one*14;}}
else{string tileId=guideKind=="head"||guideKind=="tail"?"wall:"+(string)game.State?["wallLayout"]?[guideKind=="head"?"headSlot":"tailSlot"]:guideId;t=table.dynamicRoot.Find(tileId);perspective=true;size=new Vector2(95,90);}
// For head or tail, the wall object id is "wall:" plus headSlot or tailSlot from the game state's
// wallLayout, so the cue follows the wall end as tiles are taken. 3D targets are lifted 0.13 up
// before projecting through the table camera; UI targets use a null camera as screen-space overlay
// elements.
if(!t)return false;Vector2 sp=perspective?(Vector2)table.Camera.WorldToScreenPoint(t.position+Vector3.up*.13f):(Vector2)RectTransformUtility.WorldToScreenPoint(null,t.position);
// Converts the screen point into tutorialRoot local coordinates, the space the marker is
// positioned in.
RectTransformUtility.ScreenPointToLocalPointInRectangle(tutorialRoot,sp,null,out pos);return true;}
/// <summary>
/// Banner under the main content whose button opens the venue modal.
/// </summary>
void DrawVenueInvite(){var invite=Box(content,0,-326,890,94,new Color(.025f,.14f,.13f,.98f));
Label(invite.transform,"LANJUT SERUNYA DI MEJA SUNGGUHAN",-125,18,560,27,19,gold,TextAnchor.MiddleLeft,true);
Label(invite.transform,"Tempat Mahjong, jarak, dan harga di LORVEVAN.",-125,-17,560,28,19,white);
Button(invite.transform,"CARI TEMPAT",300,0,240,57,OpenVenues,true);}
/// <summary>
/// Each opening increments venueRequest and clears venueBusy before the controls are built.
/// </summary>
public void OpenVenues(){var m=Modal("MAIN MAHJONG DI DEKATMU");venueRequest++;venueBusy=false;
Label(m,"Izinkan lokasi untuk mencari dalam radius 50 km, atau pilih kota.\nLokasi hanya dipakai untuk pencarian ini, tidak disimpan.",0,216,810,64,21,white);
Button(m,"GUNAKAN LOKASI",0,148,810,53,RequestVenueLocation,true);
// Typing writes straight into venueCity, so the city is kept the next time the modal opens.
Input(m,venueCity,"Kota, misalnya Tangerang",-105,85,595,s=>venueCity=s);
// A city search passes a JObject holding only "city" to FetchVenues.
Button(m,"CARI",312,85,180,55,()=>StartCoroutine(FetchVenues(new JObject{["city"]=venueCity})),false);
venueStatus=Label(m,"Pilih lokasi atau kota untuk melihat rekomendasi.",0,33,810,36,18,muted);
// Empty container that FetchVenues results are drawn into; the bottom button opens the business
// sign-up page.
venueResults=Rect("Venue results",m,0,-128,810,280);Button(m,"PUNYA TEMPAT? DAFTAR LORVEVAN BISNIS",0,-303,810,46,()=>Application.OpenURL("https://venue-finder.example/business/"),false);}
/// <summary>
/// Opens a browser page for location permission and points the user to city search as an
/// alternative.
/// </summary>
void RequestVenueLocation(){venueStatus.text="Windows: izin lokasi dibuka di browser. Di sini Anda juga bisa mencari kota.";Application.OpenURL("https://venue-finder.example/public/mahjong-nearby.html");}
/// <summary>
/// Does nothing without a status label; a payload containing "error" or JSON that fails to parse
/// only updates the status, and otherwise the whole parsed object goes to FetchVenues.
/// </summary>
public void OnVenueLocation(string json){if(!venueStatus)return;try{var l=JObject.Parse(json);if(l["error"]!=null){venueStatus.text="Lokasi tidak tersedia/diizinkan. Anda tetap bisa mencari kota.";return;}StartCoroutine(FetchVenues(l));}catch{venueStatus.text="Lokasi belum tersedia. Silakan cari kota.";}}
}
}
