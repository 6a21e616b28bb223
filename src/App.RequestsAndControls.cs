/*
 * Sends JSON requests to the game server and builds the screen's UI pieces. Request lets only one
 * write run at a time, discards reads that a newer read or any write has made stale, and sends
 * failures to a version check, a return to the welcome screen, a connection diagnosis or a toast.
 * The UI helpers place every element from its parent's top-left corner, with y growing downward.
 * Modals, toasts, the chat menu and the action dock are all built from these helpers. Modal and
 * toast state lives in fields shared across the class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
namespace Jaltador
{
    public sealed partial class App : MonoBehaviour
    {
        /// <summary>
        /// Any method other than GET counts as a write. A second write while one is busy is dropped
        /// silently. Each read bumps readSequence and each write bumps mutationEpoch, so only the
        /// newest read that no write has overtaken reaches its callback. announce controls both the
        /// loading overlay and whether errors are toasted.
        /// </summary>
        IEnumerator Request(string method, string path, JObject payload, Action<JObject> done, bool announce = true)
        {
            if (updateBlocking) yield break;
            bool write = method != "GET";
            if (write && busy) yield break;
            if (write) { busy = true; mutationEpoch++; } else polling = true;
            int epoch = mutationEpoch;
            // Writes get readId 0, which is never compared because the staleness check applies
            // only to reads.
            int readId = write ? 0 : ++readSequence;
            bool released = false;
            // Paths ending in "/action" never show the loading overlay, even when announce is
            // true.
            bool loading = announce && !path.EndsWith("/action");
            if (loading) ShowLoading();
            try
            {
            using (var req = new UnityWebRequest(endpoint + path, method))
            {
                req.downloadHandler = new DownloadHandlerBuffer();
                req.timeout = write ? 15 : 8;
                req.SetRequestHeader("Cache-Control", "no-cache");
                // With a null payload no upload handler is set and the body is empty, although the
                // JSON content type is still sent.
                if (payload != null) req.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(payload.ToString()));
                req.SetRequestHeader("X-App-Version", ClientVersionCode.ToString());
                req.SetRequestHeader("Content-Type", "application/json");
                if (token != "") req.SetRequestHeader("Authorization", "Bearer " + token);
                // The hard deadline is one second past req.timeout (16 versus 15, 9 versus 8), so
                // BoundedRequest aborts only if Unity's own timeout fails to end the request.
                yield return BoundedRequest(req, write ? 16 : 9);
                // Flags are cleared before the callback runs so the callback can start another
                // request; the finally block does this only for paths that leave before here.
                if (write) busy = false; else polling = false;
                if (loading) HideLoading();
                released = true;
                // If the update gate went up while the request was in flight, the response is
                // thrown away.
                if (updateBlocking) yield break;
                // Example: read A takes readId 4, then a write bumps mutationEpoch, so A is
                // dropped. Likewise, if read B takes readId 5 after A, A is dropped because 4 is
                // not 5.
                if (!write && (epoch != mutationEpoch || readId != readSequence)) yield break;
                if (req.result != UnityWebRequest.Result.Success)
                {
                    if (boardView) boardView.CancelRollPreview();
                    string message = "ارتباط با سرور برقرار نشد. اتصال و آدرس سرور را بررسی کنید.";
                    // If the body is JSON with a string "error" field, that text replaces the
                    // default message. A body that does not parse keeps the default.
                    try { message = JObject.Parse(req.downloadHandler.text).Value<string>("error") ?? message; } catch { }
                    // 426 runs the version check and then reboots. No toast is shown.
                    if (req.responseCode == 426)
                    {
                        StartCoroutine(CheckVersion(() => StartCoroutine(Boot(false, true))));
                        yield break;
                    }
                    if (req.responseCode == 401)
                    {
                        // 401 clears the in-memory session and the stored "session" key and shows
                        // the welcome screen, then falls through to the toast below.
                        token = ""; state = null; room = null; fingerprint = ""; PlayerPrefs.DeleteKey("session"); roomId = ""; Welcome();
                    }
                    else if (req.responseCode == 0 || req.responseCode >= 500)
                    {
                        // Status 0 (no response, including an abort by BoundedRequest) or any 5xx
                        // goes to DiagnoseConnection instead of a toast.
                        yield return DiagnoseConnection();
                        yield break;
                    }
                    else if (state == null && token != "") ConnectionPage();
                    // A silent request still toasts its error while in a room or before any state
                    // has loaded.
                    if (announce || roomId != "" || state == null) Toast(message);
                    yield break;
                }
                JObject response = null;
                // An unparseable body is toasted here, and because applied stays false it is then
                // diagnosed as well.
                try { response = JObject.Parse(req.downloadHandler.text); } catch { Toast("پاسخ سرور قابل خواندن نیست."); }
                bool applied = false;
                if (response != null)
                {
                    // An exception thrown by the callback is logged and treated like a bad
                    // response, which leads to a diagnosis.
                    try { done(response); applied = true; }
                    catch (Exception exception) { Debug.LogException(exception); }
                }
                if (!applied) yield return DiagnoseConnection();
            }
            }
            finally
            {
                // Releases busy or polling and the loading overlay only for exits that happen
                // before the normal release after the wait.
                if (!released)
                {
                    if (write) busy = false; else polling = false;
                    if (loading) HideLoading();
                }
            }
        }
        /// <summary>
        /// Only one modal exists at a time. The backdrop gets its own canvas at sorting order 10 so
        /// it draws over the page. The 1000×1430 content panel is scaled down, never up, to fit
        /// layoutHeight minus 50. Example: layoutHeight 1240 gives a scale of 1190/1430 ≈ 0.83, and
        /// the offsets centre the scaled size.
        /// </summary>
        void Modal(string title, bool back = true)
        {
            CloseModal();
            modalRoot = Panel(stage, 0, 0, stage.sizeDelta.x, layoutHeight, new Color(.02f, .08f, .1f, .9f));
            modalRoot.gameObject.AddComponent<Canvas>().overrideSorting = true;
            modalRoot.GetComponent<Canvas>().sortingOrder = 10;
            modalRoot.gameObject.AddComponent<GraphicRaycaster>();
            float size = Mathf.Min(1f, (layoutHeight - 50f) / 1430f);
            overlay = Panel(modalRoot, (stage.sizeDelta.x - 1000f * size) / 2f, (layoutHeight - 1430f * size) / 2f, 1000, 1430, Hex("#1B414A"));
            // The pivot is top-left, so scaling shrinks the panel toward the position already
            // computed for the scaled size.
            overlay.localScale = Vector3.one * size;
            Label(overlay, title, 70, 55, 800, 95, 43, gold);
            // The back button returns to the game view when state exists, otherwise to the welcome
            // screen.
            if (back) Button(overlay, "بازگشت", 70, 1300, 800, 80, () => { CloseModal(); if (state != null) Render(); else Welcome(); }, false, true);
        }
        /// <summary>
        /// The object is deactivated first because Destroy takes effect only at the end of the
        /// frame.
        /// </summary>
        void CloseModal() { liveModal = ""; if (modalRoot) { modalRoot.gameObject.SetActive(false); Destroy(modalRoot.gameObject); modalRoot = null; } overlay = null; }
        void Toast(string message)
        {
            message = PopupText(message);
            // A message still waiting in the queue is not added twice, but one already on screen
            // can be queued again.
            if (!toastMessages.Contains(message)) toastMessages.Enqueue(message);
            if (!toastRunning) StartCoroutine(ShowToasts());
        }
        /// <summary>
        /// Greedy word wrap that measures the shaped Persian text, because shaping changes glyph
        /// widths. Repeated spaces collapse. A single word wider than the limit stays unbroken on
        /// its own line. An empty paragraph yields an empty line.
        /// </summary>
        string WrapNotice(string message, float width, int size)
        {
            var generator = new TextGenerator();
            var settings = new TextGenerationSettings { font = font, fontSize = size, fontStyle = FontStyle.Bold, scaleFactor = 1, lineSpacing = 1f, richText = false, horizontalOverflow = HorizontalWrapMode.Overflow, verticalOverflow = VerticalWrapMode.Overflow };
            var lines = new List<string>();
            foreach (string paragraph in message.Split('\n'))
            {
                string row = "";
                foreach (string word in paragraph.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string trial = row == "" ? word : row + " " + word;
                    if (row != "" && generator.GetPreferredWidth(Persian.Shape(trial), settings) > width)
                    {
                        lines.Add(row);
                        row = word;
                    }
                    else row = trial;
                }
                lines.Add(row);
            }
            return string.Join("\n", lines);
        }
        /// <summary>
        /// Shows queued toasts one at a time. toastRunning keeps a second loop from starting and is
        /// reset in finally even if the loop ends early.
        /// </summary>
        IEnumerator ShowToasts()
        {
            toastRunning = true;
            try
            {
                while (toastMessages.Count > 0)
                {
                    string message = toastMessages.Dequeue();
                    // Width is capped at 1000 and keeps at least 40 units of margin on each side.
                    float width = Mathf.Min(1000, stage.sizeDelta.x - 80);
                    string wrapped = WrapNotice(message, width - 64, 42);
                    // Estimates 66 units per wrapped line plus 48 of padding, with a minimum of
                    // 150. Example: three lines give 246.
                    float currentHeight = Mathf.Max(150, wrapped.Split('\n').Length * 66 + 48);
                    var rect = Panel(stage, (stage.sizeDelta.x - width) / 2, 170, width, currentHeight, Hex("#09242F"));
                    rect.name = "Readable notification";
                    Panel(rect, 0, 0, width, 5, gold);
                    var notificationCanvas = rect.gameObject.AddComponent<Canvas>();
                    notificationCanvas.overrideSorting = true;
                    notificationCanvas.sortingOrder = 60;
                    var group = rect.gameObject.AddComponent<CanvasGroup>();
                    // The toast does not block clicks on what lies beneath it.
                    group.blocksRaycasts = false;
                    toast = Label(rect, wrapped, 32, 24, width - 64, currentHeight - 48, 40, Color.white);
                    NastaliqOverlay.Remove(toast);
                    toast.resizeTextForBestFit = false;
                    toast.fontSize = 42;
                    toast.lineSpacing = 1.35f;
                    // If the rendered text needs more room than the estimate, the panel and label
                    // grow to fit.
                    currentHeight = Mathf.Max(currentHeight, toast.preferredHeight + 48);
                    rect.sizeDelta = new Vector2(width, currentHeight);
                    toast.rectTransform.sizeDelta = new Vector2(width - 64, currentHeight - 48);
                    // Each character adds 0.07 s, clamped to 5–10 s, and a 1 s fade follows.
                    // Example: 40 characters give 2.8 s, raised to 5; 200 characters give 14 s,
                    // cut to 10.
                    float hold = Mathf.Clamp(message.Length * .07f, 5f, 10f), elapsed = 0;
                    while (elapsed < hold + 1f)
                    {
                        // A toast destroyed elsewhere ends its wait at once, and the loop moves to
                        // the next message.
                        if (!rect) break;
                        if (!notificationsPaused)
                        {
                            // Alpha stays at 1 until hold has passed, then falls linearly to 0
                            // over the last second.
                            group.alpha = 1f - Mathf.Clamp01(elapsed - hold);
                            // Each frame adds at most 0.05 s, so a frame hitch cannot skip a
                            // toast. While notifications are paused, both time and alpha freeze.
                            elapsed += Mathf.Min(Time.unscaledDeltaTime, .05f);
                        }
                        yield return null;
                    }
                    if (rect) Destroy(rect.gameObject);
                }
            }
            finally
            {
                toastRunning = false;
            }
        }
        string UserId() => S(state?["profile"], "id");
        static string S(JToken t, string key) => t?[key]?.ToString() ?? "";
        static int I(JToken t, string key) => t?[key]?.Type == JTokenType.Integer ? (int)t[key] : 0;
        static bool B(JToken t, string key) => t?[key]?.Type == JTokenType.Boolean && (bool)t[key];
        /// <summary>
        /// Anchor and pivot sit at the top-left. y is negated so callers can pass distances
        /// measured downward from the parent's top.
        /// </summary>
        RectTransform Rect(string name, Transform parent, float x, float y, float w, float h)
        {
            var r = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            r.SetParent(parent, false);
            r.anchorMax = r.anchorMin = new Vector2(0, 1);
            r.pivot = new Vector2(0, 1);
            r.anchoredPosition = new Vector2(x, -y);
            r.sizeDelta = new Vector2(w, h);
            return r;
        }
        RectTransform Panel(Transform parent, float x, float y, float w, float h, Color color)
        {
            var r = Rect("Panel", parent, x, y, w, h);
            var img = r.gameObject.AddComponent<Image>();
            // The rounded sprite is sliced, so corners keep their radius at any panel size.
            img.sprite = rounded; img.type = Image.Type.Sliced; img.color = color;
            return r;
        }
        void Dot(Transform p, float x, float y, float size, Color color) => Panel(p, x, y, size, size, color);
        /// <summary>
        /// The Text gets the shaped string, while an attached NastaliqOverlay gets the raw value.
        /// </summary>
        static void SetText(Text target, string value)
        {
            target.text = Persian.Shape(value);
            var overlay = target.GetComponent<NastaliqOverlay>();
            if (overlay) NastaliqOverlay.Set(target, value);
        }
        /// <summary>
        /// The GameObject is named after the text. Best fit can shrink the font from size+2 down to
        /// 18. Labels whose parent is named "Board event notice" get no Nastaliq overlay.
        /// </summary>
        Text Label(Transform p, string value, float x, float y, float w, float h, int size, Color color, TextAnchor align = TextAnchor.MiddleCenter)
        {
            var t = Rect(value, p, x, y, w, h).gameObject.AddComponent<Text>();
            t.font = font; SetText(t, value); t.fontSize = size + 2; t.fontStyle = FontStyle.Bold; t.color = color; t.alignment = align;
            t.supportRichText = false; t.raycastTarget = false; t.horizontalOverflow = HorizontalWrapMode.Wrap; t.verticalOverflow = VerticalWrapMode.Truncate;
            t.resizeTextForBestFit = true; t.resizeTextMinSize = 18; t.resizeTextMaxSize = size + 2;
            if (p.name != "Board event notice") NastaliqOverlay.Set(t, value);
            return t;
        }
        void Button(Transform p, string title, float x, float y, float w, float h, Action click, bool primary = false, bool enabled = true)
        {
            var panel = Panel(p, x, y, w, h, primary ? gold : Hex("#214952"));
            var b = panel.gameObject.AddComponent<Button>();
            b.interactable = enabled; var c = b.colors; c.highlightedColor = Hex("#F7E5B2"); c.pressedColor = Hex("#B4CBBE"); c.disabledColor = new Color(.55f, .55f, .55f, .6f); b.colors = c;
            b.onClick.AddListener(() => click());
            panel.gameObject.AddComponent<InteractionFeedback>(); panel.gameObject.AddComponent<ButtonSound>();
            // The "⚙" title draws a gear glyph instead of a text label.
            if (title == "⚙")
            {
                var gear = Rect("Settings gear", panel, 20, 15, w - 40, h - 30).gameObject.AddComponent<GameGlyph>();
                gear.Kind = 7; gear.color = ink; gear.raycastTarget = false;
                return;
            }
            var text = Label(panel, title, 20, 5, w - 40, h - 10, 31, primary ? bg : ink);
            // The label stretches with 20/5 insets, so it follows later panel resizes.
            text.rectTransform.anchorMin = Vector2.zero; text.rectTransform.anchorMax = Vector2.one;
            text.rectTransform.offsetMin = new Vector2(20, 5); text.rectTransform.offsetMax = new Vector2(-20, -5);
        }
        InputField Input(Transform p, float x, float y, float w, float h, string placeholder, bool ltr)
        {
            var rect = Panel(p, x, y, w, h, Hex("#0A2B34")); var input = rect.gameObject.AddComponent<InputField>();
            var text = Label(rect, "", 22, 8, w - 44, h - 16, 35, ink, ltr ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight);
            text.supportRichText = false; NastaliqOverlay.Remove(text);
            input.textComponent = text; input.placeholder = Label(rect, placeholder, 22, 8, w - 44, h - 16, 28, muted);
            input.characterLimit = 150; input.lineType = InputField.LineType.SingleLine;
            // For right-to-left input, the real text component is made transparent and a second
            // label draws the shaped value as it changes.
            if (!ltr)
            {
                // Keep the native caret synchronized with cursor placement, but
                // draw the already-shaped Persian text separately.
                text.color = Color.clear;
                input.customCaretColor = true; input.caretColor = ink;
                var preview = Label(rect, "", 22, 8, w - 44, h - 16, 35, ink, TextAnchor.MiddleRight);
                input.onValueChanged.AddListener(v => SetText(preview, v));
            }
            return input;
        }
        /// <summary>
        /// The hero texture is used only directly on page, fitted with its aspect ratio kept and
        /// centred. Example: a 1600×900 hero in an 800×600 box scales by 0.5 to 800×450, offset 75
        /// down.
        /// </summary>
        void Art(Transform p, float x, float y, float w, float h)
        {
            if (hero && p == page)
            {
                float scale = Mathf.Min(w / hero.width, h / hero.height);
                float width = hero.width * scale, height = hero.height * scale;
                var image = Rect("City artwork", p, x + (w - width) / 2, y + (h - height) / 2, width, height).gameObject.AddComponent<RawImage>();
                image.texture = hero;
                image.raycastTarget = false;
            }
            else Rect("City illustration", p, x, y, w, h).gameObject.AddComponent<CityArt>().raycastTarget = false;
        }
        /// <summary>
        /// Each pixel's alpha drops to 0 within one pixel past a distance of 18 from the inner
        /// square 18–45. This gives an antialiased corner radius of 18, and the 20-pixel slice
        /// border keeps corners intact.
        /// </summary>
        Sprite Rounded()
        {
            var tex = new Texture2D(64, 64, TextureFormat.RGBA32, false) { filterMode = FilterMode.Bilinear };
            for (int y = 0; y < 64; y++) for (int x = 0; x < 64; x++)
            {
                float dx = Mathf.Max(new[] { 18 - x, x - 45, 0 }), dy = Mathf.Max(new[] { 18 - y, y - 45, 0 });
                tex.SetPixel(x, y, new Color(1, 1, 1, Mathf.Clamp01(18 - Mathf.Sqrt(dx * dx + dy * dy))));
            }
            tex.Apply(); return Sprite.Create(tex, new Rect(0, 0, 64, 64), new Vector2(.5f,.5f), 100, 0, SpriteMeshType.FullRect, new Vector4(20,20,20,20));
        }
        void ChatSticker(Transform parent, int kind, float x, float y, float size)
        {
            var rect = Rect("Chat sticker " + kind, parent, x, y, size, size);
            var sticker = rect.gameObject.AddComponent<ChatSticker>();
            sticker.Kind = kind;
            sticker.raycastTarget = false;
        }
        Text ReadableChat(Transform parent, string text, float x, float y, float w, float h, int size, Color color)
        {
            var created = Label(parent, text, x, y, w, h, size, color);
            NastaliqOverlay.Remove(created);
            created.fontStyle = FontStyle.Bold;
            return created;
        }
        void ChatMenu()
        {
            Modal("حرفت رو با یک شکلک بگو!");
            liveModal = "chat";
            // A missing chatRemaining counts as 3. Other values are clamped to 0–3, and 0 disables
            // every option.
            int remaining = state?["chatRemaining"] == null ? 3 : Mathf.Clamp(I(state, "chatRemaining"), 0, 3);
            ReadableChat(overlay, "یک پیام برای همهٔ بازیکن‌ها", 70, 160, 860, 70, 32, ink);
            ReadableChat(overlay, remaining > 0 ? Persian.Digits(remaining) + " پیام باقی مونده • هر ۵ دقیقه، ۳ پیام" : "پیام‌هات تموم شد؛ کمی بعد دوباره امتحان کن", 70, 225, 860, 50, 25, remaining > 0 ? gold : muted);
            string[] labels = { "معامله کنیم؟", "قبوله!", "نه، مرسی", "سریع‌تر!", "تازه‌کاری؟", "حیف شد…", "عصبانی‌ام!" };
            string[] colors = { "#285767", "#245A50", "#62485E", "#605134", "#3E4C72", "#294F6A", "#663F43" };
            for (int i = 0; i < 7; i++)
            {
                // Captures a per-iteration copy so each listener sends its own index as "amount".
                int message = i;
                bool wide = i == 6;
                // Six tiles fill two columns 440 apart and rows 270 apart, and the seventh spans
                // the width at y 1120. Example: i=5 sits at x 510, y 840.
                float x = wide ? 70 : 70 + (i % 2) * 440, y = wide ? 1120 : 300 + (i / 2) * 270;
                float w = wide ? 860 : 420, h = wide ? 140 : 245;
                var rect = Panel(overlay, x, y, w, h, Hex(colors[i])); rect.name = "Chat option " + i;
                var shadow = rect.gameObject.AddComponent<Shadow>();
                shadow.effectColor = new Color(0, 0, 0, .25f); shadow.effectDistance = new Vector2(0, -5);
                Panel(rect, 18, 12, w - 36, 3, gold);
                var button = rect.gameObject.AddComponent<Button>(); button.interactable = remaining > 0;
                button.onClick.AddListener(() => { CloseModal(); Act("chat", new JObject { ["amount"] = message }); });
                rect.gameObject.AddComponent<InteractionFeedback>();
                rect.gameObject.AddComponent<CanvasGroup>().alpha = remaining > 0 ? 1 : .45f;
                ChatSticker(rect, i, wide ? 28 : 140, wide ? 12 : 20, wide ? 112 : 140);
                ReadableChat(rect, labels[i], wide ? 180 : 18, wide ? 25 : 164, wide ? 650 : 384, wide ? 90 : 70, 35, ink);
            }
        }
        /// <summary>
        /// Polls once per frame against real time, which ignores timeScale. On expiry it aborts,
        /// which leaves a non-success result with response code 0.
        /// </summary>
        IEnumerator BoundedRequest(UnityWebRequest request, float seconds)
        {
            var operation = request.SendWebRequest();
            float until = Time.realtimeSinceStartup + seconds;
            while (!operation.isDone && Time.realtimeSinceStartup < until) yield return null;
            if (!operation.isDone) request.Abort();
        }
        /// <summary>
        /// Only one diagnosis runs at a time. None starts while the dialog is open or within 30 s
        /// of its dismissal. A TCP connection to probeHost on port 443, given up to 5 s, decides
        /// which message is shown.
        /// </summary>
        IEnumerator DiagnoseConnection()
        {
            if (connectionDiagnosing || networkDialog) yield break;
            if (Time.unscaledTime < nextConnectionNotice) yield break;
            connectionDiagnosing = true;
            HideLoading();
            bool internet = false;
            try
            {
                using (var client = new TcpClient())
                {
                    Task probe = null;
                    try { probe = client.ConnectAsync(probeHost, 443); } catch { }
                    float until = Time.realtimeSinceStartup + 5;
                    while (probe != null && !probe.IsCompleted && Time.realtimeSinceStartup < until) yield return null;
                    // A probe that throws, times out or fails counts as having no internet.
                    internet = probe != null && probe.Status == TaskStatus.RanToCompletion && client.Connected;
                }
                if (state == null && !updateBlocking) ConnectionPage();
                networkDialog = true;
                Modal("وضعیت اتصال", false);
                liveModal = "connection";
                Label(overlay, internet ? "در حال نگهداری و به‌روزرسانی هستیم؛ به‌زودی برمی‌گردیم." : "اتصال اینترنت برقرار نیست. VPN را خاموش کن یا اتصال اینترنتت را بررسی کن.", 70, 380, 860, 350, 42, ink);
                // Dismissing sets the 30 s cool-down and returns to the update page, the
                // connection page or the game view, in that order of priority.
                Button(overlay, "باشه", 70, 950, 860, 110, () => { networkDialog = false; nextConnectionNotice = Time.unscaledTime + 30; CloseModal(); if (updateBlocking) UpdatePage(); else if (state == null) ConnectionPage(); else Render(); }, true);
            }
            finally
            {
                connectionDiagnosing = false;
            }
        }
        void DockButton(Transform parent, float x, float width, int icon, string name, Action action)
        {
            // A transparent full-height hit area with a centred 68-unit glyph.
            var rect = Panel(parent, x, 8, width, 129, Color.clear);
            rect.name = name;
            rect.gameObject.AddComponent<Button>().onClick.AddListener(() => action());
            rect.gameObject.AddComponent<ButtonSound>();
            var glyph = Rect(name, rect, width / 2 - 34, 30, 68, 68).gameObject.AddComponent<GameGlyph>();
            glyph.Kind = icon; glyph.color = gold; glyph.raycastTarget = false;
        }
        void DrawActionDock(float x, float y, float width, bool canAct)
        {
            var dock = Panel(page, x, y, width, 145, Hex("#164D59"));
            Panel(dock, 18, 2, width - 36, 3, gold);
            // The dock is split into five tabs. The middle slot is left for the dice button.
            // Example: width 1000 gives tab 200 and a dice size of min(192, 196) = 192.
            float tab = width / 5f;
            DockButton(dock, 0, tab, 9, "Assets", Assets);
            DockButton(dock, tab, tab, 10, "Events", Events);
            DockButton(dock, tab * 3, tab, 11, "Chat", ChatMenu);
            DockButton(dock, tab * 4, tab, 12, "Menu", GameMenu);

            float diceSize = Mathf.Min(tab - 8, 196);
            var diceButton = Panel(dock, (width - diceSize) / 2, (145 - diceSize) / 2, diceSize, diceSize, Hex("#0B3541"));
            diceButton.name = "Dice action";
            var b = diceButton.gameObject.AddComponent<Button>();
            // During an auction, a player who has not passed and is not out can open it even when
            // not allowed to act.
            bool auction = !canAct && room["auction"] is JObject au && !((JArray)au["passed"]).Any(p => p.ToString() == UserId()) && room["players"].Any(p => S(p, "id") == UserId() && !B(p, "out"));
            b.interactable = canAct || auction;
            // The action is chosen at click time from the room: an auction, then a media pause,
            // then a pending card (ignored), then the roll phase, and otherwise finishing the
            // turn.
            b.onClick.AddListener(() => { if (room["auction"] is JObject) AuctionDialog(); else if (room["mediaPause"] is JObject) StartCoroutine(ResumeAfterMedia(roomId)); else if (room["pendingCard"] is JObject) return; else if (S(room, "phase") == "roll") Act("roll"); else FinishTurnDialog(); });
            diceButton.gameObject.AddComponent<ButtonSound>();
            float faceSize = (diceSize - 12) / 2;
            // The face is half the dice's inner size and is centred by its own centre pivot.
            var face = Rect("Persian enamel dice", diceButton, diceSize / 2, diceSize / 2, faceSize, faceSize);
            face.pivot = Vector2.one * .5f;
            face.gameObject.AddComponent<DockDice>().raycastTarget = false;
            // The dice pulses when the player can act. Otherwise it is shown enlarged by 1.45 and
            // does not move.
            if (canAct) face.gameObject.AddComponent<UiTurnMotion>().Pulse(focusStarted);
            else face.localScale = Vector3.one * 1.45f;
        }
        /// <summary>
        /// Reapplies Modal's scale and centring after the stage size changes. y is negated because
        /// anchoredPosition grows upward.
        /// </summary>
        void ResizeModal()
        {
            if (!modalRoot || !overlay) return;
            modalRoot.sizeDelta = stage.sizeDelta;
            float size = Mathf.Min(1f, (layoutHeight - 50f) / 1430f);
            overlay.localScale = Vector3.one * size;
            overlay.anchoredPosition = new Vector2((stage.sizeDelta.x - 1000f * size) / 2f, -(layoutHeight - 1430f * size) / 2f);
        }
        /// <summary>
        /// Uses the same downward y convention as Rect.
        /// </summary>
        void Place(RectTransform r, float x, float y, float w, float h) { r.anchoredPosition = new Vector2(x, -y); r.sizeDelta = new Vector2(w, h); }
    }
}
