/*
 * Turns room snapshots into on-screen feedback: event-log pages, bid and log popups, falling chat
 * bubbles and a falling card for a departing player. It also refreshes or closes live modals, runs
 * countdowns and the daily claim, shows help slides and draws the jail-card stack and place media.
 * ObserveEvents and ObserveImportant compare each snapshot with stored sequence numbers. The first
 * snapshot of a new room only records a baseline. New notices go into the shared eventNotices
 * queue, which one ImportantNotices coroutine drains while noticeRunning is set.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Jaltador
{
 public sealed partial class App:MonoBehaviour
 {
  /// <summary>
  /// Shows eight log entries per page, newest first, with index 0 as the newest page. With 20
  /// entries, page 0 shows indexes 19 to 12, page 1 shows 11 to 4 and page 2 shows 3 to 0.
  /// </summary>
  void EventPage(int index)
  {
   Modal("رویدادهای بازی",true); var entries=(JArray)room["log"];
   for(int i=System.Math.Max(0,entries.Count-index*8-8),row=0;row<8&&i+row<entries.Count;row++)
   {
    // Counts down from the end of the log. The number label maps this array index back to a global
    // sequence by assuming the log holds the latest entries: eventSequence 50 with 20 entries
    // gives index 19 the number 50.
    int displayed=entries.Count-1-(index*8)-row;
    // On the last page fewer than eight entries remain, so the loop stops once the index drops
    // below zero.
    if(displayed<0)break;
    var item=Panel(overlay,55,220+row*118,890,105,row%2==0?panel:Hex("#204B55"));
    Label(item,Persian.Digits(I(room,"eventSequence")-entries.Count+displayed+1),10,10,90,85,30,gold,TextAnchor.MiddleCenter);
    Label(item,entries[displayed].ToString(),115,8,750,89,27,ink,TextAnchor.MiddleRight);
   }
   Button(overlay,"جدیدتر",60,1200,410,75,()=>EventPage(index-1),enabled:index>0);
   // Older pages exist only while entries remain past the current page, that is while (index+1)*8
   // is less than the count.
   Button(overlay,"قدیمی\u200Cتر",500,1200,440,75,()=>EventPage(index+1),enabled:(index+1)*8<entries.Count);
  }
  /// <summary>
  /// Clones the card onto the stage above other UI, with sorting order 22 and no raycasts. It waits
  /// until the board stops animating, then drops the clone off the bottom of the screen with a
  /// slight tilt and destroys it.
  /// </summary>
  System.Collections.IEnumerator DropPlayerCard(RectTransform source)
  {
   var box=Instantiate(source,stage,false);
   var motion=box.GetComponent<UiTurnMotion>(); if(motion)motion.enabled=false;
   box.gameObject.name="Departing player card";
   box.gameObject.SetActive(true);
   box.position=source.position;
   // Divides the source's world scale by the stage's world scale so the clone looks the same size
   // under its new parent.
   box.localScale=source.lossyScale/stage.lossyScale.x;
   var canvas=box.gameObject.AddComponent<Canvas>(); canvas.overrideSorting=true; canvas.sortingOrder=22;
   var group=box.gameObject.AddComponent<CanvasGroup>(); group.blocksRaycasts=false; group.interactable=false; group.alpha=0;
   var start=box.anchoredPosition;
   yield return null;
   while(boardView&&boardView.IsAnimating)yield return null;
   float elapsed=0;
   while(elapsed<2.2f)
   {
    if(notificationsPaused){yield return null;continue;}
    // Holds still for 0.35 s, then falls over 1.85 s. The squared progress below makes the fall
    // speed up.
    float progress=Mathf.Clamp01((elapsed-.35f)/1.85f);
    // Moves down by the layout height plus the card height, so at progress 1 the card is fully
    // below the screen.
    box.anchoredPosition=new Vector2(start.x,start.y-(layoutHeight+box.rect.height)*progress*progress);
    box.localRotation=Quaternion.Euler(0,0,progress*12);
    // Fades out over the last half second, from 1.7 s to 2.2 s.
    group.alpha=1-Mathf.Clamp01((elapsed-1.7f)/.5f);
    // Capping each step at 0.05 s stops a long frame from skipping the animation. A pause does not
    // advance time at all.
    elapsed+=Mathf.Min(Time.unscaledDeltaTime,.05f);
    yield return null;
   }
   if(box)Destroy(box.gameObject);
  }
  void ObserveEvents(JObject snapshot)
  {
   var incoming=snapshot["room"] as JObject; if(incoming==null)return;
   // On a new room id, only the current bid and chat sequences are recorded, so existing bids and
   // chats are not replayed as notices.
   if(noticeRoom!=S(incoming,"id"))
   {
    noticeRoom=S(incoming,"id");
    lastBid=I(incoming,"bidSequence");
    lastChat=(incoming["chats"] as JArray)?.Last?.Value<int>("sequence")??0;
    return;
   }
   if(I(incoming,"bidSequence")>lastBid)
   {
    lastBid=I(incoming,"bidSequence");
    // Finds the bidder's name by matching lastBidder against the players' ids.
    string bidder=S(((JArray)incoming["players"]).FirstOrDefault(p=>S(p,"id")==S(incoming,"lastBidder")),"name");
    QueueLatestBid("پیشنهاد مزایده: "+bidder+" • "+Persian.Digits(I(incoming,"lastBid")));
   }
   var chats=incoming["chats"] as JArray;
   // Each chat with a sequence above lastChat gets a bubble. lastChat takes the sequence of the
   // last chat handled.
   if(chats!=null)foreach(var chat in chats.Where(c=>I(c,"sequence")>lastChat))
   {
    lastChat=I(chat,"sequence");
    string name=S(((JArray)incoming["players"]).FirstOrDefault(p=>S(p,"id")==S(chat,"playerId")),"name");
    StartCoroutine(ChatNotice(S(chat,"playerId"),name,I(chat,"message")));
   }
  }
  /// <summary>
  /// Drops a sticker bubble from under the sender's player card toward the bottom of the stage. The
  /// message number selects both the sticker icon and one of the seven sticker texts.
  /// </summary>
  System.Collections.IEnumerator ChatNotice(string playerId,string name,int message)
  {
   if(message<0||message>=chatText.Length)yield break;
   yield return null;
   string sourceRoom=roomId;
   var players=room?["players"] as JArray; if(players==null)yield break;
   // Finds the sender's seat index, which is used for the card name and for the colour bar.
   int index=players.ToList().FindIndex(p=>S(p,"id")==playerId); if(index<0)yield break;
   var player=page.Find("Player card "+index) as RectTransform;
   if(!player)yield break;
   var corners=new Vector3[4]; player.GetWorldCorners(corners);
   // Corners 0 and 3 are the bottom-left and bottom-right, so this is the bottom-centre of the
   // card in stage space.
   var point=stage.InverseTransformPoint((corners[0]+corners[3])*.5f);
   float width=Mathf.Min(440,stage.sizeDelta.x-40),height=170;
   // Centres the bubble under the card but keeps it 20 units inside both stage edges.
   float x=Mathf.Clamp(point.x-stage.rect.xMin-width/2,20,stage.sizeDelta.x-width-20);
   // Converts the point to a distance from the top of the stage, which is how Panel positions take
   // y. The negative anchoredPosition below follows from this.
   float start=stage.rect.yMax-point.y;
   var box=Panel(stage,x,start,width,height,Hex("#F4E5BA"));
   box.gameObject.name="Falling chat bubble";
   var canvas=box.gameObject.AddComponent<Canvas>(); canvas.overrideSorting=true; canvas.sortingOrder=23;
   var group=box.gameObject.AddComponent<CanvasGroup>(); group.blocksRaycasts=false;
   Panel(box,12,12,5,height-24,Hex(colors[index%4]));
   ReadableChat(box,name,25,12,width-40,42,25,Hex("#33555B"));
   string[] stickers={"معامله کنیم؟","قبوله!","نه، مرسی","سریع\u200Cتر!","تازه\u200Cکاری؟","حیف شد…","عصبانی\u200Cام!"};
   ChatSticker(box,message,24,61,90);
   ReadableChat(box,stickers[message],124,61,width-142,92,34,bg);
   float elapsed=0;
   while(elapsed<5)
   {
    // Ends the bubble if the room changes, an update blocks or the player leaves the playing
    // screen.
    if(!box||roomId!=sourceRoom||updateBlocking||screen!="playing")break;
    // Hides the bubble without advancing time, so it resumes where it stopped.
    if(notificationsPaused||overlay)
    {
     group.alpha=0; yield return null; continue;
    }
    // Rests for 1.5 s, then falls over 3.5 s to 12 units above the bottom of the layout.
    float progress=Mathf.Clamp01((elapsed-1.5f)/3.5f);
    box.anchoredPosition=new Vector2(x,-Mathf.Lerp(start,layoutHeight-height-12,progress*progress));
    // Fades in over 0.18 s and fades out during the last second, from 4 s to 5 s.
    group.alpha=Mathf.Clamp01(elapsed/.18f)*(1-Mathf.Clamp01(elapsed-4));
    elapsed+=Mathf.Min(Time.unscaledDeltaTime,.05f);
    yield return null;
   }
   if(box)Destroy(box.gameObject);
  }
  /// <summary>
  /// Queues the text with the suffix appended and ends at once. QueueNotice runs it through
  /// PopupText, which strips that word again.
  /// </summary>
  System.Collections.IEnumerator FloatingNotice(string text,float seconds){QueueNotice(text+" اعتبار");yield break;}
  void UpdateLiveModal()
  {
   // Help and connection modals do not depend on room state, so they are left open.
   if(liveModal=="help"||liveModal=="connection")return;
   if(liveModal=="endTurn" && !CanFinishTurn()) {CloseModal();Render();return;}
   if(room==null||(S(room,"status")!="playing"&&S(room,"status")!="lobby")){CloseModal();Render();return;}
   // A purchase modal stays open only while room.offered is an integer equal to the selected tile.
   if(liveModal=="purchase"&&(room["offered"]==null||room["offered"].Type!=JTokenType.Integer||I(room,"offered")!=selected)){CloseModal();Render();return;}
   if(liveModal=="property"){Property(selected);return;}
   if(liveModal=="auction"&&!(room?["auction"]is JObject)){CloseModal();Render();return;}
   if(liveModal=="trade"&&!(room?["trade"]is JObject)){CloseModal();Render();return;}
   // Opens the response for a trade addressed to this user whenever the trade modal is not the one
   // showing.
   if(room?["trade"] is JObject trade && S(trade,"to")==UserId() && liveModal!="trade") TradeResponse(trade);
  }
  void UpdateTimersAndChecks()
  {
   MaybeFinishTurn();
   // Remaining time is the deadline minus local now minus serverOffset, cut to whole seconds and
   // floored at 0.
   if(liveModal=="auction"&&modalTimer&&room!=null&&System.DateTimeOffset.TryParse(S(room,"deadline"),out var bidUntil))
    SetText(modalTimer,"فرصت پیشنهاد: "+Persian.Digits(Mathf.Max(0,(int)(bidUntil-System.DateTimeOffset.UtcNow-serverOffset).TotalSeconds))+" ثانیه");
   // Checked at most once per 60 s of unscaled time, and only while idle with a token.
   if(!updateBlocking&&state!=null&&token!=""&&!busy&&!polling&&Time.unscaledTime>dailyCheck)
   {
    dailyCheck=Time.unscaledTime+60;
    System.DateTimeOffset.TryParse(S(state["profile"],"lastDaily"),out var claimed);
    // Compares calendar days at a fixed +3:30 offset. If parsing fails, claimed keeps its default
    // value, its day is earlier than today, and the claim is sent.
    var claimDay=claimed.ToOffset(System.TimeSpan.FromHours(3.5)).Date;
    var today=(System.DateTimeOffset.UtcNow+serverOffset).ToOffset(System.TimeSpan.FromHours(3.5)).Date;
    if(claimDay<today)Send("/api/daily",new JObject(),Apply);
   }
   if(liveModal=="trade" && modalTimer && room?["trade"] is JObject pendingTrade && System.DateTimeOffset.TryParse(S(pendingTrade,"expiresAt"),out var until))
    SetText(modalTimer,"مهلت پاسخ: "+Persian.Digits(Mathf.Max(0,(int)(until-System.DateTimeOffset.UtcNow-serverOffset).TotalSeconds))+" ثانیه • زمان نوبت متوقف است");
  }
  /// <summary>
  /// Removes that word together with a space on either side, then trims.
  /// </summary>
  static string PopupText(string text)=>text.Replace(" اعتبار","").Replace("اعتبار ","").Replace("اعتبار","").Trim();
  /// <summary>
  /// Leaves routine lines, found by these text fragments, out of popups.
  /// </summary>
  static bool VisibleEvent(string line)=>!line.Contains("تاس آورد")
   && !line.StartsWith("کارت جدید:")
   && !line.Contains("زمان نوبت تمام")
   && !line.Contains("ملک خودش")
   && !line.Contains("در رهن");
  void ObserveImportant(JObject snapshot)
  {
   var incoming=snapshot["room"] as JObject;
   if(incoming==null){eventRoom="";eventNotices.Clear();return;}
   string id=S(incoming,"id");
   int sequence=I(incoming,"eventSequence");
   // A new room sets the baseline sequence and drops old notices without showing any.
   if(eventRoom!=id){eventRoom=id;seenEvent=sequence;eventNotices.Clear();return;}
   if(sequence<=seenEvent)return;
   var entries=incoming["log"] as JArray;
   // Shows only the new lines still in the log. Going from 40 to 43 with 20 log lines takes the
   // last 3, and a gap larger than the log is cut to the log's length.
   int count=Mathf.Min(sequence-seenEvent,entries?.Count??0); seenEvent=sequence;
   if(entries!=null)foreach(var line in entries.Skip(entries.Count-count).Select(t=>t.ToString()))
    if(VisibleEvent(line))eventNotices.Enqueue(PopupText(line));
   if(!noticeRunning&&eventNotices.Count>0)StartCoroutine(ImportantNotices());
  }
  static bool IsBidNotice(string line)=>line.StartsWith("پیشنهاد مزایده:");
  /// <summary>
  /// Queue cannot remove items in place, so the queue is rebuilt without older bid notices. Only
  /// the newest bid then waits.
  /// </summary>
  void QueueLatestBid(string line)
  {
   var old=eventNotices.Where(x=>!IsBidNotice(x)).ToArray();
   eventNotices.Clear();
   foreach(var item in old)eventNotices.Enqueue(item);
   QueueNotice(line);
  }
  void QueueNotice(string line)
  {
   if(VisibleEvent(line))eventNotices.Enqueue(PopupText(line));
   // Starts the runner even when the line was filtered out. The runner ends at once if nothing is
   // queued.
   if(!noticeRunning)StartCoroutine(ImportantNotices());
  }
  /// <summary>
  /// One runner at a time, guarded by noticeRunning. It merges queued lines into a single stacked
  /// box, holds it, fades it, and repeats while lines keep arriving in the same room.
  /// </summary>
  System.Collections.IEnumerator ImportantNotices()
  {
   noticeRunning=true;
   yield return null;
   var active=new System.Collections.Generic.List<string>();
   RectTransform box=null; var sourceRoom=eventRoom; float elapsed=0,hold=2;
   try
   {
    while((eventNotices.Count>0||active.Count>0)&&!updateBlocking&&sourceRoom==eventRoom)
   {
    // Hides the box while something is presenting or the board is animating, without advancing
    // time.
    if(presenting || boardView && boardView.IsAnimating)
    {
     if(box)box.GetComponent<CanvasGroup>().alpha=0;
     yield return null;
     continue;
    }
    bool changed=false;
    while(eventNotices.Count>0)
    {
     var line=eventNotices.Dequeue();
     // Keeps at most one bid line on screen, so a newer bid replaces the older one.
     if(IsBidNotice(line))active.RemoveAll(IsBidNotice);
     active.Add(line);
     GameAudio.Event(line);
     changed=true;
    }
    if(changed)
    {
     if(box)Destroy(box.gameObject);
     elapsed=0;
     // Allows 0.0225 s per character of the longest line, kept between 2 s and 3.5 s. For example,
     // 120 characters give 2.7 s.
     hold=Mathf.Clamp(active.Max(s=>s.Length)*.0225f,2,3.5f);
     // Adds 60 units per line beyond about the first, up to 300. Three lines give 80 and one line
     // gives 0.
     noticeExtra=Mathf.Min(300,Mathf.Max(0,active.Count*60-100));
     if(screen=="playing"&&!overlay)Render();
     float height=noticeHeight+noticeExtra;
     box=Panel(stage,noticeX,noticeY,noticeWidth,height,Hex("#143F4B"));
     box.gameObject.name="Board event notice";
     var canvas=box.gameObject.AddComponent<Canvas>();
     canvas.overrideSorting=true;
     canvas.sortingOrder=24;
     box.gameObject.AddComponent<CanvasGroup>().blocksRaycasts=false;
     float rowHeight=height/active.Count;
     for(int i=0;i<active.Count;i++)
     {
      Panel(box,7,i*rowHeight+2,4,rowHeight-4,gold);
      Label(box,active[i],20,i*rowHeight,noticeWidth-35,rowHeight,28,ink,TextAnchor.MiddleCenter);
     }
    }
    // Every frame the box's position and size are set again from noticeX, noticeY and noticeWidth.
    // Children come in bar-then-label pairs, so childIndex/2 is the row.
    if(box)
    {
     box.anchoredPosition=new Vector2(noticeX,-noticeY);
     box.sizeDelta=new Vector2(noticeWidth,noticeHeight+noticeExtra);
     float rowHeight=box.sizeDelta.y/Mathf.Max(1,active.Count);
     int childIndex=0;
     foreach(RectTransform child in box)
     {
      int row=childIndex/2;
      if(child.GetComponent<Text>())Place(child,20,row*rowHeight,noticeWidth-35,rowHeight);
      else Place(child,7,row*rowHeight+2,4,rowHeight-4);
      childIndex++;
     }
    }
     var group=box?box.GetComponent<CanvasGroup>():null;
     // Hides the box without advancing time, so the hold resumes afterwards.
     if(notificationsPaused||overlay)
     {
      if(group)group.alpha=0;
      yield return null;
      continue;
     }
     if(group)group.alpha=1-Mathf.Clamp01((elapsed-hold)/.5f);
     elapsed+=Mathf.Min(Time.unscaledDeltaTime,.05f);
     // After the hold and the 0.5 s fade, the box is cleared. The loop continues only if more
     // lines are queued.
     if(elapsed>=hold+.5f)
     {
      active.Clear();
      if(box)Destroy(box.gameObject);
      box=null;
      noticeExtra=0;
      if(screen=="playing"&&!overlay)Render();
     }
     yield return null;
    }
   }
   finally
   {
    // Runs when the loop exits, so the box, the extra height and the running flag are all reset.
    if(box)Destroy(box.gameObject);
    noticeExtra=0;
    noticeRunning=false;
   }
  }
  Text Paragraph(Transform parent,string text,float x,float y,float width,float height,int size,Color color)
  {
   var t=Label(parent,text,x,y,width,height,size,color,TextAnchor.MiddleRight);
   // The minimum font size is 26, or the requested size if that is smaller.
   var fit=t.gameObject.AddComponent<PersianParagraph>(); fit.Source=text; fit.MaxSize=size; fit.MinSize=Mathf.Min(26,size); fit.Refresh();
   return t;
  }
  /// <summary>
  /// Shows the bundled slides at once, loading them only on first use, then asks the server for
  /// newer ones. Each call raises helpRequest so that older replies are ignored.
  /// </summary>
  void Help(){helpIndex=0;if(helpSlides==null)helpSlides=JArray.Parse(Resources.Load<TextAsset>("help-fa").text);HelpPage();int request=++helpRequest;StartCoroutine(FetchHelp(request));}
  System.Collections.IEnumerator FetchHelp(int request)
  {
   using var call=UnityWebRequest.Get(endpoint+"/api/help");call.timeout=8;
   call.SetRequestHeader("Cache-Control","no-cache");call.SetRequestHeader("X-App-Version",ClientVersionCode.ToString());
   if(token!="")call.SetRequestHeader("Authorization","Bearer "+token);
   // Discards the reply if a newer request was made or the help modal has closed.
   yield return call.SendWebRequest();if(request!=helpRequest||liveModal!="help")yield break;
   if(call.result==UnityWebRequest.Result.Success)
   {
    // A parse failure or an empty list leaves the current slides in place.
    JArray fresh=null;try{fresh=JObject.Parse(call.downloadHandler.text)["slides"] as JArray;}catch{}
    if(fresh!=null&&fresh.Count>0){helpSlides=fresh;helpIndex=Mathf.Clamp(helpIndex,0,fresh.Count-1);HelpPage();}
   }
  }
  void HelpPage()
  {
   if(helpSlides==null||helpSlides.Count==0)return;
   helpIndex=Mathf.Clamp(helpIndex,0,helpSlides.Count-1);var slide=helpSlides[helpIndex];
   Modal("راهنما • صفحهٔ "+Persian.Digits(helpIndex+1)+" از "+Persian.Digits(helpSlides.Count),true);
   liveModal="help";
   Paragraph(overlay,S(slide,"title"),70,160,860,100,43,gold);
   // Art values 12, 13 and 14 draw special pictures. Any other value is clamped to a tile art
   // index from 0 to 11.
   int art=I(slide,"art");
   if(art==12)SmallIcon(overlay,15,360,300,280,280);
   else if(art==13){var timer=Rect("Help timer",overlay,350,295,300,300).gameObject.AddComponent<GameGlyph>();timer.Kind=3;timer.color=gold;timer.raycastTarget=false;}
   else if(art==14){var map=Rect("Help Iran map",overlay,265,285,470,330).gameObject.AddComponent<IranMap>();map.Initialize(font,new JArray{0,21,20},new JArray{0},(i,open)=>{});map.raycastTarget=false;}
   else TileArt(overlay,Mathf.Clamp(art,0,11),300,280,400,345);
   Paragraph(overlay,S(slide,"text"),75,670,850,425,38,ink);
   Button(overlay,"قبلی",70,1160,390,95,()=>{helpIndex--;HelpPage();},enabled:helpIndex>0);
   Button(overlay,"بعدی",500,1160,390,95,()=>{helpIndex++;HelpPage();},true,helpIndex<helpSlides.Count-1);
  }
  /// <summary>
  /// Draws a scrollable column of card icons. With more than three cards the viewport is 20 units
  /// shorter and a count label is shown.
  /// </summary>
  void JailCardStack(RectTransform card,int count,bool landscape)
  {
   if(count<=0)return;
   float size=(landscape?83:68)-(count>3?20:0);
   if(count>3){var label=Label(card,Persian.Digits(count),8,48+size,36,20,18,gold,TextAnchor.MiddleCenter);label.resizeTextForBestFit=false;label.fontSize=16;}
   var viewport=Rect("Jail free cards",card,8,48,36,size);
   viewport.gameObject.AddComponent<Image>().color=new Color(0,0,0,.12f);
   viewport.gameObject.AddComponent<RectMask2D>();
   var scroll=viewport.gameObject.AddComponent<ScrollRect>();
   scroll.horizontal=false;scroll.vertical=true;scroll.movementType=ScrollRect.MovementType.Clamped;
   scroll.scrollSensitivity=34;scroll.viewport=viewport;
   // Content height is at least the viewport height. With 5 cards in portrait the viewport is 48
   // and the content is 5×22=110, so the column scrolls.
   var content=Rect("Jail free card stack",viewport,0,0,36,Mathf.Max(size,count*(count>=3?22:34)));
   scroll.content=content;
   const float row=22;
   float step=count>=3?row:34;
   const float crop=2;
   float icon=step-crop;
   for(int i=0;i<count;i++){var g=Rect("Jail free icon "+i,content,(36-icon)/2,i*step,icon,icon).gameObject.AddComponent<GameGlyph>();g.Kind=8;g.color=ink;g.raycastTarget=false;}
   // A normalized position of 1 scrolls to the top, where the first icon sits.
   scroll.verticalNormalizedPosition=1;
  }
  void PropertyMedia(int tile,JToken info)
  {
   // Uses the first media item stored under the tile's number. Without one, the tile's art is
   // shown instead.
   var items=state?["media"]?[tile.ToString()] as JArray; var item=items?.First as JObject;
   if(item==null){TileArt(overlay,ArtIndex(info),630,205,300,300);return;}
   var box=Panel(overlay,630,205,300,300,bg); box.gameObject.name="Place media thumbnail";
   // The gallery is copied before opening, and viewing starts at the first item.
   box.gameObject.AddComponent<Button>().onClick.AddListener(()=>{mediaGallery=(JArray)items.DeepClone();mediaIndex=0;OpenPlaceMedia(tile,item);});
   if(S(item,"kind")=="image")StartCoroutine(MediaThumbnail(box,S(item,"url")));
   else{Label(box,"▶",20,50,260,140,78,gold,TextAnchor.MiddleCenter);Label(box,"ویدیو",20,220,260,55,30,ink,TextAnchor.MiddleCenter);}
   Paragraph(overlay,B(room,"solo")?"تماشای تمام\u200Cصفحه در تک\u200Cنفره، بدون مصرف زمان.":"برای نمایش تمام\u200Cصفحه، تصویر را لمس کن.",70,515,860,45,24,muted);
  }
 }
}
