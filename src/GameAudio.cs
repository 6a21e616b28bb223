using System.Collections.Generic;
using UnityEngine;

namespace Jaltador;

/// <summary>
/// Every sound is synthesized on its first use and cached by name. Volume and mute are read from
/// the preferences on each play, so the settings take effect at once.
/// </summary>
public static class GameAudio
{
    const int Rate = 22050;
    static readonly Dictionary<string, AudioClip> clips = new();
    static AudioSource source;
    public static void Play(string name)
    {
        if (PlayerPrefs.GetInt("soundMuted", 0) == 1) return;
        // The source lives on its own object with nothing to draw. The host may have destroyed the
        // scene, and the source with it.
        if (!source) source = new GameObject("Game audio").AddComponent<AudioSource>();
        if (!clips.TryGetValue(name, out var clip) || !clip) clips[name] = clip = Make(name);
        source.PlayOneShot(clip, PlayerPrefs.GetFloat("soundVolume", 1));
    }
    // Event lines arrive without the word اعتبار (the notices strip it), so money is told by its
    // verbs. Auction and trade come first: "را در مزایده خرید" is an auction, not a purchase.
    public static void Event(string line) => Play(
        line.Contains("ورشکسته") ? "bankrupt" :
        line.Contains("مزایده") ? "auction" :
        line.Contains("معامله") ? "trade" :
        line.Contains("زندان") ? "jail" :
        line.Contains("کارت") ? "card" :
        line.Contains("ساختمان") ? "build" :
        line.Contains("اجاره") ? "rent" :
        line.Contains("خرید") ? "buy" :
        line.Contains("مالیات") || line.Contains("گرفت") || line.Contains("پرداخت") || line.Contains("رهن") ? "money" : "event");
    static AudioClip Make(string name)
    {
        // Pitch glides from one frequency to the other (Hz) over the length (seconds); noise 0..1
        // blends the tone into hiss, for knocks and swishes.
        var (from, to, length, noise) = name switch
        {
            "click" => (1400f, 900f, .04f, 0f),
            "step" => (320f, 240f, .07f, .3f),
            "buy" => (660f, 1320f, .25f, 0f),
            "rent" => (560f, 330f, .25f, 0f),
            "jail" => (170f, 110f, .45f, .15f),
            "auction" => (160f, 120f, .12f, .5f),
            "build" => (220f, 180f, .18f, .6f),
            "trade" => (520f, 780f, .22f, 0f),
            "card" => (2400f, 800f, .16f, .8f),
            "money" => (1500f, 1900f, .2f, 0f),
            "bankrupt" => (420f, 90f, .8f, .1f),
            _ => (880f, 660f, .2f, 0f),
        };
        int count = (int)(length * Rate);
        var data = new float[count];
        float phase = 0;
        for (int i = 0; i < count; i++)
        {
            float t = i / (float)count;
            phase += Mathf.Lerp(from, to, t) * 2 * Mathf.PI / Rate;
            // An 80-sample attack and a linear fade keep both ends from clicking.
            float envelope = Mathf.Min(1, i / 80f) * (1 - t);
            data[i] = Mathf.Lerp(Mathf.Sin(phase), Random.Range(-1f, 1f), noise) * envelope * .5f;
        }
        var clip = AudioClip.Create(name, count, 1, Rate, false);
        clip.SetData(data, 0);
        return clip;
    }
}
