// A stand-in for Unity, not Unity: the 2D physics, rendering, sound and text components that src/
// calls. Colliders are axis-aligned boxes and circles; there is no renderer and no sound device.
using System;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        internal Vector2 center => (Vector2)transform.position + offset;

        internal Vector2 scale => new Vector2(Math.Abs(transform.localScale.x), Math.Abs(transform.localScale.y));

        // Stores the other enabled colliders that overlap this one and returns how many there are.
        public int Overlap(ContactFilter2D contactFilter, Collider2D[] results)
        {
            int count = 0;
            foreach (Collider2D other in Engine.Colliders())
            {
                if (other != this && count < results.Length && Overlaps(other))
                {
                    results[count++] = other;
                }
            }
            return count;
        }

        internal bool Overlaps(Collider2D other)
        {
            if (this is CircleCollider2D && other is BoxCollider2D)
            {
                return other.Overlaps(this);
            }
            Vector2 d = other.center - center;
            if (this is BoxCollider2D box)
            {
                Vector2 half = box.half;
                if (other is BoxCollider2D otherBox)
                {
                    return Math.Abs(d.x) < half.x + otherBox.half.x && Math.Abs(d.y) < half.y + otherBox.half.y;
                }
                float dx = Math.Max(Math.Abs(d.x) - half.x, 0), dy = Math.Max(Math.Abs(d.y) - half.y, 0);
                float r = ((CircleCollider2D)other).scaledRadius;
                return dx * dx + dy * dy < r * r;
            }
            float sum = ((CircleCollider2D)this).scaledRadius + ((CircleCollider2D)other).scaledRadius;
            return d.x * d.x + d.y * d.y < sum * sum;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);

        internal Vector2 half => new Vector2(size.x * scale.x / 2, size.y * scale.y / 2);
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal float scaledRadius => radius * Math.Max(scale.x, scale.y);
    }

    public struct ContactFilter2D
    {
        // Overlap takes every collider, so there is nothing to unset.
        public ContactFilter2D NoFilter() => this;
    }

    public class Rigidbody2D : Component
    {
        public Vector2 linearVelocity;
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = new Color(1, 1, 1, 1);
    }

    public class Sprite : Object
    {
    }

    public class Animator : Behaviour
    {
    }

    public class AudioClip : Object
    {
    }

    // There is no sound device: playing does nothing.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1;
        public float volume = 1;

        public void Play()
        {
        }

        public void PlayOneShot(AudioClip clip)
        {
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text = "";
    }
}
