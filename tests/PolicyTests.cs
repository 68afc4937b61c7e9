/*
 * Runs the policy popup flow against a local HTTP server. Scene assembles an inactive
 * PolicyManager with a view, landscape and portrait windows, two styles, a loader and a text
 * source, then activates it so loading starts. Pump steps game frames while sleeping on the wall
 * clock until a condition holds, so the server's responses can arrive. The tests check first-run
 * display and acceptance, the error window and its retry, and skipping when the policy was already
 * accepted. They also check the text cache used when a load fails, and how language and
 * orientation choose the URL and the window.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DTools;
using PolicyPopup;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using O = PolicyPopup.PolicyViewOrientation;

public class PolicyTests : EngineTest
{
    /// <summary>
    /// Template served for each request; {0} becomes the request path, so the header reads "P /en"
    /// or "P /ru" and shows which URL was fetched.
    /// </summary>
    const string Doc = "\r\nP {0}\r\n\r\nSee https://a.t/x, http://b.t/y.\n\n";
    /// <summary>
    /// Expected body once the header line and surrounding blank lines are split off, with both
    /// links wrapped in the red hypertext color of style 1.
    /// </summary>
    const string Shown = "See <color=#FF0000>https://a.t/x</color>, <color=#FF0000>http://b.t/y</color>.";

    // Body gets the path; null gives 404.
    sealed class Server : IDisposable
    {
        readonly HttpListener l = new HttpListener();
        public string Url, Body = Doc;
        public bool Silent;
        public int Hits;
        public Server(bool up = true)
        {
            // Binding port 0 lets the OS pick a free port, which is read, released and handed to
            // the HttpListener prefix.
            var t = new TcpListener(IPAddress.Loopback, 0);
            t.Start();
            l.Prefixes.Add(Url = $"http://127.0.0.1:{((IPEndPoint)t.LocalEndpoint).Port}/");
            t.Stop();
            // With up false nothing listens, so loads fail until Start is called.
            if (up) _ = Start();
        }
        public async Task Start()
        {
            l.Start();
            for (;;)
            {
                var c = await l.GetContextAsync();
                // Every request is counted in Hits before the Silent check; a Silent server never
                // answers, so the client is left waiting.
                if (++Hits > 0 && Silent) continue;
                c.Response.StatusCode = Body == null ? 404 : 200;
                c.Response.Close(System.Text.Encoding.UTF8.GetBytes(string.Format(Body ?? Doc, c.Request.Url.AbsolutePath)), false);
            }
        }
        /// <summary>
        /// Closing the listener makes later loads fail, which the cache test relies on.
        /// </summary>
        public void Dispose() => l.Close();
    }

    static T Add<T>(Component p) where T : Component
    {
        var go = new GameObject();
        go.transform.SetParent(p.transform, false);
        return go.AddComponent<T>();
    }

    static PolicyViewStyle Style(Color c)
    {
        var s = ScriptableObject.CreateInstance<PolicyViewStyle>();
        (s.windowImageSprite, s.loadingSprite, s.checkmarkSprite, s.textFont, s.hypertextColor, s.mainTextColor) = (new Sprite(), new Sprite(), new Sprite(), new Font(), c, c);
        return s;
    }

    static PolicyWindow Window(PolicyView v, bool full)
    {
        var w = Add<PolicyWindow>(v);
        (w.windowImage, w.mainText) = (w.gameObject.AddComponent<Image>(), Add<Text>(w));
        (w.okButton = Add<Button>(w)).gameObject.AddComponent<Image>();
        w.okText = Add<Text>(w.okButton);
        // Without full, this is the error layout: window image, main text and OK button only.
        if (!full) return w;
        (w.headerText, w.hrefContainer) = (Add<Text>(w), w.mainText.gameObject.AddComponent<HypertextContainer>());
        w.scrollbarHandleImage = Add<Image>(w.scrollbarBackImage = Add<Image>(w));
        (w.agreeButton = Add<Button>(w)).gameObject.AddComponent<Image>();
        (w.checkmarkImage, w.agreeText) = (Add<Image>(w.agreeButton), Add<Text>(w.agreeButton));
        return w;
    }

    // Built inactive, then woken as a scene loads.
    static PolicyManager Scene(string url, O o = O.Landscape, string lang = null, bool needed = true)
    {
        var root = new GameObject();
        // Kept inactive so Awake runs only at activation, after every field below is set.
        root.SetActive(false);
        var m = root.AddComponent<PolicyManager>();
        var v = m.view = Add<PolicyView>(m);
        (v.overlayImage, v.loadingImage) = (Add<Image>(v), Add<Image>(v));
        (v.windowLandscape, v.errorLandscape, v.windowPortrait, v.errorPortrait) = (Window(v, true), Window(v, false), Window(v, true), Window(v, false));
        v.styles = [Style(Color.blue), Style(Color.red)];
        (m.docLoader, m.textSource, m.viewOrientation) = (Add<DocLoader>(m), Add<DTextSource>(m), o);
        (m.textSource.resource, m.textSource.runtimeLanguageDefinition, m.textSource.language) = ("Localization", lang == null, lang);
        // A null lang lets the text source define the language at runtime. The one account uses
        // style 1, always needs English and needs Russian only when needed is true. Its URLs end
        // in "en" and "ru", so the served header shows which one was chosen.
        m.accountDatas = [new() { viewStyleIndex = 1, policyLanguages = ["English", "Russian"], neededLanguages = [true, needed], localUrls = [url + "en", url + "ru"] }];
        root.SetActive(true);
        return m;
    }

    // Game time runs no faster than the clock unless dt says so, so a slow load is not timed out.
    static void Pump(Func<bool> until, float dt = 0.01f)
    {
        var end = DateTime.UtcNow.AddSeconds(30);
        // Sleeping between frames gives the server and the download wall-clock time to progress.
        // The 30 second limit ends a stuck wait, after which the final assertion fails.
        do { Host.RunFrame(dt); Thread.Sleep(10); } while (!until() && DateTime.UtcNow < end);
        Assert.True(until());
    }

    static (string, string) Shows(PolicyWindow w) => (w.headerText.text, w.mainText.text);

    /// <summary>
    /// Loaded means the loader reported success and the spinner is hidden.
    /// </summary>
    static bool Loaded(PolicyManager m) => m.docLoader.Result == true && !m.view.loadingImage.gameObject.activeSelf;

    [Fact]
    public void FirstRunShowsLoadsAndAcceptsPolicy()
    {
        using var server = new Server();
        // A Russian system language selects the Russian URL and the Russian UI strings.
        Host.SetSystemLanguage(SystemLanguage.Russian);
        var m = Scene(server.Url);
        var (v, w, e, style) = (m.view, m.view.windowLandscape, m.view.errorLandscape, m.view.styles[1]);
        // A zero-length frame runs startup without advancing game time.
        Host.RunFrame(0);
        Assert.True(v.loadingImage.gameObject.activeSelf && !w.mainText.gameObject.activeSelf && !e.gameObject.activeSelf);
        // Style 1 supplies every sprite, the font and the red text color, as the account's
        // viewStyleIndex asks.
        Assert.Equal(new object[] { style.loadingSprite, style.windowImageSprite, style.checkmarkSprite, style.textFont, Color.red },
            new object[] { v.loadingImage.sprite, w.windowImage.sprite, w.checkmarkImage.sprite, e.okText.font, w.mainText.color });
        Assert.Equal(new[] { "Я прочитал(а) и принимаю Политику конфиденциальности", "ОК", "Нет подключения к интернету. Проверьте подключение и попробуйте снова.", "Повторить" },
            new[] { w.agreeText.text, w.okText.text, e.mainText.text, e.okText.text });
        Pump(() => Loaded(m));
        Assert.Equal(("P /ru", Shown), Shows(w));
        Assert.Equal(new[] { "https://a.t/x", "http://b.t/y" }, w.hrefContainer.hrefs);
        // OK stays hidden and the checkmark off until the agree button is pressed.
        Assert.True(w.mainText.gameObject.activeSelf && !w.okButton.gameObject.activeSelf && !w.checkmarkImage.enabled);
        w.agreeButton.onClick.Invoke();
        Assert.True(w.okButton.gameObject.activeSelf && w.checkmarkImage.enabled);
        Host.RunFrames(40);
        // Forty frames after agreeing, the overlay has faded fully out.
        Assert.Equal(0f, v.overlayImage.color.a);
        w.okButton.onClick.Invoke();
        Host.RunFrames(2);
        // Two frames after OK nothing is stored yet; the key is written within the next thirty
        // frames.
        Assert.False(PlayerPrefs.HasKey(PolicyManager.PREFS_KEY));
        // Console output is captured to check that AcceptPolicy was logged.
        var (log, stdout) = (new System.IO.StringWriter(), Console.Out);
        Console.SetOut(log);
        Host.RunFrames(30);
        Console.SetOut(stdout);
        Assert.Equal(1, PlayerPrefs.GetInt(PolicyManager.PREFS_KEY));
        Assert.Contains("AcceptPolicy", log.ToString());
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        // Destroyed Unity objects convert to false, so both manager and view are gone once scene 1
        // loads.
        Assert.False(m || v);
    }

    [Fact]
    public void FailedLoadShowsErrorTryAgainReloads()
    {
        using var server = new Server(false);
        var m = Scene(server.Url);
        var (w, e) = (m.view.windowLandscape, m.view.errorLandscape);
        Pump(() => e.gameObject.activeSelf);
        Assert.False(w.gameObject.activeSelf || m.view.loadingImage.gameObject.activeSelf);
        Assert.Equal("Try again", e.okText.text);
        // Starting the server alone triggers no request: Hits stays 0 until Try again is pressed.
        _ = server.Start();
        Host.RunFrames(5);
        Assert.Equal(0, server.Hits);
        e.okButton.onClick.Invoke();
        Pump(() => Loaded(m));
        Assert.Equal(("P /en", Shown), Shows(w));
    }

    [Fact]
    public void AcceptedBeforeLoadsNextSceneAtAwake()
    {
        using var server = new Server();
        // Starting from scene 3 with acceptance stored, Awake loads the next build index, 4, at
        // once.
        SceneManager.LoadScene(3);
        PlayerPrefs.SetInt(PolicyManager.PREFS_KEY, 1);
        var m = Scene(server.Url);
        Assert.Equal(4, SceneManager.GetActiveScene().buildIndex);
        Host.RunFrames(10);
        Thread.Sleep(100);
        // Even after frames and a wait, nothing was requested and both objects are destroyed.
        Assert.Equal((false, 0), (m || m.view, server.Hits));
    }

    [Fact]
    public void LoadedTextIsCachedAndShownWhenLoadFails()
    {
        var server = new Server();
        var m = Scene(server.Url);
        Pump(() => Loaded(m));
        var cache = PolicyTextCache.Instance;
        // The cache keeps the raw served document, not the displayed text.
        Assert.Equal(string.Format(Doc, "/en"), cache.textData);
        // The timestamp is written in UTC, ending in "Z", and must fall within nine seconds of
        // now.
        Assert.EndsWith("Z", cache.lastUpdateTime);
        Assert.InRange(DateTime.Parse(cache.lastUpdateTime).ToUniversalTime(), DateTime.UtcNow.AddSeconds(-9), DateTime.UtcNow);
        server.Dispose();
        SceneManager.LoadScene(0);
        // The server is closed, so this load fails and the cached English text is shown instead.
        m = Scene(server.Url);
        Pump(() => Loaded(m));
        Assert.Equal(("P /en", Shown), Shows(m.view.windowLandscape));
    }

    [Theory]
    [InlineData(null, false, false)]
    [InlineData(" \n\n", false, false)]
    [InlineData(Doc, true, false)]
    [InlineData(null, false, true)]
    public void FailedLoadWithoutFullCacheShowsError(string body, bool silent, bool cachedTextOnly)
    {
        // The cases are a 404, a whitespace-only body, a server that never answers, and a 404 with
        // only textData set in the cache. None of them may leave HasData true.
        using var server = new Server { Body = body, Silent = silent };
        if (cachedTextOnly) PolicyTextCache.Instance.textData = Doc;
        var m = Scene(server.Url);
        // Larger steps advance game time faster, so a silent server runs into the load timeout.
        Pump(() => m.view.errorLandscape.gameObject.activeSelf, 0.1f);
        Assert.False(PolicyTextCache.Instance.HasData);
    }

    [Theory]
    [InlineData(O.Portrait, "Russian", false)]
    [InlineData(O.Landscape, "German", true)]
    public void FirstUrlWhenLanguageNotNeededOrNotListed(O o, string lang, bool needed)
    {
        using var server = new Server();
        var m = Scene(server.Url, o, lang, needed);
        Pump(() => Loaded(m));
        // GetComponentsInChildren skips inactive objects, so exactly one window is active, and it
        // must match the orientation.
        var w = m.view.GetComponentsInChildren<PolicyWindow>().Single();
        // Russian when it is not needed, and German when it is not listed, both fall back to the
        // first URL, "en".
        Assert.Equal((o, "P /en"), (w == m.view.windowPortrait ? O.Portrait : O.Landscape, w.headerText.text));
    }
}
