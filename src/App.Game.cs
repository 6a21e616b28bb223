/*
 * Builds the in-game screens of a board trading game from the server's room JSON. Game rebuilds
 * the whole page on each render: player cards, the prize line, the persistent 3D board, the turn
 * status panel and the action dock, plus any purchase, trade or jail prompt that applies to the
 * local user. Every player move goes through Act and then Send, which posts to the room's action
 * endpoint and passes the reply to Apply. The loading overlay, matchmaking search page and
 * connection-error page share the same Spinner drawing.
 */
using System; using System.Linq; using Newtonsoft.Json.Linq; using UnityEngine; using UnityEngine.UI;

namespace Jaltador{
public sealed partial class App: MonoBehaviour{
 /// <summary>
 /// The page is reset to the stage size each render, so nothing from the previous layout survives.
 /// The lookup for self needs the local user to be among the players, and the room's turn value
 /// indexes the players array.
 /// </summary>
 void Game(){Clear();page.localScale=Vector3.one;page.anchoredPosition=Vector2.zero;page.sizeDelta=stage.sizeDelta;
  JArray players=(JArray)room["players"];JToken self=players.First(p=>S(p,"id")==UserId());JToken turn=players[I(room,"turn")];bool mine=S(turn,"id")==UserId()&&!B(self,"out");bool trading=room["trade"] is JObject;
  float width=stage.sizeDelta.x;
  // The board side s depends on orientation. In wide layout it fills the height left after the
  // header and notice strip, capped at 59% of the width. In narrow layout it fills the width less
  // margins, but it must leave about 1060 units of height for the cards and panels.
  float s=wide?Mathf.Min(layoutHeight-190-noticeExtra,width*.59f):Mathf.Min(width-60,layoutHeight-1060-noticeExtra);
  float o=wide?30:(width-s)/2,y=wide?165+noticeExtra:680+noticeExtra;
  float columnX=wide?s+65:30,columnWidth=wide?width-columnX-30:width-60;
  // The prize shown is 80% of the pot using integer math. A pot of 1000 shows 800, and a pot of 7
  // shows 5.
  Label(page,"جایزه: "+Persian.Digits(I(room,"pot")*80/100)+" سکه",130,15,width-165,55,27,gold,TextAnchor.MiddleRight);
  TrackFocusedPlayer(S(turn,"id"));
  // Wide layout sets cards in two columns with rows 292 apart. Narrow layout puts every card side
  // by side in one row, splitting the width less 12-unit gaps. With 4 players on a 1080 width,
  // each card is (1020-36)/4 = 246 wide.
  for(int i=0;i<players.Count;i++){float cw=wide?(columnWidth-12)/2:(width-60-12*(players.Count-1))/players.Count,ch=wide?280:480;
   float cx=wide?columnX+i%2*(cw+12):30+i*(cw+12),cy=wide?85+i/2*292:85;bool current=S(players[i],"id")==S(turn,"id");Color tint=Hex(colors[i%4]);
   RectTransform card=Panel(page,cx,cy,cw,ch,Color.Lerp(bg,tint,current?.48f:.27f));card.gameObject.name="Player card "+i;
   AnimatePlayerCard(card,S(players[i],"id"),cx,cy,cw,ch);
   card.gameObject.AddComponent<Button>().onClick.AddListener(ChatMenu);Panel(card,0,0,cw,current?7:3,tint);
   float avatar=Mathf.Min(cw-16,wide?110:294)*.875f;AvatarView(card,I(players[i],"avatar"),(cw-avatar)/2,12,avatar,ChatMenu);JailCardStack(card,I(players[i],"jailCards"),wide);
   float ix=cw*.15f,iw=cw*.7f,iy=avatar+20;Label(card,S(players[i],"name")+(B(players[i],"out")?" • خارج":""),ix,iy,iw,wide?40:60,wide?29:40,B(players[i],"out")?muted:ink,TextAnchor.MiddleCenter);
   Label(card,"پول: "+Persian.Digits(I(players[i],"cash")),ix,iy+(wide?42:62),iw,wide?32:50,wide?24:36,ink,TextAnchor.MiddleCenter);
   Label(card,"دارایی: "+Persian.Digits(PlayerWorth(players[i])),ix,iy+(wide?77:116),iw,wide?32:50,wide?24:34,gold,TextAnchor.MiddleCenter);
   // Only the card of the player whose turn it is gets the timer label, so playerTurnTimer always
   // points at the current render's card.
   if(current){playerTurnTimer=Label(card,"",ix,iy+(wide?111:169),iw,wide?48:60,wide?40:50,gold,TextAnchor.MiddleCenter);NastaliqOverlay.Remove(playerTurnTimer);}
   // If the state has no presence list, only bots show as online. Otherwise a player is online
   // when a presence entry with the same id is marked online.
   var presences=state["presence"] as JArray;bool online=presences==null?B(players[i],"isBot"):presences.Any(p=>S(p,"id")==S(players[i],"id")&&B(p,"online"));
   // Three rising bars act as the connection indicator, coloured green or muted together.
   for(int b=0;b<3;b++)Panel(card,10+b*10,29-b*6,6,8+b*6,online?Hex("#43E2A0"):muted);}
  // The notice area's position is stored before the board is drawn so the notice can sit above the
  // board.
  noticeX=o;noticeY=wide?80:570;noticeWidth=s;noticeHeight=wide?78:100;
  // under is where the status panel starts. In wide layout it is below the card rows, so 4 players
  // give 85 + 2*292 = 669. In narrow layout it is 12 units below the board.
  DrawBoard(o,y,s);float under=wide?85+Mathf.Ceil(players.Count/2f)*292:y+s+12;
  RectTransform status=Panel(page,columnX,under,columnWidth,155,panel);status.gameObject.name="Turn status";
  Label(status,mine?"نوبت شماست":"نوبت "+S(turn,"name"),15,8,columnWidth-30,44,34,gold,TextAnchor.MiddleCenter);
  // The progress line is chosen in order: a pending trade wins, then survival mode, then quick
  // mode with a 15-turn limit per player, and otherwise a 200-turn room limit. Remaining turns are
  // clamped at zero.
  string progress=trading?"در انتظار پاسخ معامله":S(room,"mode")=="survival"?"آخرین بازمانده":S(room,"mode")=="quick"? "نوبت\u200Cهای شما: "+Persian.Digits(I(self,"turnsPlayed"))+" از ۱۵ • باقی\u200Cمانده: "+Persian.Digits(Math.Max(0,15-I(self,"turnsPlayed"))):"نوبت\u200Cهای گذشته: "+Persian.Digits(I(room,"turnCount"))+" • باقی\u200Cمانده: "+Persian.Digits(Math.Max(0,200-I(room,"turnCount")));
  Label(status,progress,15,103,columnWidth-30,40,24,gold,TextAnchor.MiddleCenter);
  DrawActionDock(columnX,Mathf.Max(under+165,layoutHeight-165),columnWidth,mine&&!trading&&!B(self,"out"));
  // The purchase modal opens only when the server offers a tile index to the current player and no
  // other overlay is open. Each render repeats this check, so the modal returns until the offer is
  // answered.
  if(mine){JToken offered=room["offered"];if(offered!=null&&offered.Type==JTokenType.Integer&&!overlay){int m=I(room,"offered");Modal("خرید ملک",true);liveModal="purchase";selected=m;TileArt(overlay,ArtIndex(board[m]),300,220,400,400);Label(overlay,S(board[m],"name"),70,650,800,100,42,gold,TextAnchor.MiddleCenter);
   Button(overlay,"خرید • "+Persian.Digits(I(board[m],"price")),70,880,800,100,()=>{CloseModal();Act("buy");},true,true);Button(overlay,"مزایده",70,1010,800,100,()=>{CloseModal();Act("auction");},false,true);}}
  if(room["trade"] is JObject trade&&S(trade,"to")==UserId())TradeResponse(trade);
  string prompt=roomId+":"+I(room,"turnCount")+":"+I(room,"rollSequence");
  // The prompt key joins room, turn count and roll sequence, so the jail choice appears once per
  // roll chance. Declining re-renders, and the stored key then stops the modal from opening again.
  if(mine&&I(self,"jail")>0&&S(room,"phase")=="roll"&&jailPrompt!=prompt){jailPrompt=prompt;Modal("آزادی از زندان",true);TileArt(overlay,6,300,200,400,360);Label(overlay,I(self,"jailCards")>0?"استفاده از کارت آزادی؟":"پرداخت وثیقه ۵۰ اعتبار و آزادی؟",70,600,800,160,36,ink,TextAnchor.MiddleCenter);Button(overlay,"قبول و آزادی",70,850,800,100,()=>{CloseModal();Act("bail");},true,true);Button(overlay,"رد • تلاش با تاس",70,1000,800,100,()=>{CloseModal();Render();},false,true);}}

 /// <summary>
 /// The Board3D object is created once and then reused. Each render only attaches it to a fresh
 /// viewport rect with the current room and board, and passes Property as the tile callback.
 /// </summary>
 void DrawBoard(float x,float y,float size){
  if(!boardView){boardView=new GameObject("Persistent 3D board").AddComponent<Board3D>();}
  RectTransform viewport=Rect("3D board viewport",page,x,y,size,size);
  boardView.Attach(viewport,font,room,board,Property);
  var sound=Panel(page,30,8,65,65,ink);var button=sound.gameObject.AddComponent<Button>();SmallIcon(sound,boardView.Muted?14:13,8,8,49,49);
  // The toggle flips the board's mute flag and swaps the child image to icon 14 when muted or 13
  // when not, matching how the icon was first drawn.
  button.onClick.AddListener(()=>{boardView.Muted=!boardView.Muted;sound.GetComponentInChildren<RawImage>().texture=RuntimeArt.Icon(boardView.Muted?14:13);});}
 /// <summary>
 /// Pip positions are indexes into the coordinate table. A value of 3 uses two opposite corners and
 /// the centre (0, 1, 6). A value of 0 or less shows a question mark, and any value above 5 draws
 /// the six side pips.
 /// </summary>
 void Dice(Transform parent,float x,float y,int value){var d=Panel(parent,x,y,105,105,ink);if(value<=0){Label(d,"؟",0,0,105,105,55,Hex("#19454A"),TextAnchor.MiddleCenter);return;}int[,]p={{22,22},{70,70},{22,70},{70,22},{22,46},{70,46},{46,46}};foreach(int i in(value==5?new[]{0,1,2,3,6}:value==4?new[]{0,1,2,3}:value==3?new[]{0,1,6}:value==2?new[]{0,1}:value==1?new[]{6}:new[]{0,1,2,3,4,5}))Dot(d,p[i,0],p[i,1],14,Hex("#19454A"));}
 /// <summary>
 /// Opens the detail modal for a board tile and stores its index in selected for later property
 /// actions.
 /// </summary>
 void Property(int index){selected=index;var t=board[index];Modal(S(t,"name"),true);liveModal="property";Panel(overlay,70,180,860,12,Hex(S(t,"color")));
  PropertyMedia(index,t);
  // Deeds are keyed by the tile index as a string. A tile with no deed is shown as owned by the
  // bank.
  var deed=room["deeds"]?[index.ToString()];string owner=deed==null?"بانک":S(((JArray)room["players"]).First(p=>S(p,"id")==S(deed,"owner")),"name");
  var rent=(state["rents"] as JArray)?.FirstOrDefault(q=>I(q,"tile")==index);string kind=S(t,"kind");bool property=kind=="property";bool mine=deed!=null&&S(deed,"owner")==UserId();
  if(I(t,"price")>0){Label(overlay,"مالک: "+owner+"\nارزش خرید: "+Persian.Digits(I(t,"price"))+" اعتبار",70,205,530,125,29,ink,TextAnchor.MiddleCenter);
   var baseRent=kind=="utility"?"۴ برابر مجموع تاس":Persian.Digits(rent!=null?I(rent,"baseRent"):I(t,"rent"))+" اعتبار";Label(overlay,"اجاره پایه: "+baseRent,70,350,530,65,31,ink,TextAnchor.MiddleCenter);
   // Current rent is checked in order: unowned, mortgaged (zero), rent data not yet received,
   // utility (multiplier times dice plus last amount), and otherwise a fixed amount.
   string current=deed==null?"هنوز مالک ندارد":B(deed,"mortgaged")?"۰ اعتبار — در رهن بانک":rent==null?"در حال دریافت اطلاعات اجاره":kind=="utility"?Persian.Digits(I(rent,"multiplier"))+" × مجموع تاس (آخرین تاس: "+Persian.Digits(I(rent,"currentRent"))+")":Persian.Digits(I(rent,"currentRent"))+" اعتبار";
   Label(overlay,"اجاره فعلی: "+current,70,425,530,80,31,gold,TextAnchor.MiddleCenter);if(property){
   // Build cost rises by 50 for every two colour groups. Groups 0 and 1 cost 50, groups 2 and 3
   // cost 100, and group 7 costs 200.
   Label(overlay,"ساخت هر خانه / هتل: "+Persian.Digits(50*(I(t,"group")/2+1))+" اعتبار",70,565,860,45,27,muted,TextAnchor.MiddleCenter);
   Label(overlay,"ساختمان",80,615,350,45,26,gold,TextAnchor.MiddleCenter);Label(overlay,"اجاره پس از ساخت",470,615,440,45,26,gold,TextAnchor.MiddleCenter);JArray rents=rent!=null?rent["buildingRents"] as JArray:null;
   // Rows cover levels 1 to 5, and level 5 is the hotel. The row matching the deed's current level
   // is highlighted, and buildingRents is read with a zero-based index.
   for(int level=1;level<=5;level++){var row=Panel(overlay,70,665+(level-1)*56,860,50,level==I(deed,"level")?Hex("#37666E"):panel);Label(row,level==5?"هتل":Persian.Digits(level)+" خانه",10,0,350,50,28,ink,TextAnchor.MiddleCenter);Label(row,rents==null?"—":Persian.Digits((int)rents[level-1])+" اعتبار",380,0,460,50,28,ink,TextAnchor.MiddleCenter);}
   // A missing or non-integer nextRent means no further building level. The increase is shown only
   // for an owned deed that is not mortgaged.
   string next=rent==null||rent["nextRent"]?.Type!=JTokenType.Integer? "هتل: آخرین سطح ساخت":"ساختمان بعدی: "+ Persian.Digits(I(rent,"nextRent"))+" اعتبار اجاره"+(deed!=null&&!B(deed,"mortgaged")?" (افزایش "+Persian.Digits(I(rent,"nextIncrease"))+")":"");
   Label(overlay,next,70,955,860,62,28,gold,TextAnchor.MiddleCenter);Label(overlay,"ساخت به گروه کامل و بدون رهن، اعتبار کافی و ساخت یکنواخت نیاز دارد.",70,1020,860,70,24,muted,TextAnchor.MiddleCenter);
   }else Label(overlay,kind=="station"?"با ۱، ۲، ۳ یا ۴ ایستگاه فعال: ۲۵، ۵۰، ۱۰۰ یا ۲۰۰ اعتبار.":"با یک تأسیسات فعال: ۴ برابر تاس؛ با دو تأسیسات: ۱۰ برابر تاس. اجاره با تاس همان ورود محاسبه می\u200Cشود.",70,570,860,200,31,ink,TextAnchor.MiddleCenter);
   if(mine){if(property){Button(overlay,"ساخت خانه / هتل",70,1110,410,70,()=>PropertyAct("build"),true,IsMyTurn());Button(overlay,"فروش ساختمان",500,1110,430,70,()=>PropertyAct("sell"),false,IsMyTurn());}
    // Unmortgaging costs 55% of the price, rounded up in decimal. A price of 350 gives 192.5,
    // which becomes 193.
    Button(overlay,B(deed,"mortgaged")?"آزادسازی • "+Persian.Digits((int)Math.Ceiling(I(t,"price")*.55m)):"رهن به بانک",70,1200,410,70,()=>ConfirmMortgage(index),false,IsMyTurn());Button(overlay,"پیشنهاد معامله",500,1200,430,70,TradeDialog,false,true);}
  }else Label(overlay,kind=="start"?"با عبور از آغاز، ۲۰۰ اعتبار دریافت می\u200Cکنید.":kind=="tax"?"مالیات این خانه: "+Persian.Digits(index==4?200:100)+" اعتبار":kind=="card"?"یک رویداد تصادفی، داستان شهر را تغییر می\u200Cدهد.":kind=="gojail"?"مستقیم به زندان می\u200Cروید.\nعبور از آغاز جایزه ندارد.":kind=="jail"?"ملاقات آزاد است.\nبرای خروج از زندان: جفت، کارت یا ۵۰ اعتبار.":"استراحت در پارک؛ بدون هزینه.",70,585,860,350,35,ink,TextAnchor.MiddleCenter);}
 /// <summary>
 /// If the deed is not mortgaged, the mortgage action is sent at once. If it is mortgaged, the
 /// payment is confirmed first.
 /// </summary>
 void ConfirmMortgage(int index){if(!B(room["deeds"]?[index.ToString()],"mortgaged")){PropertyAct("mortgage");return;}
  Modal("آزادسازی رهن",true);int amount=(int)Math.Ceiling(I(board[index],"price")*.55m);Label(overlay,"برای آزادسازی «" +S(board[index],"name")+"»، "+Persian.Digits(amount)+" از پول بازی شما کم می\u200Cشود.",70,300,860,240,35,ink,TextAnchor.MiddleCenter);
  // selected is set again before sending because PropertyAct sends whatever tile selected holds.
  Button(overlay,"تأیید و پرداخت",70,850,860,100,()=>{selected=index;PropertyAct("mortgage");},true,IsMyTurn());}
 /// <summary>
 /// Closes the open modal and sends the tile action for the tile in selected.
 /// </summary>
 void PropertyAct(string action){CloseModal();Act(action,new JObject{["tile"]=selected});}
 void AuctionDialog(){Modal("مزایده ملک",true);liveModal="auction";modalTimer=Label(overlay,"",70,1000,800,70,30,gold,TextAnchor.MiddleCenter);
 Label(overlay,S(board[I(room["auction"],"tile")],"name"),70,230,800,100,45,gold,TextAnchor.MiddleCenter);Label(overlay,"بالاترین پیشنهاد: "+Persian.Digits(I(room["auction"],"bid")),70,370,800,75,29,ink,TextAnchor.MiddleCenter);
 // The suggested bid is the current highest bid plus 10.
 var amount=Input(overlay,70,500,800,105,"مبلغ پیشنهاد",true);amount.keyboardType=TouchScreenKeyboardType.NumberPad;amount.text=(I(room["auction"],"bid")+10).ToString();
 // Persian digits are converted to Latin before parsing. Text that does not parse does nothing and
 // leaves the dialog open.
 Button(overlay,"ثبت پیشنهاد",70,730,800,110,()=>{if(int.TryParse(Persian.LatinDigits(amount.text),out int a)){CloseModal();Render();Act("bid",new JObject{["amount"]=a});}},true,true);}
 void GameMenu(){Modal("منوی بازی",true);
  Button(overlay,"تنظیمات",70,260,800,100,Settings,false,true);Button(overlay,"راهنما",70,430,800,100,Help,false,true);
  // Surrender asks for a second confirmation in a new modal that replaces the menu.
  Button(overlay,"تسلیم و خروج",70,630,800,100,()=>{Modal("از بازی خارج می\u200Cشوید؟",true);Label(overlay,"ورودی بازی بازگردانده نمی\u200Cشود.\nبازیکن شما ورشکسته خواهد شد.",70,280,800,200,32,ink,TextAnchor.MiddleCenter);
   Button(overlay,"بله، تسلیم می\u200Cشوم",70,650,800,100,Leave,false,true);},false,true);}
 /// <summary>
 /// roomId is cleared before Apply runs, so the returned state is handled as being outside a room.
 /// </summary>
 void Leave(){CloseModal();Send("/api/rooms/"+roomId+"/leave",new JObject(),s=>{roomId="";Apply(s);});}
 void Act(string action,JObject extra=null){
  // Actions are dropped while a request is in flight or a presentation is running. Every action
  // except chat is also dropped while the board animates.
  if(busy||presenting||(action!="chat"&&boardView&&boardView.IsAnimating))return;
  // The dice roll animation starts locally before the request is sent.
  if(action=="roll"&&boardView)boardView.BeginRoll();
  // The action name is written into the payload, replacing any action key the caller passed.
  extra=extra??new JObject();extra["action"]=action;Send("/api/rooms/"+roomId+"/action",extra,Apply);}
 /// <summary>
 /// Calls made while busy are ignored. Otherwise a POST request coroutine starts.
 /// </summary>
 void Send(string path,JObject payload,Action<JObject>done){if(busy)return;StartCoroutine(Request("POST",path,payload,done,true));}
 /// <summary>
 /// The retry button restarts the boot routine rather than repeating the request that failed.
 /// </summary>
 void ConnectionPage(){Clear();Header("اتصال برقرار نشد","حساب و بازی شما حفظ شده است");Label(page,"ارتباط با سرور طول کشید.\nبرای ادامه بازی دوباره تلاش کنید.",70,680,940,190,37,ink,TextAnchor.MiddleCenter);Button(page,"تلاش دوباره و ادامه بازی",70,1040,940,115,()=>StartCoroutine(Boot(false,false)),true,true);}
 /// <summary>
 /// The pivot is centred for rotation. The anchored position is shifted by half the size so the
 /// spinner stays at x, y on screen.
 /// </summary>
 void Spinner(Transform parent,float x,float y,float size){var spinner=Rect("Rotating board",parent,x,y,size,size);spinner.pivot=new Vector2(.5f,.5f);spinner.anchoredPosition=new Vector2(x+size/2,-y-size/2);
  Panel(spinner,0,0,size,size,Hex("#BC914F"));Panel(spinner,size*.14f,size*.14f,size*.72f,size*.72f,Hex("#123B48"));
  for(int i=0;i<5;i++){float cell=size/5;Panel(spinner,i*cell+2,2,cell-4,cell*.6f,ink);Panel(spinner,i*cell+2,size-cell*.6f-2,cell-4,cell*.6f,ink);
   // Top and bottom rows draw all five cells. The side columns draw only the middle three, so
   // corner cells are not drawn twice.
   if(i>0&&i<4){Panel(spinner,2,i*cell,cell*.6f,cell-4,gold);Panel(spinner,size-cell*.6f-2,i*cell,cell*.6f,cell-4,gold);}}
  spinner.gameObject.AddComponent<LoadingBoardSpin>();}
 /// <summary>
 /// Any earlier overlay is removed first so only one exists. The overriding canvas at sorting order
 /// 30 draws it above the page, and its raycaster lets the overlay take pointer hits.
 /// </summary>
 void ShowLoading(){HideLoading();loadRoot=Panel(stage,0,0,stage.sizeDelta.x,layoutHeight,Hex("#0A2633"));var canvas=loadRoot.gameObject.AddComponent<Canvas>();canvas.overrideSorting=true;canvas.sortingOrder=30;loadRoot.gameObject.AddComponent<GraphicRaycaster>();
  float center=stage.sizeDelta.x/2,middle=layoutHeight/2;
  Spinner(loadRoot,center-160,middle-250,320);Label(loadRoot,"در حال آماده\u200Cسازی بازی",center-460,middle+140,920,100,40,ink,TextAnchor.MiddleCenter);Label(loadRoot,"در حال دریافت آخرین وضعیت از سرور",center-460,middle+260,920,80,28,muted,TextAnchor.MiddleCenter);}
 /// <summary>
 /// The overlay is deactivated first so it disappears in the same frame, before Destroy takes
 /// effect.
 /// </summary>
 void HideLoading(){if(loadRoot){loadRoot.gameObject.SetActive(false);Destroy(loadRoot.gameObject);loadRoot=null;}}
 /// <summary>
 /// Cancelling the search uses the same leave request as surrendering a game.
 /// </summary>
 void SearchPage(){Clear();Header("پیدا کردن هم\u200Cبازی","یک میز تازه، یک رقابت تازه");Spinner(page,330,530,420);Label(page,"در جست\u200Cوجوی بازیکن…",70,1110,940,110,48,gold,TextAnchor.MiddleCenter);Label(page,"در حال پیدا کردن یک میز چهار نفره هستیم.\nتا شروع بازی سکه\u200Cای کسر نمی\u200Cشود.",70,1280,940,170,31,ink,TextAnchor.MiddleCenter);Button(page,"لغو جست\u200Cوجو",70,1570,940,110,Leave,false,true);}
}}
