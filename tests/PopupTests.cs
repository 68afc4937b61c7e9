/*
 * Exercises popup views, their animations, localized messages, escape handling, in-app purchase
 * agents and the LabelFill component, all on objects built in the test. Popup creates a hidden
 * animated panel under a parent and attaches the PopupView to the canvas, so the view and the
 * animated object live on different GameObjects. Most tests run one frame first so Start methods
 * run before Show or Hide. They then step frames to watch animations settle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DTools;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using R = EscapeBehaviour.EscapeReaction;
using D = LabelFill.FillDirection;

public class PopupTests : EngineTest
{
    static GameObject Go(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name);
        // Active state is set before parenting, so a hidden popup never starts out active.
        go.SetActive(active);
        go.transform.SetParent(parent, false);
        return go;
    }

    // A hidden popup (animation, CanvasGroup, message Text) under parent; its view sits on the canvas.
    static T Popup<T>(Type kind, GameObject canvas, Transform parent = null, R esc = R.None) where T : PopupView
    {
        var go = Go("Popup", parent ?? canvas.transform, false);
        go.AddComponent<Image>();
        var cg = go.AddComponent<CanvasGroup>();
        // The animation type arrives at runtime, so Fade, Wow and Tombstone share this builder.
        var a = (PopupAnimation)go.AddComponent(kind);
        a.escapeReaction = esc;
        // Fade and Tombstone drive the CanvasGroup alpha; Wow is checked by scale instead.
        if (a is PopupFade f) f.canvasGroup = cg;
        if (a is PopupTombstone t) t.canvasGroup = cg;
        var v = canvas.AddComponent<T>();
        v.animation = a;
        v.msgText = Go("Msg", go.transform).AddComponent<Text>();
        // "try_again" resolves to "Try again" under the default language, as the Show test checks.
        v.localeKeyMsg = "try_again";
        return v;
    }

    static PopupView Fade(GameObject canvas, R esc = R.None) => Popup<PopupView>(typeof(PopupFade), canvas, null, esc);

    [Fact]
    public void ShowAndHideRunCallbacksAndTrackIsActive()
    {
        var view = Fade(new GameObject("Canvas"));
        // One frame first, so the components' Start runs before Show.
        Host.RunFrame(1 / 60f);
        var log = new List<string>();
        // The first callback runs at once with IsActive still false; the second runs only when the
        // animation ends.
        view.Show(() => log.Add("before" + view.IsActive), () => log.Add("after" + view.IsActive));
        Assert.Equal("Try again", view.msgText.text);
        // Ten frames are not enough to finish; the eleventh completes the show and the view
        // reports active.
        Host.RunFrames(10);
        Assert.Equal(new[] { "beforeFalse" }, log);
        Host.RunFrame(1 / 60f);
        Assert.Equal("afterTrue", log[1]);
        view.Hide(() => log.Add("hide" + view.IsActive), () => log.Add("hidden"));
        Host.RunFrames(10);
        // Hide's first callback already sees IsActive false.
        Assert.Equal(new[] { "hideFalse" }, log.Skip(2));
        Host.RunFrame(1 / 60f);
        Assert.Equal("hidden", log.Last());
        // Once hidden, the animated object is deactivated.
        Assert.False(view.animation.gameObject.activeSelf);
    }

    [Theory]
    [InlineData(typeof(PopupFade))]
    [InlineData(typeof(PopupWow))]
    [InlineData(typeof(PopupTombstone))]
    public void AnimationMovesBlockedWithBackgroundThenRests(Type kind)
    {
        var canvas = new GameObject("Canvas");
        var bg = Go("Bg", canvas.transform, false);
        // The Image comes with the PopupBackground component; its half-transparent black is the
        // color the background fades to and back from.
        var img = bg.AddComponent<PopupBackground>().GetComponent<Image>();
        var shade = img.color = new Color(0, 0, 0, 0.5f);
        var view = Popup<PopupView>(kind, canvas, bg.transform);
        var go = view.animation.gameObject;
        var rt = (RectTransform)go.transform;
        var rest = rt.anchoredPosition = new Vector2(5, 7);
        var cg = go.GetComponent<CanvasGroup>();
        // Progress is the scale for Wow and the CanvasGroup alpha for the others, so 0 means
        // hidden and 1 means shown.
        float P() => kind == typeof(PopupWow) ? rt.localScale.x : cg.alpha;
        void Moving()
        {
            // Mid-animation checks: progress and background alpha lie strictly between their ends,
            // and a RaycastBlocker child with raycastTarget on swallows clicks.
            Assert.InRange(P(), 0.01f, 0.99f);
            Assert.InRange(img.color.a, 0.01f, 0.49f);
            Assert.Contains(go.transform.Cast<Transform>(), t => t.name == "RaycastBlocker" && t.GetComponent<Image>().raycastTarget);
            // Tombstone rises from 100 units below rest as it fades in: at alpha 0.4, y is rest.y
            // minus 60.
            if (kind == typeof(PopupTombstone)) Assert.Equal(rest.y - 100 * (1 - cg.alpha), rt.anchoredPosition.y, 3);
        }
        Host.RunFrame(1 / 60f);
        view.Show();
        Host.RunFrames(2);
        Moving();
        Host.RunFrames(9);
        Assert.Equal(1, P(), 4);
        Assert.Equal(shade, img.color);
        Assert.Equal(rest, rt.anchoredPosition);
        // After the animation the blocker is removed, leaving only the message.
        Assert.Equal(new[] { "Msg" }, go.transform.Cast<Transform>().Select(t => t.name));
        view.Hide();
        Host.RunFrames(2);
        Moving();
        Host.RunFrames(9);
        // Hiding deactivates both the popup and its background, and restores the shade and
        // position for the next show.
        Assert.False(go.activeSelf || bg.activeSelf);
        Assert.Equal(0, P(), 4);
        Assert.Equal(shade, img.color);
        Assert.Equal(rest, rt.anchoredPosition);

        // Hiding three frames into a show and then showing again must still end at full progress,
        // full shade and the rest position.
        view.Show();
        Host.RunFrames(3);
        view.Hide();
        Host.RunFrames(9);
        view.Show();
        Host.RunFrames(12);
        Assert.True(go.activeSelf && bg.activeSelf);
        Assert.Equal(1, P(), 4);
        Assert.Equal(shade, img.color);
        Assert.Equal(rest, rt.anchoredPosition);
    }

    [Theory]
    [InlineData(@"Hi %a%\n%b%!", "2", "Hi 1\n2!")]
    [InlineData("try_again", null, null)]
    public void MessageSwapsCodesElseThrowsBeforeAnyChange(string key, string b, string expected)
    {
        var view = Fade(new GameObject("Canvas"));
        view.localeKeyMsg = key;
        view.replaceCodes = new[] { "%a%", "%b%" };
        Host.RunFrame(1 / 60f);
        int before = 0;
        if (b == null)
        {
            // Two codes are given but only one argument, so Show throws before the callback runs,
            // before the text is set and before the popup is activated.
            Assert.Throws<IndexOutOfRangeException>(() => view.Show(() => before++, "1"));
            Assert.Equal(0, before);
            Assert.Equal("", view.msgText.text);
            Assert.False(view.animation.gameObject.activeSelf);
        }
        else
        {
            // The verbatim key holds a literal backslash-n, which becomes a real newline: "Hi
            // %a%\n%b%!" with "1" and "2" gives "Hi 1", a newline, then "2!".
            view.Show("1", b);
            Assert.Equal(expected, view.msgText.text);
        }
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    public void YesNoAnswerCallsOnceThenUnhooks(int defines)
    {
        var canvas = new GameObject("Canvas");
        var yn = Popup<PopupYesNo>(typeof(PopupFade), canvas);
        yn.btnYes = Go("Yes", yn.animation.transform).AddComponent<Button>();
        yn.btnNo = Go("No", yn.animation.transform).AddComponent<Button>();
        int yes = 0, no = 0;
        // Defining the options twice must not double the handlers: the no callback still runs
        // once.
        for (int i = 0; i < defines; i++) yn.DefineOptions(() => yes++, () => no++);
        yn.btnNo.onClick.Invoke();
        // After the first answer the handlers are removed, so a second No and a later Yes do
        // nothing.
        yn.btnNo.onClick.Invoke();
        yn.btnYes.onClick.Invoke();
        Assert.Equal((0, 1), (yes, no));
    }

    /// <summary>
    /// Each call is one Escape release followed by one frame.
    /// </summary>
    static void Esc() { Host.SetKeyUp(KeyCode.Escape); Host.RunFrame(1 / 60f); }

    [Fact]
    public void EscInvokesTopCustomPopupFirstOnePerReleasePassingNoneBy()
    {
        var canvas = new GameObject("Canvas");
        var a = Fade(canvas, R.Custom);
        var b = Fade(canvas, R.Custom);
        var n = Fade(canvas);
        a.animation.escapeCustomEvent.AddListener(a.Hide);
        b.animation.escapeCustomEvent.AddListener(b.Hide);
        Host.RunFrame(1 / 60f);
        a.Show();
        b.Show();
        n.Show();
        Host.RunFrames(11);
        // The first release closes only b, the latest custom popup; n, set to None, neither reacts
        // nor stops it.
        Esc();
        Assert.Equal((true, false, true), (a.IsActive, b.IsActive, n.IsActive));
        // The second release reaches a, and n stays open.
        Esc();
        Assert.Equal((false, true), (a.IsActive, n.IsActive));
    }

    [Theory]
    [InlineData(SystemLanguage.Russian, "try_again", "Повторить")]
    [InlineData(SystemLanguage.German, "button_ok", "OK")]
    [InlineData(SystemLanguage.Russian, "no_such_key", "no_such_key")]
    public void LocalizationFollowsSystemLanguage(SystemLanguage lang, string key, string expected)
    {
        Host.SetSystemLanguage(lang);
        // A missing key comes back unchanged; German yields "OK".
        Assert.Equal(expected, DLocalizationManager.Instance.GetLocalText(key));
        // The manager's Instance is the component found in the scene.
        Assert.Same(DLocalizationManager.Instance, UnityEngine.Object.FindObjectOfType<DLocalizationManager>());
    }

    [Fact]
    public void NoAdsObjectsShowUntilBoughtThenHide()
    {
        var canvas = new GameObject("Canvas");
        var objs = new[] { Go("NoAds1", canvas.transform, false), Go("NoAds2", canvas.transform, false) };
        var agent = canvas.AddComponent<InAppSceneAgent>();
        agent.noAdsObjects = objs;
        var seen = new List<GameObject>();
        int extra = 0;
        // Called for each no-ads object; here both were active when reported.
        agent.ShowNoAdsButtonAction = g => { if (g.activeSelf) seen.Add(g); };
        agent.ExtraPurchaseNoAdsAction = () => extra++;
        Host.RunFrame(1 / 60f);
        Assert.Equal(objs, seen);
        // BuyNoAds alone does not mark the purchase, so nothing hides and the extra action does
        // not run.
        agent.BuyNoAds();
        Host.RunFrame(1 / 60f);
        Assert.True(objs.All(o => o.activeSelf) && extra == 0 && !InAppController.Instance.IsPurchasedNoAds);
        // Marking the purchase hides every no-ads object and runs the extra action once.
        InAppController.Instance.MarkNoAdsPurchasedForTest();
        Assert.True(!objs.Any(o => o.activeSelf) && extra == 1);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void OfferBonusUnlocksShownUnitElseGivesCoins(bool allUnlocked)
    {
        var units = ItemsData.Instance.units;
        foreach (var u in units)
        {
            u.texture = new Texture2D(1, 1);
            // With every unit unlocked, the offer has no unit to give.
            if (allUnlocked) u.IsLocked = false;
        }
        var canvas = new GameObject("Canvas");
        var money = canvas.AddComponent<MoneyManager>();
        var shop = canvas.AddComponent<ShopManager>();
        shop.price = 100;
        shop.coinsButtons = units.Select(u => Go("Buy", canvas.transform).AddComponent<Button>()).ToArray();
        var offer = Popup<PopupOfferNoAds>(typeof(PopupFade), canvas);
        offer.offerImage = Go("Image", offer.animation.transform).AddComponent<RawImage>();
        offer.coinsTexture = new Texture2D(1, 1);
        var agent = canvas.AddComponent<InAppSceneAgent>();
        agent.noAdsPopup = offer;
        Host.RunFrame(1 / 60f);
        // Showing the offer picks its image: a locked unit's texture, or coinsTexture when none is
        // locked.
        agent.ShowNoAdsPopup();
        Host.RunFrames(11);
        var shown = offer.offerImage.texture;
        var unit = units.SingleOrDefault(u => u.texture == shown);
        Assert.True(allUnlocked ? shown == offer.coinsTexture : unit.IsLocked);
        InAppController.Instance.MarkNoAdsPurchasedForTest();
        // The purchase then unlocks the shown unit, or pays 500 coins when the coins image was
        // shown.
        Assert.Equal(allUnlocked ? 500 : 0, money.Currency);
        Assert.Equal(allUnlocked ? 0 : 1, units.Count(u => u.IsLocked));
        Assert.False(unit?.IsLocked ?? false);
        // Each unit's buy button is active only while that unit is locked, and interactable only
        // in the case that left 500 coins against a price of 100.
        for (int i = 0; i < units.Count; i++)
            Assert.Equal((units[i].IsLocked, allUnlocked), (shop.coinsButtons[i].gameObject.activeSelf, shop.coinsButtons[i].interactable));
    }

    static LabelFill Label(D dir)
    {
        // Built inactive so direction and size are set before the component wakes.
        var go = Go("Label", new GameObject("Canvas").transform, false);
        var fill = go.AddComponent<LabelFill>();
        fill.fillDirection = dir;
        fill.ThisImage.rectTransform.sizeDelta = new Vector2(200, 100);
        go.SetActive(true);
        return fill;
    }

    [Theory]
    [InlineData(D.TopToBottom, Image.FillMethod.Vertical, 1, 0, 50)]
    [InlineData(D.BottomToTop, Image.FillMethod.Vertical, 0, 0, -50)]
    [InlineData(D.RightToLeft, Image.FillMethod.Horizontal, 1, 100, 0)]
    [InlineData(D.LeftToRight, Image.FillMethod.Horizontal, 0, -100, 0)]
    public void FillRunsOverDurationWithMovingInverseAndCompletesOnce(D dir, Image.FillMethod method, int origin, float x, float y)
    {
        var fill = Label(dir);
        int done = 0;
        // Fill runs over one second; the assertions below show fifteen frames as a quarter of it.
        fill.Fill(1, () => done++);
        Host.RunFrames(15);
        var img = fill.ThisImage;
        // The inverse image sits two levels below the label and covers the unfilled part from the
        // opposite origin.
        var inv = fill.transform.GetChild(0).GetChild(0).GetComponent<Image>();
        Assert.Equal((method, origin, method, 1 - origin), (img.fillMethod, img.fillOrigin, inv.fillMethod, inv.fillOrigin));
        Assert.Equal(0.25f, img.fillAmount, 4);
        Assert.Equal(0.75f, inv.fillAmount, 4);
        // The inverse image is offset by half the 200 by 100 size, toward the side set by the
        // direction: TopToBottom gives y 50, LeftToRight gives x -100.
        Assert.Equal(x, inv.transform.localPosition.x, 2);
        Assert.Equal(y, inv.transform.localPosition.y, 2);
        Host.RunFrames(44);
        // Fifty-nine frames are still short of the full second; by sixty-four the callback has run
        // exactly once and the fill is complete.
        Assert.Equal(0, done);
        Host.RunFrames(5);
        Assert.Equal((1, 1f, 0f), (done, img.fillAmount, inv.fillAmount));
    }

    [Fact]
    public void FillOfZeroDurationEndsOnNextFrame()
    {
        var fill = Label(D.LeftToRight);
        Host.RunFrame(1 / 60f);
        int done = 0;
        // A zero duration still completes through the frame loop, one frame later, not inside
        // Fill.
        fill.Fill(0, () => done++);
        Host.RunFrame(1 / 60f);
        Assert.Equal((1, 1f), (done, fill.ThisImage.fillAmount));
    }
}
