// Stand-in for the Unity engine: MonoBehaviour with its transform and SendMessage (how the engine calls
// Awake and Update), Transform, Vector3 and Time.deltaTime, which the engine sets each frame.
using System;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        public readonly Transform transform = new Transform();

        public void SendMessage(string methodName, params object[] parameters)
        {
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, parameters);
        }
    }

    public class Transform
    {
        public Vector3 position;
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
            return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public override string ToString() => $"({x}, {y}, {z})";
    }

    public static class Time
    {
        public static float deltaTime;
    }
}
