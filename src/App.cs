/*
 * Builds the game's whole interface in code, talks to a JSON HTTP server, and keeps a
 * single-screen client in step with it. Launch creates the component after the first scene loads.
 * Awake builds a canvas and a 1080x1920 stage, reads the saved session and the server config, then
 * starts Boot. Boot checks the version, logs in with a device key if needed, and loads the
 * profile. Every server reply goes through ApplyCore, which stores the state and redraws only when
 * the room or profile actually changed. Update rescales the stage to the safe area and polls the
 * current room every 1.5 seconds.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Jaltador
{
    public sealed partial class App : MonoBehaviour
    {
        Board3D boardView;
        RectTransform loadRoot;
        bool polling;
        int mutationEpoch;
        int readSequence;
        Font font;
        Texture2D hero;
        Sprite rounded;
        RectTransform stage, page, overlay, modalRoot;
        Text toast;
        Newtonsoft.Json.Linq.JObject state, room;
        Newtonsoft.Json.Linq.JArray board;
        string token, endpoint;
        /// <summary>
        /// Default probe host, replaced when the config resource has a probeHost value.
        /// </summary>
        string probeHost = "203.0.113.10";
        /// <summary>
        /// Server clock minus local UTC, set in ApplyCore from each reply's serverNow.
        /// </summary>
        TimeSpan serverOffset;
        int fee;
        bool busy;
        /// <summary>
        /// Compared against Time.unscaledTime in Update; setting it to 0 makes the next frame poll
        /// at once.
        /// </summary>
        float nextPoll;
        bool notificationsPaused, toastRunning, connectionDiagnosing, networkDialog;
        float nextConnectionNotice;
        /// <summary>
        /// True when the safe area is wider than 0.78 of its height. Update compares it with the
        /// new value to decide whether to lay the screen out again.
        /// </summary>
        bool wide;
        int lastBid, lastChat;
        int helpIndex, assetPage;
        Text modalTimer;
        int tradeCash;
        float dailyCheck;
        int seenEvent;
        bool noticeRunning;
        float noticeExtra;
        Newtonsoft.Json.Linq.JArray helpSlides;
        int helpRequest;
        RectTransform mediaRoot;
        UnityEngine.Video.VideoPlayer mediaVideo;
        RenderTexture mediaVideoTarget;
        int mediaGeneration;
        bool openingMedia;
        int mediaTile, mediaIndex;
        Newtonsoft.Json.Linq.JArray mediaGallery;
        bool onboardingActive;
        int onboardingIndex;
        bool presenting;
        float focusStarted;
        Text playerTurnTimer;
        const int ClientVersionCode = ReleaseInfo.Code;
        const string UpdateChannel = "legacy";
        bool versionDeferred, updateBlocking, updateMandatory, updateDownloading, updateVerified;
        bool awaitInstallPermission;
        float lastVersionCheck;
        Newtonsoft.Json.Linq.JObject pendingRelease;
        Action afterVersion;
        UnityEngine.Networking.UnityWebRequest updateRequest;
        Text updateProgress;
        RectTransform updateBar;

        /// <summary>
        /// The parse result is thrown away, so callers get no signal when a string cannot be
        /// parsed.
        /// </summary>
        public static Color Hex(string s) { ColorUtility.TryParseHtmlString(s, out Color c); return c; }

        /// <summary>
        /// AfterSceneLoad lets the app start without being placed in a scene.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Launch()
        {
            // The guard stops a second App from being created if one already exists.
            if (FindFirstObjectByType<App>() == null)
                new GameObject("Monopoly in Iran").AddComponent<App>();
        }

        void Awake()
        {
            GameAudio.Play("event");
            Application.runInBackground = true;
            Application.targetFrameRate = 60;
            Screen.orientation = ScreenOrientation.AutoRotation;
            Screen.autorotateToPortrait = true;
            Screen.autorotateToLandscapeLeft = true;
            Screen.autorotateToLandscapeRight = true;
            font = Resources.Load<Font>("Fonts/Vazirmatn");
            if (!font) font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            rounded = Rounded();
            hero = Resources.Load<Texture2D>("Art/CityHero");
            // Constant pixel size scaling is used because Update scales the stage by hand to fit
            // the safe area.
            var canvas = new GameObject("Canvas", typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            canvas.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.GetComponent<CanvasScaler>().uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
            // A full-screen background under the stage fills any letterbox area the stage does not
            // cover.
            RectTransform bgRoot = Rect("Background", canvas.transform, 0, 0, 0, 0);
            bgRoot.anchorMin = Vector2.zero; bgRoot.anchorMax = Vector2.one;
            bgRoot.offsetMin = bgRoot.offsetMax = Vector2.zero;
            bgRoot.gameObject.AddComponent<Image>().color = bg;
            stage = Rect("Safe portrait", canvas.transform, 0, 0, 1080, 1920);
            stage.anchorMin = stage.anchorMax = new Vector2(.5f, .5f);
            stage.pivot = new Vector2(.5f, .5f); stage.anchoredPosition = Vector2.zero;
            // An EventSystem is only added when none exists, so there are never two handling
            // input.
            if (FindFirstObjectByType<UnityEngine.EventSystems.EventSystem>() == null)
                new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem), typeof(UnityEngine.EventSystems.StandaloneInputModule));
            // An empty token means no saved login. Boot and the polling in Update both check for
            // it.
            token = PlayerPrefs.GetString("session", "");
            TextAsset config = Resources.Load<TextAsset>("config");
            // The config text is parsed again on the next line for probeHost. Without a config
            // resource, the fixed default URL is used.
            endpoint = config ? Newtonsoft.Json.Linq.JObject.Parse(config.text).Value<string>("serverUrl") : "https://game-server.example";
            if (config) probeHost = Newtonsoft.Json.Linq.JObject.Parse(config.text).Value<string>("probeHost") ?? probeHost;
            // A trailing slash is trimmed because every request path starts with "/". For example,
            // "host/" plus "/api/me" would otherwise give a double slash.
            endpoint = endpoint.TrimEnd('/');
            StartCoroutine(Boot());
        }

        void OnApplicationFocus(bool focused)
        {
            if (focused)
            {
                // Resetting the poll time makes Update fetch the room on the first frame after
                // focus returns, instead of waiting up to 1.5 seconds.
                nextPoll = 0;
                if (awaitInstallPermission) ResumeUpdater();
            }
        }

        void OnApplicationPause(bool paused)
        {
            // Notifications are held while the app is in the background. Resuming also forces an
            // immediate poll and gives the updater a chance to continue.
            notificationsPaused = paused;
            if (!paused)
            {
                nextPoll = 0;
                ResumeUpdater();
            }
        }

        void Update()
        {
            // Example: a 720x1280 portrait safe area has a ratio of 0.56, so it is not wide. Width
            // stays 1080, scale is 0.667, and the stage is 1080x1920. A 2340x1080 landscape area
            // is wide, so width is max(1920, 2340) = 2340, scale is 1, and height is 1080.
            Rect safe = Screen.safeArea;
            bool isWide = safe.width / safe.height > .78f;
            float width = isWide ? Mathf.Max(1920f, 1080f * safe.width / safe.height) : 1080f;
            float scale = safe.width / width;
            stage.sizeDelta = new Vector2(width, safe.height / scale);
            stage.localScale = Vector3.one * scale;
            // A change under 2 units is ignored, so tiny safe-area jitter does not rebuild the
            // screen on every frame.
            bool reflow = wide != isWide || Mathf.Abs(layoutHeight - stage.sizeDelta.y) > 2f;
            wide = isWide; layoutHeight = stage.sizeDelta.y;
            if (reflow)
            {
                // An open modal is resized in place instead of redrawing the page under it. The
                // loading screen is drawn again on top when present.
                if (overlay) ResizeModal();
                else if (state != null) Render();
                if (loadRoot) ShowLoading();
            }
            // Offsets the stage from the screen centre to the safe-area centre, so notches and
            // rounded corners are avoided.
            stage.anchoredPosition = safe.center - new Vector2(Screen.width / 2f, Screen.height / 2f);
            // A poll runs only when there is a login, a room, and no request, dialog, diagnosis or
            // blocking update in progress. The false argument is passed through to Request.
            if (!connectionDiagnosing && !networkDialog && !updateBlocking && !busy && !polling && token != "" && Time.unscaledTime > nextPoll && roomId != "")
            {
                nextPoll = Time.unscaledTime + 1.5f;
                StartCoroutine(Request("GET", "/api/rooms/" + roomId, null, Apply, false));
            }
            // Board input is turned off while a modal or the loading screen covers it.
            if (boardView) boardView.InputEnabled = !overlay && !loadRoot;
            // Keeps the screen awake only while a game is being played.
            Screen.sleepTimeout = room != null && S(room, "status") == "playing" ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
            UpdateTurnReminders();
            UpdateTimersAndChecks();
            // The scope goes to the topmost layer present: media first, then loading, then the
            // modal.
            NastaliqOverlay.SetModalScope(mediaRoot ? mediaRoot : (loadRoot ? loadRoot : overlay));
        }

        /// <summary>
        /// Runs in two passes. The first pass only waits for the version check. Its callback starts
        /// a new Boot with versionChecked set, and the first pass then ends.
        /// </summary>
        IEnumerator Boot(bool register = false, bool versionChecked = false)
        {
            if (!versionChecked) { yield return CheckVersion(() => StartCoroutine(Boot(register, true))); yield break; }
            Loading(.15f, "آماده‌سازی شهر شما");
            yield return null;
            Loading(.4f, "اتصال به مونوپلی در ایران");
            // With no saved session and no register request, the player lands on the welcome
            // screen before any network call.
            if (token == "" && !register) { Welcome(); yield break; }
            string deviceKey = null;
            // A device key is only computed when it may be needed: to log in, or to bind a profile
            // that is not yet bound.
            if (token == "" || state == null || !B(state["profile"], "deviceBound"))
            {
                try { deviceKey = DeviceKey(); }
                catch (Exception ex) { Debug.LogWarning("Device identity unavailable: " + ex.GetType().Name); }
                if (deviceKey == null)
                {
                    ConnectionPage();
                    Modal("ورود ممکن نشد", false);
                    Label(overlay, "شناسه دستگاه در دسترس نیست. برنامه را ببند و دوباره باز کن.", 70, 400, 860, 280, 38, ink, TextAnchor.MiddleCenter);
                    Button(overlay, "باشه", 70, 950, 860, 110, () => { CloseModal(); ConnectionPage(); });
                    yield break;
                }
            }
            if (token == "")
            {
                // RememberLogin is expected to set token. If token is still empty afterwards,
                // login failed, and Welcome is only shown when no network or diagnosis dialog is
                // already up.
                yield return Request("POST", "/api/auth/device", new Newtonsoft.Json.Linq.JObject { { "key", deviceKey } }, RememberLogin);
                if (token == "") { if (!networkDialog && !connectionDiagnosing) Welcome(); yield break; }
            }
            yield return Request("GET", "/api/me", null, s => { Loading(1f, "خوش آمدید"); Apply(s); });
            // Binding only runs after /api/me has filled state, so the bound flag checked is the
            // server's current one.
            if (state != null && !B(state["profile"], "deviceBound"))
                yield return Request("POST", "/api/device/bind", new Newtonsoft.Json.Linq.JObject { { "key", deviceKey } }, Apply);
            // When no state arrived and no error dialog is showing, the player falls back to the
            // welcome screen or the connection screen, depending on whether a session exists.
            if (state == null && !connectionDiagnosing && !networkDialog) { if (token == "") Welcome(); else ConnectionPage(); }
        }

        /// <summary>
        /// Every call rebuilds the whole page through Clear. Example: value 0.4 draws a bar 352
        /// units wide and the label "40".
        /// </summary>
        void Loading(float value, string message)
        {
            Clear();
            Label(page, "مونوپلی در ایران", 80, 210, 920, 130, 98, gold, TextAnchor.MiddleCenter);
            Label(page, "شهر بساز، خاطره بساز", 80, 355, 920, 70, 32, muted, TextAnchor.MiddleCenter);
            Art(page, 60, 530, 960, 660);
            Label(page, message, 80, 1350, 920, 80, 30, ink, TextAnchor.MiddleCenter);
            // The track and the filled bar share one origin. The second panel is drawn over the
            // first, with its width scaled by value.
            Panel(page, 100, 1490, 880, 12, Hex("#234851")); Panel(page, 100, 1490, 880 * value, 12, gold);
            Label(page, Persian.Digits((int)(value * 100)) + "٪", 100, 1530, 880, 60, 25, muted, TextAnchor.MiddleCenter);
            Label(page, "هر شهر، یک داستان تازه", 80, 1760, 920, 60, 24, muted, TextAnchor.MiddleCenter);
        }

        void Welcome()
        {
            Clear(); screen = "welcome";
            Label(page, "به مونوپلی در ایران خوش آمدید", 60, 140, 960, 90, 55, gold, TextAnchor.MiddleCenter);
            Art(page, 80, 300, 920, 550);
            Label(page, "نامی از شاهنامه برای شما انتخاب می‌شود.\nاگر قبلاً با این دستگاه بازی کرده‌اید، پیشرفت شما بازیابی می‌شود.", 80, 920, 920, 200, 34, ink, TextAnchor.MiddleCenter);
            Button(page, "ورود و ادامه بازی", 100, 1220, 880, 112, DeviceLogin, true);
            Label(page, "سکه‌ها اعتبار مجازی بازی هستند.", 80, 1510, 920, 100, 28, muted, TextAnchor.MiddleCenter);
        }

        void Clear()
        {
            // The old page is deactivated before Destroy, because Destroy only takes effect at the
            // end of the frame and the new page is built right away.
            if (boardView) boardView.Show(false); if (page) { page.gameObject.SetActive(false); UnityEngine.Object.Destroy(page.gameObject); } CloseModal();
            // Shrinks the 1920-tall design to fit short stages. Example: a landscape stage
            // 2340x1080 gives s = 0.5625 and x offset (2340 - 607.5) / 2 = 866.25. The y offset is
            // clamped at 0.
            float s = Mathf.Min(1f, layoutHeight / 1920f);
            page = Rect("Page", stage, (stage.sizeDelta.x - 1080 * s) / 2f, Mathf.Max(0f, (layoutHeight - 1920 * s) / 2f), 1080, 1920);
            page.localScale = Vector3.one * s;
            // The turn timer belonged to the destroyed page, so the reference is dropped.
            playerTurnTimer = null;
        }

        void ApplyCore(Newtonsoft.Json.Linq.JObject s)
        {
            // A missing or unparsable serverNow leaves the previous offset in place.
            if (DateTimeOffset.TryParse(S(s, "serverNow"), out DateTimeOffset serverNow)) serverOffset = serverNow - DateTimeOffset.UtcNow;
            if (I(s, "dailyAward") > 0) StartCoroutine(RewardAnimation(I(s, "dailyAward")));
            // Both observers run before state is replaced, so the previous state is still in the
            // field while they run.
            ObserveImportant(s);
            ObserveEvents(s);
            state = s;
            // The board is only replaced when the reply includes one. Otherwise the last known
            // board is kept.
            if (s["board"] is Newtonsoft.Json.Linq.JArray b) board = b;
            room = s["room"] as Newtonsoft.Json.Linq.JObject;
            roomId = room == null ? "" : S(room, "id");
            string status = room == null ? "home" : S(room, "status");
            // The fingerprint is the room JSON, or the profile JSON when there is no room, plus
            // presence. If it and the screen status are unchanged, nothing is redrawn.
            string f = (room ?? s["profile"]).ToString(Newtonsoft.Json.Formatting.None) + s["presence"];
            if (f == fingerprint && screen == status) return;
            fingerprint = f; screen = status;
            // A deferred version check runs as soon as the player is no longer in an active game.
            // Render is then passed as its continuation, instead of redrawing now.
            if (versionDeferred && !InActiveGame()) { versionDeferred = false; StartCoroutine(CheckVersion(Render)); return; }
            // With a modal open, only its live contents are updated, so the dialog stays open.
            if (overlay) UpdateLiveModal(); else Render();
        }

        void Render()
        {
            // Priority order: a blocking update, then onboarding, then home, lobby, game and
            // results by room status. Any status other than lobby or playing shows results.
            if (updateBlocking) { UpdatePage(); return; }
            if (onboardingActive) { OnboardingPage(); return; }
            if (room == null) { Home(); MaybeOnboarding(); return; }
            if (S(room, "status") == "lobby") Lobby();
            else if (S(room, "status") == "playing") Game();
            else Results();
        }

        void RefreshHome()
        {
            // Clearing the fingerprint makes sure the next ApplyCore redraws, even when the reply
            // is identical.
            fingerprint = "";
            StartCoroutine(Request("GET", "/api/me", null, Apply, true));
        }

        void Header(string title, string subtitle)
        {
            var banner = Rect("Header panorama", page, 45, 15, 990, 185).gameObject.AddComponent<RawImage>();
            banner.texture = Resources.Load<Texture2D>("Art/IranHeader");
            // Crops the banner vertically so the texture keeps its aspect ratio in the 990x185
            // box. Example: a 2000x1000 texture gives height 2 / 5.35 = 0.374, so the uv starts at
            // 0.313 and the middle band is shown.
            float height = (float)banner.texture.width / banner.texture.height / (990f / 185f);
            banner.uvRect = new Rect(0, (1 - height) / 2f, 1, height);
            banner.color = new Color(1, 1, 1, .3f);
            banner.raycastTarget = false;
            Label(page, title, 45, 52, 990, 80, 48, ink, TextAnchor.MiddleRight);
            Label(page, subtitle, 45, 139, 990, 55, 24, muted, TextAnchor.MiddleRight);
            Panel(page, 45, 213, 990, 2, Hex("#28505A"));
        }

        void SoloDialog() { CityPage(0); }

        void CityPage(int pageIndex)
        {
            Modal("سفر به شهرهای ایران", true);
            // Older state without a cities array gets a message instead of the list.
            if (!(state["cities"] is Newtonsoft.Json.Linq.JArray cities)) { Label(overlay, "برای دریافت شهرها دوباره وارد شوید.", 70, 300, 800, 150, 30, ink, TextAnchor.MiddleCenter); return; }
            int unlockedCity = I(state["profile"], "unlockedCity");
            Label(overlay, "تهران آغاز سفر است؛ با بردن هر شهر، شهر بعدی باز می‌شود.\nشهرهای بازشده همیشه قابل بازی هستند.", 70, 200, 800, 140, 28, muted, TextAnchor.MiddleCenter);
            // Six cities per page. Level is pageIndex * 6 + i, and the loop stops early on the
            // last, partial page.
            for (int i = 0; i < 6; i++)
            {
                int level = pageIndex * 6 + i;
                if (level >= cities.Count) break;
                // The loop index is copied into chosen so that each button's lambda keeps its own
                // level.
                var city = cities[level]; int chosen = level;
                // Cities up to and including unlockedCity are playable. The city equal to
                // unlockedCity gets the extra true flag.
                bool unlocked = level <= unlockedCity;
                Button(overlay, Persian.Digits(level + 1) + " • " + S(city, "name") + (unlocked ? "" : " • قفل"), 70, 380 + i * 115, 800, 94, () => CityStart(chosen), level == unlockedCity, unlocked);
            }
            Button(overlay, "قبلی", 70, 1120, 380, 80, () => CityPage(pageIndex - 1), false, pageIndex > 0);
            // Example with 14 cities: page 1 has 12 < 14, so next is enabled. Page 2 has 18 < 14,
            // which fails, so it is disabled.
            Button(overlay, "بعدی", 490, 1120, 380, 80, () => CityPage(pageIndex + 1), false, (pageIndex + 1) * 6 < cities.Count);
        }

        void CityStart(int level)
        {
            var city = state["cities"][level];
            Modal("مرحله " + Persian.Digits(level + 1) + " • " + S(city, "name"), true);
            Label(overlay, "دو رقیب رایانه‌ای منتظر شما هستند.\nپیروزی بدون تساوی، شهر بعدی را باز می‌کند.\nتمرین رایگان؛ بدون ورودی و جایزه سکه\nاتصال اینترنت لازم است.", 70, 230, 800, 290, 29, muted, TextAnchor.MiddleCenter);
            // Each mode button closes the dialog before sending, and the reply goes through the
            // same Apply path as every other request.
            Button(overlay, "سریع • هر نفر ۱۵ نوبت", 70, 580, 800, 100, () => { CloseModal(); Send("/api/solo", new Newtonsoft.Json.Linq.JObject { { "mode", "quick" }, { "cityLevel", level } }, Apply); }, true);
            Button(overlay, "کلاسیک • ۲۰۰ نوبت", 70, 720, 800, 100, () => { CloseModal(); Send("/api/solo", new Newtonsoft.Json.Linq.JObject { { "mode", "classic" }, { "cityLevel", level } }, Apply); });
            Button(overlay, "آخرین بازمانده • بدون محدودیت نوبت", 70, 860, 800, 100, () => { CloseModal(); Send("/api/solo", new Newtonsoft.Json.Linq.JObject { { "mode", "survival" }, { "cityLevel", level } }, Apply); });
            Button(overlay, "انتخاب شهر دیگر", 70, 1060, 800, 85, SoloDialog);
        }

        void PieceDialog()
        {
            Modal("مهره خودت را انتخاب کن", true);
            string[] pieces = { "car", "hat", "ship", "boot", "cat", "robot" };
            string[] names = { "خودروی کلاسیک", "کلاه سیلندر", "کشتی", "چکمه", "گربه", "ربات" };
            Label(overlay, "مهره انتخابی در همه بازی‌های بعدی همراه شماست.", 70, 215, 800, 110, 28, muted, TextAnchor.MiddleCenter);
            for (int i = 0; i < pieces.Length; i++)
            {
                // Copied to a local so each button's lambda keeps its own piece id.
                string id = pieces[i];
                bool current = S(state["profile"], "piece") == id;
                Button(overlay, names[i] + (current ? " • انتخاب‌شده" : ""), 70, 370 + i * 125, 800, 100, () => { CloseModal(); Send("/api/piece", new Newtonsoft.Json.Linq.JObject { { "piece", id } }, Apply); }, current);
            }
        }

        void ModeDialog(bool matchmaking)
        {
            Modal(matchmaking ? "بازی عمومی" : "حالت بازی", true);
            Label(overlay, "سریع: برای هر بازیکن ۱۵ نوبت • کلاسیک: ۲۰۰ نوبت\nدر حالت محدود، بیشترین دارایی برنده است.\nآخرین بازمانده: تا ورشکستگی همه رقبا", 70, 230, 800, 220, 31, muted, TextAnchor.MiddleCenter);
            // The chosen mode is stored first, then either matchmaking starts or the room dialog
            // reopens with that mode selected.
            Button(overlay, "سریع", 70, 510, 800, 100, () => { mode = "quick"; CloseModal(); if (matchmaking) Match(); else CreateDialog(); }, mode == "quick");
            Button(overlay, "کلاسیک • ۲۰۰ نوبت", 70, 650, 800, 100, () => { mode = "classic"; CloseModal(); if (matchmaking) Match(); else CreateDialog(); }, mode == "classic");
            Button(overlay, "آخرین بازمانده", 70, 790, 800, 100, () => { mode = "survival"; CloseModal(); if (matchmaking) Match(); else CreateDialog(); }, mode == "survival");
        }

        void Match() { Send("/api/match", new Newtonsoft.Json.Linq.JObject { { "mode", mode } }, Apply); }

        void CreateDialog()
        {
            Modal("میز اختصاصی شما", true);
            Button(overlay, "تغییر حالت   •   " + ModeName(mode), 70, 240, 800, 100, () => ModeDialog(false));
            Label(overlay, "هزینه ساخت اتاق: ۱ سکه؛ پیوستن دوستان رایگان است.", 70, 430, 800, 130, 30, gold, TextAnchor.MiddleCenter);
            string[] modes = { "quick", "classic", "survival" };
            for (int i = 0; i < modes.Length; i++)
            {
                string choice = modes[i];
                // Picking a mode reopens this dialog, so the new selection is highlighted.
                Button(overlay, ModeName(choice), 70, 610 + i * 110, 800, 85, () => { mode = choice; CreateDialog(); }, mode == choice);
            }
            Button(overlay, "ساخت اتاق • ۱ سکه", 70, 1020, 800, 110, () => { CloseModal(); Send("/api/rooms", new Newtonsoft.Json.Linq.JObject { { "mode", mode }, { "fee", 0 }, { "public", false } }, Apply); }, true);
        }

        void JoinDialog()
        {
            Modal("به دوستانت بپیوند", true);
            Label(overlay, "کد اتاق", 70, 240, 800, 65, 28, muted, TextAnchor.MiddleCenter);
            InputField id = Input(overlay, 70, 325, 800, 100, "کد هشت‌رقمی", true);
            Label(overlay, "رمز اتاق", 70, 470, 800, 65, 28, muted, TextAnchor.MiddleCenter);
            InputField pass = Input(overlay, 70, 550, 800, 100, "رمز شش‌رقمی", true);
            pass.keyboardType = TouchScreenKeyboardType.NumberPad;
            Button(overlay, "پیوستن", 70, 770, 800, 110, () =>
            {
                // Both values are trimmed and converted to Latin digits while the input fields
                // still exist, before the modal is closed.
                string latinId = Persian.LatinDigits(id.text.Trim());
                string latinPass = Persian.LatinDigits(pass.text.Trim());
                CloseModal();
                Send("/api/join", new Newtonsoft.Json.Linq.JObject { { "roomId", latinId }, { "password", latinPass } }, Apply);
            }, true);
        }

        void Lobby()
        {
            // Public lobbies use the search screen instead of this invite page.
            if (B(room, "public")) { SearchPage(); return; }
            Clear();
            Header(S(room, "public") == "True" ? "در جست‌وجوی هم‌بازی" : "میز دوستانه", "دوستانت را دعوت کن؛ داستان از اینجا آغاز می‌شود");
            Panel(page, 60, 285, 960, 315, panel); Label(page, "کد اتاق", 90, 310, 900, 60, 27, muted, TextAnchor.MiddleCenter);
            Label(page, Persian.Digits(S(room, "id")), 90, 370, 900, 110, 46, gold, TextAnchor.MiddleCenter);
            Label(page, "رمز ورود: " + S(room, "password"), 90, 475, 900, 75, 35, ink, TextAnchor.MiddleCenter);
            Button(page, "کپی دعوت‌نامه", 60, 635, 960, 85, () => { GUIUtility.systemCopyBuffer = "مونوپلی در ایران | کد اتاق: " + S(room, "id") + " | رمز: " + S(room, "password"); Toast("دعوت‌نامه کپی شد."); });
            var players = (Newtonsoft.Json.Linq.JArray)room["players"];
            // Always draws four slots. Players past the fourth are not listed, and empty slots
            // show a placeholder dot.
            for (int i = 0; i < 4; i++)
            {
                Panel(page, 60, 795 + i * 145, 960, 115, panel);
                if (i < players.Count) AvatarView(page, I(players[i], "avatar"), 890, 805 + i * 145, 90, null);
                else Dot(page, 910, 825 + i * 145, 55, Hex("#345761"));
                Label(page, i < players.Count ? S(players[i], "name") : "در انتظار بازیکن…", 90, 810 + i * 145, 760, 80, 33, i < players.Count ? ink : muted, TextAnchor.MiddleRight);
            }
            Label(page, "ورودی: " + Persian.Digits(I(room, "fee")) + " سکه برای هر نفر\nکسر سکه فقط هنگام شروع بازی", 60, 1410, 960, 120, 29, gold, TextAnchor.MiddleCenter);
            // Only the host sees the start button, and it is enabled once at least two players
            // have joined.
            if (S(room, "hostId") == UserId()) Button(page, "شروع بازی", 60, 1570, 960, 110, () => Send("/api/rooms/" + roomId + "/start", new Newtonsoft.Json.Linq.JObject(), Apply), true, players.Count >= 2);
            else Label(page, "در انتظار شروع توسط میزبان", 60, 1570, 960, 110, 30, ink, TextAnchor.MiddleCenter);
            Button(page, "خروج از اتاق", 60, 1730, 960, 85, Leave);
        }


        /// <summary>
        /// Adds cash to the value of every deed this player owns. A mortgaged deed counts at half
        /// its price, with integer division. Each level adds 50 * (group / 2 + 1). Example: price
        /// 200, group 3, level 2 gives 200 + 2 * 50 * 2 = 400.
        /// </summary>
        int PlayerWorth(Newtonsoft.Json.Linq.JToken player)
        {
            int worth = I(player, "cash");
            if (room["deeds"] is Newtonsoft.Json.Linq.JObject owners)
                foreach (var property in owners)
                    if (S(property.Value, "owner") == S(player, "id")) {
                        // Deed keys are board indexes stored as strings. A key that is not a
                        // number makes int.Parse throw.
                        int index = int.Parse(property.Key); var card = board[index];
                        worth += (B(property.Value, "mortgaged") ? I(card, "price") / 2 : I(card, "price")) + I(property.Value, "level") * 50 * (I(card, "group") / 2 + 1);
                    }
            return worth;
        }
    }
}
