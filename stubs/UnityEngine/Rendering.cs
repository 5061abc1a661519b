// Stand-in for Unity's cameras, renderers and audio (UnityEngine): Camera does the orthographic
// screen/world mapping, renderers hold their state (nothing is drawn), audio is state only and
// prints "[Audio] play <clip>" for each sound that would be heard.
using System;
using System.Linq;
using UnityStubs;

namespace UnityEngine
{
    /// <summary>
    /// Only AudioSource's state changes over time: isPlaying compares Time.time with the moment
    /// Play was last called.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public RenderTexture targetTexture;

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main => Engine.FindObjects(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        /// <summary>
        /// Always uses the orthographic mapping, even when orthographic is false, where Unity would
        /// apply a perspective projection instead.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float halfH = orthographicSize, halfW = orthographicSize * aspect;
            var local = new Vector3((position.x / pixelWidth * 2f - 1f) * halfW, (position.y / pixelHeight * 2f - 1f) * halfH, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfH = orthographicSize, halfW = orthographicSize * aspect;
            return new Vector3((local.x / halfW + 1f) * 0.5f * pixelWidth, (local.y / halfH + 1f) * 0.5f * pixelHeight, local.z);
        }
    }

    public class Renderer : Component
    {
        public string sortingLayerName = "Default";
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public Vector2 size = Vector2.one;
    }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = new Vector3[0];
        public Color startColor = Color.white;
        public Color endColor = Color.white;
        public float startWidth = 1f;
        public float endWidth = 1f;

        public int positionCount
        {
            get => m_Positions.Length;
            set => Array.Resize(ref m_Positions, Math.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= m_Positions.Length) { Debug.LogError("LineRenderer.GetPosition index out of bounds!"); return Vector3.zero; }
            return m_Positions[index];
        }

        /// <summary>Sets the first positionCount points from the array.</summary>
        public void SetPositions(Vector3[] positions)
        {
            Array.Copy(positions, m_Positions, Math.Min(positions.Length, m_Positions.Length));
        }
    }

    public sealed class AudioClip : Object
    {
        [SerializeField] int m_Samples;
        [SerializeField] int m_Frequency;

        AudioClip() { }

        public float length => m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f;

        /// <summary>
        /// The channels and stream arguments are dropped here, so the clip keeps no channel count,
        /// unlike Unity's AudioClip.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, m_Samples = lengthSamples, m_Frequency = frequency };
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool mute;
        public bool loop;
        [NonSerialized] bool playing;
        [NonSerialized] float playStart;

        /// <summary>True from Play until Stop, or until a non-looping clip has run its length.</summary>
        public bool isPlaying
        {
            get
            {
                if (!playing || clip == null) return false;
                if (loop || clip.length <= 0f) return true;
                return Time.time - playStart < clip.length / Math.Max(0.01f, Math.Abs(pitch));
            }
        }

        public void Play()
        {
            if (!CanPlay() || clip == null) return;
            playing = true;
            playStart = Time.time;
            Print(clip);
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        /// <summary>
        /// volumeScale is ignored in this stub, whereas Unity scales the one-shot's volume by it.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (!CanPlay() || clip == null) return;
            Print(clip);
        }

        bool CanPlay()
        {
            if (isActiveAndEnabled) return true;
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }

        void Print(AudioClip c)
        {
            if (!mute) Debug.Log("[Audio] play " + c.name);
        }
    }
}
