/*
 * Drives the plugin through the stub game classes: each test writes the config file, constructs
 * the plugin and calls its private Awake by reflection, then calls stub methods and checks their
 * results. xUnit makes a new instance per test and calls Dispose afterwards, which invokes
 * OnDestroy. SafeRadius is static and the config path is shared, so every test starts with Load to
 * rewrite the file.
 */
using ElreRix;
using HarmonyLib;
using System;
using System.IO;
using UnityEngine;
using Xunit;

public sealed class ServerOpsTests : IDisposable
{
    private const string ConfigPath = "BepInEx/config/fentazo.serverops.cfg";
    private static readonly Vector3 Center = new Vector3(-841.32f, 0, 400.26f);
    private ServerOpsPlugin _plugin;

    public void Dispose() => AccessTools.Method(typeof(ServerOpsPlugin), "OnDestroy").Invoke(_plugin, null);

    /// <summary>
    /// The default empty text leaves no keys to read, so every Bind falls back to its default
    /// value.
    /// </summary>
    private void Load(string config = "")
    {
        Directory.CreateDirectory("BepInEx/config");
        File.WriteAllText(ConfigPath, config);
        _plugin = new ServerOpsPlugin();
        AccessTools.Method(typeof(ServerOpsPlugin), "Awake").Invoke(_plugin, null);
    }

    /// <summary>
    /// True when the call reached the stub body, which appends the point.
    /// </summary>
    private static bool Spawns(Vector3 point)
    {
        var spawner = new SpawnSystem();
        spawner.Spawn(point);
        return spawner.Spawned.Count == 1;
    }

    [Theory]
    [InlineData(1, 250f)]
    [InlineData(2, 100f)]
    public void OlderConfigRadiusIsRaisedOnce(int version, float radius)
    {
        Load($"[MarketSafeZone]\nRadius = 100\nConfig Version = {version}\n");
        Assert.Equal(radius, ServerOpsPlugin.SafeRadius.Value);
        string saved = File.ReadAllText(ConfigPath);
        Assert.Contains($"Radius = {radius}\n", saved);
        Assert.Contains("Config Version = 2\n", saved);
    }

    [Fact]
    public void CommandTurnsZoneOffAndOnAndSetsRadius()
    {
        Load();
        var output = new StringWriter();
        System.Console.SetOut(output);
        Console.instance = new Console();
        Terminal.Run("market_safezone OFF");
        Assert.True(Spawns(Center));
        Terminal.Run("market_safezone On");
        Assert.False(Spawns(Center));
        Terminal.Run("market_safezone radius 2");
        Assert.Equal(5f, ServerOpsPlugin.SafeRadius.Value);
        Terminal.Run("market_safezone radius 80");
        Terminal.Run("market_safezone radius eighty");
        Assert.Equal(80f, ServerOpsPlugin.SafeRadius.Value);
        Terminal.Run("market_safezone");
        Assert.EndsWith("radius=80.0m", output.ToString().Trim());
    }

    [Fact]
    public void SpawnIsBlockedInsideTheCircleAtAnyHeight()
    {
        Load();
        // Only x and z count: this point is about 249.8 from Center horizontally (dx 200, dz
        // 149.74) and is blocked despite y 900, while z 551 gives about 250.4 and spawns.
        Assert.False(Spawns(new Vector3(-641.32f, 900f, 550.26f)));
        Assert.True(Spawns(new Vector3(-641.32f, 0, 551f)));
    }

    [Theory]
    [InlineData(-841f, 0f, false)]
    [InlineData(0f, -841f, false)]
    [InlineData(0f, 10f, true)]
    public void CreaturesAndPlayersAreNoEnemiesWhenEitherIsInside(float creatureX, float playerX, bool hostile)
    {
        Load();
        var creature = new Character();
        var player = new Character();
        var ai = new MonsterAI();
        creature.transform.position = ai.transform.position = new Vector3(creatureX, 0, 400);
        player.transform.position = new Vector3(playerX, 0, 400);
        Assert.Equal(hostile, ai.IsEnemy(player));
        Assert.Equal(hostile, BaseAI.IsEnemy(creature, player));
        ai.SetTarget(player);
        ai.DoAttack(player);
        Assert.Equal(hostile, ai.Target == player);
        Assert.Equal(hostile ? 1 : 0, ai.Attacks);
    }

    [Fact]
    public void UpdateInsideClearsTargetAndAlert()
    {
        // The stub UpdateAI has an empty body, so the cleared target and alert must come from the
        // loaded plugin.
        Load();
        var ai = new MonsterAI { Target = new Character(), Alerted = true };
        ai.transform.position = Center;
        ai.UpdateAI(0.02f);
        Assert.Null(ai.Target);
        Assert.False(ai.Alerted);
    }

    [Fact]
    public void UnloadingRemovesThePatches()
    {
        Load();
        // After OnDestroy, Center spawns again; xUnit still calls Dispose once more at the end.
        Dispose();
        Assert.True(Spawns(Center));
    }
}
