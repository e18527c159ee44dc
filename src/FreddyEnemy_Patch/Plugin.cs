/*
 * Rewrites the IL of two game Update methods at load so that calls to the enemy's attack handler
 * and to three sound-loop methods go to static methods here instead. Each replacement takes, as
 * its first argument, the instance the original call would have used. It reads and writes private
 * fields through cached field references. The attack replacement lands a hit only within a fixed
 * range and otherwise stuns the enemy, using RPCs in multiplayer and direct calls offline.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using FreddyEnemy.AI;

namespace FreddyEnemy_Patch
{
    [BepInPlugin("dortarex.FreddyEnemy_Patch", "FreddyEnemy Patch", "1.0.1")]
    [BepInDependency("OrtonLongGaming.FreddyEnemy", BepInDependency.DependencyFlags.HardDependency)]
    public class Plugin : BaseUnityPlugin
    {
        internal static ManualLogSource Log;

        /// <summary>
        /// Distance limit in world units between the enemy's center and the target; at 8.5 the
        /// attack is dropped and the enemy is stunned instead.
        /// </summary>
        private const float MaxAttackRange = 8f;

        private void Awake()
        {
            Log = Logger;

            Harmony harmony = new Harmony("dortarex.FreddyEnemy_Patch");
            // The transpilers run during this call and write to Log, so Log has to be assigned
            // first.
            harmony.PatchAll(typeof(Plugin));

            Log.LogInfo("FreddyEnemy Patch 1.0.1 applied.");
        }

        [HarmonyPatch(typeof(EnemyFreddy), "Update")]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> AttackUpdateTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> code = new List<CodeInstruction>(instructions);

            MethodInfo originalCall = AccessTools.Method(typeof(EnemyFreddy), "HandleAttack");
            MethodInfo replacement = AccessTools.Method(typeof(Plugin), nameof(CustomHandleAttack));

            int replaced = 0;
            for (int i = 0; i < code.Count; i++)
            {
                // Call and Callvirt are both matched because the instance method may be emitted
                // either way; the instance already on the stack becomes the static replacement's
                // argument.
                if ((code[i].opcode == OpCodes.Call || code[i].opcode == OpCodes.Callvirt)
                    && code[i].operand is MethodInfo mi && mi == originalCall)
                {
                    // A static method must be invoked with Call, so the opcode is rewritten along
                    // with the operand.
                    code[i].opcode = OpCodes.Call;
                    code[i].operand = replacement;
                    replaced++;
                }
            }

            // Finding no match leaves Update unchanged and the original attack runs, so only a
            // warning marks that the patch is inactive.
            if (replaced == 0)
                Log?.LogWarning("AttackUpdateTranspiler: no se encontró la llamada a HandleAttack; el parche de ataque NO está activo.");

            return code;
        }

        public static void CustomHandleAttack(EnemyFreddy instance)
        {
            Enemy enemy = EnemyRef(instance);
            PhotonView photonView = ViewRef(instance);
            PlayerAvatar target = TargetRef(instance);

            // The impulse flag marks the first Update after entering the attack state; it is
            // cleared here so the hit runs once, and later frames take the countdown branch.
            if (StateImpulse(instance))
            {
                StateImpulse(instance) = false;
                // The else branch counts this down by Time.deltaTime, so at 60 fps the stun
                // follows after about 120 frames.
                StateTimer(instance) = 2f;

                // Any missing, disabled or out-of-range target short-circuits to false before the
                // distance is measured.
                bool inRange = target != null && target.playerHealth != null && !target.isDisabled
                    && Vector3.Distance(enemy.CenterTransform.position, target.transform.position) <= MaxAttackRange;

                if (!inRange)
                {
                    // UpdateState is invoked by reflection, so the enum value is boxed into the
                    // argument array.
                    UpdateStateMI.Invoke(instance, new object[] { EnemyFreddy.State.Stun });
                }
                else
                {
                    instance.attackImpulse = true;
                    enemy.StuckCount = 0;

                    // AttackImpulseRPC goes only to other clients because the local instance
                    // already set attackImpulse above.
                    if (GameManager.Multiplayer() && photonView != null)
                        photonView.RPC("AttackImpulseRPC", RpcTarget.Others);

                    Vector3 hurtPos = target.transform.position;
                    target.playerHealth.HurtOther(50, hurtPos, false, SemiFunc.EnemyGetIndex(enemy), false);

                    // With RpcTarget.All the local client also runs these RPCs, so the direct
                    // calls in the else branch cover only the offline case.
                    if (SemiFunc.IsMultiplayer() && photonView != null)
                    {
                        photonView.RPC("ActivateHurtColliderRPC", RpcTarget.All, hurtPos);
                        photonView.RPC("FreddyZoomRPC", RpcTarget.All);
                    }
                    else
                    {
                        instance.ActivateHurtColliderRPC(hurtPos);
                        FreddyZoomMI.Invoke(instance, null);
                    }

                    enemy.NavMeshAgent.ResetPath();
                    // Warping to the rigidbody's position moves the navigation agent back onto the
                    // physical body after the path is cleared.
                    enemy.NavMeshAgent.Warp(enemy.Rigidbody.transform.position, false);
                }
            }
            else
            {
                enemy.NavMeshAgent.Stop(0.2f);
                StateTimer(instance) -= Time.deltaTime;
                if (StateTimer(instance) <= 0f)
                {
                    if (SemiFunc.IsMultiplayer() && photonView != null)
                        photonView.RPC("DisableMouthLightRPC", RpcTarget.All);
                    else
                        DisableMouthLightMI.Invoke(instance, null);

                    UpdateStateMI.Invoke(instance, new object[] { EnemyFreddy.State.Stun });
                }
            }
        }

        [HarmonyPatch(typeof(EnemyFreddyAnim), "Update")]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> AnimUpdateTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> code = new List<CodeInstruction>(instructions);

            var replacements = new Dictionary<MethodBase, MethodInfo>
            {
                { AccessTools.Method(typeof(EnemyFreddyAnim), "SfxStunnedLoop"), AccessTools.Method(typeof(Plugin), nameof(CustomSfxStunnedLoop)) },
                { AccessTools.Method(typeof(EnemyFreddyAnim), "SfxHaywireLoop"), AccessTools.Method(typeof(Plugin), nameof(CustomSfxHaywireLoop)) },
                { AccessTools.Method(typeof(EnemyFreddyAnim), "SfxCloakedLoop"), AccessTools.Method(typeof(Plugin), nameof(CustomSfxCloakedLoop)) },
            };

            int replaced = 0;
            for (int i = 0; i < code.Count; i++)
            {
                if ((code[i].opcode == OpCodes.Call || code[i].opcode == OpCodes.Callvirt)
                    && code[i].operand is MethodBase mb
                    && replacements.TryGetValue(mb, out MethodInfo replacement))
                {
                    code[i].opcode = OpCodes.Call;
                    code[i].operand = replacement;
                    replaced++;
                }
            }

            // A count above 3 is also reported, for example when one sound method is called twice
            // in Update.
            if (replaced != replacements.Count)
                Log?.LogWarning($"AnimUpdateTranspiler: se reemplazaron {replaced}/{replacements.Count} llamadas de loops de sonido.");

            return code;
        }

        public static void CustomSfxStunnedLoop(EnemyFreddyAnim instance)
        {
            // The loop is driven by the private stunned flag with fixed 5, 5, 1, 1 arguments; the
            // null-conditional skips the call when no sound is assigned.
            instance.sfxStunnedLoop?.PlayLoop(AnimStunned(instance), 5f, 5f, 1f, 1f);
        }

        public static void CustomSfxHaywireLoop(EnemyFreddyAnim instance)
        {
            instance.sfxHaywireLoop?.PlayLoop(AnimHaywiring(instance), 5f, 5f, 1f, 1f);
        }

        public static void CustomSfxCloakedLoop(EnemyFreddyAnim instance)
        {
            instance.sfxCloakedLoop?.PlayLoop(AnimCloaked(instance), 5f, 5f, 1f, 1f);
        }

        /// <summary>
        /// These delegates return references to private fields, so callers can assign through them,
        /// as the attack code does with the impulse flag and timer.
        /// </summary>
        private static readonly AccessTools.FieldRef<EnemyFreddy, bool> StateImpulse = AccessTools.FieldRefAccess<EnemyFreddy, bool>("_stateImpulse");
        private static readonly AccessTools.FieldRef<EnemyFreddy, float> StateTimer = AccessTools.FieldRefAccess<EnemyFreddy, float>("_stateTimer");
        private static readonly AccessTools.FieldRef<EnemyFreddy, Enemy> EnemyRef = AccessTools.FieldRefAccess<EnemyFreddy, Enemy>("_enemy");
        private static readonly AccessTools.FieldRef<EnemyFreddy, PhotonView> ViewRef = AccessTools.FieldRefAccess<EnemyFreddy, PhotonView>("_photonView");
        private static readonly AccessTools.FieldRef<EnemyFreddy, PlayerAvatar> TargetRef = AccessTools.FieldRefAccess<EnemyFreddy, PlayerAvatar>("_target");

        private static readonly AccessTools.FieldRef<EnemyFreddyAnim, bool> AnimStunned = AccessTools.FieldRefAccess<EnemyFreddyAnim, bool>("stunned");
        private static readonly AccessTools.FieldRef<EnemyFreddyAnim, bool> AnimHaywiring = AccessTools.FieldRefAccess<EnemyFreddyAnim, bool>("haywiring");
        private static readonly AccessTools.FieldRef<EnemyFreddyAnim, bool> AnimCloaked = AccessTools.FieldRefAccess<EnemyFreddyAnim, bool>("cloaked");

        /// <summary>
        /// Resolved once when the class is initialized and then reused by every attack frame.
        /// </summary>
        private static readonly MethodInfo UpdateStateMI = AccessTools.Method(typeof(EnemyFreddy), "UpdateState");
        private static readonly MethodInfo FreddyZoomMI = AccessTools.Method(typeof(EnemyFreddy), "FreddyZoomRPC");
        private static readonly MethodInfo DisableMouthLightMI = AccessTools.Method(typeof(EnemyFreddy), "DisableMouthLightRPC");
    }
}
