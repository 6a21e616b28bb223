/*
 * Draws the profile pickers, the leaderboard and province unlock dialogs, keeps the in-game turn
 * prompts going, and gates the app behind a server version check. Pickers and dialogs build into
 * the shared overlay through Modal and send choices with Send, whose reply goes to Apply before
 * the view is redrawn. The turn helpers read the shared room object on each update and show each
 * reminder or end-turn prompt once, using keys built from roomId, turnCount and rollSequence.
 * CheckVersion sets updateBlocking and stores the continuation in afterVersion; UpdatePage and
 * ResumeUpdater read those fields to redraw the update screen or check again later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Jaltador
{
    public sealed partial class App : MonoBehaviour
    {
        private string mode = "quick";
        private string screen = "home";
        /// <summary>
        /// Cleared together with the session token, room and state when CheckVersion sees a new
        /// membership epoch.
        /// </summary>
        private string fingerprint = "";
        private string roomId = "";
        private int selected = -1;
        private readonly Color bg = Hex("#09272F");
        private readonly Color panel = Hex("#123A43");
        private readonly Color gold = Hex("#EACB83");
        private readonly Color ink = Hex("#F4EEDC");
        private readonly Color muted = Hex("#92B7B8");
        private readonly string[] colors = new[] { "#FFB800", "#00D8FF", "#A65CFF", "#FF4560" };
        private float noticeX = 30f;
        private float noticeY = 330f;
        private float noticeWidth = 1020f;
        private float noticeHeight = 110f;
        /// <summary>
        /// Toast texts waiting to be shown, in arrival order.
        /// </summary>
        private readonly Queue<string> toastMessages = new Queue<string>();
        private float layoutHeight = 1920f;
        private string liveModal = "";
        private string tradeTarget = "";
        private HashSet<int> give = new HashSet<int>();
        private HashSet<int> take = new HashSet<int>();
        private readonly string[] chatText = { "معامله؟", "✓", "✕", "سریع‌تر!", "تازه‌کار!", "☹", "😠" };
        private string noticeRoom = "";
        private string jailPrompt = "";
        private readonly Queue<string> eventNotices = new Queue<string>();
        private string eventRoom = "";
        private readonly Dictionary<string, Texture2D> mediaImages = new Dictionary<string, Texture2D>();
        private string mediaRoom = "", mediaPath = "", thumbnailPath = "";
        /// <summary>
        /// Holds five entries, as onboardingCopy below does.
        /// </summary>
        private readonly string[] onboardingTitles = {
            "درود؛ به مونوپلی در ایران خوش آمدید",
            "سفر را از تهران آغاز کنید",
            "ملک بخرید و شهر بسازید",
            "با دوستان و رقیبان بازی کنید",
            "آمادهٔ آغاز سفر هستید"
        };
        private readonly string[] onboardingCopy = {
            "در شهرهای ایران سفر کنید.\nملک بخرید و با تصمیم‌های خود برنده شوید.",
            "تهران روی نقشه باز است.\nبا لمس آن، بازی با رایانه آغاز می‌شود.\nبا پیروزی، مناطق همسایه را باز کنید.",
            "تاس بریزید و پس از حرکت مهره،\nملک بخرید یا اجاره بدهید.\nهمهٔ املاک یک رنگ را بخرید تا بتوانید\nدر نوبت خود خانه و هتل بسازید.",
            "کد و رمز اتاق خصوصی را به دوستان بدهید،\nیا وارد بازی عمومی شوید.\nدر بازی عمومی، اگر به‌موقع تاس نریزید،\nاز بازی حذف می‌شوید.",
            "سکه‌ها برای ورود به بازی و خریدهای حساب‌اند.\nپول داخل هر بازی جداست.\nراهنما همیشه از منوی اصلی در دسترس است."
        };
        /// <summary>
        /// Room states kept as raw JSON objects.
        /// </summary>
        private readonly List<JObject> snapshots = new List<JObject>();

        /// <summary>
        /// Player cards animate from previousFocusedPlayer to focusedPlayer; focusedTurn is the key
        /// that stops repeat calls in one turn from resetting the animation.
        /// </summary>
        private string focusedPlayer = "";
        private string previousFocusedPlayer = "";
        private string focusedTurn = "";
        /// <summary>
        /// finishPrompt, pairNotice and idleNotice each hold the key of the last turn that got that
        /// prompt, so it is shown once per key.
        /// </summary>
        private string finishPrompt = "";
        private string pairNotice = "";
        private string idleNotice = "";
        /// <summary>
        /// Default installer path, replaced by CheckVersion with the server's value only if it is
        /// one of the two accepted paths.
        /// </summary>
        private string updateDownloadPath = "/downloads/Jaltador.apk";
        private string updateMessage = "";
        private string updateFile = "";

        private void AvatarPicker()
        {
            Modal("چهره‌های ایرانی", true);
            // With no profile the list is empty, so every row draws as locked.
            var rows = state?["profile"]?["avatarRows"] as JArray ?? new JArray(0);
            int current = I(state?["profile"], "avatar");
            // Eight rows of six avatars give ids 0 to 47, with id = row * 6 + col.
            for (int row = 0; row < 8; row++)
            {
                // A row counts as unlocked when its index appears in the profile's avatarRows.
                bool open = rows.Any(x => (int)x == row);
                float y = 200 + row * 127;
                for (int col = 0; col < 6; col++)
                {
                    int id = row * 6 + col;
                    float x = 45 + col * 128;
                    if (id == current) Panel(overlay, x - 3, y - 3, 116, 116, gold);
                    AvatarView(overlay, id, x, y, 110, () => ChooseAvatar(id, open));
                    if (!open) Panel(overlay, x, y + 87, 110, 23, new Color(.02f, .08f, .1f, .6f));
                }
                // The price doubles per row after row 1: rows 0 and 1 show 200 coins, row 2 shows
                // 400, row 3 shows 800, row 7 shows 12800.
                Label(overlay, open ? "باز شده" : Persian.Digits(200 * (1 << Mathf.Max(0, row - 1))) + " سکه", 815, y + 15, 160, 80, 24, open ? muted : gold, TextAnchor.MiddleCenter);
            }
        }

        private void ChooseAvatar(int id, bool open)
        {
            // An unlocked avatar is set at once and the settings view is drawn again from the
            // reply.
            if (open) Send("/api/profile/avatar", new JObject { ["avatar"] = id }, s => { Apply(s); Settings(); });
            else
            {
                // The row comes from id / 6; for id 20 that is row 3, so 200 * (1 << 2) = 800, the
                // price the picker shows for that row.
                int cost = 200 * (1 << (id / 6 - 1));
                Modal("باز کردن ردیف چهره‌ها", true);
                AvatarView(overlay, id, 350, 260, 300);
                Label(overlay, "هر شش چهره این ردیف با پرداخت " + Persian.Digits(cost) + " سکه باز می‌شوند.", 70, 650, 860, 190, 36, ink, TextAnchor.MiddleCenter);
                // The last argument ties the pay button to the profile having at least the cost in
                // coins; after paying, the picker is drawn again so the new row shows as unlocked.
                Button(overlay, "پرداخت و انتخاب چهره", 70, 980, 860, 100, () => Send("/api/profile/avatar", new JObject { ["avatar"] = id, ["unlock"] = true }, s => { Apply(s); AvatarPicker(); }), true, I(state["profile"], "gold") >= cost);
            }
        }

        private void NamePicker(int index)
        {
            Modal("نام‌های شاهنامه • ۱۰ سکه", true);
            // The six fallback names fit on page 0, so the next button stays off.
            var names = state?["names"] as JArray ?? new JArray("رستم", "سهراب", "رودابه", "تهمینه", "گردآفرید", "سیاوش");
            // Page index shows names index*12 to index*12+11, two per row; page 1 shows names 12
            // to 23, and the last page stops early at names.Count.
            for (int i = 0; i < 12 && index * 12 + i < names.Count; i++)
            {
                // Captured per loop pass, so each button's confirm dialog sends its own name.
                string name = names[index * 12 + i].ToString();
                Button(overlay, name, 60 + i % 2 * 455, 210 + i / 2 * 145, 425, 110, () =>
                {
                    Modal("تأیید تغییر نام", true);
                    Label(overlay, "نام شما به «" + name + "» تغییر می‌کند. هزینه: ۱۰ سکه", 70, 370, 860, 220, 38, ink, TextAnchor.MiddleCenter);
                    Button(overlay, "تأیید و پرداخت", 70, 850, 860, 110, () => Send("/api/profile/name", new JObject { ["name"] = name }, s => { Apply(s); Settings(); }), true, true);
                }, name == S(state["profile"], "name"), true);
            }
            // The last argument only enables paging when a previous or next page exists; with 25
            // names, page 2 holds one name and next is off.
            Button(overlay, "قبلی", 60, 1120, 425, 90, () => NamePicker(index - 1), false, index > 0);
            Button(overlay, "بعدی", 515, 1120, 425, 90, () => NamePicker(index + 1), false, (index + 1) * 12 < names.Count);
        }

        private void Leaderboard()
        {
            // The modal is built inside the response callback, so nothing is shown until the
            // leaderboard reply arrives.
            StartCoroutine(Request("GET", "/api/leaderboard", null, s =>
            {
                Modal("جدول برترین بازیکنان", true);
                var players = s["top"] as JArray;
                if (players != null)
                    for (int i = 0; i < players.Count; i++)
                    {
                        var p = players[i];
                        // The row of the signed-in user gets a lighter panel colour.
                        var row = Panel(overlay, 55, 180 + i * 84, 890, 76, S(p, "id") == UserId() ? Hex("#38626B") : panel);
                        AvatarView(row, I(p, "avatar"), 800, 7, 62);
                        Label(row, Persian.Digits(I(p, "rank")), 10, 5, 80, 66, 27, gold);
                        Label(row, S(p, "name"), 105, 5, 485, 66, 29, ink);
                        Label(row, Persian.Digits(I(p, "score")), 595, 5, 180, 66, 30, gold);
                    }
                Label(overlay, "رتبه شما: " + Persian.Digits(I(s["self"], "rank")) + " از " + Persian.Digits(I(s, "total")), 60, 1050, 880, 70, 32, gold);
                // The percentile is rounded to a whole number before being shown with Persian
                // digits.
                Label(overlay, "امتیاز شما از " + Persian.Digits((int)Math.Round(s.Value<double>("percentile"))) + "٪ بازیکنان بیشتر است.", 60, 1140, 880, 90, 28, ink);
            }, true));
        }

        private void ProvinceSelected(int level, bool open)
        {
            // An open province starts a solo survival game at that city level, and the reply goes
            // straight to Apply.
            if (open) Send("/api/solo", new JObject { ["cityLevel"] = level, ["mode"] = "survival" }, Apply);
            else
            {
                Modal(S(state["cities"]?[level], "name"), true);
                Label(overlay, "با پیروزی در یکی از همسایه‌ها، این منطقه باز می‌شود. همچنین می‌توانید آن را با ۱۰۰۰ سکه باز کنید.", 70, 300, 860, 300, 36, ink, TextAnchor.MiddleCenter);
                // After unlocking, the modal closes and the user is told to pick the region on the
                // map; the button needs at least 1000 coins.
                Button(overlay, "باز کردن منطقه • ۱۰۰۰ سکه", 70, 850, 860, 110, () => Send("/api/province/unlock", new JObject { ["province"] = level }, s => { CloseModal(); Apply(s); Toast("منطقه باز شد؛ برای شروع روی نقشه انتخابش کنید."); }), true, I(state["profile"], "gold") >= 1000);
            }
        }

        private void TrackFocusedPlayer(string id)
        {
            // The key joins room, turn count and player, for example "r1:7:u2", so repeat calls
            // within one turn change nothing.
            string key = roomId + ":" + I(room, "turnCount") + ":" + id;
            if (key == focusedTurn) return;
            previousFocusedPlayer = focusedPlayer;
            focusedPlayer = id;
            focusedTurn = key;
            // Shared with AnimatePlayerCard so every card measures its motion from the same
            // moment.
            focusStarted = Time.unscaledTime;
        }

        private void AnimatePlayerCard(RectTransform card, string id, float x, float y, float width, float height)
        {
            card.pivot = Vector2.one * .5f;
            // The pivot moves to the centre, so the anchored position is the card's centre, with y
            // negative because layout y grows downward.
            card.anchoredPosition = new Vector2(x + width / 2, -y - height / 2);
            var motion = card.gameObject.AddComponent<UiTurnMotion>();
            // The first factor is 1 only for the player who held focus before and the second is 1
            // only for the player who holds it now; every other card gets .8 for both.
            motion.Initialize(id == previousFocusedPlayer ? 1f : .8f, id == focusedPlayer ? 1f : .8f, focusStarted);
        }

        private bool MyTurn()
        {
            // True only while the game is playing, the turn index is inside the player list, and
            // that player is this user and not out.
            if (room == null || S(room, "status") != "playing") return false;
            var players = room["players"] as JArray;
            return players != null && I(room, "turn") < players.Count &&
                   S(players[I(room, "turn")], "id") == UserId() && !B(players[I(room, "turn")], "out");
        }

        private void UpdateTurnReminders()
        {
            if (room == null) return;
            // Falls back to the older deadline field when turnDeadline is missing or empty; an
            // unparseable value skips the timer and all reminders.
            string raw = S(room, "turnDeadline");
            if (raw == "") raw = S(room, "deadline");
            if (!DateTimeOffset.TryParse(raw, out DateTimeOffset deadline)) return;
            // Corrected by the client-server clock offset: a deadline 30 s ahead with serverOffset
            // of 2 s leaves 28 s.
            double remaining = (deadline - DateTimeOffset.UtcNow - serverOffset).TotalSeconds;
            var pause = room["mediaPause"] as JObject;
            // During a media pause or a trade the server reports the frozen seconds left, which
            // take the place of the clock difference.
            if (pause != null) remaining = pause.Value<double>("remainingTurnSeconds");
            else if (room["trade"] is JObject activeTrade)
                remaining = activeTrade.Value<double>("remainingTurnSeconds");
            if (playerTurnTimer)
                SetText(playerTurnTimer, Persian.Digits(Mathf.Max(0, Mathf.CeilToInt((float)remaining))));
            // The timer label still updates, but prompts wait while any animation, load, media
            // view, pause or trade is in progress.
            if (!MyTurn() || busy || presenting || loadRoot || mediaRoot || (boardView && boardView.IsAnimating)
                || room["mediaPause"] is JObject || room["trade"] is JObject) return;
            string key = roomId + ":" + I(room, "turnCount");
            if (S(room, "phase") == "roll" && I(room, "doubles") > 0)
            {
                // Adding rollSequence gives each doubles roll its own key, so the notice returns
                // after every pair but not on every frame.
                string repeated = key + ":" + I(room, "rollSequence");
                if (pairNotice != repeated)
                {
                    pairNotice = repeated;
                    StartCoroutine(CenterTurnNotice("جفت آوردی! دوباره تاس بریز.", 1f));
                }
            }
            // Idle reminders only fire before any action in the roll phase.
            if (S(room, "phase") != "roll" || B(room, "turnActionTaken")) return;
            // Once per turn, when 45 s or fewer remain and the deadline has not passed, sound
            // plays and the roll hint is shown.
            if (remaining <= 45 && remaining > 0 && idleNotice != key)
            {
                idleNotice = key;
                GameAudio.Play("event");
                VibrateReminder();
                StartCoroutine(CenterTurnNotice("برای تاس ریختن، دکمه وسط پایین صفحه رو بزن.", 2f));
            }
        }

        private void VibrateReminder()
        {
        }

        private IEnumerator CenterTurnNotice(string message, float seconds)
        {
            var root = Panel(stage, 40, layoutHeight / 2 - 90, stage.sizeDelta.x - 80, 180, panel);
            // Its own Canvas with sortingOrder 40 draws the notice over the stage content around
            // it.
            var sorting = root.gameObject.AddComponent<Canvas>();
            sorting.overrideSorting = true;
            sorting.sortingOrder = 40;
            // Not blocking raycasts lets taps reach the board and buttons beneath the notice.
            root.gameObject.AddComponent<CanvasGroup>().blocksRaycasts = false;
            NastaliqOverlay.Remove(Label(root, message, 25, 20, root.rect.width - 50, 140, 40, gold, TextAnchor.MiddleCenter));
            // Real time keeps the notice length the same whatever the time scale.
            yield return new WaitForSecondsRealtime(seconds);
            // The panel may already be gone if the stage was cleared meanwhile.
            if (root) Destroy(root.gameObject);
        }

        private bool CanFinishTurn()
        {
            if (room == null || S(room, "status") != "playing" || S(room, "phase") != "end" ||
                I(room, "doubles") > 0) return false;
            var players = room["players"] as JArray;
            if (players == null || I(room, "turn") >= players.Count) return false;
            var me = players[I(room, "turn")];
            // Ending is only offered in the end phase with no doubles pending and nothing open: no
            // integer offer, auction, pending card, trade or media pause.
            return S(me, "id") == UserId() && !B(me, "out") && room["offered"]?.Type != JTokenType.Integer
                && !(room["auction"] is JObject) && !(room["pendingCard"] is JObject)
                && !(room["trade"] is JObject) && !(room["mediaPause"] is JObject);
        }

        private void MaybeFinishTurn()
        {
            if (updateBlocking || busy || presenting || overlay || loadRoot || mediaRoot ||
                (boardView && boardView.IsAnimating) || !CanFinishTurn()) return;
            // rollSequence is in the key, so a later roll in the same turn can bring the dialog
            // back.
            string key = roomId + ":" + I(room, "turnCount") + ":" + I(room, "rollSequence");
            if (finishPrompt == key) return;
            finishPrompt = key;
            FinishTurnDialog();
        }

        private void FinishTurnDialog()
        {
            if (!CanFinishTurn()) return;
            Modal("نوبتت رو تموم می‌کنی؟", false);
            // Marks the open overlay as the end-turn dialog.
            liveModal = "endTurn";
            Label(overlay, "برای ساخت‌وساز یا معامله، «هنوز کار دارم» رو بزن. در غیر این صورت نوبتت تمام می‌شه.", 80, 330, 840, 240, 40, ink, TextAnchor.MiddleCenter);
            var timer = Label(overlay, "۵", 80, 600, 840, 100, 65, gold, TextAnchor.MiddleCenter);
            Button(overlay, "کارم تمام شد.", 80, 760, 840, 115, () => { CloseModal(); Act("end"); }, true, true);
            Button(overlay, "هنوز کار دارم.", 80, 915, 840, 115, () => { CloseModal(); Render(); }, false, true);
            // The countdown is tied to this overlay and stops by itself if another modal takes its
            // place.
            StartCoroutine(FinishCountdown(overlay, timer));
        }

        private IEnumerator FinishCountdown(RectTransform owner, Text label)
        {
            float until = Time.unscaledTime + 5;
            // The loop ends without acting if the dialog is closed or replaced, or the turn can no
            // longer be ended.
            while (owner && overlay == owner && CanFinishTurn())
            {
                float remaining = until - Time.unscaledTime;
                SetText(label, Persian.Digits(Mathf.Max(0, Mathf.CeilToInt(remaining))));
                // At zero the turn ends automatically, but only once no request or presentation is
                // running; until then the label shows 0 and the loop waits.
                if (remaining <= 0 && !busy && !presenting) { CloseModal(); Act("end"); yield break; }
                yield return null;
            }
        }

        private bool InActiveGame() => room != null && S(room, "status") == "playing";

        private IEnumerator CheckVersion(Action ready)
        {
            // During a live game the check is put off by marking it deferred and continuing right
            // away.
            if (InActiveGame())
            {
                versionDeferred = true;
                ready();
                yield break;
            }
            // A download in progress keeps the update screen as it is.
            if (updateDownloading) yield break;
            updateBlocking = true;
            pendingRelease = null;
            updateVerified = false;
            afterVersion = ready;
            updateMessage = "در حال بررسی نسخه برنامه…";
            UpdatePage();
            // Sends the installed version code and channel, plus the session token when there is
            // one.
            using var req = UnityWebRequest.Get(endpoint + "/api/app/version?installed=" + ClientVersionCode + "&channel=" + UpdateChannel);
            req.timeout = 12;
            if (!string.IsNullOrEmpty(token)) req.SetRequestHeader("Authorization", "Bearer " + token);
            req.SetRequestHeader("Cache-Control", "no-cache");
            // The outer bound of 13 s sits just above the request's own 12 s timeout.
            yield return BoundedRequest(req, 13f);
            if (req.result != UnityWebRequest.Result.Success)
            {
                updateMessage = "بررسی نسخه ممکن نشد. اتصال اینترنت را بررسی کنید.";
                UpdatePage();
                yield return DiagnoseConnection();
                yield break;
            }
            JObject response = null;
            try { response = JObject.Parse(req.downloadHandler.text); } catch {}
            // A reply without membershipEpoch is treated as invalid even when the request itself
            // succeeded.
            if (response == null || string.IsNullOrEmpty(S(response, "membershipEpoch")))
            {
                updateMessage = "پاسخ بررسی نسخه معتبر نیست.";
                UpdatePage();
                yield return DiagnoseConnection();
                yield break;
            }
            lastVersionCheck = Time.realtimeSinceStartup;
            string epoch = S(response, "membershipEpoch");
            // A changed epoch drops the saved session and all cached game state, so the user
            // starts signed out.
            if (PlayerPrefs.GetString("membershipEpoch", "") != epoch)
            {
                PlayerPrefs.SetString("membershipEpoch", epoch);
                PlayerPrefs.DeleteKey("session");
                PlayerPrefs.Save();
                token = ""; roomId = ""; state = null; room = null; fingerprint = "";
            }
            versionDeferred = B(response, "deferred");
            updateDownloadPath = S(response, "downloadPath");
            // Treat the production APK as the default installer. Accepting any
            // future path would let compromised metadata choose another file.
            if (updateDownloadPath != "/downloads/Jaltador.apk" &&
                updateDownloadPath != "/downloads/Jaltador-release.apk")
                updateDownloadPath = "/downloads/Jaltador.apk";
            pendingRelease = response["latest"] as JObject;
            updateMandatory = B(response, "mandatory");
            // With no newer release the gate lifts and the continuation runs; otherwise
            // updateBlocking stays set and the update page waits for a choice.
            if (pendingRelease == null || I(pendingRelease, "code") <= ClientVersionCode)
            {
                updateBlocking = false;
                ready();
                yield break;
            }
            updateMessage = "نسخه " + S(pendingRelease, "name") + " آماده دریافت است.";
            UpdatePage();
        }

        private void UpdatePage()
        {
            // Board event notices are cleared and their object removed so they do not show above
            // the update page.
            eventRoom = ""; eventNotices.Clear();
            var oldEvent = GameObject.Find("Board event notice");
            if (oldEvent) Destroy(oldEvent);
            Clear();
            screen = "update";
            Label(page, "مونوپلی در ایران", 70, 150, 940, 110, 75, gold);
            var icon = Resources.Load<Texture2D>("Art/AppIcon");
            if (icon)
            {
                var image = Rect("Travel app icon", page, 320, 330, 440, 440).gameObject.AddComponent<RawImage>();
                image.texture = icon;
                image.raycastTarget = false;
            }
            Label(page, updateMessage, 70, 830, 940, 160, 38, ink);
            Label(page, "نسخه نصب‌شده: " + Application.version, 70, 1000, 940, 65, 27, muted);
            // With no release known, as after a failed check, only retry and exit are offered.
            if (pendingRelease == null)
            {
                Button(page, "بررسی دوباره", 90, 1210, 900, 100, () => StartCoroutine(CheckVersion(afterVersion)), true, true);
                Button(page, "خروج", 90, 1340, 900, 90, Application.Quit, false, true);
                return;
            }
            Label(page, updateMandatory ? "برای ادامه بازی، نصب این نسخه الزامی است." : "می‌توانید اکنون به‌روز کنید یا بعداً ادامه دهید.", 70, 1090, 940, 100, 30, gold);
            // While downloading, the page shows a bar, a progress label and an abort button
            // instead of the install choices.
            if (updateDownloading)
            {
                Panel(page, 90, 1250, 900, 16, panel);
                updateBar = Panel(page, 90, 1250, 0, 16, gold);
                updateProgress = Label(page, "", 90, 1290, 900, 65, 30, ink);
                Button(page, "توقف دانلود", 90, 1410, 900, 90, () => updateRequest?.Abort(), false, true);
                return;
            }
            // The main button downloads first and installs once the file is verified.
            Button(page, updateVerified ? "نصب نسخه جدید" : "دریافت و نصب به‌روزرسانی", 90, 1250, 900, 105, () =>
            {
                if (updateVerified) InstallUpdate(); else StartCoroutine(DownloadUpdate());
            }, true, true);
            Button(page, "به‌روزرسانی از فروشگاه", 90, 1780, 900, 85, () =>
                Application.OpenURL("market://details?id=" + Application.identifier), false, true);
            if (!updateMandatory)
                Button(page, "فعلاً ادامه می‌دهم", 90, 1390, 900, 95, () => { updateBlocking = false; pendingRelease = null; afterVersion(); }, false, true);
            else Button(page, "خروج", 90, 1390, 900, 95, Application.Quit, false, true);
            Button(page, "بررسی نسخه دوباره", 90, 1510, 900, 70, () => StartCoroutine(CheckVersion(afterVersion)), false, true);
            Label(page, "دریافت فایل داخل مونوپلی در ایران انجام می‌شود.\nاندروید برای نصب از شما تأیید می‌گیرد.", 70, 1630, 940, 130, 28, muted);
        }

        private IEnumerator DownloadUpdate()
        {
            // Sends the user to the site's desktop section and updates the message rather than
            // downloading here.
            Application.OpenURL(endpoint + "/#desktop");
            updateMessage = "نسخه مخصوص رایانه را از بخش دانلود دریافت و جایگزین کنید.";
            UpdatePage();
            yield break;
        }

        private void InstallUpdate()
        {
        }

        private void ResumeUpdater()
        {
            // Returning to the app during a game only marks the check as deferred.
            if (InActiveGame())
            {
                versionDeferred = true;
                return;
            }
            // The first resume after asking for install permission with a verified file only
            // clears the flag.
            if (awaitInstallPermission && updateVerified)
            {
                awaitInstallPermission = false;
                return;
            }
            // Checks again when no update gate is up and more than 30 s have passed since the last
            // good check, then shows the welcome view or redraws.
            if (!updateBlocking && lastVersionCheck > 0 && Time.realtimeSinceStartup - lastVersionCheck > 30)
                StartCoroutine(CheckVersion(() => { if (state == null) Welcome(); else Render(); }));
        }
    }
}
