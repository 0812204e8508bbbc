// Plays the host's part, the game's and its loader's, around the plugin (see the README).
using ElreRix;
using HarmonyLib;
using System;
using System.Globalization;
using UnityEngine;

internal static class Program
{
    /// <summary>
    /// Acts as the loader: Console.instance is set first so that Terminal.Run can print "Unknown
    /// command", the private Awake is called by reflection, each stdin line is handled until end of
    /// input, and OnDestroy runs last.
    /// </summary>
    private static void Main()
    {
        Console.instance = new Console();
        var plugin = new ServerOpsPlugin();
        AccessTools.Method(typeof(ServerOpsPlugin), "Awake").Invoke(plugin, null);
        string line;
        while ((line = System.Console.ReadLine()) != null)
        {
            string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Reads words i and i+1 as x and z in invariant culture (so "1.5" parses in any
            // locale) and fixes y at 0; a word that is not a number throws FormatException and
            // ends the program.
            Vector3 At(int i) => new Vector3(float.Parse(w[i], CultureInfo.InvariantCulture), 0, float.Parse(w[i + 1], CultureInfo.InvariantCulture));
            if (w.Length == 3 && w[0] == "spawn")
            {
                var spawner = new SpawnSystem();
                spawner.Spawn(At(1));
                // The stub Spawn only appends to Spawned, so a count of zero means the call never
                // reached its body and is reported as blocked.
                System.Console.WriteLine(spawner.Spawned.Count == 1 ? "spawned" : "blocked");
            }
            else if (w.Length == 5 && w[0] == "meet")
            {
                var creature = new Character();
                var ai = new MonsterAI();
                var player = new Character();
                // Each stub MonoBehaviour owns its own Transform, so the creature and its AI need
                // the same position set separately.
                creature.transform.position = ai.transform.position = At(1);
                player.transform.position = At(3);
                bool enemy = ai.IsEnemy(player), enemies = BaseAI.IsEnemy(creature, player);
                ai.SetTarget(player);
                ai.SetAlerted(true);
                ai.DoAttack(player);
                ai.UpdateAI(0.02f);
                System.Console.WriteLine($"IsEnemy={enemy} static IsEnemy={enemies} target={ai.Target != null} alerted={ai.Alerted} attacks={ai.Attacks}");
            }
            else Terminal.Run(line);
        }
        AccessTools.Method(typeof(ServerOpsPlugin), "OnDestroy").Invoke(plugin, null);
    }
}
