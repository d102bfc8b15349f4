using System;
using System.IO;
using UnityEngine;
using Xunit;

// The scene, the console and the gloves' UDP port are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh scene loaded by the example's host, with the console captured.
/// </summary>
public sealed class Session : IDisposable
{
    public Host host;
    private StringWriter output = new StringWriter();

    public Session()
    {
        EngineLoop.Reset();
        Console.SetOut(output);
        host = new Host();
    }

    /// <summary>
    /// Runs the commands and returns what they printed.
    /// </summary>
    public string Run(string sCommands)
    {
        int iStart = output.GetStringBuilder().Length;
        foreach (string sLine in sCommands.Split('\n')) host.Execute(sLine);
        return output.ToString().Substring(iStart);
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
    }
}
