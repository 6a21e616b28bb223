/*
 * Shows a board tile's place media full screen, along with onboarding pages, snapshot queuing,
 * loss and asset-transfer animations, device key hashing, Jalali time text, avatar drawing and the
 * settings dialog. Images come through a small texture cache, and videos play through a
 * VideoPlayer into a RenderTexture. In solo rooms, OpenPlaceMedia first posts mediaOpen and shows
 * the viewer only if the reply pauses the room. MediaHeartbeat repeats mediaOpen every ten seconds
 * while that viewer stays open, and closing it posts mediaClose. Each ShowPlaceMedia bumps
 * mediaGeneration, so callbacks from a viewer that was replaced or closed do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Jaltador
{
public sealed partial class App : MonoBehaviour
{
    /// <summary>
    /// Fetches endpoint + path as a texture and hands it to done, or null if the request fails. A
    /// cache hit calls done at once, without a request.
    /// </summary>
    IEnumerator LoadMediaImage(string path, Action<Texture2D> done)
    {
        Texture2D cached;
        if (mediaImages.TryGetValue(path, out cached)) { done(cached); yield break; }
        using (var request = UnityEngine.Networking.UnityWebRequestTexture.GetTexture(endpoint + path, true))
        {
            request.timeout = 30;
            yield return request.SendWebRequest();
            if (request.result != UnityEngine.Networking.UnityWebRequest.Result.Success) { done(null); yield break; }
            var texture = UnityEngine.Networking.DownloadHandlerTexture.GetContent(request);
            // Another call may have cached the same path while this request waited, so the new
            // copy is destroyed and only one texture per path stays cached.
            if (mediaImages.TryGetValue(path, out cached)) { Destroy(texture); done(cached); yield break; }
            if (mediaImages.Count >= 3)
            {
                string remove = null;
                // The cache holds at most three textures. The ones on screen (mediaPath and
                // thumbnailPath) are never evicted, so another key is always found to drop.
                foreach (var key in mediaImages.Keys) if (key != mediaPath && key != thumbnailPath) { remove = key; break; }
                if (remove != null) { Destroy(mediaImages[remove]); mediaImages.Remove(remove); }
            }
            mediaImages[path] = texture;
            done(texture);
        }
    }
    /// <summary>
    /// Returns a normalized uvRect that crops the centre square of an image. For example, 400×200
    /// gives side 200, so Rect(.25, 0, .5, 1) takes the middle half of the width and the full
    /// height. A zero width or height divides by zero.
    /// </summary>
    public static Rect SquareCrop(float width, float height)
    {
        float side = Mathf.Min(width, height);
        return new Rect((1 - side / width) / 2, (1 - side / height) / 2, side / width, side / height);
    }
    IEnumerator MediaThumbnail(RectTransform frame, string path)
    {
        // Set before loading so the cache keeps this thumbnail's texture from being evicted.
        thumbnailPath = path;
        yield return LoadMediaImage(path, image =>
        {
            // Nothing is drawn if the frame was destroyed during the load or the load failed. The
            // image is always 300×300, whatever the frame's size.
            if (!frame || !image) return;
            var thumb = Rect("Place image", frame, 0, 0, 300, 300);
            var raw = thumb.gameObject.AddComponent<RawImage>();
            raw.texture = image;
            raw.raycastTarget = false;
            raw.uvRect = SquareCrop(image.width, image.height);
        });
    }
    void OpenPlaceMedia(int tile, JObject item)
    {
        // openingMedia covers the time a solo mediaOpen request is in flight, and mediaRoot means
        // a viewer is already open, so repeated taps do nothing.
        if (openingMedia || mediaRoot || presenting || busy) return;
        openingMedia = true;
        // Captured at tap time so the viewer and its later requests target the room the player was
        // in then.
        var source = roomId;
        if (B(room, "solo")) { StartCoroutine(OpenPausedMedia(source, tile, item)); return; }
        ShowPlaceMedia(source, tile, item);
        // Only the non-solo path clears the flag here. The solo path clears it in OpenPausedMedia
        // after the request.
        openingMedia = false;
    }
    IEnumerator OpenPausedMedia(string source, int tile, JObject item)
    {
        yield return Request("POST", "/api/rooms/" + source + "/action", new JObject { {"action","mediaOpen"}, {"tile",tile} }, snapshot =>
        {
            Apply(snapshot);
            // If the room in the reply has no mediaPause object, no viewer opens.
            if (snapshot["room"]?["mediaPause"] is JObject) ShowPlaceMedia(source, tile, item);
        }, false);
        // Cleared after the request finishes, whether or not the callback showed the viewer.
        openingMedia = false;
    }
    void ShowPlaceMedia(string source, int tile, JObject item)
    {
        mediaRoom = source;
        mediaTile = tile;
        mediaPath = S(item, "url");
        // The callbacks and heartbeat below keep this number and compare it with mediaGeneration.
        // This way, results meant for a viewer already replaced by SwitchMedia or closed are
        // ignored.
        int generation = ++mediaGeneration;
        mediaRoot = Panel(stage, 0, 0, stage.sizeDelta.x, layoutHeight, Hex("#06191F"));
        mediaRoot.name = "Full screen place media";
        mediaRoot.anchorMin = Vector2.zero; mediaRoot.anchorMax = Vector2.one; mediaRoot.offsetMin = mediaRoot.offsetMax = Vector2.zero;
        var viewerCanvas = mediaRoot.gameObject.AddComponent<Canvas>();
        // Its own canvas with sorting order 60 draws the viewer above lower-ordered canvases. The
        // GraphicRaycaster lets its buttons receive input.
        viewerCanvas.overrideSorting = true; viewerCanvas.sortingOrder = 60;
        mediaRoot.gameObject.AddComponent<GraphicRaycaster>();
        Button(mediaRoot, "بستن", 25, 20, 185, 75, ClosePlaceMedia);
        var title = Label(mediaRoot, S(board[tile], "name"), 230, 20, stage.sizeDelta.x - 260, 75, 34, gold, TextAnchor.MiddleCenter);
        title.rectTransform.anchorMax = Vector2.one; title.rectTransform.offsetMin = new Vector2(230, -95); title.rectTransform.offsetMax = new Vector2(-30, -20);
        var frame = Panel(mediaRoot, 20, 115, stage.sizeDelta.x - 40, layoutHeight - 225, Color.black);
        frame.anchorMin=Vector2.zero; frame.anchorMax=Vector2.one; frame.offsetMin=new Vector2(20,110); frame.offsetMax=new Vector2(-20,-115);
        // Clips the picture to the frame once the gesture scales it beyond the frame.
        frame.gameObject.AddComponent<RectMask2D>();
        var picture = Rect("Full screen picture", frame, 0, 0, 100, 100);
        picture.anchorMin = picture.anchorMax = new Vector2(.5f, .5f); picture.pivot = new Vector2(.5f, .5f); picture.anchoredPosition = Vector2.zero;
        var image = picture.gameObject.AddComponent<RawImage>(); image.raycastTarget = false;
        var gesture = frame.gameObject.AddComponent<MediaImageGesture>();
        gesture.Picture = picture;
        // Only images can be zoomed, but videos still use gesture.Fit for their size.
        gesture.ZoomEnabled = S(item, "kind") == "image";
        var status = Label(mediaRoot, "در حال دریافت رسانه…", 230, layoutHeight - 95, stage.sizeDelta.x - 260, 70, 26, ink, TextAnchor.MiddleCenter);
        status.rectTransform.anchorMin = Vector2.zero; status.rectTransform.anchorMax = new Vector2(1, 0); status.rectTransform.pivot = Vector2.zero;
        status.rectTransform.offsetMin = new Vector2(230, 20); status.rectTransform.offsetMax = new Vector2(-20, 90);
        string note = B(room, "solo") ? "زمان بازی متوقف است؛ تماشا زمان کم نمی‌کند." : "زمان بازی چندنفره ادامه دارد.";
        if (S(item, "kind") == "image")
        {
            StartCoroutine(LoadMediaImage(S(item, "url"), texture =>
            {
                // The viewer may have been closed or switched while the image loaded.
                if (generation != mediaGeneration || !mediaRoot) return;
                if (!texture) { SetText(status, "دریافت تصویر ناموفق بود؛ ببند و دوباره امتحان کن."); return; }
                image.texture = texture;
                gesture.Fit(texture);
                SetText(status, note + "\nدو انگشت: بزرگ‌نمایی");
            }));
        }
        else
        {
            mediaVideo = mediaRoot.gameObject.AddComponent<UnityEngine.Video.VideoPlayer>();
            mediaVideo.playOnAwake = false;
            mediaVideo.source = UnityEngine.Video.VideoSource.Url;
            mediaVideo.url = endpoint + S(item, "url");
            mediaVideo.audioOutputMode = UnityEngine.Video.VideoAudioOutputMode.Direct;
            // This handler checks only that the status label still exists, not the generation.
            mediaVideo.errorReceived += delegate { if (status) SetText(status, "پخش ویدیو ممکن نشد؛ ببند و دوباره امتحان کن."); };
            mediaVideo.prepareCompleted += delegate {
                if (generation != mediaGeneration || !mediaRoot) return;
                // Caps the longer side at 1920. A 3840×2160 video gives scale .5 and a 1920×1080
                // target. Smaller videos keep their size, and each side is at least 16.
                float scale = Mathf.Min(1f, 1920f / Mathf.Max(mediaVideo.width, mediaVideo.height));
                mediaVideoTarget = new RenderTexture(Mathf.Max(16, (int)(mediaVideo.width * scale)), Mathf.Max(16, (int)(mediaVideo.height * scale)), 0);
                mediaVideoTarget.Create();
                mediaVideo.renderMode = UnityEngine.Video.VideoRenderMode.RenderTexture;
                mediaVideo.targetTexture = mediaVideoTarget;
                image.texture = mediaVideoTarget;
                gesture.Fit(mediaVideoTarget);
                // Uses the saved soundVolume, default 1, on audio track 0 only.
                if (mediaVideo.audioTrackCount > 0) mediaVideo.SetDirectAudioVolume(0, PlayerPrefs.GetFloat("soundVolume", 1));
                mediaVideo.Play();
                SetText(status, note);
            };
            Button(mediaRoot, "پخش / توقف", 25, layoutHeight - 95, 190, 70, () => { if (mediaVideo) { if (mediaVideo.isPlaying) mediaVideo.Pause(); else mediaVideo.Play(); } });
            // The button is found as mediaRoot's last child, so this must run right after the
            // Button call with nothing added in between.
            var videoButton = mediaRoot.GetChild(mediaRoot.childCount - 1) as RectTransform;
            videoButton.anchorMin = videoButton.anchorMax = Vector2.zero;
            videoButton.anchoredPosition = new Vector2(25, 95);
            mediaVideo.Prepare();
        }
        // Navigation appears only for galleries of two or more items. The last argument passes
        // whether a previous or next item exists.
        if (mediaGallery != null && mediaGallery.Count > 1)
        {
            var nav = Rect("Gallery navigation", mediaRoot, 0, 0, 340, 65);
            nav.anchorMin = nav.anchorMax = new Vector2(.5f, 1); nav.pivot = new Vector2(.5f, 1); nav.anchoredPosition = new Vector2(0, -110);
            Button(nav, "قبلی", 0, 0, 145, 65, () => SwitchMedia(-1), false, mediaIndex > 0);
            Button(nav, "بعدی", 195, 0, 145, 65, () => SwitchMedia(1), false, mediaIndex < mediaGallery.Count - 1);
        }
        // The heartbeat runs only in solo rooms, where the server pause depends on repeated
        // mediaOpen calls.
        if (B(room, "solo")) StartCoroutine(MediaHeartbeat(generation));
    }
    IEnumerator MediaHeartbeat(int generation)
    {
        // Ends as soon as the viewer is closed or replaced. The check after the wait catches a
        // viewer that closed during the ten seconds.
        while (mediaRoot && generation == mediaGeneration)
        {
            yield return new WaitForSecondsRealtime(10);
            if (!mediaRoot || generation != mediaGeneration) yield break;
            // A beat is skipped, not delayed, while notifications are paused or another request is
            // busy.
            if (!notificationsPaused && !busy) yield return Request("POST", "/api/rooms/" + mediaRoom + "/action", new JObject { {"action","mediaOpen"}, {"tile",mediaTile} }, Apply, false);
        }
    }
    void SwitchMedia(int direction)
    {
        int next = mediaIndex + direction;
        // An index out of range leaves the current viewer untouched.
        if (mediaGallery == null || next < 0 || next >= mediaGallery.Count) return;
        // The old viewer is torn down before rebuilding. No mediaClose is sent, so a solo pause
        // stays in effect, and mediaGallery is kept for further switching.
        ClearMediaViewer();
        mediaIndex = next;
        ShowPlaceMedia(mediaRoom, mediaTile, (JObject)mediaGallery[next]);
    }
    void ClearMediaViewer()
    {
        // Bumping the generation stops pending callbacks and the heartbeat. Clearing mediaPath
        // lets the cache evict the image that was shown.
        mediaGeneration++; mediaPath = "";
        if (mediaVideo) { mediaVideo.Stop(); mediaVideo = null; }
        // Destroy takes effect at the end of the frame, so the viewer is deactivated first to hide
        // it at once.
        if (mediaRoot) { mediaRoot.gameObject.SetActive(false); Destroy(mediaRoot.gameObject); mediaRoot = null; }
        // The RenderTexture is released only after the player that drew into it has been stopped.
        if (mediaVideoTarget) { mediaVideoTarget.Release(); Destroy(mediaVideoTarget); mediaVideoTarget = null; }
    }
    void ClosePlaceMedia()
    {
        // The room and solo flag are read before teardown, and mediaGallery is dropped so the next
        // opening starts without a gallery.
        var source = mediaRoom; bool resume = B(room, "solo");
        ClearMediaViewer();
        mediaGallery = null;
        if (resume) StartCoroutine(ResumeAfterMedia(source));
    }
    IEnumerator ResumeAfterMedia(string source)
    {
        while (busy) yield return null;
        if (roomId != source) yield break;
        yield return Request("POST", "/api/rooms/" + source + "/action", new JObject { {"action","mediaClose"} }, Apply, false);
    }
    void MaybeOnboarding()
    {
        // Runs automatically only once state has loaded, when outside any room, before the
        // onboarding-v1 flag is set, and not while onboarding is already showing.
        if (state != null && room == null && PlayerPrefs.GetInt("onboarding-v1", 0) == 0 && !onboardingActive) StartOnboarding();
    }
    void StartOnboarding() { onboardingActive = true; onboardingIndex = 0; OnboardingPage(); }
    /// <summary>
    /// Saving the flag stops MaybeOnboarding from starting again, though Settings can still call
    /// StartOnboarding directly.
    /// </summary>
    void FinishOnboarding() { PlayerPrefs.SetInt("onboarding-v1", 1); PlayerPrefs.Save(); onboardingActive = false; Render(); }
    void OnboardingPage()
    {
        Clear(); screen = "onboarding";
        Label(page, "مونوپلی در ایران", 70, 70, 940, 120, 82, gold); Label(page, onboardingTitles[onboardingIndex], 70, 235, 940, 150, 46, ink);
        // Pages 0 and 1 show the general art. Page 2 shows tile 9, page 3 shows tile 11, and any
        // later page shows tile 10.
        if (onboardingIndex <= 1) Art(page, 90, 425, 900, 580); else TileArt(page, onboardingIndex == 2 ? 9 : onboardingIndex == 3 ? 11 : 10, 260, 450, 560, 480);
        Label(page, onboardingCopy[onboardingIndex], 90, 1050, 900, 330, 38, ink);
        for (int i = 0; i < onboardingTitles.Length; i++) Dot(page, 425 + i * 50, 1455, 24, i == onboardingIndex ? gold : muted);
        // Index 4 is treated as the last page, where the main button finishes onboarding instead
        // of advancing.
        Button(page, onboardingIndex == 4 ? "آغاز سفر" : "بعدی", 560, 1540, 430, 110, () => { if (onboardingIndex == 4) FinishOnboarding(); else { onboardingIndex++; OnboardingPage(); } }, true, true);
        Button(page, "قبلی", 90, 1540, 430, 110, () => { onboardingIndex--; OnboardingPage(); }, false, onboardingIndex > 0);
        Button(page, "رد کردن آموزش", 280, 1730, 520, 80, FinishOnboarding);
    }
    void Apply(JObject snapshot)
    {
        // A snapshot is applied at once when nothing is being presented and the room is missing,
        // not playing, or different from the snapshot's room. Otherwise it is queued for
        // PresentSnapshots.
        if (!presenting && (room == null || S(room, "status") != "playing" || S(room, "id") != S(snapshot["room"] as JObject, "id")))
        { ApplyCore(snapshot); return; }
        // If the newest queued snapshot has the same room id and rollSequence, it is replaced, so
        // the queue keeps only the latest state for each roll.
        if (snapshots.Count > 0 && S(snapshots.Last()["room"] as JObject, "id") == S(snapshot["room"] as JObject, "id") && I(snapshots.Last()["room"] as JObject, "rollSequence") == I(snapshot["room"] as JObject, "rollSequence")) snapshots[snapshots.Count - 1] = snapshot;
        else snapshots.Add(snapshot);
        // Only one presenter runs at a time. While it runs, later snapshots just join the queue.
        if (!presenting) StartCoroutine(PresentSnapshots());
    }
    IEnumerator LossAnimation(RectTransform source, int repeat)
    {
        // The hidden clone copies the card's world position and its scale relative to the stage,
        // so DropPlayerCard can animate it over the stage. The finally block removes it after the
        // repeats.
        var template = Instantiate(source, stage, false);
        template.position = source.position;
        template.localScale = source.lossyScale / stage.lossyScale.x;
        template.gameObject.SetActive(false);
        try { for (int i = 0; i < repeat; i++) yield return DropPlayerCard(template); }
        finally { if (template) Destroy(template.gameObject); }
    }
    IEnumerator TransferAssets(JToken loser, JArray players)
    {
        // Returns without animating if there are no tiles, if either player id is not in players,
        // or if either player card is missing from the page.
        var tiles = loser["transferredTiles"] as JArray; if (tiles == null || tiles.Count == 0) yield break;
        int from = players.ToList().FindIndex(p => S(p, "id") == S(loser, "id")); int to = players.ToList().FindIndex(p => S(p, "id") == S(loser, "creditorId")); if (from < 0 || to < 0) yield break;
        var creditorCard = page.Find("Player card " + to) as RectTransform; var loserCard = page.Find("Player card " + from) as RectTransform; if (!creditorCard || !loserCard) yield break;
        var boxes = new List<RectTransform>(); var start = loserCard.anchoredPosition; var end = creditorCard.anchoredPosition;
        var banner = Panel(stage, noticeX, noticeY, noticeWidth, noticeHeight, panel);
        banner.name = "Asset transfer notice"; var announceCanvas = banner.gameObject.AddComponent<Canvas>(); announceCanvas.overrideSorting = true; announceCanvas.sortingOrder = 26;
        banner.gameObject.AddComponent<CanvasGroup>().blocksRaycasts = false;
        Label(banner, "دارایی‌های " + S(loser, "name") + " به " + S(players[to], "name") + " منتقل شد: " + Persian.Digits(tiles.Count) + " ملک", 15, 5, noticeWidth - 30, noticeHeight - 10, 30, gold);
        for (int i = 0; i < tiles.Count; i++) { var box = Panel(stage, start.x, -start.y, 180, 72, gold); box.name = "Transferred deed"; var deedCanvas = box.gameObject.AddComponent<Canvas>(); deedCanvas.overrideSorting = true; deedCanvas.sortingOrder = 27; box.gameObject.AddComponent<CanvasGroup>().blocksRaycasts = false; Label(box, S(board[(int)tiles[i]], "name"), 5, 3, 170, 66, 23, bg); boxes.Add(box); }
        const float duration = 3f;
        for (float t = 0; t < duration;)
        {
            // While notifications are paused, t does not advance, so the animation holds in place.
            if (notificationsPaused) { yield return null; continue; }
            for (int i = 0; i < boxes.Count; i++)
            {
                // Each box starts 0.025 s after the previous one and travels during the first 1.5
                // s with smoothstep easing. At t = .75, box 0 has local .5 and eased .5, so it is
                // halfway along, at the 40-unit peak of its arc, and at scale .75. Alpha rises
                // over the first 0.2 s and fades from 2 s to 2.7 s.
                float local = Mathf.Clamp01((t - i * .025f) / (duration / 2)); float eased = local * local * (3 - 2 * local);
                boxes[i].anchoredPosition = Vector2.Lerp(start, end, eased) + new Vector2(0, Mathf.Sin(local * Mathf.PI) * 40);
                boxes[i].localScale = Vector3.one * Mathf.Lerp(1, .5f, eased);
                boxes[i].GetComponent<CanvasGroup>().alpha = Mathf.Clamp01(t * 5f) * (1 - Mathf.Clamp01((t - 2f) / .7f));
            }
            // The step is capped at 0.05 s so one long frame cannot skip most of the animation.
            t += Mathf.Min(Time.unscaledDeltaTime, .05f);
            yield return null;
        }
        foreach (var box in boxes) if (box) Destroy(box.gameObject);
        if (banner) Destroy(banner.gameObject);
    }
    string DeviceKey()
    {
        // Throws when the platform reports no identifier. Otherwise it returns the SHA-256 of a
        // fixed prefix plus the identifier, as 64 lowercase hex characters.
        string raw = SystemInfo.deviceUniqueIdentifier;
        if (string.IsNullOrWhiteSpace(raw) || raw == "n/a") throw new InvalidOperationException("شناسه دستگاه در دسترس نیست.");
        using (var sha = SHA256.Create()) return BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes("com.jaltador.citygame/device/v1/" + raw))).Replace("-", "").ToLowerInvariant();
    }
    /// <summary>
    /// The session token is also stored under "session" in PlayerPrefs and saved at once.
    /// </summary>
    void RememberLogin(JObject s) { token = S(s, "token"); PlayerPrefs.SetString("session", token); PlayerPrefs.Save(); }
    void DeviceLogin() { StartCoroutine(Boot(true, false)); }
    public static string Jalali(DateTimeOffset instant)
    {
        // Converts to a fixed +03:30 offset with no daylight saving, then formats year/month/day
        // hours:minutes on the Persian calendar in Persian digits.
        var d = instant.ToOffset(TimeSpan.FromHours(3.5)).DateTime;
        var c = new PersianCalendar();
        return Persian.Digits(string.Format("{0:0000}/{1:00}/{2:00}  {3:00}:{4:00}",
            c.GetYear(d), c.GetMonth(d), c.GetDayOfMonth(d), d.Hour, d.Minute));
    }
    void SmallIcon(Transform parent, int id, float x, float y, float w, float h, Color? tint = null)
    {
        var r=Rect("Icon "+id,parent,x,y,w,h); var i=r.gameObject.AddComponent<RawImage>(); i.texture=RuntimeArt.Icon(id); i.color=tint ?? Color.white; i.raycastTarget=false;
    }
    /// <summary>
    /// With the sheet present, the avatar is clamped to 0–47 and read from a 6-column, 8-row grid
    /// counted from the top. Avatar 7 gives column 1 and row 1, so uvRect is (1/6, .75, 1/6, 1/8).
    /// Without the sheet, ProfileArt gets the unclamped value.
    /// </summary>
    void AvatarView(Transform parent,int avatar,float x,float y,float size,Action click=null)
    {
        var frame=Rect("Avatar "+avatar,parent,x,y,size,size);
        var sheet=Resources.Load<Texture2D>("Art/Avatars48");
        Graphic graphic;
        if(sheet)
        {
            var image=frame.gameObject.AddComponent<Image>(); image.sprite=rounded; image.type=Image.Type.Sliced;
            // The rounded sprite serves as a hidden mask graphic that clips the portrait to its
            // shape.
            frame.gameObject.AddComponent<Mask>().showMaskGraphic=false;
            var portrait=Rect("Portrait",frame,0,0,size,size); var raw=portrait.gameObject.AddComponent<RawImage>(); raw.texture=sheet; avatar=Mathf.Clamp(avatar,0,47);
            raw.uvRect=new Rect((avatar%6)/6f,1-((avatar/6+1)/8f),1f/6,1f/8); raw.raycastTarget=false; graphic=image;
        }
        else { var art=frame.gameObject.AddComponent<ProfileArt>(); art.Avatar=avatar; graphic=art; }
        // Only clickable avatars catch raycasts, so plain ones do not block input beneath them.
        graphic.raycastTarget=click!=null;
        if(click!=null){var b=frame.gameObject.AddComponent<Button>(); b.targetGraphic=graphic; b.onClick.AddListener(()=>click());}
    }
    void Settings()
    {
        Modal("تنظیمات", true);
        Label(overlay, "نسخه برنامه: " + Application.version, 70, 620, 860, 65, 30, muted);
        var profile = state?["profile"]; AvatarView(overlay, I(profile, "avatar"), 390, 180, 200);
        Label(overlay, S(profile, "name"), 70, 395, 860, 80, 42, ink);
        Button(overlay, "انتخاب چهره", 70, 500, 270, 90, AvatarPicker, false, true); Button(overlay, "انتخاب مهره", 355, 500, 270, 90, PieceDialog, false, true); Button(overlay, "تغییر نام • ۱۰ سکه", 640, 500, 290, 90, () => NamePicker(0), false, true);
        Label(overlay, "بلندی صدای بازی", 70, 720, 860, 70, 35, ink);
        var volumeValue = Label(overlay, Persian.Digits(Mathf.RoundToInt(PlayerPrefs.GetFloat("soundVolume", 1) * 100)) + "٪", 70, 810, 860, 65, 30, gold);
        // Each slider move writes soundVolume on a 0–1 scale and sets soundMuted when it reaches
        // 0. The confirm button calls PlayerPrefs.Save.
        SliderAt(overlay, 100, 915, 800, 0, 100, PlayerPrefs.GetFloat("soundVolume", 1) * 100, v => { PlayerPrefs.SetFloat("soundVolume", v / 100); PlayerPrefs.SetInt("soundMuted", v <= 0 ? 1 : 0); SetText(volumeValue, Persian.Digits((int)v) + "٪"); });
        // The tutorial can be restarted only outside a room.
        Button(overlay, "آموزش آغاز بازی", 70, 1020, 860, 80, () => { CloseModal(); StartOnboarding(); }, false, room == null);
        // Confirming re-renders the current state, or shows the welcome screen if no state has
        // loaded.
        Button(overlay, "تأیید تنظیمات", 70, 1120, 860, 100, () => { PlayerPrefs.Save(); CloseModal(); if (state != null) Render(); else Welcome(); }, true, true);
    }
}
}
