/*
 * Builds the lobby panel, the in-round action UI and the 3D tile layout from the JSON state in
 * game.State. Lobby and Playing draw 2D widgets into content, and each action button sends its
 * prepared JObject back through game.Action. RenderTable places tiles on the table scene between
 * BeginLayout and EndLayout, with seats counted from the local player's index in the turn order.
 * SortKey orders faces for hands and revealed tiles, and a manual hand order persists between
 * renders until the hand number changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jint;
using Jint.Runtime.Interop;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.UI;
namespace SelvoTec{
public partial class LorvevanApp:MonoBehaviour{
 /// <summary>
 /// Row i sits at y=63-i*58, so seat 0 is at 63 and seat 3 at -111. For the owner, occupied rows
 /// other than their own shift left by 50 and narrow to 510 to leave room for the kick button at
 /// x=260.
 /// </summary>
 void Lobby(){var d=game.State;var p=Box(content,0,0,790,685,panel).transform;Label(p,Lang.LOBBY_TITLE,0,279,670,40,19,gold);Label(p,(string)d["code"],0,208,670,78,66,white,TextAnchor.MiddleCenter,true);Label(p,Lang.LOBBY_HINT,0,140,680,40,23,muted);
  int i=0;bool owner=(bool)d["isOwner"];foreach(var seat in(JArray)d["seats"]){bool occ=(bool)seat["occupied"];bool self=(string)seat["id"]==(string)d["you"];
   Label(p,$"0{i+1}     {(occ?(string)seat["name"]:Lang.SEAT_EMPTY)}",owner&&occ&&!self?-50:0,63-i*58,owner&&occ&&!self?510:610,48,27,white,TextAnchor.MiddleLeft);
   // The id is copied into a local so each kick lambda keeps its own seat's id.
   if(owner&&occ&&!self){string id=(string)seat["id"];Button(p,Lang.BTN_KICK,260,63-i*58,90,42,()=>game.Kick(id));}i++;}
  if(owner)Button(p,Lang.BTN_START_MATCH,0,-243,670,65,game.StartMatch,true);else Label(p,Lang.LOBBY_WAIT,0,-243,660,60,25,gold);
  Button(content,Lang.BTN_BACK,-775,-424,180,55,ConfirmLeave);}
 void Playing(){var s=game.State;var m=s["match"];var cur=m["currentRound"];var you=(string)s["you"];string active=(string)cur["activePlayerId"];
  var order=((JArray)cur["playerOrder"]).Select(v=>v.ToString()).ToArray();int me=Array.IndexOf(order,you);
  DrawRoundPlayers(s,m,cur,order,me);
  var legal=cur["legalActions"];bool canDiscard=legal["discardTileIds"].Any();
  // The hint falls through discard, then claim, then waiting on the active player, but any
  // non-null huHint replaces all three with the eligible or low-points message.
  DrawPhysicalHandInput(cur);string hint=canDiscard?Lang.HINT_DISCARD:legal["claimOptions"].Any()?Lang.HINT_CLAIM:Lang.Get("HINT_WAITING",Name(active));JToken hints=s["huHint"];if(hints!=null&&hints.Type!=JTokenType.Null)hint=(bool)hints["eligible"]?Lang.HINT_HU_OK:Lang.Get("HINT_HU_LOW",hints["points"]);
  Label(content,hint,0,-440,1240,36,24,new Color(.12f,.10f,.08f),TextAnchor.MiddleCenter,true);
  Button(content,Lang.BTN_GUIDE,-820,-205,225,42,()=>ToggleGuide(true)).GetComponentInChildren<Text>().fontSize=17;DrawAdvice();DrawFlowerOwners(s,order,me);DrawLivePoints();
  var actions=new List<(string,JObject)>();
  if(legal["selfDrawAnalysis"].Type!=JTokenType.Null)actions.Add((Lang.ACTION_HU,new JObject{["type"]="declare-self-draw"}));
  // Claim kinds are upper-cased, with WIN renamed HU and PUNG renamed PONG, then followed by the
  // face part of each tile id, so "5m:2" contributes "5m". A claim during an added-kong window
  // becomes a claim-added-kong-win rather than a plain discard claim.
  foreach(var o in(JArray)legal["claimOptions"]){string kind=((string)o["kind"]).ToUpperInvariant();if(kind=="WIN")kind="HU";if(kind=="PUNG")kind="PONG";string cards=string.Join(" ",((JArray)o["handTileIds"]).Select(x=>x.ToString().Split(':')[0]));actions.Add((kind+" "+cards,new JObject{["type"]=(string)cur["claimWindow"]?["kind"]=="added-kong"?"claim-added-kong-win":"claim-discard",["option"]=o.DeepClone()}));}
  foreach(var o in(JArray)legal["concealedKongOptions"])actions.Add((Lang.KONG_CONCEALED,new JObject{["type"]="declare-concealed-kong",["tileIds"]=o["tileIds"].DeepClone()}));
  foreach(var o in(JArray)legal["addedKongOptions"])actions.Add((Lang.KONG_ADDED,new JObject{["type"]="declare-added-kong",["meldIndex"]=o["meldIndex"],["tileId"]=o["tileId"]}));
  // Pass is only offered when there is at least one claim option to decline.
  if((bool)legal["canPassClaim"]&&((JArray)legal["claimOptions"]).Any())actions.Add((Lang.ACTION_PASS,new JObject{["type"]="pass-claim"}));
  // Button width is at most 210 and shrinks so all buttons fit in 1180, for example 7 actions give
  // about 168.6 each, and buttons are centred around x=0 with 8 units between them. Only the
  // label's first word becomes the caption, and labels starting with "HU" get the highlighted
  // style.
  for(int i=0;i<actions.Count;i++){var action=actions[i];float width=Mathf.Min(210,1180f/actions.Count);var b=Button(content,action.Item1.Split(' ')[0],(i-(actions.Count-1)/2f)*(width+8),-100,width,125,()=>game.Action(action.Item2),action.Item1.StartsWith("HU"));
    b.interactable=!TutorialActive||TutorialAllows(action.Item2);var text=b.GetComponentInChildren<Text>();text.rectTransform.anchoredPosition=new Vector2(0,43);text.rectTransform.sizeDelta=new Vector2(width-12,34);
    // Claim buttons show the hand tiles plus the tile being claimed from the claim window, while
    // concealed kongs show their tileIds and added kongs their single tileId.
    var faces=new List<string>();var data=action.Item2;if(data["option"]!=null){faces.AddRange(((JArray)data["option"]["handTileIds"]).Select(v=>v.ToString().Split(':')[0]));var src=(string)cur["claimWindow"]?["tileId"];if(src!=null)faces.Add(src.Split(':')[0]);}
    else if(data["tileIds"]!=null)faces.AddRange(((JArray)data["tileIds"]).Select(v=>v.ToString().Split(':')[0]));else if(data["tileId"]!=null)faces.Add(((string)data["tileId"]).Split(':')[0]);
    // Mini tiles are spaced 46 apart and centred inside the button.
    for(int card=0;card<faces.Count;card++)FaceCard(b.transform,faces[card],(card-(faces.Count-1)/2f)*46,-17,42,64);}}
 /// <summary>
 /// Suited faces such as "3p" get a suit base (m 0, p 10, others 20) plus the digit, so "3p" gives
 /// 13. Honours get 40 plus their index in "ESWNCFP", so "C" gives 44, and an unlisted face gives
 /// 39.
 /// </summary>
 int SortKey(string f){if(f.Length==2&&char.IsDigit(f[0]))return (f[1]=='m'?0:f[1]=='p'?10:20)+f[0]-'0';return 40+"ESWNCFP".IndexOf(f);}
 /// <summary>
 /// Any value other than E, S or W is shown as north.
 /// </summary>
 string Wind(string w)=>w=="E"?Lang.WIND_E:w=="S"?Lang.WIND_S:w=="W"?Lang.WIND_W:Lang.WIND_N;
 void RenderTable(){
  try{
  // In preparation only seats, the machine state and a full 144-slot wall are drawn. Otherwise
  // nothing is laid out unless a current round exists.
  var s=game.State;bool rest=s["preparation"]!=null&&s["preparation"].Type!=JTokenType.Null;var match=s["match"];var r=match!=null&&match.Type!=JTokenType.Null?match["currentRound"]:null;if(!rest&&(r==null||r.Type==JTokenType.Null))return;
  var order=((JArray)(rest?s["preparation"]["order"]:r["playerOrder"])).Select(v=>v.ToString()).ToArray();int me=Array.IndexOf(order,(string)s["you"]);
  var seatProfiles=order.Select(id=>{var seat=((JArray)s["seats"]).FirstOrDefault(v=>(string)v["id"]==id);return new TableScene.SeatInfo{name=seat!=null?(string)seat["name"]:"",bot=seat!=null&&(bool?)seat["bot"]==true,gender=seat!=null?(string)seat["gender"]:null};}).ToArray();
  string ownCharacter=profile.Gender=="perempuan"?"FEMALE":"MALE";
  table.UpdateCharacterSeats(seatProfiles,me,ownCharacter);
  table.MachineState(rest?s["preparation"]:null,me,Array.FindIndex(order,id=>(string)s["seats"].First(seat=>(string)seat["id"]==id)["wind"]=="E"));
  table.BeginLayout();
  var layout=s["wallLayout"] as JObject;int[] wall=!rest?(layout?["remainingSlots"]?.Select(v=>(int)v).ToArray()??new int[0]):Enumerable.Range(0,144).ToArray();table.Wall(wall,me);
  if(rest){table.EndLayout();return;}
  var discard=r["discardPile"];int perRow=discard.Count()>50?12:10;int di=0;
  // Each discard is keyed by its tile id and positioned by its index in the pile.
  foreach(var tile in discard){table.Place("discard:"+(string)tile["id"],(string)tile["face"],table.DiscardPosition(di),Quaternion.Euler(90,0,0),false,.81f,true);di++;}
  // rel 0 is the local player, and higher rel walks the turn order from there, wrapping modulo 4.
  for(int rel=0;rel<4;rel++){string owner=order[(me+rel)%4];var melds=r["melds"][owner];var flowers=s["flowersByPlayer"]?[owner] as JArray;int flowerCount=flowers?.Count??0;
   // Each meld takes its tile count, or 4 when it has no tiles array, plus one gap slot. Flowers
   // add their count and one gap. For example, two pungs and two flowers give (3+1)+(3+1)+2+1=11.
   int beamWidth=melds.Sum(m=>(m["tiles"]?.Count()??4)+1)+flowerCount+(flowerCount>0?1:0);
   int length=rel==0?0:((int?)r["otherHandCounts"][owner]??0);
   // The local seat also counts its own hand so the whole row centres together. Slot i sits at
   // (i-(total-1)/2)*0.36, so with total 14, slot 0 is at -2.34.
   int total=beamWidth+length+(rel==0?r["ownHand"].Count():0);int i=0;
   if(flowerCount>0){
    for(int fi=0;fi<flowerCount;fi++){float off=(i-(total-1)/2f)*.36f;table.Place($"flower:{owner}:{fi}",(string)flowers[fi]["face"],table.SeatPosition(rel,off),Quaternion.Euler(90,rel==1||rel==3?90:0,0),false,.82f);i++;}
    i++;
   }
   foreach(var meld in melds){var tiles=meld["tiles"];int count=tiles?.Count()??4;
    // Melds without a tiles array are drawn as four face-down "E" tiles flipped to -90.
    for(int t=0;t<count;t++){float off=(i-(total-1)/2f)*.36f;table.Place($"meld:{owner}:{i}",tiles!=null?(string)tiles[t]["face"]:"E",table.SeatPosition(rel,off),Quaternion.Euler(tiles==null?-90:90,rel==1||rel==3?90:0,0),tiles==null,.82f);i++;}
    i++;
   }
   var revealedHands=game.State["revealedHands"] as JObject;var revealed=revealedHands?[owner] as JArray;
   bool openHand=revealed!=null&&revealed.Count>0;
   // Revealed hands of other seats are sorted by SortKey and placed after that seat's melds.
   // Otherwise otherHandCounts face-down tiles fill those slots.
   if(openHand&&rel!=0){var tiles=revealed.OrderBy(t=>SortKey((string)t["face"])).ToArray();
    for(int t=0;t<tiles.Length;t++){float off=(i+t-(total-1)/2f)*.36f;table.Place($"revealed:{owner}:{t}",(string)tiles[t]["face"],table.SeatPosition(rel,off),Quaternion.Euler(90,rel==1||rel==3?90:0,0),false,.82f);}
   }else if(!openHand||rel!=0){
    for(int n=0;n<length;n++){float off=(i+n-(total-1)/2f)*.36f;table.Place($"hidden:{rel}:{n}","E",table.SeatPosition(rel,off),Quaternion.Euler(0,rel==2?180:rel==1?-90:90,0),true,.75f);}
   }}
  // Chicken mode and the tutorial re-sort the hand on every render, while other modes keep the
  // player's manual order.
  bool chicken=((string)s["ruleMode"])=="chicken"||TutorialActive;
  // A new hand number discards the previous hand's manual order.
  int newNum=(int)match["handNumber"];if(newNum!=manualHandNum){manualHandOrder.Clear();manualHandNum=newNum;}
  JArray hand;
  if(chicken){hand=new JArray(r["ownHand"].OrderBy(t=>SortKey((string)t["face"])).ThenBy(t=>(string)t["id"]).ToArray());}
  else{
   var curIds=new HashSet<string>(r["ownHand"].Select(t=>(string)t["id"]));
   // Ids no longer in hand are dropped. An empty order is then seeded in sorted order, and newly
   // drawn tiles are appended at the end.
   manualHandOrder.RemoveAll(id=>!curIds.Contains(id));
   if(manualHandOrder.Count==0){foreach(var t in r["ownHand"].OrderBy(t=>SortKey((string)t["face"])).ThenBy(t=>(string)t["id"])){manualHandOrder.Add((string)t["id"]);}}
   else{foreach(var t in r["ownHand"]){var id=(string)t["id"];if(!manualHandOrder.Contains(id))manualHandOrder.Add(id);}}
   var tileMap=r["ownHand"].ToDictionary(t=>(string)t["id"],t=>t);
   hand=new JArray(manualHandOrder.Select(id=>tileMap[id]).ToArray());
  }
  int ownFlowers=(s["flowersByPlayer"]?[(string)s["you"]] as JArray)?.Count??0;
  int leftBeam=r["melds"][(string)s["you"]].Sum(v=>(v["tiles"]?.Count()??4)+1)+ownFlowers+(ownFlowers>0?1:0);
  // Hand tiles start after the local melds and flowers and are tilted 25 degrees toward the
  // camera.
  for(int i=0;i<hand.Count;i++){float off=(leftBeam+i-(leftBeam+hand.Count-1)/2f)*.36f;table.Place("hand:"+(string)hand[i]["id"],(string)hand[i]["face"],table.SeatPosition(0,off),Quaternion.Euler(25,0,0),false,.82f);}
  table.EndLayout();
  }catch(Exception e){Debug.LogError("RenderTable crash: "+e.Message+"\n"+e.StackTrace);}}
 /// <summary>
 /// Layers a shadow, a body, an inner face and a plate, then adds the face texture on top. When
 /// hidden, the plate takes the body colour instead, and the body rect is returned.
 /// </summary>
 RectTransform FaceCard(Transform parent,string face,float x,float y,float w,float h,bool hidden=false){
  var sh=Box(parent,x+3,y-6,w+3,h,new Color(0,0,0,.26f));sh.raycastTarget=false;sh.pixelsPerUnitMultiplier=2;
  var b=Box(parent,x,y,w,h,new Color(.25f,.10f,.44f));b.pixelsPerUnitMultiplier=2;
  var inner=Box(b.transform,0,5,w,h-7,new Color(.84f,.88f,.83f));inner.raycastTarget=false;inner.pixelsPerUnitMultiplier=2;
  var plate=Box(b.transform,-1,9,w-3,h-13,new Color(1,.99f,.94f));plate.raycastTarget=false;plate.pixelsPerUnitMultiplier=2;
  if(!hidden){var raw=Rect(face,b.transform,-1,10,w-10,h-22).gameObject.AddComponent<RawImage>();raw.texture=Resources.Load<Texture2D>("Faces/"+face);raw.raycastTarget=false;}
  else plate.color=new Color(.25f,.10f,.44f);
  return b.rectTransform;}
 /// <summary>
 /// Suited faces keep their digit and append a suit word, so "3p" gives "3 Lingkaran". Honours map
 /// to names, and unknown faces are returned unchanged.
 /// </summary>
 string FaceName(string f){if(f.Length==2&&char.IsDigit(f[0]))return f[0]+(f[1]=='m'?" Karakter":f[1]=='p'?" Lingkaran":" Bambu");return f=="E"?"Timur":f=="S"?"Selatan":f=="W"?"Barat":f=="N"?"Utara":f=="C"?"Naga merah":f=="F"?"Naga hijau":f=="P"?"Naga putih":f;}
}}
