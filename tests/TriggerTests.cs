/*
 * Tests interactive, area and random scene events by stepping the engine frame by frame and
 * checking global variables, whether each event is interactable or running, and whether the player
 * has control. Each test gets a freshly built example scene on top of the reset world from
 * WorldTest. Small helpers build add-to-variable and wait actions and place doors in front of the
 * hero. TimeToRun measures how long it takes variable 1 to change.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class TriggerTests : WorldTest
{
    /// <summary>
    /// Built after the WorldTest constructor has reset the engine and static fields, so no scene
    /// state carries over between tests.
    /// </summary>
    readonly ExampleScene s;

    public TriggerTests()
    {
        s = ExampleScene.Build();
    }

    /// <summary>
    /// intValue1 is the index of the global variable and intValue2 the amount added to it.
    /// </summary>
    static SceneEvent.Action Add(int variable, int n)
    {
        var a = Act(SceneEvent.Action.types.add_to_variable);
        a.intValue1 = variable;
        a.intValue2 = n;
        return a;
    }

    /// <summary>
    /// Keeps the owning event running for the given number of seconds, which the tests use to hold
    /// control or block other events.
    /// </summary>
    static SceneEvent.Action Wait(float seconds)
    {
        var a = Act(SceneEvent.Action.types.wait);
        a.floatValue1 = seconds;
        return a;
    }

    static int Var(int i) => GlobalVariables.main.variables[i];

    static InteractiveTrigger Door(string name, Vector3 at, params SceneEvent.Action[] actions)
    {
        var door = AddEvent<InteractiveTrigger>(name, actions);
        door.transform.position = at;
        // The door at z 1.5 used in these tests is within this distance of the hero's starting
        // spot, but a hero moved to z -1 is 2.5 away and out of range.
        door.activationDistance = 2;
        // Also the dictionary key for the prompt text, so in J13 the key "Gate" shows "Open the
        // gate".
        door.interactionName = name;
        return door;
    }

    /// <summary>
    /// Passing this needs t to be the one interactor picked by the static lastFacingInteractor and
    /// also currently interactable.
    /// </summary>
    static bool Faced(InteractiveTrigger t) => InteractiveTrigger.lastFacingInteractor == t && t.interactable;

    // Frames until variable 1 changes; the time that took.
    static float TimeToRun(float limit)
    {
        float start = Time.time;
        int was = Var(1);
        // The limit ends the loop if the event never fires, so the result is then about the limit
        // instead of the loop hanging.
        while (Var(1) == was && Time.time - start < limit)
        {
            Engine.Step(Frame);
        }
        return Time.time - start;
    }

    [Fact]
    public void J13_InteractiveTrigger()
    {
        WriteAsset("Resources/Text/Dictionary/English.json", "{\n \"Gate\":\"Open the gate\"\n}");
        var gate = Door("Gate", new Vector3(0, 0, 1.5f), Wait(1), Add(1, 5));
        Engine.Run(0.3f);
        Assert.True(Faced(gate));
        Assert.Equal("Open the gate", UIObjectsContainer.main.interactionTypeText.text);
        Assert.Equal(1, UIObjectsContainer.main.interactionTypeContainer.alpha);

        Press();
        // Wait(1) runs first, so control stays off until the Add at the end has run (0.5 s in it
        // is still off, and by 1.1 s variable 1 is 5).
        Assert.False(s.input.isControllable);
        Engine.Run(0.5f);
        Assert.False(s.input.isControllable);
        Engine.Run(0.6f);
        Assert.Equal(5, Var(1));
        Assert.True(s.input.isControllable);
    }

    [Fact]
    public void InteractiveTriggerFacedMostSquarelyWins()
    {
        // Both doors are in range, but Ahead is only 0.3 off the hero's line of sight, so it wins
        // until the hero turns toward Aside.
        var ahead = Door("Ahead", new Vector3(0.3f, 0, 1.5f), Wait(1));
        var aside = Door("Aside", new Vector3(-1, 0, 1.2f), Wait(1));
        Engine.Run(0.2f);
        Assert.True(Faced(ahead));
        Assert.True(aside.interactable);

        s.hero.transform.rotation = Quaternion.LookRotation(new Vector3(-1, 0, 1.2f));
        Engine.Run(2 * Frame);
        Assert.True(Faced(aside));
        Press();
        Assert.True(aside.IsRunning());
        Assert.False(ahead.IsRunning());
    }

    [Fact]
    public void InteractiveTriggerNeedsRangeViewFacingControlAndConditions()
    {
        var door = Door("Door", new Vector3(0, 0, 1.5f), Wait(1));
        // The door stays non-interactable until switch 2 is on, even though it is in range and in
        // view.
        door.conditions.Add(new SceneEvent.Condition { type = SceneEvent.Condition.types.switch_on, intValue1 = 2 });
        Engine.Run(0.2f);
        Assert.False(door.interactable);

        GlobalVariables.main.switches[2] = true;
        Engine.Step(Frame);
        Assert.True(Faced(door));

        // With every other requirement met, an angularView of 90 alone fails the check, while 180
        // passes.
        door.angularView = 90;
        Engine.Step(Frame);
        Assert.False(door.interactable);
        door.angularView = 180;

        s.input.isControllable = false;
        Engine.Step(Frame);
        Assert.False(door.interactable);
        s.input.isControllable = true;

        s.hero.transform.rotation = Quaternion.Euler(0, 80, 0);
        Engine.Step(Frame);
        Assert.False(door.interactable);

        s.hero.transform.rotation = Quaternion.identity;
        s.hero.transform.position = new Vector3(0, 0, -1);
        Engine.Step(Frame);
        Assert.False(door.interactable);
        Press();
        Assert.False(door.IsRunning());
    }

    [Fact]
    public void J14_NPCTalk()
    {
        s.hero.transform.position = new Vector3(0, 0, 3.2f);
        Engine.Run(0.2f);
        Press();
        Engine.Step(Frame);
        Assert.Same(s.ada.head, s.hero.lookingTarget);
        Assert.Same(s.hero.head, s.ada.lookingTarget);
        Assert.False(s.input.isControllable);

        Engine.Run(0.6f);
        // The talk has not finished after the first press; a second press is needed before
        // variable 1 reaches 42 and both looking targets clear.
        Press();
        Engine.Run(0.5f);
        Assert.Equal(42, Var(1));
        Assert.Null(s.hero.lookingTarget);
        Assert.Null(s.ada.lookingTarget);
        Assert.True(s.input.isControllable);
    }

    [Fact]
    public void J15_AreaTrigger()
    {
        var area = AddEvent<Trigger>("Area", Add(1, 7));
        area.transform.position = new Vector3(0, 0, 3);
        ((BoxCollider)area.collider).size = new Vector3(2, 2, 2);
        Engine.Run(0.5f);
        Assert.Equal(0, Var(1));

        s.input.OnMove(new InputValue(new Vector2(0, 1)));
        Engine.Run(1.5f);
        Assert.Equal(7, Var(1));
        Assert.False(area.collider.enabled);
    }

    [Fact]
    public void AreaTriggerWaitsForConditionsAndOtherEvents()
    {
        var area = AddEvent<Trigger>("Area", Add(1, 1));
        area.conditions.Add(new SceneEvent.Condition { type = SceneEvent.Condition.types.switch_on, intValue1 = 3 });
        Engine.Run(0.5f);
        Assert.Equal(0, Var(1));

        // While Busy is in its 1 s wait, the area trigger does not fire even after its switch is
        // on, and fires only once Busy is done.
        AddEvent<SceneEvent>("Busy", Wait(1));
        Engine.Step(Frame);
        GlobalVariables.main.switches[3] = true;
        Engine.Run(0.5f);
        Assert.Equal(0, Var(1));
        Engine.Run(0.7f);
        Assert.Equal(1, Var(1));
    }

    [Fact]
    public void J16_RandomEvent()
    {
        var random = AddEvent<RandomEvent>("Random", Add(1, 1));
        random.averageTime = 2;
        random.fluctuation = 0.5f;
        Engine.Step(Frame);
        float first = TimeToRun(5);
        Assert.InRange(first, 1, 3);
        Engine.Run(10);
        Assert.InRange(Var(1), 4, 11);
    }

    [Fact]
    public void RandomEventHoldsWhileFacingOrBusyAndStopsWhenNegative()
    {
        var random = AddEvent<RandomEvent>("Random", Add(1, 1));
        random.averageTime = 0.5f;
        var never = AddEvent<RandomEvent>("Never", Add(2, 1));
        // A negative averageTime means this event never fires, so variable 2 stays 0.
        never.averageTime = -1;
        // Standing at z 3.2 holds the random event for all 4 s; the test then moves the hero away
        // and starts Busy, so the event fires 2 to 3 s later.
        s.hero.transform.position = new Vector3(0, 0, 3.2f);
        Engine.Run(4);
        Assert.Equal(0, Var(1));

        s.hero.transform.position = Vector3.zero;
        AddEvent<SceneEvent>("Busy", Wait(2));
        Assert.InRange(TimeToRun(4), 2, 3);
        Engine.Run(10);
        Assert.Equal(0, Var(2));
    }
}
