/*
 * Creates a circular peace zone on the horizontal plane around a configurable center, and uses
 * Harmony prefixes to stop creature spawning, enmity checks, targeting and attacks involving
 * anything inside it. Awake binds the shared config entries, migrates old radius values, applies
 * the patches and registers a console command that toggles or resizes the zone while the game
 * runs. Each patch goes through the static Inside test, which reads those entries on every call,
 * so command changes apply at once. OnDestroy removes the patches registered under this plugin's
 * Harmony id.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using System;
using System.Globalization;

namespace ElreRix
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public sealed class ServerOpsPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "fentazo.serverops";
        public const string PluginName = "FENTAZO ServerOps";
        public const string PluginVersion = "0.2.0";

        private Harmony _harmony;

        internal static ConfigEntry<bool> SafeEnabled;
        internal static ConfigEntry<float> CenterX;
        internal static ConfigEntry<float> CenterZ;
        internal static ConfigEntry<float> SafeRadius;
        /// <summary>
        /// Schema marker. A value below 2 triggers the one-time radius migration in Awake.
        /// </summary>
        internal static ConfigEntry<int> ConfigVersion;

        private void Awake()
        {
            SafeEnabled = Config.Bind("MarketSafeZone", "Enabled", true, "Enable Grand Market peace zone.");
            CenterX = Config.Bind("MarketSafeZone", "Center X", -841.32f, "Market center X.");
            CenterZ = Config.Bind("MarketSafeZone", "Center Z", 400.26f, "Market center Z.");
            SafeRadius = Config.Bind("MarketSafeZone", "Radius", 250.0f, "Peace-zone radius in meters.");
            ConfigVersion = Config.Bind("MarketSafeZone", "Config Version", 1, "Internal FENTAZO safe-zone config schema version.");

            // Older configs with a radius at or below the previous 120 m default are raised to 250 m.
            if (ConfigVersion.Value < 2)
            {
                // A saved radius of 120 becomes 250, while 150 is kept. Setting the version to 2
                // and saving keeps this from running again on later starts.
                if (SafeRadius.Value <= 120.01f) SafeRadius.Value = 250.0f;
                ConfigVersion.Value = 2;
                Config.Save();
            }

            _harmony = new Harmony(PluginGuid);
            _harmony.PatchAll();
            new Terminal.ConsoleCommand("market_safezone", "market_safezone [status|on|off|radius <meters>]",
                HandleSafeZoneCommand, false, true, true, false, true, false, null, false, true, true);
            Logger.LogInfo($"ServerOps active. Market safe zone enabled={SafeEnabled.Value} center=({CenterX.Value:F1},{CenterZ.Value:F1}) r={SafeRadius.Value:F1}m");
        }

        private void OnDestroy() => _harmony?.UnpatchSelf();

        /// <summary>
        /// Compares squared horizontal distance with the squared radius and ignores height. With
        /// center (-841.32, 400.26) and r=250, the point (-641.32, 550.26) gives
        /// 200²+150²=62500=250², which counts as inside because the edge is inclusive. Returns
        /// false before Awake has bound the entries, or when the zone is disabled.
        /// </summary>
        internal static bool Inside(Vector3 p)
        {
            if (SafeEnabled == null || !SafeEnabled.Value) return false;
            float dx = p.x - CenterX.Value, dz = p.z - CenterZ.Value;
            float radius = SafeRadius.Value;
            return (dx * dx + dz * dz) <= (radius * radius);
        }

        private static void HandleSafeZoneCommand(Terminal.ConsoleEventArgs args)
        {
            // With no argument the mode is "status". An unknown mode, or a radius that is missing
            // or fails to parse, changes nothing and only prints the current state.
            string mode = args.Length <= 1 ? "status" : args[1].ToLowerInvariant();
            if (mode == "on") SafeEnabled.Value = true;
            else if (mode == "off") SafeEnabled.Value = false;
            else if (mode == "radius" && args.Length > 2 && float.TryParse(args[2], NumberStyles.Any,
                CultureInfo.InvariantCulture, out float radius))
                SafeRadius.Value = Math.Max(5.0f, radius);
            Console.instance?.Print($"Market safe zone: enabled={SafeEnabled.Value}, center=({CenterX.Value:F1},{CenterZ.Value:F1}), radius={SafeRadius.Value:F1}m");
        }
    }

    // Block spawn of ambient creatures inside the market
    [HarmonyPatch(typeof(SpawnSystem), "Spawn")]
    internal static class MarketSpawnBlockPatch
    {
        /// <summary>
        /// Returning false skips the original Spawn, so nothing spawns at a point inside the zone.
        /// </summary>
        private static bool Prefix(Vector3 spawnPoint) => !ServerOpsPlugin.Inside(spawnPoint);
    }

    // Block aggro decisions for creatures involving a market participant.
    [HarmonyPatch(typeof(BaseAI), "IsEnemy", new[] { typeof(Character) })]
    internal static class MarketIsEnemyInstancePatch
    {
        // If either party is inside, the original is skipped and the forced false result is used.
        // Returning true lets the normal check run.
        private static bool Prefix(BaseAI __instance, Character other, ref bool __result)
        {
            if (__instance == null || other == null) return true;
            if (!ServerOpsPlugin.Inside(__instance.transform.position) && !ServerOpsPlugin.Inside(other.transform.position)) return true;
            __result = false;
            return false;
        }
    }

    [HarmonyPatch(typeof(BaseAI), "IsEnemy", new[] { typeof(Character), typeof(Character) })]
    internal static class MarketIsEnemyStaticPatch
    {
        // Applies the same either-party rule to the two-character overload.
        private static bool Prefix(Character a, Character b, ref bool __result)
        {
            if (a == null || b == null) return true;
            if (!ServerOpsPlugin.Inside(a.transform.position) && !ServerOpsPlugin.Inside(b.transform.position)) return true;
            __result = false;
            return false;
        }
    }

    [HarmonyPatch(typeof(MonsterAI), "SetTarget")]
    internal static class MarketSetTargetPatch
    {
        /// <summary>
        /// Skipping the call leaves any earlier target in place. The UpdateAI prefix then clears
        /// it.
        /// </summary>
        private static bool Prefix(MonsterAI __instance, Character attacker)
        {
            if (attacker == null || __instance == null) return true;
            if (!ServerOpsPlugin.Inside(__instance.transform.position) && !ServerOpsPlugin.Inside(attacker.transform.position)) return true;
            return false;
        }
    }

    [HarmonyPatch(typeof(MonsterAI), "DoAttack")]
    internal static class MarketDoAttackPatch
    {
        private static bool Prefix(MonsterAI __instance, Character target)
        {
            if (__instance == null || target == null) return true;
            if (!ServerOpsPlugin.Inside(__instance.transform.position) && !ServerOpsPlugin.Inside(target.transform.position)) return true;
            return false;
        }
    }

    // Per-frame guard: drop any targeting that gets through, and reset alert.
    [HarmonyPatch(typeof(MonsterAI), "UpdateAI")]
    internal static class MarketMonsterUpdatePatch
    {
        /// <summary>
        /// Runs before every UpdateAI but checks only the monster's own position. Its
        /// SetTarget(null) call reaches MarketSetTargetPatch with a null attacker, which lets the
        /// original run and clear the target. The methods are looked up by reflection on each call,
        /// and a missing method is silently skipped.
        /// </summary>
        private static void Prefix(MonsterAI __instance)
        {
            if (__instance == null) return;
            if (!ServerOpsPlugin.Inside(__instance.transform.position)) return;
            // Zero out any sticky target/alert state inside the zone
            AccessTools.Method(typeof(MonsterAI), "SetTarget")?.Invoke(__instance, new object[] { null });
            AccessTools.Method(typeof(MonsterAI), "SetAlerted")?.Invoke(__instance, new object[] { false });
        }
    }
}
