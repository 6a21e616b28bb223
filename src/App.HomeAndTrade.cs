/*
 * Builds the home screen, the wallet ledger, the end-of-game results, and the in-game asset and
 * trade dialogs, all drawn with the class's Panel, Label and Button helpers onto `page`, `stage`
 * or `overlay`. Screens are rebuilt rather than updated: Home starts with Clear and Modal refills
 * the overlay, so paging and toggling work by calling the same page method again with a new index.
 * Data comes from the JSON in `state` and `room`. Trade choices live in the shared fields `give`,
 * `take`, `tradeTarget` and `tradeCash`, which carry over from the asset list through the partner
 * picker to the editor until Assets resets them. Server actions go through Request and Act.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Jaltador {
public sealed partial class App : MonoBehaviour {
  /// <summary>
  /// Repositions the existing children of `page` by matching each one's current top offset against
  /// fixed design values. A child whose offset matches none of them is left where it is, and the
  /// match uses exact float equality.
  /// </summary>
  void ReflowHome() {
    page.localScale = Vector3.one;
    // Centres a 1920-wide page on wider stages: a 2320-wide stage gives an offset of (2320 - 1920)
    // / 2 = 200, and narrower stages give 0.
    page.anchoredPosition = new Vector2(Mathf.Max(0, (stage.sizeDelta.x - 1920) / 2), 0);
    float panelX = 1240f, panelW = 620f, mapBottom = layoutHeight - 400;
    foreach (RectTransform row in page) {
      float x = row.anchoredPosition.x, y = -row.anchoredPosition.y, w = row.sizeDelta.x, h = row.sizeDelta.y;
      if (y == 45) Place(row, 600f, 35, 720, 150); // title block
      else if (y == 65) Place(row, 1770f, 55, 100, 95); // settings
      else if (y == 205) Place(row, 1100f, 200, 730, 65); // greeting
      else if (y == 200) Place(row, 65f, 200, 350, 80); // credit icon
      else if (y == 315) Place(row, panelX, 330, panelW, 240); // top action panel
      else if (y == 550) Place(row, 55f, 330, panelX - 110, mapBottom);
      else if (y == 1410) Place(row, 55f, layoutHeight - 65, panelX - 110, 55);
      else if (y == 1490) Place(row, panelX, layoutHeight * 0.53f + (x > 530 ? 130 : 0), panelW, 105);
      else if (y == 1615) Place(row, panelX, layoutHeight * 0.53f + 260, panelW, 110);
      else if (y == 1760) Place(row, panelX, Mathf.Min(layoutHeight - 100, layoutHeight * 0.53f + 405), panelW, 80);
    }
  }
  /// <summary>
  /// Any value other than "quick" or "survival", null included, falls through to the classic label.
  /// </summary>
  string ModeName(string value) => value == "quick" ? "سریع" : value == "survival" ? "آخرین بازمانده" : "کلاسیک";

  void Home() {
    // Resets the scale and offset that ReflowHome or other screens may have applied to `page`,
    // then sizes it to the stage.
    Clear(); screen = "home"; page.localScale = Vector3.one; page.anchoredPosition = Vector2.zero; page.sizeDelta = stage.sizeDelta;
    float w = stage.sizeDelta.x;
    var header = Resources.Load<Texture2D>("Art/IranHeader");
    // Keeps the header's aspect ratio at full stage width: a 1000×400 texture on a 1080-wide stage
    // gives a height of 432.
    float headerH = w * header.height / header.width;
    // The panorama sits under the 148-high top bar, and raycastTarget is off so it never takes
    // clicks meant for the controls.
    var hero = Rect("Iran panorama", page, 0, 148f, w, headerH).gameObject.AddComponent<RawImage>(); hero.texture = header; hero.raycastTarget = false;
    Panel(page, 0, 0, w, 148f, new Color(.02f,.1f,.13f,.84f));
    Button(page, "⚙", w - 135, 25, 105, 95, Settings);
    Button(page, Persian.Digits(I(state["profile"],"score")), w - 310, 25, 155, 95, Leaderboard);
    var title = Label(page, "مونوپلی در ایران", 415, 10, w - 740, 128, 50, gold, TextAnchor.MiddleCenter);
    var logo = Resources.Load<Font>("Fonts/Lalezar"); if (logo) title.font = logo;
    Button(page, "؟", 30, 25, 85, 95, Help);
    var wallet = Panel(page, 130, 25, 270, 95, gold); wallet.gameObject.AddComponent<Button>().onClick.AddListener(Wallet);
    SmallIcon(wallet, 12, 15, 15, 65, 65); Label(wallet, Persian.Digits(I(state["profile"],"gold")), 85, 10, 180, 75, 36, bg, TextAnchor.MiddleCenter);
    // Distinct counts a repeated province id only once, and a missing array counts as 0.
    var won = state["profile"]["wonProvinces"] as JArray; int wonCount = won?.Distinct().Count() ?? 0;
    // Falls back to 33 when the city list is absent.
    int provinceCount = (state["cities"] as JArray)?.Count ?? 33;
    Label(page, "درود، " + S(state["profile"],"name"), w * .53f, headerH + 160, w * .47f - 45, 75, 34, ink, TextAnchor.MiddleRight);
    // The U+2066/U+2069 isolate marks keep the "won/total" fraction in left-to-right order inside
    // the right-to-left sentence.
    Label(page, "\u2066" + Persian.Digits(wonCount) + "/" + Persian.Digits(provinceCount) + "\u2069 ناحیه تسخیر شده", 45, headerH + 160, w * .5f - 45, 75, 31, gold, TextAnchor.MiddleLeft);
    // Wide layouts put the map on the left at 62% width and let it run to 75 above the bottom.
    // Narrow layouts give it the full width and leave 330 below it for the buttons.
    float y = headerH + 250, mapW = wide ? w * .62f : w - 60, mapH = wide ? layoutHeight - y - 75 : layoutHeight - y - 330;
    mapH = Mathf.Max(180, mapH);
    var mapPanel = Panel(page, 30, y, mapW, mapH, Hex("#102E3B"));
    // RectMask2D clips the map's drawing to the panel's bounds.
    mapPanel.gameObject.AddComponent<RectMask2D>();
    var map = Rect("Iran province map", mapPanel, 0, 0, mapW, mapH).gameObject.AddComponent<IranMap>();
    map.Initialize(font, state["profile"]["unlockedProvinces"] as JArray, state["profile"]["wonProvinces"] as JArray, ProvinceSelected);
    // Works out the left edge, top and width of the button column: beside the map when wide, below
    // it otherwise.
    float x = wide ? mapW + 65 : 45, yy = wide ? y : y + mapH + 20, bw = wide ? w - x - 35 : w - 90;
    if (wide) {
      // Shares the remaining height among four buttons with 12-unit gaps, capped at 90 each. For
      // example, layoutHeight 1080 and yy 400 give (1080 - 400 - 55) / 4 ≈ 156, which is capped to
      // 90.
      float h = Mathf.Min(90f, (layoutHeight - yy - 55) / 4f);
      Button(page, "ساخت بازی خصوصی", x, yy, bw, h, CreateDialog); Button(page, "پیوستن به بازی خصوصی", x, yy + h + 12, bw, h, JoinDialog);
      Button(page, "بازی عمومی ۱۰ سکه", x, yy + 2 * (h + 12), bw, h, () => ModeDialog(true), true);
      Button(page, "سفر به شهرهای ایران", x, yy + 3 * (h + 12), bw, h, SoloDialog);
    } else {
      // In the narrow layout the two private-game buttons share one row at 48% width each, with a
      // 4% gap between them.
      Button(page, "ساخت بازی خصوصی", x, yy, bw * .48f, 95f, CreateDialog); Button(page, "پیوستن به بازی خصوصی", x + bw * .52f, yy, bw * .48f, 95f, JoinDialog);
      Button(page, "بازی عمومی ۱۰ سکه", x, yy + 120f, bw, 100f, () => ModeDialog(true), true);
      Button(page, "سفر به شهرهای ایران", x, yy + 232f, bw, 66f, SoloDialog);
    }
  }

  /// <summary>
  /// Waits one frame, then shows a "+amount" panel on `stage`. A nested Canvas with sortingOrder 50
  /// draws it above the other UI. It rises 20 units per second for 4.25 seconds, using unscaled
  /// time so it still runs while the game is paused.
  /// </summary>
  IEnumerator RewardAnimation(int amount) {
    yield return null;
    float x = (stage.sizeDelta.x - 540) / 2;
    var reward = Panel(stage, x, 260, 540, 150, gold); reward.name = "Readable reward";
    reward.gameObject.AddComponent<Canvas>().overrideSorting = true; reward.GetComponent<Canvas>().sortingOrder = 50;
    NastaliqOverlay.Remove(Label(reward, "+" + Persian.Digits(amount) + " سکه", 20, 10, 500, 130, 52, bg, TextAnchor.MiddleCenter));
    var group = reward.gameObject.AddComponent<CanvasGroup>(); group.blocksRaycasts = false;
    for (float t = 0; t < 4.25f; t += Time.unscaledDeltaTime) {
      // Stops if something else destroyed the panel first, such as a screen being cleared.
      if (!reward) yield break;
      reward.anchoredPosition = new Vector2(x, -260f + t * 20f);
      // Alpha stays at 1 until t = 3.25, then falls quadratically: at t = 3.75 it is 1 - 0.5² =
      // 0.75, and at t = 4.25 it reaches 0.
      group.alpha = 1 - Mathf.Pow(Mathf.Clamp01(t - 3.25f), 2);
      yield return null;
    }
    Destroy(reward.gameObject);
  }
  /// <summary>
  /// Fetches the wallet and opens its first ledger page.
  /// </summary>
  void Wallet() => StartCoroutine(Request("GET", "/api/wallet", null, wallet => WalletPage(wallet, 0), true));
  void WalletPage(JObject wallet, int index) {
    Modal("کیف پول • " + Persian.Digits(I(wallet["profile"],"gold")) + " سکه", true);
    // Zero-amount entries are dropped before paging, so page numbers and the next-button check
    // refer only to the filtered rows.
    var rows = ((JArray)wallet["ledger"]).Where(x => I(x,"amount") != 0).ToArray();
    Label(overlay, "تاریخ و ساعت تهران", 55, 200, 370, 70, 27, gold, TextAnchor.MiddleCenter);
    Label(overlay, "شرح", 435, 200, 340, 70, 27, gold, TextAnchor.MiddleCenter);
    Label(overlay, "سکه", 775, 200, 160, 70, 27, gold, TextAnchor.MiddleCenter);
    // Shows eight rows per page; page 2 covers filtered rows 16 to 23.
    for (int i = 0; i < 8 && index * 8 + i < rows.Length; i++) {
      var item = rows[index * 8 + i]; int amount = I(item, "amount");
      // Maps each reason code to a label by prefix or exact match, and any unrecognised code gets
      // the generic balance-change label.
      string reason = S(item, "reason"); string fa = reason.StartsWith("entry") ? "ورودی بازی" : reason.StartsWith("prize") ? "جایزه بازی" : reason.StartsWith("refund") ? "بازپرداخت" : reason == "daily" ? "هدیه روزانه" : reason == "welcome" ? "هدیه ورود" : reason == "rename" ? "تغییر نام" : reason.StartsWith("avatar-row:") ? "خرید چهره\u200Cها" : reason.StartsWith("province-reward:") ? "پاداش منطقه جدید" : reason.StartsWith("private-create:") ? "ساخت اتاق" : reason.StartsWith("province:") ? "باز کردن منطقه" : "تغییر موجودی";
      var row = Panel(overlay, 45, 285 + i * 108, 910, 96, i % 2 == 0 ? panel : Hex("#204B55"));
      // If parsing fails, dt keeps its default value, and that value is what gets formatted.
      DateTimeOffset.TryParse(S(item, "at"), out var dt);
      Label(row, Jalali(dt), 10, 5, 370, 85, 24, muted, TextAnchor.MiddleCenter);
      Label(row, fa, 390, 5, 340, 85, 27, ink, TextAnchor.MiddleCenter);
      Label(row, (amount > 0 ? "+" : "") + Persian.Digits(amount), 730, 5, 160, 85, 30, amount > 0 ? Hex("#43E2A0") : Hex("#FF7F8C"), TextAnchor.MiddleCenter);
    }
    // The last argument disables the button, so paging stops at the first and last pages.
    Button(overlay, "قبلی", 60, 1190, 390, 80, () => WalletPage(wallet, index - 1), false, index > 0);
    Button(overlay, "بعدی", 500, 1190, 390, 80, () => WalletPage(wallet, index + 1), false, (index + 1) * 8 < rows.Length);
  }
  /// <summary>
  /// Crops one cell from a 4-column by 3-row atlas. Index 5, for example, gives column 1 and row 1,
  /// so the UV origin is (0.25, 1 - 2/3). Without the atlas a six-pip die is drawn instead.
  /// </summary>
  void TileArt(Transform parent, int index, float x, float y, float w, float h) {
    var atlas = Resources.Load<Texture2D>("Art/TileAtlas");
    if (!atlas) { Dice(parent, x + w / 2 - 50, y + h / 2 - 50, 6); return; }
    var raw = Rect("Tile illustration", parent, x, y, w, h).gameObject.AddComponent<RawImage>(); raw.texture = atlas; raw.uvRect = new Rect(index % 4 / 4f, 1f - (index / 4 + 1) / 3f, .25f, 1f / 3); raw.raycastTarget = false;
  }
  /// <summary>
  /// Board positions 2, 17 and 33 are the chance tiles; every other card tile uses atlas cell 5.
  /// </summary>
  internal static bool IsChance(int index) => index is 2 or 17 or 33;
  /// <summary>
  /// Utility tile 12 gets cell 3 and other utilities cell 2; any unlisted kind falls back to cell
  /// 9.
  /// </summary>
  int ArtIndex(JToken tile) { var k = S(tile,"kind"); return k == "card" ? (IsChance(I(tile,"index")) ? 0 : 5) : k == "station" ? 1 : k == "utility" ? (I(tile,"index") == 12 ? 3 : 2) : k == "tax" ? 4 : k == "jail" ? 6 : k == "park" ? 7 : k == "gojail" ? 8 : k == "start" ? 10 : 9; }
  /// <summary>
  /// Assembles a whole-number Unity Slider from plain panels. The track is inset 27 on each side of
  /// a 90-high container. Fill and handle are zero-sized so that the Slider drives them through
  /// their anchors.
  /// </summary>
  Slider SliderAt(Transform parent, float x, float y, float width, float min, float max, float value, Action<float> changed) {
    var container = Panel(parent, x, y, width, 90f, Color.clear);
    var slider = container.gameObject.AddComponent<Slider>(); slider.minValue = min; slider.maxValue = max; slider.wholeNumbers = true;
    Panel(container, 27f, 37f, width - 54f, 16f, bg);
    var area = Rect("Slider fill area", container, 27f, 37f, width - 54f, 16f);
    var fill = Panel(area, 0, 0, width - 54f, 16f, gold); fill.pivot = new Vector2(.5f,.5f); fill.sizeDelta = Vector2.zero; fill.anchoredPosition = Vector2.zero; slider.fillRect = fill;
    var handleArea = Rect("Slider handle area", container, 27f, 18f, width - 54f, 54f);
    // The value is assigned only after fillRect and handleRect are set, and before the listener is
    // attached, so building the slider never calls `changed`.
    var handle = Panel(handleArea, 0, 0, 54f, 0f, ink); handle.anchorMin = handle.anchorMax = new Vector2(0,.5f); handle.pivot = new Vector2(.5f,.5f); handle.anchoredPosition = Vector2.zero; slider.handleRect = handle; slider.targetGraphic = handle.GetComponent<Image>(); slider.direction = Slider.Direction.LeftToRight; slider.value = value;
    slider.onValueChanged.AddListener(v => changed(v));
    return slider;
  }
  void SoundSlider(Transform parent, float x, float y, float width) {
    // Shows the stored 0–1 volume on a 0–100 scale, and dragging to 0 also saves the muted flag.
    SliderAt(parent, x, y, width, 0, 100, PlayerPrefs.GetFloat("soundVolume", 1) * 100, v => {
      PlayerPrefs.SetFloat("soundVolume", v / 100); PlayerPrefs.SetInt("soundMuted", v <= 0 ? 1 : 0); PlayerPrefs.Save();
    });
  }
  void Results() {
    // A cancelled room shows the cancellation subtitle in place of the mode name.
    Clear(); Header("نتیجه بازی", S(room,"status")=="cancelled" ? "بازی لغو شد" : ModeName(S(room,"mode")));
    if (room["results"] is JArray results) for (int i = 0; i < results.Count; i++) { var r = results[i];
      var row = Panel(page, 55, 300 + i * 280, 970, 250, B(r,"winner") ? Hex("#3C604A") : panel);
      // The avatar is found by matching the result id against the room's players.
      var avatar = ((JArray)room["players"]).FirstOrDefault(p => S(p,"id") == S(r,"id")); AvatarView(row, I(avatar,"avatar"), 820, 15, 95);
      Label(row, S(r,"name") + (B(r,"winner") ? " • برنده" : ""), 20, 15, 790, 70, 40, B(r,"winner") ? gold : ink, TextAnchor.MiddleCenter);
      Label(row, S(r,"reason"), 25, 90, 920, 80, 30, ink, TextAnchor.MiddleCenter);
      Label(row, "دارایی: " + Persian.Digits(I(r,"worth")) + " • نوبت: " + Persian.Digits(I(r,"turns")), 25, 178, 920, 50, 25, muted, TextAnchor.MiddleCenter);
    }
    Label(page, "موجودی: " + Persian.Digits(I(state["profile"],"gold")) + " سکه", 60, 1520, 960, 100, 38, gold, TextAnchor.MiddleCenter);
    Button(page, "بازگشت به خانه", 60, 1730, 960, 110, RefreshHome, true);
  }
  /// <summary>
  /// Clears any earlier selections and returns to the first page before drawing the list.
  /// </summary>
  void Assets() { give.Clear(); take.Clear(); assetPage = 0; AssetsPage(); }
  void AssetsPage() {
    Modal("دارایی\u200Cهای شما", true);
    // A tile counts as owned when its deed, keyed by the tile index as a string, names the current
    // user as owner.
    var mine = board.Where(t => S(room["deeds"]?[I(t, "index").ToString()], "owner") == UserId()).ToArray();
    for (int r = 0; r < 10 && assetPage * 10 + r < mine.Length; r++) {
      var tile = mine[assetPage * 10 + r]; int index = I(tile, "index");
      float y = 210 + r * 82;
      // Add returns false when the index is already selected, and the tile is then removed, so
      // each click toggles it and redraws the list.
      Button(overlay, (give.Contains(index) ? "✓ " : "") + S(tile, "name") + (B(room["deeds"]?[index.ToString()], "mortgaged") ? " • در رهن" : "") + " • " + Persian.Digits(I(tile,"price")), 60, y, 650, 70,
        () => { if (!give.Add(index)) give.Remove(index); AssetsPage(); }, give.Contains(index));
      Panel(overlay, 63, y + 10, 10, 50, Hex(S(tile,"color")));
      // Details are offered only while at most one tile is selected.
      Button(overlay, "جزئیات", 730, y, 210, 70, () => Property(index), false, give.Count <= 1);
    }
    if (mine.Length == 0) Label(overlay, "هنوز ملکی ندارید.", 65, 450, 870, 150, 38, muted, TextAnchor.MiddleCenter);
    Button(overlay, "قبلی", 60, 1060, 400, 70, () => { assetPage--; AssetsPage(); }, false, assetPage > 0);
    Button(overlay, "بعدی", 490, 1060, 450, 70, () => { assetPage++; AssetsPage(); }, false, (assetPage + 1) * 10 < mine.Length);
    Button(overlay, "پیشنهاد معامله", 60, 1160, 880, 95, TradeDialog, true, IsMyTurn());
  }
  /// <summary>
  /// True only while the room is playing and the player at the `turn` index has the current user's
  /// id.
  /// </summary>
  bool IsMyTurn() => room != null && S(room,"status") == "playing" && S(room["players"]?[I(room,"turn")],"id") == UserId();
  void TradeDialog() {
    if (!IsMyTurn()) { Toast("معامله فقط در نوبت شما ممکن است."); return; }
    // With nothing chosen, the currently selected board tile is preselected, provided the user
    // owns it.
    if (give.Count == 0 && selected >= 0 && S(room["deeds"]?[selected.ToString()],"owner") == UserId()) give.Add(selected);
    Modal("انتخاب طرف معامله", true); float y = 250;
    // Lists every other player who is not out. Choosing one clears `take` and the cash offer and
    // opens the editor's first page.
    foreach (var p in ((JArray)room["players"]).Where(p => S(p, "id") != UserId() && !B(p, "out"))) {
      string id = S(p, "id"); Button(overlay, S(p, "name"), 70, y, 800, 100, () => { tradeTarget = id; take.Clear(); tradeCash = 0; TradeEditor(0); });
      // Takes the Image of the button just added and tints it halfway toward that player's colour,
      // using their position in the full player list modulo 4.
      var option = overlay.GetChild(overlay.childCount - 1).GetComponent<Image>(); int idx = ((JArray)room["players"]).ToList().FindIndex(x => S(x, "id") == id);
      if (option) option.color = Color.Lerp(bg, Hex(colors[idx % 4]), .5f); y += 140;
    }
  }
  void TradeEditor(int pageIndex) {
    Modal("معامله با " + S(((JArray)room["players"]).First(p => S(p, "id") == tradeTarget), "name"), true);
    Label(overlay, "املاک شما: " + string.Join("، ", give.Select(i => S(board[i], "name"))), 60, 190, 880, 130, 27, gold, TextAnchor.MiddleCenter);
    var target = ((JArray)room["players"]).First(p => S(p, "id") == tradeTarget);
    var theirs = board.Where(t => S(room["deeds"]?[I(t, "index").ToString()], "owner") == tradeTarget).ToArray();
    // Shows six of the partner's tiles per page, and clicking one toggles it in `take` the same
    // way `give` is toggled.
    for (int r = 0; r < 6 && pageIndex * 6 + r < theirs.Length; r++) { var t = theirs[pageIndex * 6 + r]; int i = I(t, "index"); Button(overlay, (take.Contains(i) ? "✓ " : "") + S(t, "name"), 60, 340 + r * 82, 880, 70, () => { if (!take.Add(i)) take.Remove(i); TradeEditor(pageIndex); }, take.Contains(i)); }
    Button(overlay, "قبلی", 60, 850, 410, 70, () => TradeEditor(pageIndex - 1), false, pageIndex > 0);
    Button(overlay, "بعدی", 500, 850, 440, 70, () => TradeEditor(pageIndex + 1), false, (pageIndex + 1) * 6 < theirs.Length);
    var amount = Label(overlay, "", 60, 940, 880, 70, 30, gold, TextAnchor.MiddleCenter);
    // A positive tradeCash means the user pays, and a negative one means the user receives.
    Action<float> refresh = v => { tradeCash = (int)v; SetText(amount, tradeCash >= 0 ? "پرداخت شما: " + Persian.Digits(tradeCash) : "دریافت شما: " + Persian.Digits(-tradeCash)); };
    // The range runs from minus the partner's cash to the user's own cash: a partner with 300 and
    // a user with 500 give -300 to 500.
    SliderAt(overlay, 80, 1040, 840, -I(target, "cash"), I(((JArray)room["players"]).First(p => S(p, "id") == UserId()), "cash"), tradeCash, refresh);
    // Called directly because the slider does not fire for its initial value.
    refresh(tradeCash);
    // Splits the signed value into two non-negative fields: tradeCash -120 sends amount 0 and
    // takeCash 120.
    Button(overlay, "ارسال پیشنهاد • مهلت پاسخ ۱۰ ثانیه", 60, 1150, 880, 100, () => { CloseModal(); Act("trade", new JObject { ["target"] = tradeTarget, ["giveTiles"] = new JArray(give), ["takeTiles"] = new JArray(take), ["amount"] = Math.Max(0, tradeCash), ["takeCash"] = Math.Max(0, -tradeCash) }); }, true);
  }
  /// <summary>
  /// Tile indices in the offer are used directly as positions in `board`.
  /// </summary>
  string TradeSummary(JObject t) => "واگذاری: " + string.Join("، ", ((JArray)t["giveTiles"]).Select(x => S(board[(int)x], "name"))) + "\nدریافت: " + string.Join("، ", ((JArray)t["takeTiles"]).Select(x => S(board[(int)x], "name"))) + "\nاعتبار پرداختی پیشنهاددهنده: " + Persian.Digits(I(t, "giveCash")) + "\nاعتبار پرداختی گیرنده: " + Persian.Digits(I(t, "takeCash"));
  /// <summary>
  /// Marks the modal as the live trade modal and keeps the empty countdown label in modalTimer.
  /// Both answers go through ConfirmTrade as a second step.
  /// </summary>
  void TradeResponse(JObject t) { Modal("پیشنهاد معامله از " + S(((JArray)room["players"]).First(p => S(p, "id") == S(t, "from")), "name"), true); liveModal = "trade"; Label(overlay, TradeSummary(t), 65, 230, 870, 590, 31, ink, TextAnchor.MiddleCenter); modalTimer = Label(overlay, "", 65, 830, 870, 70, 32, gold, TextAnchor.MiddleCenter); Button(overlay, "پذیرش", 70, 980, 390, 100, () => ConfirmTrade(true), true); Button(overlay, "رد پیشنهاد", 500, 980, 390, 100, () => ConfirmTrade(false)); }
  /// <summary>
  /// Reads the offer again from room["trade"] and leaves out the summary if it is gone. Confirming
  /// closes the modal and sends the matching action.
  /// </summary>
  void ConfirmTrade(bool accept) { Modal(accept ? "معامله را تأیید می\u200Cکنید؟" : "پیشنهاد رد شود؟", true); liveModal = "trade"; if (room["trade"] is JObject t) Label(overlay, TradeSummary(t), 65, 240, 870, 650, 30, ink, TextAnchor.MiddleCenter); modalTimer = Label(overlay, "", 65, 890, 870, 70, 30, gold, TextAnchor.MiddleCenter); Button(overlay, "تأیید", 70, 1050, 800, 110, () => { CloseModal(); Act(accept ? "acceptTrade" : "rejectTrade"); }, true); }
  /// <summary>
  /// Opens the event list at its first page.
  /// </summary>
  void Events() => EventPage(0);
}}
