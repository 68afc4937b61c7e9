using System.Linq;
using DTools;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI.Extensions;
using Xunit;
using static IComparableExtensions.CompareMode;
using static DTools.NoteAttribute.NoteType;

public class HelperTests : EngineTest
{
    [Theory]
    [InlineData(420f, 12)]
    [InlineData(100f, 2)]
    public void DragCorrectorScalesThresholdByDpi(float dpi, int threshold)
    {
        Host.SetScreen(1080, 1920, dpi);
        var es = new GameObject("es").AddComponent<DragCorrector>().GetComponent<EventSystem>();
        Host.RunFrame(0.1f);
        Assert.Equal(threshold, es.pixelDragThreshold);
    }

    [Fact]
    public void OnDestroyTriggerFiresOnDestroyAndUnload()
    {
        int fired = 0;
        var t = new[] { "a", "b" }.Select(n => new GameObject(n).AddComponent<OnDestroyTrigger>()).ToArray();
        foreach (var x in t) x.Action.AddListener(() => fired++);
        // Destroy is deferred, so there is no call right after it and one call once the next frame
        // ends; the scene load then destroys the second object for the second call.
        Object.Destroy(t[0].gameObject);
        Assert.Equal(0, fired);
        Host.RunFrame(0.1f);
        Assert.Equal(1, fired);
        SceneManager.LoadScene(1);
        Assert.Equal(2, fired);
    }

    // free: 1 its Destroy(), 2 its DestroyImmediate(), 3 Object.DestroyImmediate.
    [Theory]
    [InlineData(false, 0, true)]
    [InlineData(true, 0, false)]
    [InlineData(true, 1, true)]
    [InlineData(true, 2, true)]
    [InlineData(true, 3, true)]
    public void DontDestroyOnLoadKeepsObjectAndDropsSameNameCopies(bool prevent, int free, bool copyLives)
    {
        var first = new GameObject("m");
        var other = new GameObject("o");
        first.DontDestroyOnLoad(true);
        first.DontDestroyOnLoad(true);
        if (free == 1) first.Destroy();
        if (free == 2) first.DestroyImmediate();
        if (free == 3) Object.DestroyImmediate(first);
        // Destroy() leaves the object truthy until a frame ends, so free 0 and 1 read true, while
        // both immediate forms read false.
        Assert.Equal(free < 2, (bool)first);
        var copy = new GameObject("m");
        // With free 0 a live kept "m" already exists, so the copy is destroyed at once; a pending
        // Destroy (free 1) already frees the name, as the immediate forms do.
        copy.DontDestroyOnLoad(prevent);
        Assert.Equal(copyLives, (bool)copy);
        SceneManager.LoadScene(1);
        Assert.Equal((free < 2, copyLives, false), ((bool)first, (bool)copy, (bool)other));
    }

    static AnimationCurve Square => Scaled(1);
    /// <summary>
    /// Keys (0,0) with slope 0 and (1,k) with slope 2k make the Hermite curve exactly k·x², so
    /// Square's derivative is 1 at 0.5 and 2 at 1.
    /// </summary>
    static AnimationCurve Scaled(float k) => new AnimationCurve(new Keyframe(0, 0, 0, 0), new Keyframe(1, k, 2 * k, 2 * k));

    [Theory]
    [InlineData(0.5f, 1f)]
    [InlineData(1f, 2f)]
    public void DifferentiateIsOneSidedAtTheEnds(float x, float slope)
    {
        Assert.InRange(Square.Differentiate(x), slope - 0.15f, slope + 0.15f);
        Assert.Throws<System.InvalidOperationException>(() => new AnimationCurve().Differentiate(x));
    }

    [Theory]
    [InlineData(false, 0f, 100, 1f)]
    [InlineData(false, 0.1f, 2, 1f)]
    [InlineData(true, 0.1f, 2, 0.505f)]
    [InlineData(true, 0.1f, 2, -0.505f, -1f)]
    [InlineData(true, 0.1f, 2, 0f, 0f)]
    public void DerivativeSmoothsAndNormalizes(bool normalize, float smoothing, int keys, float at05, float k = 1f)
    {
        var d = Scaled(k).Derivative(normalize, 100, smoothing);
        Assert.Equal(keys, d.length);
        // The derivative of x² is 2x, which is 1 at 0.5 with 100 unsmoothed keys; smoothing leaves
        // two keys, normalizing gives about ±0.505, and k = 0 gives a flat 0.
        Assert.InRange(d.Evaluate(0.5f), at05 - 0.03f, at05 + 0.03f);
    }

    [Theory]
    [InlineData(0f, 1f, 100, 0.33335f)]
    [InlineData(0.5f, 1f, 1, 0.3125f)]
    public void IntegrateUsesTheTrapezoidRule(float from, float to, int slices, float area)
        => Assert.Equal(area, Square.Integrate(from, to, slices), 5);

    [Fact]
    public void VectorExtensionsKeepNamedParts()
    {
        Vector3 v = new(1, 2, 3), r = new(7, 8, 9);
        Vector2 w = new(1, 2);
        Vector3[] got = { v.X(), v.Y(), v.Z(), v.XY(), v.XZ(), v.YZ(), v.XYZ(), v.X(r), v.Y(r), v.Z(r), v.XY(r), v.XZ(r), v.YZ(r),
            v.XY(5), v.XZ(5), v.YZ(5), w.X(), w.Y(), w.X(5), w.Y(5), w.XY() };
        // The named parts are kept and the rest is zeroed (v.X() is 100); a vector argument fills
        // the rest (v.X(r) is 189), and a number fills the missing axis (v.XY(5) is 125, w.X(5) is
        // 150).
        Assert.Equal("100 020 003 120 103 023 123 189 729 783 129 183 723 125 153 523 100 020 150 520 120",
            string.Join(" ", got.Select(g => $"{g.x}{g.y}{g.z}")));
    }

    [Theory]
    [InlineData(0x123456, 0x123456)]
    [InlineData(-16711936, 0x00FF00)]
    public void ColorPacksRgbAsInt(int hex, int rgb)
    {
        // −16711936 is 0xFF00FF00, and its top byte is dropped, so only rgb round-trips and the
        // alpha set afterwards does not change ToInt.
        var c = default(Color).FromInt(hex).WithAlpha(0.25f);
        Assert.Equal(0.25f, c.a);
        Assert.Equal(rgb, c.ToInt());
    }

    [Theory]
    [InlineData(3, 1, 5, "TTTT")]
    [InlineData(1, 1, 5, "FTFT")]
    [InlineData(5, 1, 5, "FFTT")]
    [InlineData(3, 5, 1, "FFFF")]
    public void InBetweenHonoursEachBorderMode(int x, int a, int b, string exclLeftRightBoth)
        => Assert.Equal(exclLeftRightBoth, string.Concat(new[] { ExcludeBorders, IncludeLeftBorder, IncludeRightBorder, IncludeBorders }
            .Select(m => x.InBetween(a, b, m) ? 'T' : 'F')));

    [Fact]
    public void InMatchesAnyEqualElement() => Assert.Equal((true, false, false), (3.In(1, 3), 4.In(1, 3), 4.In()));

    const string U = "This component was added in update";

    [Theory]
    [InlineData(null, null, "")]
    [InlineData(null, "x", "x")]
    [InlineData(Update, null, U + ".")]
    [InlineData(Update, "x", U + ": x")]
    public void NoteUsesItsTypesTemplate(NoteAttribute.NoteType? type, string text, string note)
    {
        var n = type == null ? text == null ? new NoteAttribute() : new NoteAttribute(text)
            : text == null ? new NoteAttribute(type.Value) : new NoteAttribute(type.Value, text);
        Assert.Equal((type ?? Basic, note), (n.type, n.note));
    }
}
