using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// The start: builds the example's scene, walks the player up to Ada, talks to her with the action button and
/// prints what the game shows. Exits 0 when all of it happened.
/// </summary>
public static class Program
{
    const float Frame = 1f / 60;

    public static int Main()
    {
        ExampleScene scene = ExampleScene.Build();
        GameInputManager input = scene.input;

        input.OnMove(new InputValue(new Vector2(0, 1)));
        bool facing = false;
        for (int frame = 0; frame < 600 && !facing; frame++)
        {
            Engine.Step(Frame);
            facing = InteractiveTrigger.lastFacingInteractor == scene.talk && UIObjectsContainer.main.interactionTypeText.text == "Talk";
        }
        input.OnMove(new InputValue(Vector2.zero));
        if (!facing)
        {
            Console.WriteLine("The player never stood before Ada.");
            return 1;
        }
        Console.WriteLine("Before Ada at z = " + scene.hero.transform.position.z.ToString("0.00") + "; the HUD shows \"" + UIObjectsContainer.main.interactionTypeText.text + "\".");

        Press(input);
        Engine.Run(0.6f, Frame);
        Transform dialogue = UIObjectsContainer.main.UIDialogue.transform;
        string speaker = dialogue.Find("Name").GetComponent<Text>().text;
        string line = dialogue.Find("Text").GetComponent<Text>().text;
        Console.WriteLine(speaker + ": " + line);

        Press(input);
        Engine.Run(1f, Frame);
        int variable = GlobalVariables.main.variables[1];
        Console.WriteLine("Variable 1: " + variable);
        Console.WriteLine("Log:" + PauseMenu.log);
        bool ok = speaker == "Ada" && line == ExampleScene.AdaLine && variable == 42 && PauseMenu.log.Contains(ExampleScene.AdaLine);
        return ok ? 0 : 1;
    }

    // The action button goes down for one frame, then up.
    static void Press(GameInputManager input)
    {
        input.OnAction(new InputValue(1f));
        Engine.Step(Frame);
        input.OnAction(new InputValue(0f));
    }
}
