// Stand-in for the Unity engine: plain holders for lights, cameras, audio, particles, meshes, render settings
// and gizmos. Nothing is drawn or heard; they keep what the scripts set. Not Unity's code.
namespace UnityEngine
{
    public enum LightRenderMode { ForcePixel = 1 }

    public class Light : Behaviour
    {
        public float intensity = 1;
        public LightRenderMode renderMode;
    }

    public class Camera : Behaviour { }

    public class AudioListener : Behaviour { }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public float volume = 1;
        public float pitch = 1;
        public float dopplerLevel = 1;
        public bool playOnAwake = true;
        public bool loop;
        public AudioClip clip;

        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void PlayOneShot(AudioClip clip) => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class ParticleSystem : Component
    {
        public void Stop() { }
        public void Emit(int count) { }
    }

    public class Mesh : Object { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class RectTransform : Component { }

    public static class RenderSettings
    {
        public static Color ambientLight;
    }

    // Editor drawing: the values are held, nothing is drawn.
    public static class Gizmos
    {
        public static Color color;
        public static Matrix4x4 matrix;

        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
