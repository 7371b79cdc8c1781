/*
 * Tests the SceneEvent machinery: game-state actions acting on GlobalVariables and characters, the
 * flow actions (labels, conditional jumps, calls, end), Condition tests, how events share the
 * running slot, waits, and random blocks. Each test builds ExampleScene, registers events through
 * AddEvent and steps the simulated clock. Probe counts OnEventEnd calls so a test can see when an
 * event finished. RunBlocks builds a looping event split by random_block_break and records which
 * block ran on each frame.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using C = SceneEvent.Condition.types;
using T = SceneEvent.Action.types;

public class SceneEventTests : WorldTest
{
    /// <summary>
    /// Counts how many times the event reports its end.
    /// </summary>
    class Probe : SceneEvent
    {
        public int ends;
        public override void OnEventEnd() { ends++; }
    }

    /// <summary>
    /// Fills only the fields these tests use; the others keep their defaults.
    /// </summary>
    static SceneEvent.Action A(T type, int i1 = 0, int i2 = 0, bool b = false, string s = "", Object e = null, SceneEvent ev = null)
    {
        return new SceneEvent.Action(null) { type = type, intValue1 = i1, intValue2 = i2, boolValue1 = b, stringValue1 = s, entity1 = e, event1 = ev };
    }

    static SceneEvent.Condition If(C type, int i1 = 0, int i2 = 0)
    {
        return new SceneEvent.Condition { type = type, intValue1 = i1, intValue2 = i2 };
    }

    static int V(int i) { return GlobalVariables.main.variables[i]; }

    [Fact]
    public void J1_GameStateActions()
    {
        var s = ExampleScene.Build();
        WriteAsset("Resources/Text/Dictionary/English.json", "{\n \"Find the well\":\"Find the old well\"\n}");
        var animator = s.ada.gameObject.AddComponent<Animator>();
        s.ada.parameters.maxHPBuff = 1.5f;
        var box = new GameObject("Box");
        var mark = new GameObject("Mark").transform;
        mark.position = new Vector3(1, 0, 2);
        var once = AddEvent<SceneEvent>("Once", A(T.add_to_variable, 9, 1));
        // Traced results: variable 5 is 7 + 3 = 10; three add_cash steps of 50, -80 and 20 are
        // expected to leave credits at 20; Fear is added and then removed, so only Love stays.
        AddEvent<SceneEvent>("Event",
            A(T.set_variable, 5, 7), A(T.add_to_variable, 5, 3), A(T.set_switch, 4, b: true),
            new SceneEvent.Action(null) { type = T.set_variable_to_random, intValue1 = 6, intValue2 = 1, intValue3 = 4 },
            A(T.add_cash, 50), A(T.add_cash, -80), A(T.add_cash, 20),
            A(T.set_place, s: "Valley"), A(T.set_mission, s: "find the  well."),
            new SceneEvent.Action(null) { type = T.set_mission_position, objectiveType1 = GlobalVariables.ObjectiveType.area, transform1 = mark, vector31 = Vector3.forward, floatValue1 = 3 },
            A(T.enable_save, b: false), A(T.set_hp, 10, e: s.ada), A(T.recover_healt, e: s.ada),
            new SceneEvent.Action(null) { type = T.add_emotion, emotion1 = Emotion.types.Love },
            new SceneEvent.Action(null) { type = T.add_emotion, emotion1 = Emotion.types.Fear },
            new SceneEvent.Action(null) { type = T.remove_emotion, emotion1 = Emotion.types.Fear },
            A(T.reset_event, ev: once), A(T.active_object, e: box), A(T.enable_component, e: s.talk),
            new SceneEvent.Action(null) { type = T.change_ambient_light, color1 = new Color(0.2f, 0.3f, 0.4f) },
            A(T.update_animator_variable, 0, s: "Sit", b: true, e: s.ada),
            A(T.update_animator_variable, 1, 3, s: "Mood", e: s.ada),
            new SceneEvent.Action(null) { type = T.update_animator_variable, intValue1 = 2, stringValue1 = "Speed", floatValue1 = 0.5f, entity1 = s.ada },
            A(T.game_over));

        // A single frame runs the whole event, since none of these actions wait.
        Engine.Step(Frame);

        var g = GlobalVariables.main;
        Assert.Equal(10, V(5));
        Assert.True(g.switches[4]);
        // The upper bound intValue3 4 is exclusive, so only 1 to 3 are accepted.
        Assert.InRange(V(6), 1, 3);
        Assert.Equal(20, g.credits);
        Assert.Equal("Valley", g.place);
        // The key "find the  well." matches the dictionary entry "Find the well" despite its case,
        // doubled space and full stop.
        Assert.Equal("Find the old well", g.mission);
        Assert.Equal(GlobalVariables.ObjectiveType.area, g.objectiveType);
        // The objective is the mark's position plus vector31: (1,0,2) + (0,0,1) = (1,0,3).
        Assert.True(g.objectivePosition == new Vector3(1, 0, 3));
        Assert.Equal(3f, g.objectiveRadius);
        // Both the objective scene and the save scene record the active scene name.
        Assert.Equal("Scene", g.objectiveScene);
        Assert.False(g.canSave);
        Assert.Equal("Scene", g.saveDeactivationScene);
        Assert.Equal(768, s.ada.parameters.currentHP);
        Assert.Equal(100, s.ada.parameters.currentStamina);
        Assert.Equal(new[] { Emotion.types.Love }, s.hero.emotions);
        Assert.Equal(1, V(9));
        // Once ran and added 1 to variable 9, then reset_event marked it as not completed again.
        Assert.False(once.IsCompleted());
        Assert.False(box.activeSelf);
        Assert.False(s.talk.enabled);
        Assert.Equal(0.3f, RenderSettings.ambientLight.g);
        Assert.True(animator.GetBool("Sit"));
        Assert.Equal(3, animator.GetInteger("Mood"));
        Assert.Equal(0.5f, animator.GetFloat("Speed"));
        // game_over leaves the hero with 0 HP.
        Assert.Equal(0, s.hero.parameters.currentHP);
    }

    [Fact]
    public void J2_EventFlow()
    {
        ExampleScene.Build();
        // go_to_label NEXT lands on label next, so label names match regardless of case and the
        // first set 3 99 is skipped.
        var ev = AddEvent<Probe>("Event",
            A(T.go_to_label, s: "NEXT"), A(T.set_variable, 3, 99), A(T.label, s: "next"),
            A(T.condition_if, s: "end"), A(T.add_to_variable, 2, 1),
            A(T.condition_if, s: "End"), A(T.set_variable, 3, 99), A(T.label, s: "END"),
            A(T.end_event), A(T.set_variable, 3, 99));
        // With variable 1 at 0, this first condition_if fails and falls through to
        // add_to_variable; the second condition_if has no conditions, so it jumps to END past
        // another set 3 99.
        ev.actions[3].conditions.Add(If(C.variable_equal_n, 1, 5));
        // The whole event waits for switch 4, so variable 2 stays 0 until the switch is turned on.
        ev.conditions.Add(If(C.switch_on, 4));

        Engine.Run(0.2f);
        Assert.Equal(0, V(2));
        GlobalVariables.main.switches[4] = true;
        Engine.Run(0.2f);

        Assert.Equal(1, V(2));
        Assert.Equal(0, V(3));
        // end_event stops the event before its last action, and OnEventEnd runs once.
        Assert.Equal(1, ev.ends);
        Assert.True(ev.IsCompleted());
    }

    [Fact]
    public void ConditionsReadTheGameState()
    {
        var s = ExampleScene.Build();
        Engine.Step(Frame);
        var g = GlobalVariables.main;
        g.variables[1] = 5;
        g.switches[2] = true;
        g.credits = 10;
        s.ada.parameters.currentHP = 100;
        bool Test(C type, int i1 = 0, int i2 = 0, bool not = false)
        {
            return new SceneEvent.Condition { type = type, intValue1 = i1, intValue2 = i2, entity1 = s.ada, not = not }.Test();
        }

        // Each pair checks a boundary: greater and less are strict, and credits of 10 are not more
        // than 10.
        Assert.True(Test(C.variable_equal_n, 1, 5) && !Test(C.variable_equal_n, 1, 4));
        Assert.True(Test(C.variable_greater_n, 1, 4) && !Test(C.variable_greater_n, 1, 5));
        Assert.True(Test(C.variable_less_n, 1, 6) && !Test(C.variable_less_n, 1, 5));
        Assert.True(Test(C.switch_on, 2) && !Test(C.switch_on, 3));
        Assert.True(Test(C.credits_more_than, 9) && !Test(C.credits_more_than, 10));
        Assert.True(Test(C.hp_under_percentage, 20) && !Test(C.hp_under_percentage, 19));
        Assert.True(Test(C.character_active) && Test(C.character_alive) && Test(C.main_character_active));
        // not inverts the result, so a switch that is on now tests false.
        Assert.False(Test(C.switch_on, 2, not: true));

        s.ada.enabled = false;
        s.ada.parameters.currentHP = 0;
        GameInputManager.main.isControllable = false;
        // Disabling Ada, zeroing her HP and taking control away make all three character checks
        // fail.
        Assert.False(Test(C.character_active) || Test(C.character_alive) || Test(C.main_character_active));
    }

    [Fact]
    public void ConditionIfAndCallEventHandOver()
    {
        ExampleScene.Build();
        var other = AddEvent<SceneEvent>("Other", A(T.add_to_variable, 2, 1));
        other.conditions.Add(If(C.switch_on, 9));
        var sub = AddEvent<SubEvent>("Sub", A(T.add_to_variable, 3, 1));
        AddEvent<SceneEvent>("First", A(T.condition_if, ev: other), A(T.set_variable, 1, 99));
        var second = AddEvent<Probe>("Second", A(T.call_event, ev: sub), A(T.set_variable, 1, 99));

        // Other runs despite its own switch condition, and both handing actions stop their caller,
        // so variable 1 never becomes 99.
        Engine.Run(0.2f);
        Assert.Equal(new[] { 1, 1, 0 }, new[] { V(2), V(3), V(1) });
        Assert.Equal(1, second.ends);

        // Starting the sub again by itself adds to variable 3 but does not end Second a second
        // time.
        sub.StartEvent();
        Engine.Run(0.2f);
        Assert.Equal(2, V(3));
        Assert.Equal(1, second.ends);
    }

    [Fact]
    public void LonelyEventHoldsOthersBackWhileLoopingOnesGoOn()
    {
        ExampleScene.Build();
        var loop = AddEvent<SceneEvent>("Loop", A(T.add_to_variable, 1, 1));
        loop.looping = true;
        loop.lonelyRunning = false;
        AddEvent<SceneEvent>("Lonely", Wait(1), A(T.set_variable, 2, 1));
        AddEvent<SceneEvent>("Held", A(T.set_variable, 3, 1));

        // The looping event ignores the lonely one and adds once each frame; Held must wait.
        for (int f = 0; f < 10; f++)
        {
            Engine.Step(Frame);
        }
        Assert.Equal(new[] { 10, 0, 0 }, new[] { V(1), V(2), V(3) });
        // Once Lonely's one-second wait ends, it finishes and Held runs.
        Engine.Run(1f);
        Assert.Equal(new[] { 1, 1 }, new[] { V(2), V(3) });
    }

    [Fact]
    public void InterruptibleEventGivesWay()
    {
        ExampleScene.Build();
        var first = AddEvent<SceneEvent>("First", Wait(1), A(T.set_variable, 2, 1));
        first.canBeInterrupted = true;
        AddEvent<SceneEvent>("Next", A(T.set_variable, 3, 1)).conditions.Add(If(C.switch_on, 5));

        Engine.Run(0.2f);
        Assert.True(first.IsRunning());
        GlobalVariables.main.switches[5] = true;
        // When Next's switch turns on, Next runs within a frame and First stops, so its set of
        // variable 2 never happens.
        Engine.Step(Frame);
        Assert.Equal(1, V(3));
        Assert.False(first.IsRunning());
        Engine.Run(1.5f);
        Assert.Equal(0, V(2));
    }

    [Fact]
    public void WaitAndActionButtonHoldTheNextAction()
    {
        ExampleScene.Build();
        AddEvent<SceneEvent>("Event", Wait(0.5f), A(T.set_variable, 1, 1), A(T.wait_for_action_button), A(T.set_variable, 2, 1));

        // The 0.5 s wait keeps variable 1 at 0 at 0.4 s and lets it be 1 by 0.6 s; the button wait
        // then holds for as long as no press comes.
        Engine.Run(0.4f);
        Assert.Equal(0, V(1));
        Engine.Run(0.2f);
        Assert.Equal(1, V(1));
        Engine.Run(1f);
        Assert.Equal(0, V(2));
        Press();
        Engine.Step(Frame);
        Assert.Equal(1, V(2));
    }

    static SceneEvent.Action Wait(float seconds)
    {
        return new SceneEvent.Action(null) { type = T.wait, floatValue1 = seconds };
    }

    // Runs a looping event of that many random blocks once a frame; gives the block played each run.
    static List<int> RunBlocks(int blocks, int runs)
    {
        var actions = new List<SceneEvent.Action>();
        for (int b = 0; b < blocks; b++)
        {
            // Breaks go only between blocks, so n blocks need n - 1 breaks.
            if (b > 0)
            {
                actions.Add(A(T.random_block_break));
            }
            // Each block counts the run in slot 100 and names itself in slot 101, so the assert
            // below checks that exactly one block ran each frame.
            actions.Add(A(T.add_to_variable, 100, 1));
            actions.Add(A(T.set_variable, 101, b));
        }
        var ev = AddEvent<SceneEvent>("Random", actions.ToArray());
        ev.looping = true;
        GlobalVariables.main.variables[100] = 0;
        var played = new List<int>();
        for (int r = 1; r <= runs; r++)
        {
            Engine.Step(Frame);
            Assert.Equal(r, V(100));
            played.Add(V(101));
        }
        // Deactivating it stops this looping event from running while a later RunBlocks call steps
        // frames.
        ev.gameObject.SetActive(false);
        return played;
    }

    [Fact]
    public void J3_RandomBlocks()
    {
        ExampleScene.Build();
        Engine.Step(Frame);
        // A fixed seed makes the block sequence repeatable between runs.
        Random.InitState(3);

        var played = RunBlocks(3, 30);

        Assert.Equal(3, played.Distinct().Count());
        for (int r = 1; r < played.Count; r++)
        {
            Assert.NotEqual(played[r - 1], played[r]);
        }
    }

    [Fact]
    public void RandomBlocksAvoidAsManyRecentOnesAsTheirCountAllows()
    {
        ExampleScene.Build();
        Engine.Step(Frame);
        Random.InitState(7);
        // Each pair gives a block count and how many recent blocks must be avoided: 2 blocks avoid
        // 1, 6 avoid 3, 12 avoid 8.
        foreach (var (blocks, recent) in new[] { (2, 1), (6, 3), (12, 8) })
        {
            var played = RunBlocks(blocks, 60);
            Assert.Equal(blocks, played.Distinct().Count());
            for (int r = recent; r < played.Count; r++)
            {
                // Every window of recent + 1 runs must hold distinct blocks; with 6 blocks, for
                // example, any 4 runs in a row show 4 different blocks.
                Assert.Equal(recent + 1, played.Skip(r - recent).Take(recent + 1).Distinct().Count());
            }
        }
    }
}
