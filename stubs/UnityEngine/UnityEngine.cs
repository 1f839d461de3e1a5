// Plain stand-in for the Unity engine (assembly UnityEngine), which can't be had here: only the
// members that the mod, the game stand-in and the launcher call. Nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r; this.g = g; this.b = b; this.a = a;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x; this.y = y; this.z = z;
        }

        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);
    }

    public class Texture
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width; this.height = height;
        }

        // Takes the size from the PNG header (IHDR); no pixels are decoded.
        public bool LoadImage(byte[] data)
        {
            if (data.Length < 24) return false;
            width = BigEndian(data, 16);
            height = BigEndian(data, 20);
            return true;
        }

        private static int BigEndian(byte[] data, int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
    }

    public class Material
    {
        public Texture mainTexture { get; set; }
    }

    public class Component
    {
    }

    public class Transform : Component
    {
        public Vector3 localScale = new Vector3(1, 1, 1);
    }

    public class MeshRenderer : Component
    {
        public Material material = new Material();
        public bool enabled = true;
    }

    public class GameObject
    {
        private readonly List<Component> components = new List<Component> { new Transform() };

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            components.Add(component);
            return component;
        }
    }
}
