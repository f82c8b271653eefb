using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MyLittleRebalance;
using UnityEngine;
using Xunit;

// Harmony and the patches' static fields are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MyLittleRebalance.Tests;

/// <summary>Starts the plug-in once per test process, as BepInEx does.</summary>
internal static class Host {
    /// <summary>What the plug-in logged during Awake.</summary>
    public static readonly string AwakeLog;

    static Host() {
        TextWriter console = Console.Out;
        StringWriter log = new();
        Console.SetOut(log);
        try {
            new Plugin().Awake();
        } finally {
            Console.SetOut(console);
        }
        AwakeLog = log.ToString();
    }

    public static void Start() { }

    /// <summary>Runs a coroutine as the game does: a yielded IEnumerator runs to its end first. Notes each wait.</summary>
    public static List<float> Run(IEnumerator routine, Action<float> onWait = null, List<float> waits = null) {
        waits ??= new List<float>();
        while (routine.MoveNext()) {
            if (routine.Current is IEnumerator inner) {
                Run(inner, onWait, waits);
            } else if (routine.Current is WaitForSeconds wait) {
                waits.Add(wait.seconds);
                onWait?.Invoke(wait.seconds);
            }
        }
        return waits;
    }
}
