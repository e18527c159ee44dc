// Does the loader's and the game's part: loads the plug-in, then runs Freddy's attack on a player at the
// distance given (3 when none is given) and one frame of its animator with the loop flags given.
using System;
using System.Globalization;
using System.Linq;
using FreddyEnemy.AI;
using FreddyEnemy_Patch;
using Photon.Pun;
using UnityEngine;

new Plugin().SendMessage("Awake");

float distance = args.Length > 0 && float.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float given) ? given : 3f;
GameManager.multiplayer = args.Contains("multiplayer");

PhotonView view = new PhotonView();
EnemyFreddy freddy = new EnemyFreddy(new Enemy(), view);
PlayerAvatar player = new PlayerAvatar();
player.transform.position = new Vector3(distance, 0f, 0f);
freddy.AttackTarget(player);

Time.deltaTime = 0.5f;
int frames = 0;
while (freddy.currentState == EnemyFreddy.State.Attack && frames < 100)
{
    freddy.SendMessage("Update");
    frames++;
}

EnemyFreddyAnim anim = new EnemyFreddyAnim { stunned = args.Contains("stunned"), haywiring = args.Contains("haywiring"), cloaked = args.Contains("cloaked") };
anim.SendMessage("Update");

Console.WriteLine($"frames: {frames}, state: {freddy.currentState}");
Console.WriteLine($"player health: {player.playerHealth.health}, attackImpulse: {freddy.attackImpulse}");
Console.WriteLine($"hurt collider: {freddy.hurtColliderPosition?.ToString() ?? "none"}, zooms: {freddy.zooms}, mouth light: {(freddy.mouthLight ? "on" : "off")}");
Console.WriteLine($"RPCs sent: {(view.sent.Count == 0 ? "none" : string.Join(", ", view.sent))}");
Console.WriteLine($"loops playing: stunned {anim.sfxStunnedLoop.playing}, haywire {anim.sfxHaywireLoop.playing}, cloaked {anim.sfxCloakedLoop.playing}");
