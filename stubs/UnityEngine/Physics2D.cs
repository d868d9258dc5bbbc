// Stand-in for Unity's 2D physics: one step a frame. Dynamic bodies fall with gravity and stop against the
// solid colliders of objects without a Rigidbody2D; Kinematic bodies move by their velocity; Static ones stay.
// OnCollisionEnter2D when a contact begins, OnTriggerEnter2D / OnTriggerExit2D as triggers begin and stop
// overlapping; OverlapCircleAll and Raycast. Colliders are tested by their world-space bounds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Kinematic = 1,
        Static = 2
    }

    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1
    }

    public struct LayerMask
    {
        private static readonly string[] names = new string[32];
        public int value;

        static LayerMask()
        {
            // Only layer 0 gets a name here, while Unity also names its other built-in layers, so
            // NameToLayer gives -1 for them until SetLayerName is called.
            names[0] = "Default";
        }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        // プロジェクト設定（Tags and Layers）にあたる: example が設定する
        public static void SetLayerName(int layer, string name) => names[layer] = name;

        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }

    public class Rigidbody2D : Component
    {
        [SerializeField] private RigidbodyType2D m_BodyType;
        public Vector2 velocity;
        public float gravityScale = 1f;
        public float mass = 1f;
        public bool simulated = true;

        public RigidbodyType2D bodyType
        {
            get => m_BodyType;
            set
            {
                m_BodyType = value;
                if (value == RigidbodyType2D.Static) velocity = Vector2.zero;
            }
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            velocity += mode == ForceMode2D.Impulse ? force / mass : force / mass * Time.deltaTime;
        }

        /// <summary>
        /// A body never sleeps here and WakeUp does nothing, unlike Unity, where bodies at rest go
        /// to sleep.
        /// </summary>
        public bool IsSleeping() => false;

        public void WakeUp()
        {
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        // ワールド座標の外接矩形
        public Bounds bounds
        {
            get
            {
                var min = new Vector3(float.MaxValue, float.MaxValue);
                var max = new Vector3(float.MinValue, float.MinValue);
                foreach (var p in LocalCorners())
                {
                    Vector3 w = transform.TransformPoint(p + offset);
                    min = new Vector3(Math.Min(min.x, w.x), Math.Min(min.y, w.y));
                    max = new Vector3(Math.Max(max.x, w.x), Math.Max(max.y, w.y));
                }
                return new Bounds(min, max);
            }
        }

        protected abstract IEnumerable<Vector2> LocalCorners();
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        protected override IEnumerable<Vector2> LocalCorners()
        {
            Vector2 h = size / 2f;
            yield return new Vector2(-h.x, -h.y);
            yield return new Vector2(h.x, h.y);
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        [SerializeField] private List<Vector2[]> paths = new List<Vector2[]>();

        public void SetPath(int index, Vector2[] points)
        {
            while (paths.Count <= index) paths.Add(new Vector2[0]);
            paths[index] = (Vector2[])points.Clone();
        }

        protected override IEnumerable<Vector2> LocalCorners() => paths.SelectMany(p => p);
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public float distance;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0f, -9.81f);

        private static HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();
        private static HashSet<(Collider2D, Collider2D)> triggers = new HashSet<(Collider2D, Collider2D)>();

        private static List<Collider2D> Colliders() =>
            Engine.SceneObjects().Where(o => o.activeInHierarchy)
                .SelectMany(o => o.GetComponents<Collider2D>())
                .Where(c => c.enabled && (c.attachedRigidbody == null || c.attachedRigidbody.simulated))
                .ToList();

        /// <summary>
        /// Contacts are found only between Dynamic bodies and solid colliders with no Rigidbody2D,
        /// and no OnCollisionStay2D, OnCollisionExit2D or OnTriggerStay2D is ever sent. Unity also
        /// collides bodies with each other and sends those messages.
        /// </summary>
        internal static void Simulate(float dt)
        {
            var colliders = Colliders();
            var solids = colliders.Where(c => !c.isTrigger && c.attachedRigidbody == null).ToList();
            var newContacts = new HashSet<(Collider2D, Collider2D)>();

            foreach (var body in Engine.SceneObjects().Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<Rigidbody2D>()).ToList())
            {
                if (!body.simulated || body.bodyType == RigidbodyType2D.Static) continue;
                if (body.bodyType == RigidbodyType2D.Dynamic) body.velocity += gravity * body.gravityScale * dt;
                body.transform.position += (Vector3)(body.velocity * dt);
                if (body.bodyType != RigidbodyType2D.Dynamic) continue;

                foreach (var own in colliders.Where(c => !c.isTrigger && c.attachedRigidbody == body))
                    foreach (var solid in solids)
                        if (PushOut(body, own, solid)) newContacts.Add((own, solid));
            }

            foreach (var pair in newContacts.Where(p => !contacts.Contains(p)).ToList())
            {
                Notify(pair.Item1, "OnCollisionEnter2D", new Collision2D { collider = pair.Item2 });
                Notify(pair.Item2, "OnCollisionEnter2D", new Collision2D { collider = pair.Item1 });
            }
            contacts = newContacts;

            var overlaps = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    Rigidbody2D ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    if ((ra == null && rb == null) || ra == rb) continue;
                    if (a.bounds.Intersects(b.bounds)) overlaps.Add((a, b));
                }
            foreach (var pair in overlaps.Where(p => !triggers.Contains(p)).ToList())
            {
                Notify(pair.Item1, "OnTriggerEnter2D", pair.Item2);
                Notify(pair.Item2, "OnTriggerEnter2D", pair.Item1);
            }
            foreach (var pair in triggers.Where(p => !overlaps.Contains(p)).ToList())
            {
                Notify(pair.Item1, "OnTriggerExit2D", pair.Item2);
                Notify(pair.Item2, "OnTriggerExit2D", pair.Item1);
            }
            triggers = overlaps;
        }

        // 重なっていれば浅い方の軸で押し出し、その向きの速度を 0 にする
        private static bool PushOut(Rigidbody2D body, Collider2D own, Collider2D solid)
        {
            Bounds a = own.bounds, b = solid.bounds;
            if (!a.Intersects(b)) return false;
            float left = a.max.x - b.min.x, right = b.max.x - a.min.x;
            float down = a.max.y - b.min.y, up = b.max.y - a.min.y;
            float dx = left < right ? -left : right;
            float dy = down < up ? -down : up;
            if (Math.Abs(dy) <= Math.Abs(dx))
            {
                body.transform.position += new Vector3(0f, dy);
                if (dy * body.velocity.y < 0f) body.velocity.y = 0f;
            }
            else
            {
                body.transform.position += new Vector3(dx, 0f);
                if (dx * body.velocity.x < 0f) body.velocity.x = 0f;
            }
            return true;
        }

        private static void Notify(Collider2D target, string message, object arg)
        {
            if (!target || !target.gameObject.activeInHierarchy) return;
            // Messages go only to the collider's own GameObject, while Unity also sends them to
            // the GameObject of the attached Rigidbody2D.
            foreach (var comp in target.gameObject.components.ToList())
                if (comp is MonoBehaviour && comp.awoken && !comp.destroyed) Engine.Send(comp, message, arg);
        }

        /// <summary>
        /// A layerMask of -1 tests every layer, unlike Unity, whose default leaves out the Ignore
        /// Raycast layer.
        /// </summary>
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = -1) =>
            Colliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && CircleTouches(c.bounds, point, radius)).ToArray();

        private static bool CircleTouches(Bounds b, Vector2 p, float r)
        {
            float cx = Mathf.Clamp(p.x, b.min.x, b.max.x), cy = Mathf.Clamp(p.y, b.min.y, b.max.y);
            return (new Vector2(cx, cy) - p).sqrMagnitude <= r * r;
        }

        /// <summary>
        /// A layerMask of -1 tests every layer, unlike Unity, whose default leaves out the Ignore
        /// Raycast layer. The hit also carries no point or normal.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = -1)
        {
            var best = new RaycastHit2D();
            Vector2 d = direction.normalized;
            foreach (var c in Colliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0))
            {
                Bounds b = c.bounds;
                float tMin = 0f, tMax = distance;
                if (!Slab(origin.x, d.x, b.min.x, b.max.x, ref tMin, ref tMax) || !Slab(origin.y, d.y, b.min.y, b.max.y, ref tMin, ref tMax)) continue;
                if (best.collider == null || tMin < best.distance)
                    best = new RaycastHit2D { collider = c, distance = tMin };
            }
            return best;
        }

        private static bool Slab(float o, float d, float min, float max, ref float tMin, ref float tMax)
        {
            if (Math.Abs(d) < 1e-8f) return o >= min && o <= max;
            float t1 = (min - o) / d, t2 = (max - o) / d;
            tMin = Math.Max(tMin, Math.Min(t1, t2));
            tMax = Math.Min(tMax, Math.Max(t1, t2));
            return tMin <= tMax;
        }

        internal static void Clear()
        {
            contacts.Clear();
            triggers.Clear();
        }
    }
}
