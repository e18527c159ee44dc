/*
 * Drives the FreddyEnemy Patch plug-in through the classes under stubs. The static constructor
 * runs Awake once and keeps its log. Attack builds a Freddy that has just entered its attack state
 * against a player at a given distance. The facts then send Update frames and check the player's
 * health, the enemy's agent, the state, the RPCs sent and the three loop sounds. The last theory
 * calls each transpiler directly on code that lacks the calls it looks for.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using FreddyEnemy.AI;
using FreddyEnemy_Patch;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using Xunit;

// Harmony's patches and the stand-ins' statics are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PluginTests
{
    /// <summary>
    /// Console output of the single Awake; only Awake_LogsAndPatchesBothUpdates reads it.
    /// </summary>
    private static readonly string AwakeLog;

    // The engine calls Awake once, when the loader creates the plug-in.
    static PluginTests()
    {
        // Runs once per process rather than per test, since xUnit creates a new PluginTests for
        // every test and Harmony's patches stay in force afterwards.
        AwakeLog = Capture(() => new Plugin().SendMessage("Awake"));
    }

    private static string Capture(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        // Console.Out is restored in finally, so an action that throws still leaves the console as
        // it was.
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }

    /// <summary>
    /// StuckCount 4 and a rigidbody at (1, 2, 0) let tests see the first frame reset the count and
    /// warp the agent there. Every other position stays at the origin, so the player's distance is
    /// the given value.
    /// </summary>
    private static (EnemyFreddy, PhotonView, Enemy, PlayerAvatar) Attack(float distance)
    {
        PhotonView view = new PhotonView();
        Enemy enemy = new Enemy { StuckCount = 4 };
        enemy.Rigidbody.transform.position = new Vector3(1f, 2f, 0f);
        EnemyFreddy freddy = new EnemyFreddy(enemy, view);
        PlayerAvatar player = new PlayerAvatar();
        player.transform.position = new Vector3(distance, 0f, 0f);
        freddy.AttackTarget(player);
        // Each Update is half a second, so four frames add up to 2 s and the fifth goes past it.
        Time.deltaTime = 0.5f;
        return (freddy, view, enemy, player);
    }

    [Fact]
    public void Awake_LogsAndPatchesBothUpdates()
    {
        // The source name in brackets comes from the BepInPlugin attribute, through
        // BaseUnityPlugin's Logger.
        Assert.Equal("[Info   :FreddyEnemy Patch] FreddyEnemy Patch 1.0.1 applied." + Environment.NewLine, AwakeLog);
        // Exactly one transpiler on each Update; a patch applied twice would fail here.
        Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(EnemyFreddy), "Update")).Transpilers);
        Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(EnemyFreddyAnim), "Update")).Transpilers);
    }

    [Fact]
    public void Attack_WithinEightUnits_HurtsTargetOnFirstFrame()
    {
        var (freddy, view, enemy, player) = Attack(8f);

        freddy.SendMessage("Update");

        // One hit takes the player from 100 to 50.
        Assert.Equal(50, player.playerHealth.health);
        Assert.True(freddy.attackImpulse);
        Assert.Equal(new Vector3(8f, 0f, 0f), freddy.hurtColliderPosition);
        Assert.Equal(1, freddy.zooms);
        // The first frame also clears the stuck count and the path, and warps the agent to the
        // rigidbody's position.
        Assert.Equal(0, enemy.StuckCount);
        Assert.False(enemy.NavMeshAgent.hasPath);
        Assert.Equal(new Vector3(1f, 2f, 0f), enemy.NavMeshAgent.position);
        Assert.Equal(EnemyFreddy.State.Attack, freddy.currentState);
        // In single player no RPC is sent, yet attackImpulse and zooms are set, so the effects are
        // applied here directly.
        Assert.Empty(view.sent);
    }

    [Theory]
    [InlineData("no target")]
    [InlineData("no health")]
    [InlineData("disabled")]
    [InlineData("out of range")]
    public void Attack_FailedCheck_StunsAndHurtsNobody(string failedCheck)
    {
        // 8.5 is just past the eight-unit reach; every other case uses 3, so only the named check
        // fails.
        var (freddy, _, _, player) = Attack(failedCheck == "out of range" ? 8.5f : 3f);
        // Kept before it may be set to null, so the test can still check that no damage was taken.
        PlayerHealth health = player.playerHealth;
        if (failedCheck == "no target")
            freddy.AttackTarget(null);
        if (failedCheck == "no health")
            player.playerHealth = null;
        // Assigned in every case, so only "disabled" leaves the player disabled.
        player.isDisabled = failedCheck == "disabled";

        freddy.SendMessage("Update");

        Assert.Equal(EnemyFreddy.State.Stun, freddy.currentState);
        Assert.Equal(100, health.health);
        Assert.Null(freddy.hurtColliderPosition);
    }

    [Fact]
    public void Attack_LaterFrames_StopAgentThenStunAfterTwoSeconds()
    {
        var (freddy, _, enemy, _) = Attack(3f);

        for (int frame = 0; frame < 4; frame++)
            freddy.SendMessage("Update");
        Assert.Equal(EnemyFreddy.State.Attack, freddy.currentState);
        // Frames after the first stop the agent for 0.2 s each.
        Assert.Equal(0.2f, enemy.NavMeshAgent.stoppedFor);
        Assert.True(freddy.mouthLight);

        freddy.SendMessage("Update");
        Assert.Equal(EnemyFreddy.State.Stun, freddy.currentState);
        Assert.False(freddy.mouthLight);
    }

    [Fact]
    public void Attack_InMultiplayer_SendsRpcsThatRunHereOnlyForAll()
    {
        // The flag is static; finally resets it so that later tests run as single player.
        GameManager.multiplayer = true;
        try
        {
            var (freddy, view, _, player) = Attack(3f);

            for (int frame = 0; frame < 5; frame++)
                freddy.SendMessage("Update");

            // The PhotonView stub only runs RPCs sent to All on this client; AttackImpulseRPC goes
            // to Others, so attackImpulse still being true means it is set here as well.
            Assert.Equal(new[] { "AttackImpulseRPC -> Others", "ActivateHurtColliderRPC -> All", "FreddyZoomRPC -> All", "DisableMouthLightRPC -> All" }, view.sent);
            Assert.True(freddy.attackImpulse);
            Assert.Equal(player.transform.position, freddy.hurtColliderPosition);
            Assert.False(freddy.mouthLight);
        }
        finally
        {
            GameManager.multiplayer = false;
        }
    }

    [Fact]
    public void AnimUpdate_PlaysEachLoopExactlyWhileItsFlagIsSet()
    {
        EnemyFreddyAnim anim = new EnemyFreddyAnim { stunned = true, cloaked = true };

        anim.SendMessage("Update");
        Assert.Equal((true, false, true), (anim.sfxStunnedLoop.playing, anim.sfxHaywireLoop.playing, anim.sfxCloakedLoop.playing));

        anim.stunned = false;
        anim.haywiring = true;
        anim.SendMessage("Update");
        Assert.Equal((false, true, true), (anim.sfxStunnedLoop.playing, anim.sfxHaywireLoop.playing, anim.sfxCloakedLoop.playing));

        // An enemy without one of the sounds still plays the others.
        anim.sfxHaywireLoop = null;
        // With the haywire sound null, Update must still reach the cloaked loop and turn it off
        // without throwing.
        anim.cloaked = false;
        anim.SendMessage("Update");
        Assert.False(anim.sfxCloakedLoop.playing);
    }

    [Theory]
    [InlineData("AttackUpdateTranspiler", "[Warning:FreddyEnemy Patch] AttackUpdateTranspiler: no se encontró la llamada a HandleAttack")]
    [InlineData("AnimUpdateTranspiler", "[Warning:FreddyEnemy Patch] AnimUpdateTranspiler: se reemplazaron 0/3 llamadas")]
    public void Transpiler_WithoutItsCalls_WarnsAndLeavesCodeAsItWas(string transpiler, string warning)
    {
        // Neither a HandleAttack call nor any Sfx*Loop call, so neither transpiler finds anything
        // to replace.
        List<CodeInstruction> code = new List<CodeInstruction> { new CodeInstruction(OpCodes.Ldarg_0), new CodeInstruction(OpCodes.Ret) };
        object result = null;

        // The transpilers are private static methods, so they are called by reflection with the
        // list as their only argument.
        string log = Capture(() => result = typeof(Plugin).GetMethod(transpiler, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { code }));

        // StartsWith, because the logged line ends with a newline.
        Assert.StartsWith(warning, log);
        // The same instructions come back in the same order.
        Assert.Equal(code, (IEnumerable<CodeInstruction>)result);
    }
}
