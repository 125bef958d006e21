// Stand-in for the Unity engine: colliders, rigid bodies (boxes such as dice falling onto a static
// ground collider), collision and trigger messages, and raycasts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; !(t is null); t = t.parentT)
                {
                    Rigidbody body = t.go.GetComponent<Rigidbody>();
                    if (!(body is null)) return body;
                }
                return null;
            }
        }

        internal bool Simulated => !destroyed && enabled && go.live && go.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Vector3 lo = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), hi = -lo;
                foreach (Vector3 corner in Physics.BoxCorners(center, size))
                {
                    Vector3 p = transform.TransformPoint(corner);
                    lo = new Vector3(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y), Math.Min(lo.z, p.z));
                    hi = new Vector3(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y), Math.Max(hi.z, p.z));
                }
                return new Bounds((lo + hi) * 0.5f, hi - lo);
            }
        }
    }

    public class Collision
    {
        public Vector3 relativeVelocity { get; internal set; }
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
    }

    public class Rigidbody : Component
    {
        const int Substeps = 5;
        const int Iterations = 10;
        /// <summary>
        /// Bounce and friction come from fixed constants rather than from physic materials as in
        /// Unity.
        /// </summary>
        const float Restitution = 0.3f;
        const float BounceThreshold = 2f;
        const float Friction = 1f;
        const float AngularDrag = 0.05f;
        const float WallBounce = 0.5f;
        const float ImpactKeep = 0.5f;
        const float ContactMargin = 0.005f;
        const float TouchGap = 0.02f;
        const float RestSpeed = 0.5f, RestSpin = 2f;
        const int RestSteps = 3;
        const float MaxAwakeSeconds = 15f;

        bool sleeping;
        bool touching;
        int calmSteps;
        float awakeSeconds;
        Collider ground;
        Vector3 pendingAcceleration, pendingAngularAcceleration;

        public float mass { get; set; } = 1f;
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;
        public bool useGravity { get; set; } = true;

        public bool IsSleeping() => sleeping;
        public void WakeUp() { sleeping = false; calmSteps = 0; awakeSeconds = 0f; }

        public void Sleep()
        {
            sleeping = true;
            velocity = angularVelocity = Vector3.zero;
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            WakeUp();
            switch (mode)
            {
                case ForceMode.Force: pendingAcceleration += force / mass; break;
                case ForceMode.Acceleration: pendingAcceleration += force; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                case ForceMode.VelocityChange: velocity += force; break;
            }
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            WakeUp();
            Vector3 accel = mode == ForceMode.Force || mode == ForceMode.Impulse
                ? InverseInertia(transform.rotation, torque) : torque;
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) pendingAngularAcceleration += accel;
            else angularVelocity += accel;
        }

        BoxCollider Box
        {
            get
            {
                foreach (Component c in go.components)
                    if (c is BoxCollider b && !b.isTrigger && b.enabled) return b;
                return null;
            }
        }

        // The box's corners relative to the body's position, in world scale, unrotated.
        Vector3[] LocalCorners()
        {
            BoxCollider box = Box;
            Vector3 scale = transform.lossyScale;
            Vector3[] corners = Physics.BoxCorners(box is null ? Vector3.zero : box.center, box is null ? Vector3.one : box.size);
            for (int i = 0; i < corners.Length; i++) corners[i] = Vector3.Scale(corners[i], scale);
            return corners;
        }

        Vector3 InverseInertia(Quaternion rot, Vector3 v)
        {
            BoxCollider box = Box;
            Vector3 s = Vector3.Scale(box is null ? Vector3.one : box.size, transform.lossyScale);
            float k = mass / 12f;
            Vector3 inertia = new Vector3(k * (s.y * s.y + s.z * s.z), k * (s.x * s.x + s.z * s.z), k * (s.x * s.x + s.y * s.y));
            Vector3 local = Quaternion.Inverse(rot) * v;
            return rot * new Vector3(local.x / inertia.x, local.y / inertia.y, local.z / inertia.z);
        }

        Vector3 ClampSpin(Vector3 w) => w.magnitude > maxAngularVelocity ? w.normalized * maxAngularVelocity : w;

        Collider FindGround(Vector3 pos, List<Collider> statics)
        {
            Collider best = null;
            float bestTop = float.MinValue;
            foreach (Collider c in statics)
            {
                Bounds b = c.bounds;
                if (pos.x < b.min.x || pos.x > b.max.x || pos.z < b.min.z || pos.z > b.max.z) continue;
                if (b.max.y > pos.y || b.max.y <= bestTop) continue;
                best = c;
                bestTop = b.max.y;
            }
            if (best is null && !(ground is null) && ground.Simulated) best = ground;
            return best;
        }

        /// <summary>
        /// Unlike Unity's solver, a body here collides only with one ground: the static non-trigger
        /// collider with the highest top whose x/z bounds contain the body's position and whose top
        /// is not above it, else the last ground while it is still simulated. Only that collider's
        /// top counts, as a flat plane at bounds.max.y, and rigidbodies pass through each other.
        /// </summary>
        internal void Simulate(float dt, List<Collider> statics)
        {
            if (sleeping) return;
            Transform t = transform;
            Vector3 pos = t.position, v = velocity + pendingAcceleration * dt;
            Quaternion rot = t.rotation;
            Vector3 w = angularVelocity + pendingAngularAcceleration * dt;
            pendingAcceleration = pendingAngularAcceleration = Vector3.zero;
            Vector3[] corners = LocalCorners();
            ground = FindGround(pos, statics);
            Bounds gb = ground is null ? default : ground.bounds;
            float top = gb.max.y;
            bool contact = false;
            Vector3 impact = v;
            float h = dt / Substeps;

            for (int s = 0; s < Substeps; s++)
            {
                if (useGravity) v += Physics.gravity * h;
                w = ClampSpin(w);
                if (!(ground is null))
                {
                    Vector3 before = v;
                    if (SolveContacts(pos, rot, corners, top, h, ref v, ref w, out bool hard))
                    {
                        if (!contact) impact = before;
                        if (hard && !contact && !touching)
                        {
                            v = new Vector3(v.x * ImpactKeep, v.y, v.z * ImpactKeep);
                            w *= ImpactKeep;
                        }
                        contact = true;
                    }
                }
                pos += v * h;
                float angle = w.magnitude * h;
                if (angle > 0f) rot = (Quaternion.AngleAxis(angle * Mathf.Rad2Deg, w) * rot).normalized;
                if (!(ground is null)) KeepOnGround(ref pos, rot, corners, gb, ref v);
            }
            w *= 1f / (1f + AngularDrag * dt);
            t.SetWorldPosition(pos);
            t.SetWorldRotation(rot);
            velocity = v;
            angularVelocity = ClampSpin(w);
            awakeSeconds += dt;

            bool wasTouching = touching;
            touching = !(ground is null) && (contact || LowestY(pos, rot, corners) - top < TouchGap);
            if (touching && !wasTouching)
            {
                // OnCollisionEnter is sent only when contact with the ground begins, and there is
                // no OnCollisionStay or OnCollisionExit; relativeVelocity carries the body's own
                // velocity just before its first contacting substep.
                Messages.Send(go, "OnCollisionEnter", new Collision { relativeVelocity = impact, collider = ground }, true, false);
                if (ground.Simulated)
                    Messages.Send(ground.go, "OnCollisionEnter", new Collision { relativeVelocity = -impact, collider = Box }, true, false);
            }

            calmSteps = touching && velocity.magnitude < RestSpeed && angularVelocity.magnitude < RestSpin ? calmSteps + 1 : 0;
            // After three calm steps in a row or more than 15 seconds awake, the box is snapped
            // flat onto its most downward face and put to sleep, a snap Unity never performs.
            if (!(ground is null) && (calmSteps >= RestSteps || awakeSeconds > MaxAwakeSeconds) && !sleeping)
                Settle(corners, gb);
        }

        // One substep of sequential impulses on the corners touching the ground's top (normal: up).
        bool SolveContacts(Vector3 pos, Quaternion rot, Vector3[] corners, float top, float h, ref Vector3 v, ref Vector3 w, out bool hard)
        {
            hard = false;
            var arms = new List<Vector3>();
            var targets = new List<float>();
            foreach (Vector3 c in corners)
            {
                Vector3 r = rot * c;
                float gap = pos.y + r.y - top;
                if (gap > ContactMargin) continue;
                float vn = (v + Vector3.Cross(w, r)).y;
                arms.Add(r);
                if (vn < -BounceThreshold) hard = true;
                targets.Add(vn < -BounceThreshold ? -Restitution * vn : -Math.Max(gap, 0f) / h);
            }
            if (arms.Count == 0) return false;

            float[] normalImpulse = new float[arms.Count];
            Vector3[] frictionImpulse = new Vector3[arms.Count];
            for (int it = 0; it < Iterations; it++)
                for (int i = 0; i < arms.Count; i++)
                {
                    Vector3 r = arms[i];
                    float vn = (v + Vector3.Cross(w, r)).y;
                    float newNormal = Math.Max(normalImpulse[i] + (targets[i] - vn) / EffectiveInverseMass(rot, r, Vector3.up), 0f);
                    ApplyImpulse(rot, r, Vector3.up * (newNormal - normalImpulse[i]), ref v, ref w);
                    normalImpulse[i] = newNormal;

                    Vector3 vp = v + Vector3.Cross(w, r);
                    Vector3 slip = new Vector3(vp.x, 0f, vp.z);
                    float speed = slip.magnitude;
                    if (speed < 1e-6f) continue;
                    Vector3 dir = slip / speed;
                    Vector3 newFriction = frictionImpulse[i] - dir * (speed / EffectiveInverseMass(rot, r, dir));
                    float limit = Friction * normalImpulse[i];
                    if (newFriction.magnitude > limit) newFriction = newFriction.normalized * limit;
                    ApplyImpulse(rot, r, newFriction - frictionImpulse[i], ref v, ref w);
                    frictionImpulse[i] = newFriction;
                }
            return true;
        }

        float EffectiveInverseMass(Quaternion rot, Vector3 r, Vector3 n) =>
            1f / mass + Vector3.Dot(n, Vector3.Cross(InverseInertia(rot, Vector3.Cross(r, n)), r));

        void ApplyImpulse(Quaternion rot, Vector3 r, Vector3 impulse, ref Vector3 v, ref Vector3 w)
        {
            v += impulse / mass;
            w += InverseInertia(rot, Vector3.Cross(r, impulse));
        }

        static float LowestY(Vector3 pos, Quaternion rot, Vector3[] corners)
        {
            float low = float.MaxValue;
            foreach (Vector3 c in corners) low = Math.Min(low, pos.y + (rot * c).y);
            return low;
        }

        // Lifts the box out of the ground's top and keeps it inside the ground's x/z bounds.
        static void KeepOnGround(ref Vector3 pos, Quaternion rot, Vector3[] corners, Bounds gb, ref Vector3 v)
        {
            float low = LowestY(pos, rot, corners);
            if (low < gb.max.y) pos.y += gb.max.y - low;
            float ex = 0f, ez = 0f;
            foreach (Vector3 c in corners)
            {
                Vector3 r = rot * c;
                ex = Math.Max(ex, Math.Abs(r.x));
                ez = Math.Max(ez, Math.Abs(r.z));
            }
            Wall(ref pos.x, ref v.x, gb.min.x + ex, gb.max.x - ex);
            Wall(ref pos.z, ref v.z, gb.min.z + ez, gb.max.z - ez);
        }

        static void Wall(ref float p, ref float speed, float lo, float hi)
        {
            if (lo > hi) return;
            if (p < lo) { p = lo; if (speed < 0f) speed = -speed * WallBounce; }
            else if (p > hi) { p = hi; if (speed > 0f) speed = -speed * WallBounce; }
        }

        // Turns the face axis pointing most downward exactly down and rests the box flat on the ground.
        void Settle(Vector3[] corners, Bounds gb)
        {
            Transform t = transform;
            Quaternion rot = t.rotation;
            Vector3 lowest = Vector3.down;
            float lowestY = float.MaxValue;
            foreach (Vector3 axis in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
            {
                Vector3 d = rot * axis;
                if (d.y < lowestY) { lowestY = d.y; lowest = d; }
            }
            rot = (Quaternion.FromToRotation(lowest, Vector3.down) * rot).normalized;
            Vector3 pos = t.position, v = Vector3.zero;
            pos.y += gb.max.y - LowestY(pos, rot, corners);
            KeepOnGround(ref pos, rot, corners, gb, ref v);
            t.SetWorldPosition(pos);
            t.SetWorldRotation(rot);
            Sleep();
            calmSteps = 0;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        internal static Vector3[] BoxCorners(Vector3 center, Vector3 size)
        {
            var corners = new Vector3[8];
            for (int i = 0; i < 8; i++)
                corners[i] = center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
            return corners;
        }

        static List<Collider> SimulatedColliders()
        {
            var list = new List<Collider>();
            foreach (GameObject go in Engine.scene)
                if (go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (c is Collider col && col.Simulated) list.Add(col);
            return list;
        }

        internal static void Step(float dt)
        {
            var bodies = new List<Rigidbody>();
            foreach (GameObject go in Engine.scene)
                if (go.activeInHierarchy && go.GetComponent<Rigidbody>() is Rigidbody body) bodies.Add(body);
            if (bodies.Count == 0) return;

            List<Collider> colliders = SimulatedColliders();
            var statics = colliders.FindAll(c => !c.isTrigger && c.attachedRigidbody is null);
            foreach (Rigidbody body in bodies)
                if (!body.destroyed && body.go.activeInHierarchy) body.Simulate(dt, statics);

            colliders = SimulatedColliders();
            var owners = colliders.ConvertAll(c => c.attachedRigidbody);
            var boxes = colliders.ConvertAll(c => c.bounds);
            // Only OnTriggerStay is sent, every physics step for every overlapping pair, with no
            // OnTriggerEnter or OnTriggerExit as in Unity; overlap is judged from axis-aligned
            // world bounds, not collider shapes, and a rigidbody is needed on at least one side.
            for (int i = 0; i < colliders.Count; i++)
            {
                if (owners[i] is null) continue;
                for (int j = 0; j < colliders.Count; j++)
                {
                    if (j == i || ReferenceEquals(owners[i], owners[j]) || (!(owners[j] is null) && j < i)) continue;
                    Collider a = colliders[i], b = colliders[j];
                    if (!a.isTrigger && !b.isTrigger || !Overlap(boxes[i], boxes[j])) continue;
                    if (a.Simulated && b.Simulated) Messages.Send(a.go, "OnTriggerStay", b, true, false);
                    if (a.Simulated && b.Simulated) Messages.Send(b.go, "OnTriggerStay", a, true, false);
                }
            }
        }

        static bool Overlap(Bounds a, Bounds b)
        {
            Vector3 alo = a.min, ahi = a.max, blo = b.min, bhi = b.max;
            return alo.x < bhi.x && ahi.x > blo.x && alo.y < bhi.y && ahi.y > blo.y && alo.z < bhi.z && ahi.z > blo.z;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            float best = maxDistance;
            bool found = false;
            foreach (Collider c in SimulatedColliders())
            {
                if (((1 << c.go.layer) & layerMask) == 0) continue;
                // The ray tests the collider's axis-aligned world bounds, so a rotated box is hit
                // across its larger enclosing box, unlike Unity, which uses the exact shape.
                Bounds b = c.bounds;
                float near = 0f, far = float.MaxValue;
                if (!Slab(origin.x, dir.x, b.min.x, b.max.x, ref near, ref far) ||
                    !Slab(origin.y, dir.y, b.min.y, b.max.y, ref near, ref far) ||
                    !Slab(origin.z, dir.z, b.min.z, b.max.z, ref near, ref far)) continue;
                if (b.Contains(origin) || near > best) continue;
                best = near;
                found = true;
                hitInfo = new RaycastHit { point = origin + dir * near, distance = near, collider = c };
            }
            return found;
        }

        static bool Slab(float o, float d, float lo, float hi, ref float near, ref float far)
        {
            if (Math.Abs(d) < 1e-9f) return o >= lo && o <= hi;
            float t1 = (lo - o) / d, t2 = (hi - o) / d;
            if (t1 > t2) (t1, t2) = (t2, t1);
            near = Math.Max(near, t1);
            far = Math.Min(far, t2);
            return near <= far;
        }
    }
}
