// Stand-in for the game's own classes that the plug-in uses: the enemy with its agent and rigidbody, the
// player with its health, the multiplayer setting and the looping sound.
using System.Collections.Generic;
using UnityEngine;

public class Enemy : MonoBehaviour
{
    public static readonly List<Enemy> spawned = new List<Enemy>();

    public Transform CenterTransform = new Transform();
    public int StuckCount;
    public EnemyNavMeshAgent NavMeshAgent = new EnemyNavMeshAgent();
    public EnemyRigidbody Rigidbody = new EnemyRigidbody();

    public Enemy()
    {
        spawned.Add(this);
    }
}

public class EnemyNavMeshAgent
{
    public Vector3 position;
    public bool hasPath = true;
    public float stoppedFor;

    public void Stop(float time) => stoppedFor = time;

    public void ResetPath() => hasPath = false;

    public void Warp(Vector3 position, bool updateRotation) => this.position = position;
}

public class EnemyRigidbody : MonoBehaviour
{
}

public class PlayerAvatar : MonoBehaviour
{
    public PlayerHealth playerHealth = new PlayerHealth();
    public bool isDisabled;
}

public class PlayerHealth
{
    public int health = 100;

    public void HurtOther(int damage, Vector3 hurtPosition, bool savingGrace, int enemyIndex, bool ignoreInvincibility)
    {
        health -= damage;
    }
}

public class GameManager
{
    public static bool multiplayer;

    public static bool Multiplayer() => multiplayer;
}

public static class SemiFunc
{
    public static bool IsMultiplayer() => GameManager.Multiplayer();

    public static int EnemyGetIndex(Enemy enemy) => Enemy.spawned.IndexOf(enemy);
}

public class Sound
{
    public bool playing;

    public void PlayLoop(bool playing, float fadeInSpeed, float fadeOutSpeed, float pitch, float volume)
    {
        this.playing = playing;
    }
}
