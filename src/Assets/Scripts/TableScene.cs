/*
 * Builds and animates a 3D mahjong table in Unity. Build sets up the camera, lights, room, table,
 * characters and the machine, then shows a preview layout. Layout runs BeginLayout, then Place
 * calls made directly or through Wall and Hidden, then EndLayout. Pieces are keyed by string and
 * reused, so each new layout retargets their TileMotion instead of recreating them, and EndLayout
 * destroys any piece that was not placed. MachineState turns a preparation token into the idle,
 * ready, rolling or playing phase. LateUpdate then poses the lid, slot covers, collected tiles,
 * wall, deal and dice from the seconds since rolling began, while Update eases the camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using SelvoTec.Cast;
namespace SelvoTec {
/// <summary>3D table scene: camera, lighting, room, characters, tile placement and the automatic
/// machine's shuffle-roll-deal cycle.  Server snapshots remain the authority.</summary>
public class TableScene : MonoBehaviour {
 /// <summary>
 /// dice holds the two die roots under the lid. doors holds one slot cover per side, with index
 /// 0..3 at -z, +x, +z and -x.
 /// </summary>
 Transform[] dice = new Transform[2], doors = new Transform[4];
 /// <summary>
 /// Each die has nine pips in a 3x3 grid, indexed y*3+x. Index 4 is the centre, 0/8 and 2/6 are the
 /// two diagonals, and 3/5 are the middles of the centre row.
 /// </summary>
 List<Transform>[] pips = new List<Transform>[2];
 Transform machineLid, ghostRoot;
 Material machineBlack, machineLight, diceWhite, diceInk;
 /// <summary>
 /// ghosts and ghostStarts are parallel lists: ghostStarts[i] is where ghosts[i] begins its
 /// collection flight.
 /// </summary>
 List<Transform> ghosts=new List<Transform>();
 List<Vector3> ghostStarts=new List<Vector3>();
 AudioSource machineAudio,tileAudio; AudioClip machineClip;
 float rollingStartRealtime;
 /// <summary>
 /// Uses real time, so a changed timeScale does not stretch the sequence. The value is -1 in every
 /// phase except rolling.
 /// </summary>
 public float MachineSeconds=>MachinePhase=="rolling"?Time.realtimeSinceStartup-rollingStartRealtime:-1;
 /// <summary>
 /// lastDealBeat stops the deal click from replaying within one 0.2 s beat.
 /// </summary>
 float lastMachineT=-1; int lastDealBeat=-1;
 /// <summary>
 /// machineEnd holds the server's "until" value and tells a new roll from a repeated one.
 /// machineOwn and machineDealer are seat indices used to turn deal order into table seats.
 /// </summary>
 long machineEnd; int machineOwn,breakStack,machineDealer; bool wasPlaying;
 readonly Vector3[] dieHomes={new Vector3(-.24f,.15f,.08f),new Vector3(.24f,.15f,.08f)};
 int[] firstDice={1,1},secondDice={1,1};
 public string MachinePhase{get;private set;}="idle"; public bool MachineSound=true;
 public bool tutorialDrivesDice;
 /// <summary>
 /// throwOrigin is used once, as the start point of the next newly created discard, and is then
 /// cleared.
 /// </summary>
 public Transform dynamicRoot; Material ivory,jade,brass; GameObject tilePrefab; Vector3? throwOrigin;
 /// <summary>
 /// Stays .376 unless Build takes it from the top of a plain table's felt.
 /// </summary>
 public float SurfaceY{get;private set;}=.376f;
 Dictionary<string,GameObject> pieces=new Dictionary<string,GameObject>();
 Dictionary<string,Material> faces=new Dictionary<string,Material>();
 /// <summary>
 /// Collects the keys touched in the current layout pass. EndLayout destroys every piece whose key
 /// is not in this set.
 /// </summary>
 HashSet<string> used=new HashSet<string>();
 /// <summary>
 /// Creates a primitive and destroys its collider, so the decorative parts have no physics.
 /// </summary>
 GameObject Shape(string name,PrimitiveType type,Transform parent,Vector3 pos,Vector3 scale,Material mat){
  var go=GameObject.CreatePrimitive(type);go.name=name;go.transform.SetParent(parent,false);
  go.transform.localPosition=pos;go.transform.localScale=scale;go.GetComponent<Renderer>().sharedMaterial=mat;
  Destroy(go.GetComponent<Collider>());return go;
 }
 /// <summary>
 /// Must run after Build has created brass and settled SurfaceY. The machine root sits at the
 /// surface height, and the rim and tray blocks use brass.
 /// </summary>
 void BuildMachine(){
  machineBlack=Mat("Machine satin graphite",new Color(.035f,.11f,.105f),.15f,.48f);
  machineLight=new Material(Shader.Find("Unlit/Color")){color=new Color(.95f,.56f,.18f)};
  diceWhite=Mat("Dice porcelain",new Color(.96f,.94f,.9f),.12f,.5f);
  diceInk=Mat("Dice pip ink",new Color(.18f,.025f,.28f),0,.3f);
  var machine=new GameObject("Automatic mahjong machine").transform;machine.SetParent(transform,false);machine.localPosition=new Vector3(0,SurfaceY,0);
  // Reusable Meshy rim supplies the permanent stainless plinth on every table.
  bool meshyReady=Resources.Load<GameObject>("Models/MeshyTable_new")!=null||Resources.Load<GameObject>("Models/MeshyTable")!=null;
  // Without a Meshy table model, the well and rim are drawn from flat cylinders. With one, the
  // model supplies them.
  if(!meshyReady){
   Shape("Recessed collection well",PrimitiveType.Cylinder,machine,new Vector3(0,.006f,0),new Vector3(1.91f,.006f,1.91f),machineBlack);
   Shape("Champagne machine rim",PrimitiveType.Cylinder,machine,new Vector3(0,.015f,0),new Vector3(1.83f,.012f,1.83f),brass);
   Shape("Dark well opening",PrimitiveType.Cylinder,machine,new Vector3(0,.031f,0),new Vector3(1.72f,.012f,1.72f),machineBlack);
  }
  machineLid=new GameObject("Lifting dice console").transform;machineLid.SetParent(machine,false);
  if(meshyReady){
   var console=Resources.Load<GameObject>("Models/MahjongConsole");
   if(console){var c=Instantiate(console,machineLid);c.transform.localPosition=new Vector3(0,.04f,0);}
   else Shape("Console disc",PrimitiveType.Cylinder,machineLid,new Vector3(0,.04f,0),new Vector3(1.55f,.035f,1.55f),machineBlack);
  } else {
   Shape("Console shell",PrimitiveType.Cylinder,machineLid,new Vector3(0,.085f,0),new Vector3(1.65f,.047f,1.65f),machineBlack);
   Shape("Console top",PrimitiveType.Cylinder,machineLid,new Vector3(0,.139f,0),new Vector3(1.57f,.009f,1.57f),machineBlack);
   // Places 36 rim blocks at 10° steps on a .56 radius, each turned b*10° so the blocks follow the
   // circle.
   for(int b=0;b<36;b++){float a=b*Mathf.PI*2/36;Shape("Dice tray rim",PrimitiveType.Cube,machineLid,new Vector3(Mathf.Sin(a)*.56f,.194f,Mathf.Cos(a)*.56f),new Vector3(.105f,.056f,.027f),brass).transform.localRotation=Quaternion.Euler(0,b*10,0);}
   for(int seat=0;seat<4;seat++){float a=seat*Mathf.PI/2;Shape("Seat dice switch "+seat,PrimitiveType.Cylinder,machineLid,new Vector3(Mathf.Sin(a)*.68f,.163f,Mathf.Cos(a)*.68f),new Vector3(.18f,.014f,.18f),machineLight);}
  }
  var die=Resources.Load<GameObject>("Models/MahjongDie");
  // Each die gets either the die model or a .285 cube. Its pips sit at y .292, just above the top
  // face, on a .077 grid.
  for(int d=0;d<2;d++){
   dice[d]=new GameObject("Mechanical die "+d).transform;dice[d].SetParent(machineLid,false);dice[d].localPosition=dieHomes[d];
   if(die)Instantiate(die,dice[d]).transform.localPosition=new Vector3(0,.145f,0);
   else Shape("Die body",PrimitiveType.Cube,dice[d],new Vector3(0,.145f,0),new Vector3(.285f,.285f,.285f),diceWhite);
   pips[d]=new List<Transform>();
   for(int y=0;y<3;y++)for(int x=0;x<3;x++)pips[d].Add(Shape("Pip",PrimitiveType.Sphere,dice[d],new Vector3((x-1)*.077f,.292f,(y-1)*.077f),new Vector3(.04f,.013f,.04f),diceInk).transform);
  }
  // Uses the first child renderer whose name contains "Felt" for the slot covers, and falls back
  // to graphite when none is found.
  var felt=GetComponentsInChildren<Renderer>().FirstOrDefault(r=>r.name.Contains("Felt"))?.sharedMaterial??machineBlack;
  // With the Meshy table the slot and cover renderers are disabled below. The covers still exist
  // and are still moved each frame.
  var slotMaterial=meshyReady?new Material(Shader.Find("Standard")){color=new Color(0,0,0,0),name="Invisible"}:machineBlack;
  for(int w=0;w<4;w++){
   // Puts one elevator 2.63 from the centre on each side. Odd sides are turned 90° so the 5.1-long
   // slot runs along its side.
   var elevator=new GameObject("Wall elevator "+w).transform;elevator.SetParent(transform,false);elevator.localPosition=w==0?new Vector3(0,SurfaceY,-2.63f):w==1?new Vector3(2.63f,SurfaceY,0):w==2?new Vector3(0,SurfaceY,2.63f):new Vector3(-2.63f,SurfaceY,0);
   elevator.localRotation=Quaternion.Euler(0,w%2==0?0:90,0);
   var slot=Shape("Elevator slot",PrimitiveType.Cube,elevator,new Vector3(0,.001f,0),new Vector3(5.1f,.002f,.54f),slotMaterial);
   if(meshyReady)slot.GetComponent<Renderer>().enabled=false;
   doors[w]=Shape("Sliding slot cover",PrimitiveType.Cube,elevator,new Vector3(0,.004f,0),new Vector3(5.08f,.003f,.52f),meshyReady?machineBlack:felt).transform;
   if(meshyReady)doors[w].GetComponent<Renderer>().enabled=false;
  }
  ghostRoot=new GameObject("Machine collection tiles").transform;ghostRoot.SetParent(transform,false);
  // Create the motor/deal participation audio for the local machine sequence.
  machineAudio=gameObject.AddComponent<AudioSource>();machineAudio.spatialBlend=0;machineAudio.priority=180;
  // Builds 7 s of mono audio at 24000 Hz, which is 168000 samples. Seed 17 makes the noise the
  // same on every build, and smooth low-passes the white noise by moving 12% toward each new
  // random value.
  var s=new float[7*24000];var rand=new System.Random(17);float smooth=0;
  for(int i=0;i<s.Length;i++){float t=i/24000f;smooth=Mathf.Lerp(smooth,(float)rand.NextDouble()*2-1,.12f);
   // The motor is a 92 Hz hum plus noise until 3.3 s. The dice rattle from 3.3 to 4.85 s. Clicks
   // repeat every .11 s from 5.15 s. These times match the spin and deal times in LateUpdate. The
   // final factor stays 1 until 6.375 s and fades to 0 at 6.5 s.
   float motor=t<3.3f?.025f*(Mathf.Sin(t*2*Mathf.PI*92)+smooth*2):0;
   float dice=t>3.3f&&t<4.85f?smooth*.06f*Mathf.Pow(Mathf.Sin(t*43),2):0;
   float clicks=t>5.15f?Mathf.Exp(-((t-5.15f)%.11f)*80)*smooth*.1f:0;
   s[i]=(motor+dice+clicks)*Mathf.Clamp01((6.5f-t)*8);}
  machineClip=AudioClip.Create("Automatic table motor dice and tile clicks",s.Length,1,24000,false);machineClip.SetData(s,0);machineAudio.clip=machineClip;
  tileAudio=gameObject.AddComponent<AudioSource>();
 }
 /// <summary>
 /// Clears both lists together so their indices stay aligned.
 /// </summary>
 void ClearGhosts(){foreach(var g in ghosts){if(g)Destroy(g.gameObject);}ghosts.Clear();ghostStarts.Clear();}
 /// <summary>
 /// Clearing wasPlaying means the next ready phase scatters decorative tiles instead of copying the
 /// table.
 /// </summary>
 public void MachineIdle(){MachinePhase="idle";machineEnd=0;wasPlaying=false;ClearGhosts();if(machineAudio)machineAudio.Stop();if(tileAudio)tileAudio.Stop();}
 public void MachineState(JToken prep,int own,int dealer){
  machineOwn=own;machineDealer=dealer;
  // A missing or JSON-null token means play is in progress. wasPlaying is set so the next ready
  // phase copies the tiles on the table.
  if(prep==null||prep.Type==JTokenType.Null){MachinePhase="playing";machineEnd=0;wasPlaying=true;ClearGhosts();if(machineAudio)machineAudio.Stop();if(tileAudio)tileAudio.Stop();return;}
  // Only the move into ready stages the tiles. Repeated ready snapshots just return.
  if((string)prep["phase"]=="ready"){if(MachinePhase!="ready"){
    if(MachinePhase=="idle")StartCinematic();
    ClearGhosts();
    // Capture the committed hand before the local wall is refilled.  The machine shuffles
    // those exact tiles and returns them, never implying that server hands were discarded.
    if(wasPlaying)foreach(Transform t in dynamicRoot){var copy=Instantiate(t.gameObject,ghostRoot).transform;
     var m=copy.GetComponent<TileMotion>();if(m)Destroy(m);
     copy.localPosition=t.localPosition;copy.localRotation=t.localRotation;ghosts.Add(copy);
     ghostStarts.Add(copy.localPosition);}
    // When nothing was copied, 24 tiles are scattered in a spiral. The angle is i*2.4 rad and the
    // radius is 1.18, 1.48 or 1.78 by i%3. Example: i=4 gives radius 1.48 and face "E".
    if(ghosts.Count==0){
     for(int i=0;i<24;i++){var obj=Instantiate(tilePrefab,ghostRoot).transform;obj.name="Unsorted tile";obj.localScale=Vector3.one*.64f;obj.localRotation=Quaternion.Euler(90,i*47%180,0);
      foreach(var r in obj.GetComponentsInChildren<Renderer>())r.sharedMaterial=r.name.Contains("Face")?Face(new[]{"1m","3p","5s","E","C","7m"}[i%6]):r.name.Contains("Back")?jade:ivory;
      obj.localPosition=new Vector3(Mathf.Cos(i*2.4f)*(1.18f+i%3*.3f),SurfaceY+.13f,Mathf.Sin(i*2.4f)*(1.18f+i%3*.3f));ghosts.Add(obj);
      ghostStarts.Add(obj.localPosition);}
    }}
   MachinePhase="ready";machineEnd=0;return;}
  long until=(long)prep["until"];
  // A roll restarts only when the phase changes or "until" differs. A repeated snapshot of the
  // same roll leaves the timeline running.
  if(MachinePhase!="rolling"||machineEnd!=until){
   machineEnd=until;MachinePhase="rolling";rollingStartRealtime=Time.realtimeSinceStartup;
   // LateUpdate reads indices 0 and 1, so each dice array needs at least two entries.
   firstDice=prep["wall"]["first"].Select(v=>(int)v).ToArray();
   secondDice=prep["wall"]["second"].Select(v=>(int)v).ToArray();
   breakStack=(int)prep["wall"]["breakStack"];lastMachineT=-1;lastDealBeat=-1;
   // The motor clip is rewound so its 7 s of sound stays in step with MachineSeconds.
   if(MachineSound){tileAudio.PlayOneShot(Resources.Load<AudioClip>("Audio/TileShuffle"),.33f);machineAudio.time=0;machineAudio.Play();}
  }
 }
 /// <summary>
 /// Indices 0..71 form six rows of 12. Rows 0-2 sit at z -1.08, -1.59 and -2.10, rows 3-5 at the
 /// matching positive z, and x centres the 12 columns. Example: index 30 gives row 2, column 6, so
 /// (.1875, 0, -2.10). From index 72, b%8 picks left or right, b%4 steps x outward, and b/8 picks
 /// the row. Example: b=9 gives (-1.5, 0, 0). y is always 0, so callers set height.
 /// </summary>
 public Vector3 DiscardPosition(int index){
  if(index<72){int rel=index/12,i=index%12;float stack=(rel<3?-1:1)*(1.08f+rel%3*.51f);
   return new Vector3((i-5.5f)*.375f,0,stack);}
  int b=index-72;
  return new Vector3((b%8<4?-1:1)*(1.125f+b%4*.375f),0,(b/8-1)*.51f);
 }
 /// <summary>
 /// Clamped smoothstep: 0 before t=0, 1 after t=1, eased in between.
 /// </summary>
 static float Smooth(float t){return Mathf.SmoothStep(0,1,Mathf.Clamp01(t));}
 /// <summary>
 /// Wobbles and spins the dice and cycles the faces 19 times a second. LateUpdate overwrites the
 /// dice unless tutorialDrivesDice is set.
 /// </summary>
 public void TutorialDiceSpin(float t){
  for(int d=0;d<2;d++){
   dice[d].localPosition=dieHomes[d]+new Vector3(Mathf.Sin(t*32+d)*.04f,Mathf.Abs(Mathf.Sin(t*27+d))*.06f,Mathf.Cos(t*29+d)*.03f);
   dice[d].localRotation=Quaternion.Euler(Mathf.Sin(t*37)*20,t*950f+d*50,Mathf.Cos(t*29)*15);
   int f=1+(int)(t*19+d*3)%6;
   // The centre pip shows on odd faces, one diagonal on faces of 2 or more, the other diagonal on
   // 4 or more, and the row middles only on 6. Example: f=5 shows pips 4, 0, 8, 2 and 6. Zero or
   // negative values show none.
   for(int p=0;p<9;p++)pips[d][p].gameObject.SetActive(p==4&&f%2==1||(f>=2&&(p==0||p==8))||(f>=4&&(p==2||p==6))||(f==6&&(p==3||p==5)));
  }
 }
 /// <summary>Rest both dice at their home spots showing the given faces.</summary>
 public void TutorialDiceShow(int v1, int v2) {
  int[] v={v1,v2};
  for(int d=0;d<2;d++) {
   dice[d].localPosition=dieHomes[d];
   dice[d].localRotation=Quaternion.identity;
   int f=v[d];
   for(int p=0;p<9;p++)pips[d][p].gameObject.SetActive(p==4&&f%2==1||(f>=2&&(p==0||p==8))||(f>=4&&(p==2||p==6))||(f==6&&(p==3||p==5)));
  }
 }
 // Drives the machine sequence: lid lift, slot covers, tile collection, wall rise, deal and dice.
 void LateUpdate(){
  // With a nonzero saved height or tilt and no cinematic running, the camera is snapped each
  // frame. That overrides the eased pose Update just set. When both are zero, Update's easing
  // stands.
  if((camHeight!=0||camTilt!=0)&&Camera&&cinematicStart<=0)ApplyCamera();
  // Nothing exists to animate before BuildMachine has run.
  if(!machineLid)return;
  float t=MachineSeconds;bool rolling=MachinePhase=="rolling";
  // The lid rises .7 over .35 s, holds, and lowers between 1.2 and 1.75 s. Outside rolling it
  // stays at rest.
  machineLid.localPosition=Vector3.up*(rolling?.7f*Smooth(t/.35f)*(1-Smooth((t-1.2f)/.55f)):0);
  // The covers open from 2.05 to 2.30 s and close from 3.18 to 3.30 s. When open, each cover drops
  // .13 and slides .59 back.
  float open=rolling?Smooth((t-2.05f)/.25f)*(1-Smooth((t-3.18f)/.12f)):0;
  for(int w=0;w<4;w++)doors[w].localPosition=new Vector3(0,.004f-open*.13f,-.59f*open);
  for(int i=0;i<ghosts.Count;i++)if(ghosts[i]){
   // Each copied tile starts at .3 s plus up to .168 s of stagger by i%7. It flies for .78 s on a
   // .3 arc to a point .55 below the surface, and hides once 98% of the way there. In ready, k is
   // 0, so tiles wait at their start.
   float k=rolling?Smooth((t-.3f-i%7*.028f)/.78f):0;
   ghosts[i].localPosition=Vector3.Lerp(ghostStarts[i],new Vector3(0,SurfaceY-.55f,0),k)+Vector3.up*Mathf.Sin(k*Mathf.PI)*.3f;
   ghosts[i].gameObject.SetActive(k<.98f);}
  // The wall rises from 2.25 to 3.2 s while rolling. In ready it sits .7 below its targets, and in
  // idle or playing it sits exactly at them.
  float rise=rolling?Smooth((t-2.25f)/.95f):MachinePhase=="ready"?0:1;
  foreach(Transform tile in dynamicRoot){if(!tile.name.StartsWith("wall:"))continue;
   var motion=tile.GetComponent<TileMotion>();
   tile.localPosition=motion.To+Vector3.down*((1-rise)*.7f);
   // The deal starts at 5.1 s. Order 0 is the first slot of the break stack. Example: breakStack
   // 10 makes slot 20 order 0 and slot 19 order 143. Only the first 53 orders are dealt: 12 blocks
   // of four, then five single tiles. Each tile starts .016 s after the previous one and takes .43
   // s.
   if(rolling&&t>5.1f){int order=(int.Parse(tile.name.Substring(5))-breakStack*2+144)%144;
    if(order<53){float k=Smooth((t-5.1f-order*.016f)/.43f);
     // For blocks, turn is order/4%4. The singles go to turns 0, 1, 2, 3, 0, so the dealer's turn
     // gets 14 tiles and the others 13.
     int turn=order<48?order/4%4:(order-48)%4;
     // Turns count from the dealer. Subtracting own makes the seat relative to the viewer, with 0
     // as the near seat.
     int rel=(machineDealer+turn-machineOwn+4)%4;
     // A block tile's column is round*4 plus its place in the block, 0..11. Single tiles use
     // column 12. Six is subtracted and the result spaced .34. Example: order 21 gives turn 1,
     // column 5 and offset -.34.
     var target=SeatPosition(rel,((order<48?order/16*4+order%4:12)-6)*.34f);target.y=SurfaceY+.17f;
     tile.localPosition=Vector3.Lerp(motion.To,target,k)+Vector3.up*Mathf.Sin(k*Mathf.PI)*.24f;}}}
  if(!tutorialDrivesDice)for(int d=0;d<2;d++){
   // The dice spin from 3.3 to 3.72 s and from 4.05 to 4.47 s. Before 4.05 s they rest on
   // firstDice, afterwards on secondDice. Outside rolling they keep showing secondDice.
   bool spin=rolling&&(t>=3.3f&&t<3.72f||t>=4.05f&&t<4.47f);
   int f=spin?1+(int)(t*19+d*3)%6:rolling&&t<4.05f?firstDice[d]:secondDice[d];
   dice[d].localPosition=dieHomes[d]+(spin?new Vector3(Mathf.Sin(t*32+d)*.035f,Mathf.Abs(Mathf.Sin(t*27+d))*.055f,Mathf.Cos(t*29+d)*.025f):Vector3.zero);
   dice[d].localRotation=Quaternion.Euler(spin?Mathf.Sin(t*37)*17:0,spin?t*950f+d*50:0,spin?Mathf.Cos(t*29)*13:0);
   for(int p=0;p<9;p++)pips[d][p].gameObject.SetActive(p==4&&f%2==1||(f>=2&&(p==0||p==8))||(f>=4&&(p==2||p==6))||(f==6&&(p==3||p==5)));
  }
  // Mute is applied every frame, so turning MachineSound off silences sound that is already
  // playing.
  if(machineAudio)machineAudio.mute=!MachineSound;
  if(tileAudio)tileAudio.mute=!MachineSound;
  // One deal click plays per 0.2 s beat from 5.1 s. lastDealBeat is reset to -1 at each new roll.
  if(rolling&&t>5.1f){int beat=Mathf.FloorToInt((t-5.1f)/.2f);
   if(beat!=lastDealBeat){lastDealBeat=beat;if(MachineSound)tileAudio.PlayOneShot(Resources.Load<AudioClip>("Audio/TileDeal"),.32f);}}
  lastMachineT=t;
 }
 public bool Zoomed{get;private set;}
 /// <summary>
 /// Update narrows the field of view by 10% while zoomed.
 /// </summary>
 public void SetZoom(bool zoom){Zoomed=zoom;}
 /// <summary>
 /// Returns null when no "hand:" piece with this id is in the current layout.
 /// </summary>
 public Transform HandTile(string id){GameObject o;return pieces.TryGetValue("hand:"+id,out o)?o.transform:null;}
 /// <summary>
 /// Lays each seat's flowers in a row at .3 spacing beside that side of the table.
 /// </summary>
 public Vector3 FlowerPosition(int rel,int i,int total){
  switch(rel){case 2:return new Vector3(-2.6f-i*.3f,SurfaceY,2);case 0:return new Vector3(2.6f+i*.3f,SurfaceY,-2);case 1:return new Vector3(2,SurfaceY,2.6f+i*.3f);default:return new Vector3(-2,SurfaceY,-2.6f-i*.3f);}
 }
 public Camera Camera{get;private set;}
 /// <summary>
 /// A value of -1 means no cinematic. Update sets it back to -1 once 5 s have passed.
 /// </summary>
 float cinematicStart=-1;
 Transform[] doorHalves=new Transform[2];
 Dictionary<string,Transform> characters=new Dictionary<string,Transform>();
 Dictionary<string,Transform> chairs=new Dictionary<string,Transform>();
 public void StartCinematic(){cinematicStart=Time.time;}
 float camHeight=0f, camTilt=0f;
 /// <summary>
 /// Height is kept within -2..4 and tilt within -15..15, and both are saved. Each unit of tilt
 /// raises the look-at point by .1, so tilt 15 looks at y 1.6.
 /// </summary>
 public void AdjustCamera(float dHeight,float dTilt){
   camHeight+=dHeight;camTilt+=dTilt;
   camHeight=Mathf.Clamp(camHeight,-2f,4f);camTilt=Mathf.Clamp(camTilt,-15f,15f);
   ApplyCamera();PlayerPrefs.SetFloat("lorvevan-cam-h",camHeight);PlayerPrefs.SetFloat("lorvevan-cam-t",camTilt);
 }
 public void ResetCamera(){camHeight=0;camTilt=0;ApplyCamera();PlayerPrefs.SetFloat("lorvevan-cam-h",0);PlayerPrefs.SetFloat("lorvevan-cam-t",0);}
 /// <summary>
 /// The camera's x and z are fixed. Only the height and the look-at height change.
 /// </summary>
 void ApplyCamera(){if(!Camera)return;
   Camera.transform.position=new Vector3(0,6.2f+camHeight,-6.8f);
   Camera.transform.LookAt(new Vector3(0,.1f+.1f*camTilt,0.6f));
 }
 Material Mat(string name,Color color,float metal=0,float gloss=.3f){var m=new Material(Shader.Find("Standard"));m.name=name;m.color=color;m.SetFloat("_Metallic",metal);m.SetFloat("_Glossiness",gloss);return m;}
 /// <summary>Build the camera, lighting, room, table and machine, then show a preview layout.</summary>
 public void Build(){
  RenderSettings.ambientLight=new Color(.66f,.72f,.78f);RenderSettings.ambientMode=AmbientMode.Flat;RenderSettings.fog=false;
  ivory=Mat("Glazed ivory",new Color(.97f,.95f,.88f),.02f,.78f);jade=Mat("Polished jade backing",new Color(.06f,.38f,.3f),.12f,.75f);brass=Mat("Champagne brass",new Color(.78f,.58f,.22f),.85f,.45f);
  tilePrefab = Resources.Load<GameObject>("Models/MahjongTile");
  if (tilePrefab == null) {
    tilePrefab = Resources.Load<GameObject>("Models/Tile");
  }
  // Authored 3D perspective with elevated sight lines; the saved height and tilt are restored.
  camHeight = PlayerPrefs.GetFloat("lorvevan-cam-h", 0f);camTilt = PlayerPrefs.GetFloat("lorvevan-cam-t", 0f);
  // The MainCamera tag lets Camera.main find this camera.
  var cam=new GameObject("Perspective table camera");Camera=cam.AddComponent<Camera>();Camera.tag="MainCamera";
  cam.transform.position=new Vector3(0,6.2f+camHeight,-6.8f);cam.transform.LookAt(new Vector3(0,.1f+.1f*camTilt,0.6f));
  Camera.orthographic=false;
  Camera.fieldOfView=38f;Camera.nearClipPlane=.1f;Camera.farClipPlane=60;
  Camera.clearFlags=CameraClearFlags.SolidColor;Camera.backgroundColor=new Color(.08f,.12f,.22f);
  Camera.allowHDR=true;
  cam.AddComponent<AudioListener>();
  // Two-point studio lighting: warm key, cool fill, shadowed light tile bottoms.
  var key=new GameObject("Warm softbox").AddComponent<Light>();key.type=LightType.Directional;key.intensity=1.15f;key.color=new Color(1f,.94f,.82f);key.transform.rotation=Quaternion.Euler(48,-35,0);
  key.shadows=LightShadows.Soft;key.shadowStrength=.28f;key.shadowBias=.035f;
  // cooler, dimmer complementary fill prevents the set from looking flat/clipped.
  var fill=new GameObject("Cool fill").AddComponent<Light>();fill.type=LightType.Directional;fill.intensity=.55f;fill.color=new Color(.72f,.88f,1f);fill.transform.rotation=Quaternion.Euler(35,130,0);
  // The ground at y -1.12 is the floor level that props and characters stand on.
  var ground=GameObject.CreatePrimitive(PrimitiveType.Plane);ground.name="Studio ground";ground.transform.SetParent(transform);
  ground.transform.position=Vector3.down*1.12f;ground.transform.localScale=Vector3.one*4;ground.GetComponent<Renderer>().sharedMaterial=new Material(Shader.Find("Unlit/Color")){color=new Color(.025f,.055f,.065f)};
  BuildEnvironment();
  // Prefer the Meshy round table when its asset has been provisioned; otherwise
  // fall back to the plain table model if present.
  GameObject furniture = Resources.Load<GameObject>("Models/MeshyTable_new");
  // usingMeshyTable is true only for the two Meshy models. The plain Table model takes the other
  // branch.
  bool usingMeshyTable = furniture != null;
  if (furniture == null) { furniture = Resources.Load<GameObject>("Models/MeshyTable"); usingMeshyTable = furniture != null; }
  if (furniture == null) { furniture = Resources.Load<GameObject>("Models/Table"); }
  if (furniture) {
    var table = Instantiate(furniture, transform);
    var tableRenderers = table.GetComponentsInChildren<Renderer>();
    if (usingMeshyTable) {
      // Generated Meshy assets are sized to the table's diameter, carry their painted
      // base-color textures, and rest with their top on the felt plane.
      const float diameter = 10.1f;
      // Joins the bounds of all renderers and scales the largest horizontal extent to 10.1.
      // Example: a width of 2.02 gives scale 5. The .01 floor prevents division by zero.
      var tableBounds = tableRenderers[0].bounds; foreach (var renderer in tableRenderers) tableBounds.Encapsulate(renderer.bounds);
      float scale = diameter / Mathf.Max(tableBounds.size.x, tableBounds.size.z, .01f);
      table.transform.localScale = Vector3.one * scale;
      tableBounds = new Bounds(); foreach (var renderer in tableRenderers) tableBounds.Encapsulate(renderer.bounds);
      // Moves the table so its highest point lands on .376. Example: a top at .9 moves the table
      // down by .524.
      table.transform.position += Vector3.up * (.376f - tableBounds.max.y);
      SurfaceY = .376f;
      // Apply Meshy basecolor texture manually—StandardLit materials don't
      // inherit Unlit/Color from generation; without this the table is invisible.
      var mTex = Resources.Load<Texture2D>("Textures/MeshyTable_basecolor");
      if (mTex) {
        var tMat = new Material(Shader.Find("Standard")); tMat.name="MeshyTableMat"; tMat.mainTexture=mTex;
        tMat.SetFloat("_Metallic",.15f); tMat.SetFloat("_Glossiness",.55f);
        foreach(var r in tableRenderers)r.sharedMaterial=tMat;
      }
    } else {
      // The felt's top sets SurfaceY, and the last renderer named Felt wins. Other parts get
      // materials by name: brass, rail, or charcoal shell.
      foreach (var r in tableRenderers) { string n = r.name;
        if (n.Contains("Felt")) SurfaceY = r.bounds.max.y;
        r.sharedMaterial =
          n.Contains("Felt") ? Mat("Shiko jade felt", new Color(.07f,.32f,.28f), 0, .12f) :
          n.Contains("Brass") ? brass :
          n.Contains("Rail") ? Mat("Shiko dark teal rail", new Color(.04f,.14f,.13f), .15f, .38f) :
          Mat("Shiko charcoal shell", new Color(.025f,.07f,.065f), .1f, .4f); }
    }
  }
  // Every placed piece lives under this root, and LateUpdate scans it for wall tiles.
  dynamicRoot=new GameObject("Physical tiles").transform;dynamicRoot.SetParent(transform);
  BuildMachine();
  Preview();
 }
 /// <summary>
 /// Materials are cached by face name, so each face texture is loaded once. OnDestroy destroys this
 /// cache.
 /// </summary>
 Material Face(string face){
  Material m;if(faces.TryGetValue(face,out m))return m;
  // Unlit: sleek, clean, and efficient for mobile.
  m=new Material(Shader.Find("Unlit/Texture"));m.mainTexture=Resources.Load<Texture2D>("Faces/"+face);faces.Add(face,m);return m;}
 // Pieces are persistent and frame-lerped; live snapshots retarget without duplicating a tile.
 public void BeginLayout(){used.Clear();}
 /// <summary>
 /// The caller's pos.y is ignored. The tile is briefly put at local zero with its final scale and
 /// rotation. Its lowest non-face renderer point is measured, and the height is set so that point
 /// lies on SurfaceY plus lift. Example: a bottom at -.05 gives y = SurfaceY + .05 + lift. Every
 /// rotation also gets a 180° turn about y.
 /// </summary>
 public void Place(string key,string face,Vector3 pos,Quaternion rot,bool back=false,float scale=1f,bool animate=true,float lift=0){
   rot *= Quaternion.Euler(0f, 180f, 0f);
   used.Add(key);bool created=!pieces.TryGetValue(key,out GameObject go);
   if(created){go=Instantiate(tilePrefab,dynamicRoot);go.name=key;pieces[key]=go;go.AddComponent<TileMotion>();}
   // A back-facing tile hides its face renderer. Other parts become jade if named Back and ivory
   // otherwise.
   foreach(var r in go.GetComponentsInChildren<Renderer>()){if(r.name.Contains("Face")){r.enabled=!back;r.sharedMaterial=Face(face);}else r.sharedMaterial=r.name.Contains("Back")?jade:ivory;}
   var old=go.transform.localPosition;go.transform.localScale=Vector3.one*scale;go.transform.localRotation=rot;go.transform.localPosition=Vector3.zero;
   float bottom=float.MaxValue;foreach(var r in go.GetComponentsInChildren<Renderer>())if(!r.name.Contains("Face"))bottom=Mathf.Min(bottom,r.bounds.min.y);
   pos.y=SurfaceY-bottom+lift;
   var motion=go.GetComponent<TileMotion>();motion.ExternallyControlled=key.StartsWith("wall:");
   // server snapshots are authoritative, but wall tiles are animated by
   // TableScene itself because the server does not know the 3D shuffle slots
   if(created){Vector3 from=pos;
     // A new discard that is animated starts at throwOrigin, which is used once, or above the far
     // side at (x, 1.4, 2.8). It flies on a .45 arc.
     if(animate&&key.StartsWith("discard:")){from=throwOrigin??new Vector3(pos.x,1.4f,2.8f);throwOrigin=null;}
     go.transform.localPosition=from;motion.From=from;motion.To=pos;motion.Turn=rot;motion.Started=Time.time;
     motion.Arc=animate&&key.StartsWith("discard:")?.45f:0;}
   else {go.transform.localPosition=old;
     // Only a changed position or rotation restarts the motion.
     if((motion.To-pos).sqrMagnitude>.0001f||Quaternion.Angle(motion.Turn,rot)>.1f){
      motion.From=old;motion.To=pos;motion.Turn=rot;motion.Started=Time.time;motion.Arc=0;
     }}
 }
 // Machine wall: two slots per stack, eighteen stacks per side.
 public Vector3 WallPosition(int slot,int own){
  int stack=slot/2,rel=((4-stack/18)%4-own+4)%4;float east=(8.5f-stack%18)*.277f;
  switch(rel){case 2:return new Vector3(-east,SurfaceY,2.63f);case 1:return new Vector3(2.63f,SurfaceY,-east);case 0:return new Vector3(east,SurfaceY,-2.63f);default:return new Vector3(-2.63f,SurfaceY,east);}
 }
 /// <summary>
 /// Every wall tile is placed face down at .64 scale with no throw animation. Tiles on sides 1 and
 /// 3 get an extra 90° turn.
 /// </summary>
 public void Wall(int[] slots,int own){
  foreach(int slot in slots){int rel=((4-slot/2/18)%4-own+4)%4;var key="wall:"+slot;var face="E";
   // Tiles lie face down; an even slot rides on top of its odd partner while that is still in the wall.
   var pos=WallPosition(slot,own);
   var turn=Quaternion.Euler(-90,rel==1||rel==3?90:0,0);
   // Example: with slots 4 and 5 both given, slot 4 is lifted .1872. If slot 5 is gone, slot 4
   // rests on the table.
   Place(key,face,pos,turn,true,.64f,false,slot%2==0&&Array.IndexOf(slots,slot+1)>=0?.1872f:0);}}
 // Relative seats: 0 own (near, -z), 1 right (+x), 2 across (+z), 3 left (-x)
 public Vector3 SeatPosition(int rel,float offset){
  // Each seat's row is seat 0's row turned a quarter turn per seat. The side seats sit at 3.65 and
  // the near and far seats at 3.13.
  switch(rel){case 2:return new Vector3(-offset,0,3.13f);case 0:return new Vector3(offset,0,-3.13f);case 1:return new Vector3(3.65f,0,offset);default:return new Vector3(-3.65f,0,-offset);}
 }
 /// <summary>
 /// Keys are collected first because a dictionary cannot be changed while it is being enumerated.
 /// </summary>
 public void EndLayout(){var dead=new List<string>();foreach(var p in pieces)if(!used.Contains(p.Key)){Destroy(p.Value);dead.Add(p.Key);}foreach(var key in dead)pieces.Remove(key);}
 /// <summary>
 /// If the ray misses the plane at y .7, the previous throwOrigin is kept.
 /// </summary>
 public void ThrowFrom(Vector2 screen){
  var ray=Camera.ScreenPointToRay(screen);
  // The next discard flies from where the pointer meets a plane above the table.
  if(new Plane(Vector3.up,new Vector3(0,.7f,0)).Raycast(ray,out float d))throwOrigin=ray.GetPoint(d);
 }
 // A dropped hand tile counts as a discard where the pointer meets the table inside the walls.
 public bool InDiscardZone(Vector2 screen){
  var ray=Camera.ScreenPointToRay(screen);
  if(!new Plane(Vector3.up,new Vector3(0,SurfaceY,0)).Raycast(ray,out float d))return false;
  // The square bound of 2.63 matches the distance of the wall elevators.
  var p=ray.GetPoint(d);return Mathf.Abs(p.x)<2.63f&&Mathf.Abs(p.z)<2.63f;
 }
 // The hand tile flies to the pond's next spot; the discard that follows appears there.
 public System.Collections.IEnumerator FlyTileToDiscard(string id){
  var tile=HandTile(id);if(!tile)yield break;
  var motion=tile.GetComponent<TileMotion>();if(motion)motion.ExternallyControlled=true;
  int next=pieces.Keys.Count(k=>k.StartsWith("discard:"));
  Vector3 from=tile.localPosition,to=DiscardPosition(next);to.y=SurfaceY+.05f;
  Quaternion turn=tile.localRotation,flat=Quaternion.Euler(90,0,0)*Quaternion.Euler(0f,180f,0f);
  for(float t=0;t<1;t+=Time.deltaTime/.22f){
   if(!tile)yield break;
   tile.localPosition=Vector3.Lerp(from,to,t)+Vector3.up*Mathf.Sin(t*Mathf.PI)*.35f;tile.localRotation=Quaternion.Slerp(turn,flat,t);
   yield return null;}
  if(tile){tile.localPosition=to;throwOrigin=to;}
 }
 /// <summary>
 /// Tiles are centred at .445 spacing. Any seat other than 1 or 2 uses the left side, and Place
 /// recomputes the .72 height from the surface.
 /// </summary>
 public void Hidden(int seat,int count){for(int i=0;i<count;i++){var x=(i-(count-1)/2f)*.445f;var pos=seat==2?new Vector3(-x,.72f,3.05f):seat==1?new Vector3(3.98f,.72f,x):new Vector3(-3.98f,.72f,-x);Place($"hidden:{seat}:{i}","E",pos,Quaternion.Euler(0f, seat==2?180:seat==1?-90:90,0f),true,1f,false,0);}}
 public void Preview(){
  // MachineIdle runs first, so the wall rests at full height. EndLayout then removes any piece
  // from an earlier layout.
  MachineIdle();BeginLayout();Wall(Enumerable.Range(0,144).ToArray(),0);
  UpdateCharacterSeats(new TableScene.SeatInfo[] {new TableScene.SeatInfo{name="",bot=false},new TableScene.SeatInfo{name="PAN",bot=true},new TableScene.SeatInfo{name="WEN",bot=true},new TableScene.SeatInfo{name="YUNG",bot=true}}, 0);
  var face=new[]{"1m","2m","3m","5m","5m","2p","3p","4p","6s","7s","8s","E","E","C"};
  for(int i=0;i<14;i++)Place("previewhand:"+i,face[i],SeatPosition(0,(i-6.5f)*.36f),Quaternion.identity,false,.82f,false,0);
  for(int t=1;t<4;t++)for(int i=0;i<13;i++){
    Place($"previewhidden:{t}:{i}","E", SeatPosition(t, (i-6)*.36f), Quaternion.Euler(0f, t==2?180:t==1?-90:90,0f), true, .82f, false, 0);
  }
  EndLayout();
 }
 /// <summary>
 /// The cinematic lasts 5 s. For the first 1.5 s the camera waits at the doorway while the field of
 /// view eases from 60 to 55 and each door half slides 1.5 units/s. For the next 3.5 s it glides to
 /// the table pose. After that the pose eases in by 1-exp(-9*dt): at 60 fps that is about 14% per
 /// frame, and unscaled time keeps it moving while paused.
 /// </summary>
 void Update(){if(!Camera)return;var target=new Vector3(0,6.2f,-6.8f);var look=new Vector3(0,.1f,0.6f);var fov=38f;
  // Opening cinematic: a wide shot from the doorway while the doors slide apart,
  // then a glide down to the table view.
  if(cinematicStart>0){float phase=Time.time-cinematicStart;float len=5f;
   if(phase<len){float p=Mathf.Clamp01(phase/len);
    if(p<.3f){float k=p/.3f;float s=k*k*(3-2*k);
     Camera.transform.position=new Vector3(0,2.2f,-13)
;Camera.transform.rotation=Quaternion.LookRotation(new Vector3(0,.5f,0)-Camera.transform.position);Camera.fieldOfView=Mathf.Lerp(60,55,s);
     if(doorHalves[0])doorHalves[0].localPosition+=Vector3.right*Time.deltaTime*-1.5f;
     if(doorHalves[1])doorHalves[1].localPosition+=Vector3.right*Time.deltaTime*+1.5f;}
    else{float k=(p-.3f)/.7f;float s=k*k*(3-2*k);
     var pos=Vector3.Lerp(new Vector3(0,2.2f,-13),target,s);
     var aim=Vector3.Lerp(new Vector3(0,.5f,0),look,s);
     Camera.transform.position=pos;Camera.transform.rotation=Quaternion.LookRotation(aim-pos);Camera.fieldOfView=Mathf.Lerp(55,fov,s);
    }return;}cinematicStart=-1;}
  float e=1-Mathf.Exp(-Time.unscaledDeltaTime*9);
  Camera.transform.position=Vector3.Lerp(Camera.transform.position,target,e);
  Camera.transform.rotation=Quaternion.Slerp(Camera.transform.rotation,Quaternion.LookRotation(look-target),e);
  Camera.fieldOfView=Mathf.Lerp(Camera.fieldOfView,Zoomed?fov*.9f:fov,e);
 }
 /// <summary>
 /// Needs the ground from Build. Six sections sit at 60° steps on radius 11, starting at -z.
 /// Lanterns sit half a section on, at 80% of the radius.
 /// </summary>
 void BuildEnvironment(){
  var floor = transform.Find("Studio ground");
  if (floor) { floor.GetComponent<Renderer>().sharedMaterial = Mat("Dark wood floor", new Color(.12f,.06f,.03f), .05f, .6f); floor.localScale = Vector3.one * 6f; }
  // Parlour ring of six sections around the table: the first holds a pair of doors,
  // the others restaurant walls, with a lit lantern after every odd section.
  float radius=11f;
  var wall=Resources.Load<GameObject>("Models/RestaurantWall");
  var lantern=Resources.Load<GameObject>("Models/ChineseLantern");
  var door=Resources.Load<GameObject>("Models/ChineseDoor");
  for(int w=0;w<6;w++){
    float a=w*60f*Mathf.Deg2Rad;float x=Mathf.Sin(a)*radius,z=-Mathf.Cos(a)*radius,spin=w*60f;
    if(w==0){
      // The two door halves stand 1.5 to either side of the first section. The cinematic slides
      // them apart.
      if(door)for(int h=0;h<2;h++)doorHalves[h]=PlaceProp(door,new Vector3(h==0?x-1.5f:x+1.5f,-1.12f,z),Quaternion.Euler(0,spin+180,0),4.5f,"ChineseDoor");
    } else {
      if(wall)PlaceProp(wall,new Vector3(x,-1.12f,z),Quaternion.Euler(0,spin+180,0),5f,"RestaurantWall");
      if(lantern&&w%2==1){
        float la=(w+.5f)*60f*Mathf.Deg2Rad;float lx=Mathf.Sin(la)*radius*.8f,lz=-Mathf.Cos(la)*radius*.8f;
        PlaceProp(lantern,new Vector3(lx,3.2f,lz),Quaternion.identity,1f,"ChineseLantern");
        var glow=new GameObject("Lantern light").AddComponent<Light>();glow.type=LightType.Point;glow.range=10;glow.intensity=.7f;glow.color=new Color(1f,.55f,.15f);glow.transform.position=new Vector3(lx,2.8f,lz);
      }
    }
  }
  // Table overhead soft lamp for a warmer, closer focus on the 3D pieces
  var ol=new GameObject("Table overhead").AddComponent<Light>();ol.type=LightType.Spot;ol.range=18;ol.intensity=1.8f;ol.spotAngle=65;ol.color=new Color(1f,.92f,.78f);ol.transform.position=new Vector3(0,7,0);ol.transform.rotation=Quaternion.Euler(90,0,0);ol.shadows=LightShadows.Soft;
  // Character cast: one model per bot name, plus generic male and female player models.
  SpawnCharacter("PAN");SpawnCharacter("WEN");SpawnCharacter("YUNG");
  // Add human player characters alongside bots
  SpawnCharacter("MALE");SpawnCharacter("FEMALE");
  // The numbered humans reuse the shared Male and Female models under their own keys.
  for(int i=1;i<=3;i++){
    SpawnCharacter("MALE"+i,"Male");
    SpawnCharacter("FEMALE"+i,"Female");}
 }
 /// <summary>Spawn one character model, resize it to table scale, and apply its texture.
 /// Starts hidden; `UpdateCharacterSeats` enables them around the table.</summary>
 void SpawnCharacter(string charName,string modelOverride=null){
  // Build the model name from the key:
  // "PAN" → "Pan", "MALE1" → "Male1", etc.
  string capKey=modelOverride??charName[0]+charName.Substring(1).ToLower();
  var prefab=Resources.Load<GameObject>("Models/Character"+capKey);if(!prefab)return;
  var go=Instantiate(prefab,transform);go.name=charName;
  go.AddComponent<CharacterAnim>();
  // Resize to table scale (~4 units tall)
  var renderers=go.GetComponentsInChildren<Renderer>();
  if(renderers.Length==0)return;
  var bounds=renderers[0].bounds;foreach(var r in renderers)bounds.Encapsulate(r.bounds);
  // Scales to 4 units tall. Example: a model 2 tall gets scale 2.
  float scale=4f/Mathf.Max(bounds.size.y,.01f);
  go.transform.localScale=Vector3.one*scale;
  var mTex=Resources.Load<Texture2D>("Textures/Character"+capKey+"_basecolor");
  if(mTex){var tMat=new Material(Shader.Find("Standard"));tMat.mainTexture=mTex;
    tMat.SetFloat("_Metallic",0);tMat.SetFloat("_Glossiness",.3f);
    foreach(var r in renderers)r.sharedMaterial=tMat;}
  go.SetActive(false);characters[charName]=go.transform;
 }
 /// <summary>Who occupies one seat.</summary>
 public struct SeatInfo
 {
 public string name;public bool bot;
 public string gender;  // "perempuan" selects a female model
 }
 /// <summary>Show one character per seat around the table, each facing it.</summary>
 public void UpdateCharacterSeats(SeatInfo[] seatInfos, int own, string ownCharacter = null)
 {
  foreach(var kvp in characters)kvp.Value.gameObject.SetActive(false);

  int maleCharIdx = 0, femaleCharIdx = 0;

  for(int rel=0;rel<4;rel++)
  {
   int oi=(own+rel)%seatInfos.Length;
   var p=seatInfos[oi];
   string charName=null;
   // The player's own character wins when given; bots match by name, humans by gender.
   if (rel == 0 && !string.IsNullOrEmpty(ownCharacter) && characters.ContainsKey(ownCharacter)) {
     charName = ownCharacter;
   } else if (p.bot) {
     foreach (var kvp in characters) {
       // Bot names match keys without regard to case.
       if (string.Equals(kvp.Key, p.name, StringComparison.OrdinalIgnoreCase)) { charName = kvp.Key; break; }
     }
   } else if (p.gender == "perempuan") {
     femaleCharIdx++;
     charName = characters.ContainsKey("FEMALE" + femaleCharIdx) ? "FEMALE" + femaleCharIdx : "FEMALE";
   } else {
     maleCharIdx++;
     charName = characters.ContainsKey("MALE" + maleCharIdx) ? "MALE" + maleCharIdx : "MALE";
   }
   if (charName == null || !characters.ContainsKey(charName)) {
     // Round-robin fallback
     charName = new[]{"MALE","PAN","WEN","YUNG"}[rel%4];
     if(!characters.ContainsKey(charName))continue;
   }
   var t=characters[charName];t.gameObject.SetActive(true);
   var renderers=t.GetComponentsInChildren<Renderer>();
   // Every registered character has at least one renderer, so index 0 exists.
   var bounds=renderers[0].bounds;foreach(var r in renderers)bounds.Encapsulate(r.bounds);
   Vector3 pos;Quaternion rot;
   // Characters stand 5.6 from the centre, each turned to face the table.
   if(rel==0){pos=new Vector3(0,0,-5.6f);rot=Quaternion.Euler(0,0,0);}
   else if(rel==1){pos=new Vector3(5.6f,0,0);rot=Quaternion.Euler(0,-90,0);}
   else if(rel==2){pos=new Vector3(0,0,5.6f);rot=Quaternion.Euler(0,180,0);}
   else{pos=new Vector3(-5.6f,0,0);rot=Quaternion.Euler(0,90,0);}
   // Feet relative to the floor at −1.12, sunk one unit further
   pos.y=-1.12f-(bounds.min.y-t.position.y)-1f;
   // Example: feet .3 below the root give y = -1.12 + .3 - 1 = -1.82.
   t.position=pos;t.rotation=rot;
   // Reset base pose AFTER resize+position so the rest pose matches the actual position
   var anim=t.GetComponent<CharacterAnim>();if(anim)anim.ResetBase();
  }
 }
 // Place a prop: uniform scale to the requested height, then stand its base at the
 // requested position (the floor, for all but the lanterns) using its measured rather than stored bounds.
 Transform PlaceProp(GameObject prefab,Vector3 pos,Quaternion rot,float height,string texName=null)
 {
  // Example: a 2.5-tall model asked for height 5 gets scale 2.
  var go=Instantiate(prefab,transform);var renderers=go.GetComponentsInChildren<Renderer>();
  // Without renderers the prop is placed unscaled.
  if(renderers.Length==0){go.transform.position=pos;go.transform.rotation=rot;return go.transform;}
  var bounds=renderers[0].bounds;foreach(var r in renderers)bounds.Encapsulate(r.bounds);
  float s=height/Mathf.Max(bounds.size.y,.01f);
  go.transform.localScale=Vector3.one*s;
  // recompute extents after scaling so ground contact stays flush
  bounds=renderers[0].bounds;foreach(var r in renderers)bounds.Encapsulate(r.bounds);
  pos.y-=bounds.min.y;
  // The texture path comes from texName, for example "Textures/RestaurantWall_basecolor".
  if(texName!=null){var mTex=Resources.Load<Texture2D>("Textures/"+texName+"_basecolor");
    if(mTex){var tMat=new Material(Shader.Find("Standard"));tMat.mainTexture=mTex;tMat.SetFloat("_Metallic",0);tMat.SetFloat("_Glossiness",.4f);
     foreach(var r in renderers)r.sharedMaterial=tMat;}}
  go.transform.position=pos;go.transform.rotation=rot;
  return go.transform;
 }
 /// <summary>Trigger a reaction animation on the named character.</summary>
 public void CharacterReact(string charName, string reaction)
 {
  // Unknown names are ignored.
  if (!characters.TryGetValue(charName, out var t)) return;
  var anim = t.GetComponent<CharacterAnim>();
  if (anim) anim.TriggerReact(reaction);
 }
 /// <summary>Trigger a reaction on whichever visible character sits at the given relative seat.</summary>
 public void CharacterReactBySeat(int rel, string reaction) {
  foreach (var kvp in characters)
  {
   var anim = kvp.Value.GetComponent<CharacterAnim>();
   if (anim == null || !kvp.Value.gameObject.activeSelf) continue;
   bool match = false;
   var pos = kvp.Value.position;
   switch (rel) {
    case 0: match = pos.z < -4f; break;   // own
    case 1: match = pos.x > 4f; break;    // right
    case 2: match = pos.z > 4f; break;    // across
    default: match = pos.x < -4f; break;  // left
   }
   if (match) anim.TriggerReact(reaction);
  }
 }
 /// <summary>
 /// Only the cached face materials are destroyed here.
 /// </summary>
 void OnDestroy(){foreach(var m in faces.Values)Destroy(m);}
}
}
