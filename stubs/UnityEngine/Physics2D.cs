// Stand-in for Unity's 2D physics, for circles: bodies move by velocity and drag, overlaps raise the trigger and collision messages.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component
    {
        internal static readonly List<Rigidbody2D> all = new List<Rigidbody2D>();
        public Rigidbody2D() { all.Add(this); }
        internal Vector2 force;
        public Vector2 velocity { get; set; }
        public float drag { get; set; }
        public void AddForce(Vector2 force) => AddForce(force, ForceMode2D.Force);
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            // Mass plays no part here. An impulse adds straight to the velocity, and a force is
            // later applied as an acceleration, which matches Unity only for a body of mass 1.
            if (mode == ForceMode2D.Impulse) velocity += force;
            else this.force += force;
        }
    }

    public class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> all = new List<Collider2D>();
        public Collider2D() { all.Add(this); }
        public bool isTrigger { get; set; }
        /// <summary>
        /// Every collider that is not a CircleCollider2D counts here as a circle of local radius
        /// 0.5, whereas Unity tests the collider's own box, polygon or other shape.
        /// </summary>
        internal virtual float LocalRadius => 0.5f;
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        internal Vector2 Center => transform.position;
        internal float Radius { get { var s = transform.lossyScale; return LocalRadius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); } }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal override float LocalRadius => radius;
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
    }

    public class Physics2D
    {
        static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        // Every live component of the kind that takes part: in a loaded scene, on an active object.
        static List<T> InWorld<T>(List<T> all) where T : Component
        {
            all.RemoveAll(c => !Object.Alive(c));
            return all.Where(c => c.gameObject != null && c.gameObject.activeInHierarchy && !c.gameObject.scene.isPrefab).ToList();
        }

        static List<Collider2D> Colliders(int layerMask)
            => InWorld(Collider2D.all).Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0).ToList();

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) => OverlapCircleAll(point, radius, ~0);

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
            => Colliders(layerMask).Where(c => (c.Center - point).sqrMagnitude <= (c.Radius + radius) * (c.Radius + radius)).ToArray();

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask)
            => Fill(OverlapCircleAll(point, radius, layerMask), results);

        public static int OverlapBoxNonAlloc(Vector2 point, Vector2 size, float angle, Collider2D[] results, int layerMask)
        {
            var local = Quaternion.Euler(0, 0, -angle);
            var hits = Colliders(layerMask).Where(c =>
            {
                Vector2 d = local * (Vector3)(c.Center - point);
                float dx = Mathf.Max(Mathf.Abs(d.x) - size.x / 2, 0), dy = Mathf.Max(Mathf.Abs(d.y) - size.y / 2, 0);
                return dx * dx + dy * dy <= c.Radius * c.Radius;
            });
            return Fill(hits.ToArray(), results);
        }

        static int Fill(Collider2D[] found, Collider2D[] results)
        {
            int n = System.Math.Min(found.Length, results.Length);
            System.Array.Copy(found, results, n);
            return n;
        }

        // One fixed step: move the bodies, then raise the messages for the pairs that touch, found
        // by sweeping the circles sorted by their left edge.
        internal static void Step(float dt)
        {
            foreach (var body in InWorld(Rigidbody2D.all))
            {
                // No gravity is applied here, unlike Unity, where a dynamic Rigidbody2D also
                // accelerates each step under Physics2D.gravity times its gravityScale.
                body.velocity = (body.velocity + body.force * dt) * (1f / (1f + body.drag * dt));
                body.force = Vector2.zero;
                body.transform.position += (Vector3)(body.velocity * dt);
            }
            var all = Colliders(~0);
            int n = all.Count;
            var centers = all.Select(c => c.Center).ToArray();
            var radii = all.Select(c => c.Radius).ToArray();
            var bodies = all.Select(c => c.attachedRigidbody).ToArray();
            var order = Enumerable.Range(0, n).OrderBy(i => centers[i].x - radii[i]).ToArray();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int oi = 0; oi < n; oi++)
                for (int oj = oi + 1; oj < n; oj++)
                {
                    int i = order[oi], j = order[oj];
                    if (centers[j].x - radii[j] > centers[i].x + radii[i] + 1e-3f) break;
                    if (j < i) (i, j) = (j, i);
                    Collider2D a = all[i], b = all[j];
                    var ra = bodies[i]; var rb = bodies[j];
                    if ((ra == null && rb == null) || (ra != null && ra == rb) || !a.enabled || !b.enabled) continue;
                    var d = b.Center - a.Center;
                    float reach = radii[i] + radii[j];
                    if (d.sqrMagnitude >= reach * reach) continue;
                    now.Add((a, b));
                    bool fresh = !touching.Contains((a, b));
                    if (a.isTrigger || b.isTrigger)
                    {
                        Notify(a, b, fresh ? "OnTriggerEnter2D" : "OnTriggerStay2D");
                        continue;
                    }
                    Separate(ra, rb, d, reach);
                    if (fresh)
                    {
                        // Solid contacts raise only the enter message here, whereas Unity also
                        // sends OnCollisionStay2D while the colliders touch and OnCollisionExit2D
                        // when they part.
                        Send(a, "OnCollisionEnter2D", new Collision2D { collider = b });
                        Send(b, "OnCollisionEnter2D", new Collision2D { collider = a });
                    }
                }
            foreach (var (a, b) in touching.Where(p => !now.Contains(p)).ToList())
                if (Object.Alive(a) && Object.Alive(b) && (a.isTrigger || b.isTrigger)) Notify(a, b, "OnTriggerExit2D");
            touching.Clear();
            touching.UnionWith(now);
        }

        static void Notify(Collider2D a, Collider2D b, string message)
        {
            Send(a, message, b);
            Send(b, message, a);
        }

        static void Send(Collider2D to, string message, object arg)
        {
            if (!Object.Alive(to)) return;
            Runtime.SendToObject(to.gameObject, message, arg);
            var body = to.attachedRigidbody;
            if (body != null && body.gameObject != to.gameObject) Runtime.SendToObject(body.gameObject, message, arg);
        }

        // A simple push apart along the line between the centres, and no more closing speed.
        static void Separate(Rigidbody2D a, Rigidbody2D b, Vector2 d, float reach)
        {
            bool movesA = a != null, movesB = b != null;
            var n = d.sqrMagnitude > 1e-8f ? d.normalized : new Vector2(1, 0);
            float overlap = reach - d.magnitude;
            // Two moving bodies take half the push each whatever their mass, whereas Unity's
            // solver weighs the push by mass.
            float shareA = movesA && movesB ? 0.5f : movesA ? 1f : 0f;
            if (movesA) a.transform.position -= (Vector3)(n * (overlap * shareA));
            if (movesB) b.transform.position += (Vector3)(n * (overlap * (1 - shareA)));
            var rel = (movesB ? b.velocity : Vector2.zero) - (movesA ? a.velocity : Vector2.zero);
            float closing = rel.x * n.x + rel.y * n.y;
            if (closing >= 0) return;
            if (movesA) a.velocity += n * (closing * shareA);
            if (movesB) b.velocity -= n * (closing * (1 - shareA));
        }
    }
}
