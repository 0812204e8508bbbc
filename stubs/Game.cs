// Plain stand-ins for the Unity engine and the game's classes that the plugin uses or patches,
// so that its code runs outside the game. Patched methods are kept from inlining, which on Mono
// would bypass the patches.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public sealed class Transform
    {
        public Vector3 position;
    }

    public class MonoBehaviour
    {
        /// <summary>
        /// In Unity a transform belongs to the component's GameObject; here every new instance gets
        /// a separate Transform.
        /// </summary>
        public Transform transform { get; } = new Transform();
    }
}

public sealed class Console
{
    public static Console instance;

    public void Print(string text) => System.Console.WriteLine(text);
}

public sealed class Terminal
{
    public delegate void ConsoleEvent(ConsoleEventArgs args);

    private static readonly Dictionary<string, ConsoleEvent> Commands = new Dictionary<string, ConsoleEvent>();

    public sealed class ConsoleEventArgs
    {
        private readonly string[] _words;

        public ConsoleEventArgs(string line) => _words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        public int Length => _words.Length;
        public string this[int index] => _words[index];
    }

    public sealed class ConsoleCommand
    {
        public ConsoleCommand(string command, string description, ConsoleEvent action, params object[] flags) =>
            Commands[command] = action;
    }

    public static void Run(string line)
    {
        var args = new ConsoleEventArgs(line);
        if (args.Length > 0 && Commands.TryGetValue(args[0], out ConsoleEvent action)) action(args);
        else Console.instance?.Print("Unknown command: " + line);
    }
}

public class SpawnSystem
{
    public readonly List<Vector3> Spawned = new List<Vector3>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Spawn(Vector3 spawnPoint) => Spawned.Add(spawnPoint);
}

public class Character : MonoBehaviour
{
}

public class BaseAI : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsEnemy(Character other) => true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsEnemy(Character a, Character b) => a != b;
}

public class MonsterAI : BaseAI
{
    public Character Target;
    public bool Alerted;
    public int Attacks;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetTarget(Character attacker) => Target = attacker;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetAlerted(bool alert) => Alerted = alert;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoAttack(Character target) => Attacks++;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateAI(float dt)
    {
    }
}
