/*
 * Drives the player controller through the engine host. Pickups are fed in as trigger messages and
 * checked for fuel, coins and the sounds played. Touch input is simulated with pointer events on
 * the player's TouchListener. Each touch test first calls Start, which builds the scene, adds an
 * EventSystem, places the mouse and presses pointer 0.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class PlayerTests : EngineTest
{
    static PlayerController Pc => PlayerController.Instance;

    static int Pick(string tag)
    {
        var pickup = new GameObject(tag) { tag = tag }.AddComponent<Collider>();
        int before = MoneyManager.Instance.Currency;
        Pc.SendMessage("OnTriggerEnter", pickup);
        Host.RunFrame(0.02f);
        // Unity's overloaded == reports a destroyed object as null, so every pickup except a
        // "Finish" one must be gone after one frame.
        Assert.Equal(tag != "Finish", pickup == null);
        return MoneyManager.Instance.Currency - before;
    }

    [Fact]
    public void PickupsFillFuelAddCoinsAndPlay()
    {
        Wired.Build();
        // Finish gives neither coins nor fuel, and no sound is recorded for it, since Played lists
        // only fuel and coin.
        Assert.Equal((0, 0f), (Pick("Finish"), Pc.Fuel));
        Assert.Equal((0, 100f), (Pick("Fuel"), Pc.Fuel));
        Assert.InRange(Pick("Coin"), 1, 5);
        Assert.Equal("fuel,coin", Wired.Played);
    }

    static TouchListener touch;
    static void Pointer(int id, bool down)
    {
        var e = new PointerEventData(Object.FindObjectOfType<EventSystem>()) { pointerId = id };
        if (down) touch.OnPointerDown(e); else touch.OnPointerUp(e);
    }

    static void Start(float x)
    {
        Wired.Build();
        // An EventSystem must exist before Pointer is called, because Pointer looks it up to build
        // its PointerEventData.
        new GameObject("EventSystem").AddComponent<EventSystem>();
        touch = Pc.GetComponent<TouchListener>();
        Host.SetMousePosition(new Vector3(x, 300));
        Pointer(0, true);
        Host.RunFrame(0.02f);
    }

    [Theory]
    [InlineData(0f, -1f)]
    [InlineData(1620f, 1f)]
    public void TouchGivesViewportDXUntilReleased(float x, float dx)
    {
        Start(x);
        Assert.Equal((true, dx), (Pc.IsTouched(), Pc.GetTouchDX()));
        // The touch began on this frame, so the ten-change average holds a single change of dx:
        // 1620 gives 1/10.
        Assert.Equal(dx / 10, Pc.GetTouchDDX(), 5);
        Pointer(0, false);
        Host.RunFrame(0.02f);
        Assert.Equal((false, 0f), (Pc.IsTouched(), Pc.GetTouchDX()));
    }

    [Fact]
    public void TouchDDXAveragesTheLastTenChanges()
    {
        Start(810f);
        Host.RunFrames(9, 0.02f);
        // This is one tenth of the first-frame change. Nine more frames keep that change in the
        // window, and the next frame pushes it out, leaving 0.
        Assert.Equal(0.05f, Pc.GetTouchDDX(), 5);
        Host.RunFrame(0.02f);
        Assert.Equal(0f, Pc.GetTouchDDX(), 5);
    }

    [Fact]
    public void TouchLastsUntilEveryPointerIsUp()
    {
        Start(810f);
        Pointer(1, true);
        // A repeated down for the same id counts once, since a single up of pointer 1 ends the
        // touch.
        Pointer(1, true);
        Pointer(0, false);
        Assert.True(Pc.IsTouched());
        Pointer(1, false);
        Assert.False(Pc.IsTouched());
    }
}
