using System;
using System.Collections.Generic;
using System.IO;
using TeltaNix.Manager;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Builds the example's scenes on a fresh engine with its own save folder.</summary>
public abstract class GameTest : IDisposable
{
    private readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid());

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("DIFFUSE_HOST", "http://127.0.0.1:9/");
        Application.persistentDataPath = dataPath;
        Engine.Reset();
        Program.RegisterScenes();
    }

    public void Dispose()
    {
        Engine.Reset();
        if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
    }

    /// <summary>Ends this run of the game, so that the next one starts on the same save.</summary>
    protected static void Relaunch()
    {
        Engine.Reset();
        Program.RegisterScenes();
    }

    protected static void Boot()
    {
        SceneManager.LoadScene(0);
        Engine.Run(0.1f);
    }

    /// <summary>Boots, enters the game scene and skips its intro.</summary>
    protected static void EnterGame(bool skipIntro = true)
    {
        Boot();
        Find<OpenningController>().EnterGame();
        Engine.Run(0.1f);
        if (skipIntro)
        {
            GameManager.instance.SkipIntro();
            Engine.Run(1f);
        }
    }

    protected static void Until(Func<bool> condition, float seconds = 30f)
    {
        for (int i = 0; i < seconds / Engine.FrameTime && !condition(); i++) Engine.Step();
        Assert.True(condition());
    }

    /// <summary>Counts the raisings of a static event while the action runs.</summary>
    protected static int Raised(Action<Action> add, Action<Action> remove, Action action)
    {
        int count = 0;
        Action counter = () => count++;
        add(counter);
        try { action(); } finally { remove(counter); }
        return count;
    }

    protected static T Find<T>() where T : Object
    {
        return (T) Object.FindObjectOfType(typeof(T));
    }

    protected static T Field<T>(object target, string name)
    {
        return (T) target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);
    }

    /// <summary>What the run prints meanwhile: the screen's lines and the log.</summary>
    protected static string Printed(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try { action(); } finally { Console.SetOut(console); }
        return output.ToString();
    }
}

/// <summary>Records the clip events sent to its object.</summary>
public class Recorder : MonoBehaviour
{
    public List<string> calls = new List<string>();

    public void Record(string name) { calls.Add(name); }
}
