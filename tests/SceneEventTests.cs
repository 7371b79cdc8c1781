using UnityEngine;
using Xunit;

public class SceneEventTests : WorldTest
{
    [Fact]
    public void AutorunEventSetsVariableInOneFrame()
    {
        new GameObject("GlobalVariables").AddComponent<GlobalVariables>();
        var set = Act(SceneEvent.Action.types.set_variable);
        set.intValue1 = 5;
        set.intValue2 = 7;
        AddEvent<SceneEvent>("Event", set);

        Engine.Step(Frame);

        Assert.Equal(7, GlobalVariables.main.variables[5]);
    }
}
