using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a fresh world: Engine.Reset(), the game's static fields as a new domain holds them
/// (Unity reloads the domain when play starts), and a working folder of its own for Assets/.
/// </summary>
public abstract class WorldTest : IDisposable
{
    static readonly List<KeyValuePair<FieldInfo, object>> statics = new List<KeyValuePair<FieldInfo, object>>();
    static readonly string home = Directory.GetCurrentDirectory();
    protected readonly string folder;
    protected const float Frame = 1f / 60;

    static WorldTest()
    {
        foreach (Type type in typeof(SceneEvent).Assembly.GetTypes())
        {
            foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!f.IsLiteral && !f.IsInitOnly)
                {
                    statics.Add(new KeyValuePair<FieldInfo, object>(f, f.GetValue(null)));
                }
            }
        }
    }

    protected WorldTest()
    {
        Engine.Reset();
        foreach (var pair in statics)
        {
            object value = pair.Value is IList list ? Activator.CreateInstance(list.GetType()) : pair.Value;
            pair.Key.SetValue(null, value);
        }
        folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Directory.SetCurrentDirectory(folder);
    }

    public void Dispose()
    {
        Engine.Reset();
        Directory.SetCurrentDirectory(home);
        Directory.Delete(folder, true);
    }

    /// <summary>Writes a file under the test's Assets/ folder.</summary>
    protected static void WriteAsset(string path, string text)
    {
        string file = Path.Combine(Application.dataPath, path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, text);
    }

    /// <summary>An event on an object of its own, with the given actions.</summary>
    protected static T AddEvent<T>(string name, params SceneEvent.Action[] actions) where T : SceneEvent
    {
        var e = new GameObject(name).AddComponent<T>();
        foreach (SceneEvent.Action a in actions)
        {
            a.scene = e;
            e.actions.Add(a);
        }
        return e;
    }

    protected static SceneEvent.Action Act(SceneEvent.Action.types type)
    {
        return new SceneEvent.Action(null) { type = type };
    }

    /// <summary>The action button goes down for one frame, then up.</summary>
    protected static void Press()
    {
        GameInputManager.main.OnAction(new InputValue(1f));
        Engine.Step(Frame);
        GameInputManager.main.OnAction(new InputValue(0f));
    }
}
