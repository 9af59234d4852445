/*
 * Drives hand-tile selection, dragging, reordering and discard submission, and builds the modal
 * dialogs, the hand result screen and a cached brush sprite. The drag flags `dragging` and
 * `dropPending` make Render defer itself, so every path that ends a drag clears them and then
 * renders again. Setting `renderedVersion` to -100 can never match a state version, so the next
 * Render rebuilds the 3D table. All dialogs share the single `modal` field, and each option button
 * calls its own dialog method again, so the rebuilt panel shows the changed setting.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Stopwatch = System.Diagnostics.Stopwatch;
using Newtonsoft.Json.Linq;

namespace SelvoTec
{
    public partial class LorvevanApp : MonoBehaviour
    {
        /// <summary>
        /// The tutorial gate runs first; after that the id must be listed in the server's legal
        /// discard ids. Any missing step in the JSON path gives null, and null never equals true,
        /// so the answer is false.
        /// </summary>
        public bool CanDiscard(string id) => (!TutorialActive || TutorialCanDiscard(id)) && ((bool?)game.State?["match"]?["currentRound"]?["legalActions"]?["discardTileIds"]?.Any(t=>(string)t==id))==true;
        /// <summary>
        /// Dragging is refused while another drag, a drop submission or game input is pending.
        /// Outside chicken mode and the tutorial, any tile in the own hand may be dragged for
        /// reordering even when it can't be discarded.
        /// </summary>
        public bool CanDrag(string id) => !dragging && !dropPending && !game.InputPending && (CanDiscard(id) || ((string)game.State?["ruleMode"]!="chicken" && !TutorialActive && ((bool?)game.State?["match"]?["currentRound"]?["ownHand"]?.Any(t=>(string)t["id"]==id))==true));

        /// <summary>
        /// Tapping the selected tile again clears the selection. While a drag runs, Render only
        /// records a pending render, so the redraw happens when the drag ends.
        /// </summary>
        public void SelectTile(string id){Click();selected=selected==id?null:id;if(renderPending||!dragging)Render();}
        /// <summary>
        /// The selection is cleared before the action is sent. The throw animation starts from the
        /// screen centre because a tap has no drop point.
        /// </summary>
        public void DiscardSelected(){if(selected==null)return;var id=selected;selected=null;PlayDiscard(null);var from=new Vector2(Screen.width/2f,Screen.height/2f);table.ThrowFrom(from);game.Action(new JObject{["type"]="discard",["tileId"]=id});}
        /// <summary>
        /// InteractionHeld stays true until one of the drag-ending methods clears it; the tint
        /// shows the discard zone.
        /// </summary>
        public void BeginTileDrag(){dragging=true;game.InteractionHeld=true;Click();selected=null;if(dropZone)dropZone.color=new Color(.65f,.45f,1f,.18f);}
        public void CancelTileDrag(){dragging=false;game.InteractionHeld=false;if(dropZone)dropZone.color=Color.clear;if(renderPending)Render();}
        public void RearrangeTile(string tileId,float dropWorldX)
        {
            // In chicken mode and in the tutorial the hand order is fixed, so the drag is only
            // cancelled.
            if((string)game.State?["ruleMode"]=="chicken"||TutorialActive){dragging=false;game.InteractionHeld=false;if(renderPending)Render();return;}
            // A tile missing from the manual order can't be moved; a full Render restores the hand
            // as drawn.
            var from=manualHandOrder.IndexOf(tileId);if(from<0){dragging=false;game.InteractionHeld=false;Render();return;}
            manualHandOrder.RemoveAt(from);
            // The default index appends at the end. The tile goes before the first remaining tile
            // whose world x lies right of the drop point. Example: order a,b,c at x 0,1,2, drag b
            // to 1.5; after removal [a,c], c at 2 exceeds 1.5, so to=1 and the order is a,b,c
            // again.
            var to=manualHandOrder.Count;
            for(var i=0;i<manualHandOrder.Count;i++){var t=table.HandTile(manualHandOrder[i]);if(t!=null&&dropWorldX<t.position.x){to=i;break;}}
            manualHandOrder.Insert(to,tileId);
            // The -100 version forces RenderTable, so the 3D hand is laid out in the new order.
            dragging=false;game.InteractionHeld=false;renderedVersion=-100;Render();
        }
        /// <summary>
        /// dropPending keeps Render deferred until SubmitDrop has finished the fly animation and
        /// the action.
        /// </summary>
        public void FinishTileDrag(string id,Vector2 screen){dragging=false;game.InteractionHeld=false;dropPending=true;if(dropZone)dropZone.color=Color.clear;StartCoroutine(SubmitDrop(id,screen));}
        IEnumerator SubmitDrop(string id,Vector2 screen)
        {
            bool submitted=false;
            // A tile counts as discarded only if the discard is legal and the drop lands inside
            // the table's discard zone. Otherwise nothing is sent and the Render below snaps the
            // tile back.
            if(CanDiscard(id) && table.InDiscardZone(screen))
            {
                // The animation runs to its end before the discard sound and the action, so the
                // sound matches the landing.
                yield return StartCoroutine(table.FlyTileToDiscard(id));
                PlayDiscard(null);
                submitted=game.Action(new JObject{["type"]="discard",["tileId"]=id});
            }
            // This flag must be cleared before Render, or Render would defer itself again.
            dropPending=false;
            renderedVersion=-100;
            if(!submitted)Render();
        }

        /// <summary>
        /// Every toggle calls AudioSettings again so the button labels show the new state. The
        /// slider writes straight to music.SetVolume on each change. Only the voice choice is
        /// stored in PlayerPrefs here.
        /// </summary>
        void AudioSettings()
        {
            var p=Modal(Lang.AUDIO_TITLE);
            Label(p,"MAHJONG GARDEN",0,200,810,43,24,gold,TextAnchor.MiddleLeft);
            Box(p,0,100,780,16,new Color(.15f,.23f,.18f));
            var sliderObj=Rect("Music volume",p,0,100,800,55);
            // The slider is assembled by hand, with a gold thumb box as both the handle and the
            // target graphic.
            var slider=sliderObj.gameObject.AddComponent<Slider>();
            var thumb=Box(sliderObj,0,0,29,40,gold);
            slider.handleRect=thumb.rectTransform;
            slider.targetGraphic=thumb;
            slider.direction=Slider.Direction.LeftToRight;
            slider.minValue=0;slider.maxValue=1;slider.value=music.Volume;
            slider.onValueChanged.AddListener(music.SetVolume);
            Label(p,Lang.AUDIO_VOLUME,0,145,810,30,19,muted,TextAnchor.MiddleLeft);
            Button(p,music.Muted?Lang.AUDIO_UNMUTE:Lang.AUDIO_MUTE,-210,20,390,55,()=>{music.Toggle();AudioSettings();});
            Button(p,sound?Lang.SFX_ON:Lang.SFX_OFF,210,20,390,55,()=>{sound=!sound;AudioSettings();});
            Button(p,voiceAnnounce?Lang.VOICE_ON:Lang.VOICE_OFF,0,-55,390,55,()=>{voiceAnnounce=!voiceAnnounce;PlayerPrefs.SetInt("lorvevan-voice",voiceAnnounce?1:0);AudioSettings();});
            Button(p,Lang.BTN_DONE,0,-160,810,60,()=>Destroy(modal.gameObject),true);
        }
        /// <summary>
        /// Only one dialog exists at a time; any earlier one is destroyed. The 3000×1800 dimmer is
        /// larger than the 1920×1080 reference, so it covers the screen on wide aspects. The inner
        /// panel is returned for callers to fill.
        /// </summary>
        RectTransform Modal(string title)
        {
            if (modal) Destroy(modal.gameObject);
            modal = Rect("Dialog", canvasRoot, 0,0,1920,1080);
            Box(modal, 0,0,3000,1800,new Color(.035f,.015f,.06f,.91f));
            // 对话框本体保持 960×720 px居中
            var p = Box(modal,0,0,960,720,new Color(.035f,.12f,.115f)).rectTransform;
            Label(p,title,0,284,810,64,37,gold,TextAnchor.MiddleLeft,true);
            Button(p,"X",417,293,55,55,()=>Destroy(modal.gameObject));
            return p;
        }
        /// <summary>
        /// Each mode or tempo button sets the value and rebuilds the dialog, so the highlighted
        /// primary button follows the current choice.
        /// </summary>
        void MatchOptions()
        {
            var p=Modal(Lang.MATCH_TITLE);
            Label(p,Lang.MATCH_MODE,0,210,810,30,21,gold,TextAnchor.MiddleLeft);
            Button(p,Lang.Get("MODE_CHICKEN_BTN"),-270,155,255,50,()=>{game.RuleMode="chicken";MatchOptions();},game.RuleMode=="chicken");
            Button(p,Lang.Get("MODE_HOUSE_BTN"),0,155,255,50,()=>{game.RuleMode="house";MatchOptions();},game.RuleMode=="house");
            Button(p,Lang.Get("MODE_JOKER_BTN"),270,155,255,50,()=>{game.RuleMode="joker";MatchOptions();},game.RuleMode=="joker");
            // The minimum-fan row is only shown for the house and joker modes.
            if(game.RuleMode=="house"||game.RuleMode=="joker"){
                Label(p,Lang.Get("MIN_FAN_SELECT"),0,95,810,30,19,muted,TextAnchor.MiddleCenter);
                int curMin=PlayerPrefs.GetInt("lorvevan-min-fan",3);
                // The stored minimum defaults to 3. Button x is (fan-3)*95, so fan 1 sits at -190,
                // fan 3 at 0 and fan 5 at 190.
                for(int fan=1;fan<=5;fan++){int f=fan;Button(p,$"{fan}",(-3+fan)*95,48,80,44,()=>{PlayerPrefs.SetInt("lorvevan-min-fan",f);MatchOptions();},curMin==fan);}
            }
            Button(p,Lang.Get("RULE_TITLE"),0,-5,810,50,RuleSettings);
            Label(p,Lang.MATCH_TEMPO,0,-65,810,30,21,gold,TextAnchor.MiddleLeft);
            string[] levels={"beginner","standard","expert"},names={Lang.TEMPO_EASY,Lang.TEMPO_NORMAL,Lang.TEMPO_HARD};
            for(var i=0;i<3;i++){string level=levels[i];Button(p,names[i],(i-1)*275,-112,260,50,()=>{game.Difficulty=level;MatchOptions();},game.Difficulty==level);}
            Label(p,Lang.MATCH_DESC,0,-195,810,80,20,muted,TextAnchor.MiddleLeft);
            // The config is only pushed when a game state exists; the screen is re-rendered either
            // way.
            Button(p,Lang.BTN_DONE,0,-275,810,55,()=>{Destroy(modal.gameObject);if(game.State!=null)game.UpdateConfig();Render();},true);
        }
        /// <summary>
        /// Builds the same frame as Modal with its own title, then a scrolling list of rules. Every
        /// toggle, point change or expansion saves if needed and rebuilds the whole dialog.
        /// </summary>
        void RuleSettings()
        {
            // 先销毁旧 modal，再在遮罩层创建新 modal
            if (modal) Destroy(modal.gameObject);
            modal = Rect("Dialog", canvasRoot, 0,0,1920,1080);
            Box(modal, 0,0,3000,1800,new Color(.035f,.015f,.06f,.91f));
            var p = Box(modal,0,0,960,720,new Color(.035f,.12f,.115f)).rectTransform;
            Label(p,Lang.Get("RULE_TITLE"),0,284,810,64,37,gold,TextAnchor.MiddleLeft,true);
            Button(p,"X",417,293,55,55,()=>Destroy(modal.gameObject));
            var rules=LorvevanRuleConfig.Get();
            var items=LorvevanRuleConfig.AllRules;
            var examples=LorvevanRuleConfig.Examples;

            // 计算所有行的总高度
            float totalH=60;
            // The content height is estimated before layout: 60 base, 32 for the bonus heading
            // before item 17, and 52 per row (44 plus an 8 gap). An expanded row adds 80 with
            // examples or 42 without. Example: 20 rows, none expanded, give 60+32+1040=1132.
            for(int i=0;i<items.Length;i++){if(i==17)totalH+=32;totalH+=52;if(ruleExpanded==items[i].key)totalH+=examples.ContainsKey(items[i].key)?80:42;}

            var scroll = Rect("ScrollBox",p,0,-10,880,460);
            var viewport = Rect("Viewport",scroll,0,0,880,460);
            viewport.gameObject.AddComponent<RectMask2D>();
            // The content is at least as tall as the 460 viewport, so short lists still fill it.
            var content = Rect("Content",viewport,0,0,860,Mathf.Max(460,totalH));
            // The top anchor and top pivot make the list start at the top and scroll downward.
            content.anchorMin=new Vector2(.5f,1);content.anchorMax=new Vector2(.5f,1);content.pivot=new Vector2(.5f,1);
            var sr = scroll.gameObject.AddComponent<ScrollRect>();
            sr.viewport=viewport;
            sr.content=content;
            sr.horizontal=false;
            sr.vertical=true;
            sr.movementType=ScrollRect.MovementType.Clamped;
            sr.scrollSensitivity=40;

            // 粗略布局 y 从上往下：content top = totalH/2，行 top 边 = totalH/2-8
            float y = totalH/2-8;
            Label(content,Lang.Get("RULE_HANDS"),0,y,820,28,17,gold,TextAnchor.MiddleLeft,true);
            y-=30;

            for(int i=0;i<items.Length;i++)
            {
                var (key,cat,face)=items[i];var rule=rules[key];
                // The bonus section heading goes in front of item 17, matching the extra 32 in the
                // height estimate.
                if(i==17){y-=6;Label(content,Lang.Get("RULE_BONUS"),0,y,820,28,17,gold,TextAnchor.MiddleLeft,true);y-=30;}
                bool expanded=ruleExpanded==key;bool hasEx=examples.ContainsKey(key);
                float rowH=44;
                var row=Box(content,0,y-rowH/2,840,rowH,new Color(.08f,.04f,.16f,.8f));
                // The key is copied into `rid` so each row's listeners act on their own rule.
                bool enabled=rule.enabled;string rid=key;
                var cb=Box(row.transform,-375,0,40,36,enabled?new Color(.12f,.5f,.22f):new Color(.45f,.12f,.12f));
                Label(cb.transform,enabled?"✔":"✘",0,0,40,36,20,white,TextAnchor.MiddleCenter,true);
                // The checkbox flips the rule, saves the config and rebuilds so the tick and
                // colour update.
                cb.gameObject.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(()=>{Click();rules[rid].enabled=!rules[rid].enabled;LorvevanRuleConfig.Save();RuleSettings();});
                // `expanded` is captured when the row is built, so a second tap collapses the row
                // and a tap on another row moves the expansion there.
                var nameBtn=Button(row.transform,"",-150,0,340,40,()=>{ruleExpanded=expanded?null:rid;RuleSettings();});
                nameBtn.GetComponent<Image>().color=UnityEngine.Color.clear;
                Label(nameBtn.transform,Lang.Get("RULE_"+key),0,0,320,36,19,white,TextAnchor.MiddleLeft);
                Label(row.transform,expanded?"▲":"▼",195,0,30,36,12,muted,TextAnchor.MiddleCenter);
                // The seat-flower rule shows a per-flower label in place of the point stepper.
                if(key!="seatFlower")
                {
                    Label(row.transform,Lang.Get("RULE_PTS"),240,0,55,36,14,muted,TextAnchor.MiddleRight);
                    // Points stay within 0 to 99; a press at either limit changes nothing.
                    Button(row.transform,"-",295,0,34,34,()=>{if(rules[rid].points>0){rules[rid].points--;LorvevanRuleConfig.Save();RuleSettings();}});
                    Label(row.transform,$"{rule.points}",335,0,46,36,21,gold,TextAnchor.MiddleCenter,true);
                    Button(row.transform,"+",375,0,34,34,()=>{if(rules[rid].points<99){rules[rid].points++;LorvevanRuleConfig.Save();RuleSettings();}});
                }
                else
                {
                    Label(row.transform,Lang.Get("RULE_PER_FLOWER"),320,0,140,36,15,muted,TextAnchor.MiddleCenter);
                }
                y-=rowH+8;
                if(expanded)
                {
                    string desc=Lang.Get("RULED_"+key);
                    Label(content,desc,0,y,790,36,15,muted,TextAnchor.MiddleLeft);
                    y-=36;
                    if(hasEx)
                    {
                        // The gap uses integer division: 5 tiles give 780/6=130, capped at 38; 25
                        // tiles give 780/26=30. Each face is centred by offsetting
                        // (t-(n-1)/2)*gap.
                        var tiles=examples[key];float gap=Mathf.Min(38,780/(tiles.Length+1));
                        for(int t=0;t<tiles.Length;t++)FaceCard(content,tiles[t],(t-(tiles.Length-1)/2f)*gap,y-22,34,52);
                        y-=52;
                    }
                    y-=4;
                }
            }
            // Bottom buttons
            Button(p,"RESET DEFAULT",-210,-310,390,50,()=>{LorvevanRuleConfig.Reset();if(profile.SignedIn)profile.SaveRulesToProfile();RuleSettings();});
            // Closing saves to the profile when signed in and goes back to the match options.
            Button(p,Lang.BTN_DONE,210,-310,390,50,()=>{if(profile.SignedIn)profile.SaveRulesToProfile();Destroy(modal.gameObject);MatchOptions();},true);
        }
        void Rules(){var p=Modal(Lang.RULES_TITLE);Label(p,Lang.RULES_INTRO,0,198,810,75,23,white,TextAnchor.MiddleLeft);Label(p,Lang.RULES_TABLE,0,40,810,209,25,gold,TextAnchor.MiddleLeft);Label(p,Lang.RULES_BONUS,0,-154,810,160,23,white,TextAnchor.MiddleLeft);Button(p,Lang.BTN_CLOSE,0,-281,810,55,()=>Destroy(modal.gameObject));}
        /// <summary>
        /// Leaving only happens through the primary button; staying just closes the dialog.
        /// </summary>
        void ConfirmLeave(){var p=Modal(Lang.CONFIRM_TITLE);Label(p,Lang.CONFIRM_TEXT,0,62,810,185,29,white,TextAnchor.MiddleLeft);Button(p,Lang.BTN_STAY,-210,-185,390,70,()=>Destroy(modal.gameObject));Button(p,Lang.BTN_LEAVE,210,-185,390,70,()=>{Destroy(modal.gameObject);game.Leave();},true);}

        /// <summary>
        /// Draws the settlement onto the current screen. A hand counts as a draw when winResult is
        /// missing or JSON null; the winner's points come from settlement.totalFan. Seats are
        /// listed by total score, highest first. Any exception is logged, and an error label plus a
        /// continue button is drawn in place of the result.
        /// </summary>
        void Result()
        {
            Box(content,0,32,890,620,new Color(.1f,.05f,.17f,.98f));
            float y=300;
            try{
            var m=game.State["match"];
            var win=m["currentRound"]?["winResult"];
            bool draw=win==null||win.Type==JTokenType.Null;
            string title=draw?Lang.RESULT_DRAW:Name((string)win?["winnerId"])+" · "+Lang.RESULT_HU;
            Label(content,title,0,y,790,60,42,gold,TextAnchor.MiddleCenter,true);
            y-=55;
            // A missing totalFan counts as 0 points.
            int pts=!draw?(int?)win["settlement"]?["totalFan"]??0:0;
            string source=!draw?(string)win["winMethod"]??"":"";
            string ps=draw?Lang.RESULT_WALL_EMPTY:$"{pts} "+Lang.Get("POINTS_LABEL")+" · "+(source=="self-draw"?Lang.RESULT_CHEMO:Lang.RESULT_CLAIM);
            Label(content,ps,0,y,790,35,22,white,TextAnchor.MiddleCenter);
            y-=40;
            // Score breakdown
            var winnerId=!draw?(string)win["winnerId"]:null;
            // A seat with no score entry ranks as 0.
            var ranking=game.State["seats"].OrderByDescending(v=>(int?)m["scores"]?[(string)v["id"]]??0);
            foreach(var v in ranking)
            {
                string sid=(string)v["id"];
                // Only the winner's row shows a gain; the others show +0.
                int gain=!draw&&winnerId==sid?pts:0;
                // 底色条
                Box(content,0,y,760,32,new Color(.15f,.08f,.28f,.7f));
                // 玩家名 + 得分
                bool isWinner = sid==winnerId;
                Label(content,$"{v["name"]}  +{gain}  Total {(int?)m["scores"]?[sid]??0}",-20,y,700,30,20,isWinner?gold:white,TextAnchor.MiddleCenter,isWinner);
                y-=36;
            }
            // Scoring breakdown
            if(!draw)
            {
                y -= 5;
                // Patterns
                var occ = win["analysis"]?["occurrences"] as JArray;
                if(occ != null)
                {
                    foreach(var o in occ)
                    {
                        Label(content, $"{(string)o["name"]??""} +{(int?)o["points"]??0}", 0, y, 700, 24, 17, white, TextAnchor.MiddleCenter);
                        y -= 26;
                    }
                }
                Label(content, $"TOTAL {pts} POIN", 0, y, 700, 28, 20, gold, TextAnchor.MiddleCenter, true);
                y -= 35;
            }
            y-=10;
            // 总分排名/胜者（仅最终局）
            bool lastMatch = (string)m["phase"]=="match-complete";
            if(lastMatch)
            {
                var sc=m["scores"] as JObject;
                if(sc!=null){
                    // The best total may be shared, so every seat with that score is listed as a
                    // winner.
                    var best=game.State["seats"].Max(v => (int?)sc[(string)v["id"]] ?? 0);
                    var winners=string.Join(", ",game.State["seats"].Where(v=>((int?)sc[(string)v["id"]]??0)==best).Select(v=>(string)v["name"]));
                    Label(content,Lang.Get("RESULT_WINNER",winners),0,y,790,30,22,gold,TextAnchor.MiddleCenter);y-=35;
                }
            }
            if(lastMatch)DrawVenueInvite();
            // The vertical step below runs whether or not the rating button is drawn.
            if(game.Online&&!TutorialActive)Button(content,"NILAI PEMAIN ★",0,y,720,55,RatingPanel);
            y-=60;
            // The last hand ends the match; otherwise only the room owner can start the next hand
            // and the other players see a waiting label.
            if(lastMatch)Button(content,Lang.BTN_END_MATCH,0,y,720,55,()=>game.Leave(),true);
            else if((bool)game.State["isOwner"])Button(content,Lang.BTN_NEXT,0,y,720,55,game.Next,true);
            else Label(content,Lang.RESULT_WAIT,0,y,720,50,24,muted,TextAnchor.MiddleCenter);
            }
            catch(Exception ex){Debug.LogError($"Result error: {ex.Message}\n{ex.StackTrace}");Label(content,$"ERROR: {ex.Message}",0,200,790,60,20,UnityEngine.Color.red,TextAnchor.MiddleCenter);Button(content,"LANJUT / KELUAR",0,100,720,55,()=>{try{game.Next();}catch{game.Leave();}},true);}
        }
        /// <summary>
        /// Headings and details share one index order, so each menu item's heading and description
        /// line up.
        /// </summary>
        string[] ModeHeadings=>new[]{Lang.MENU_BATTLE,Lang.MENU_ONLINE,Lang.MENU_TRAINING,Lang.MENU_SETTINGS};
        string[] ModeDetails=>new[]{Lang.MENU_DESC_BATTLE,Lang.MENU_DESC_ONLINE,Lang.MENU_DESC_TRAINING,Lang.MENU_DESC_SETTINGS};
        /// <summary>
        /// The sprite is built once and cached in inkSprite. A pixel is painted when x lies between
        /// `wave` and 256-`wave`. `wave` is 8+(64-y)*0.19, so it is about 20 at row 0 and 8 at row
        /// 63, narrowing the stroke at the bottom. Every 19th and 23rd column is trimmed 2 px at
        /// the bottom or top edge for a rough outline.
        /// </summary>
        Sprite InkSprite()
        {
            if(inkSprite)return inkSprite;
            var texture=new Texture2D(256,64,TextureFormat.RGBA32,false);
            for(var y=0;y<64;y++)for(var x=0;x<256;x++){float wave=8+(64-y)*.19f;bool paint=x>wave&&x<256-wave&&y>3+(x%19==0?2:0)&&y<60-(x%23==0?2:0);texture.SetPixel(x,y,paint?Color.white:Color.clear);}            texture.Apply();inkSprite=Sprite.Create(texture,new Rect(0,0,256,64),Vector2.one*.5f);return inkSprite;
        }
    }
}
