// Stand-in for the Unity engine: plain physics. No forces, no gravity, no motion: bodies hold what code sets,
// box colliders answer rays and tell when a body's position comes inside them. Not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public Vector3 centerOfMass;
        [NonSerialized] internal Vector3 force, torque;
        [NonSerialized] internal HashSet<Collider> inside = new HashSet<Collider>();

        /// <summary>
        /// The position is ignored here; in Unity a force away from the centre of mass also turns
        /// the body.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position) => this.force += force;
        public void AddTorque(Vector3 torque) => this.torque += torque;

        // The force and the torque added since the last physics step began; they move nothing.
        public Vector3 GetAccumulatedForce() => force;
        public Vector3 GetAccumulatedTorque() => torque;

        internal static Rigidbody Above(Component c)
        {
            for (Transform t = c.transform; t is not null; t = t.parent)
                if (t.GetComponent<Rigidbody>() is Rigidbody body) return body;
            return null;
        }
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        [NonSerialized] int frame = -1;
        [NonSerialized] Vector3 origin, axisX, axisY, axisZ;

        // The box's own space, worked out once a frame: the tiles of the track do not move.
        Vector3 Local(Vector3 point, bool direction = false)
        {
            if (frame != Time.frameCount)
            {
                frame = Time.frameCount;
                origin = transform.InverseTransformPoint(Vector3.zero);
                axisX = transform.InverseTransformPoint(new Vector3(1, 0, 0)) - origin;
                axisY = transform.InverseTransformPoint(Vector3.up) - origin;
                axisZ = transform.InverseTransformPoint(Vector3.forward) - origin;
            }
            Vector3 v = axisX * point.x + axisY * point.y + axisZ * point.z;
            return direction ? v : v + origin - center;
        }

        internal bool Contains(Vector3 point)
        {
            Vector3 p = Local(point);
            return Math.Abs(p.x) <= size.x / 2 && Math.Abs(p.y) <= size.y / 2 && Math.Abs(p.z) <= size.z / 2;
        }

        // Where a ray from outside the box first meets it, within maxDistance.
        internal bool Meets(Vector3 start, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
        {
            Vector3 o = Local(start), d = Local(direction, true);
            Span<float> from = stackalloc float[] { o.x, o.y, o.z }, step = stackalloc float[] { d.x, d.y, d.z };
            Span<float> half = stackalloc float[] { size.x / 2, size.y / 2, size.z / 2 }, face = stackalloc float[3];
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            distance = 0;
            normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(step[i]) < 1e-9f)
                {
                    if (Math.Abs(from[i]) > half[i]) return false;
                    continue;
                }
                float t1 = (-half[i] - from[i]) / step[i], t2 = (half[i] - from[i]) / step[i];
                if (Math.Min(t1, t2) > near)
                {
                    near = Math.Min(t1, t2);
                    face.Clear();
                    face[i] = step[i] > 0 ? -1 : 1;
                }
                far = Math.Min(far, Math.Max(t1, t2));
            }
            if (near > far || near < 0 || near > maxDistance) return false;
            distance = near;
            normal = (transform.rotation * new Vector3(face[0], face[1], face[2])).normalized;
            return true;
        }
    }

    public class WheelCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float suspensionDistance = 0.3f;
        public JointSpring suspensionSpring;
        public float steerAngle;
        public float motorTorque;
        public float brakeTorque;
        /// <summary>
        /// Never updated here; in Unity rpm is read-only and comes from the wheel's turning.
        /// </summary>
        public float rpm;
        public WheelFrictionCurve forwardFriction;
        public WheelFrictionCurve sidewaysFriction;

        // The ground below the wheel, within the suspension's reach; the car's own colliders are not ground.
        public bool GetGroundHit(out WheelHit hit)
        {
            hit = default;
            Rigidbody body = Rigidbody.Above(this);
            if (!Physics.Cast(transform.TransformPoint(center), -transform.up, suspensionDistance + radius, body ? body.transform : null, out RaycastHit ground))
                return false;
            hit.collider = ground.collider;
            hit.point = ground.point;
            hit.normal = ground.normal;
            hit.sidewaysSlip = body ? Vector3.Dot(body.velocity, transform.right) : 0;
            return true;
        }
    }

    public struct JointSpring
    {
        public float spring, damper, targetPosition;
    }

    public struct WheelFrictionCurve
    {
        public float extremumSlip, extremumValue, asymptoteSlip, asymptoteValue, stiffness;
    }

    public struct WheelHit
    {
        public Collider collider;
        public Vector3 point, normal;
        public float sidewaysSlip;
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public Transform transform;
        public Collider collider;
    }

    public class Collision
    {
        public Transform transform;
        public Vector3 relativeVelocity;
    }

    public static class Physics
    {
        public static int defaultSolverIterations = 6;

        /// <summary>
        /// Only box colliders are hit and triggers are always skipped; Unity's Raycast hits every
        /// collider type and, by default, triggers too.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
            => Cast(origin, direction, maxDistance, null, out hitInfo);

        // The nearest non-trigger box of an active object that the ray meets, leaving out those under ignore.
        internal static bool Cast(Vector3 origin, Vector3 direction, float maxDistance, Transform ignore, out RaycastHit hit)
        {
            hit = default;
            direction = direction.normalized;
            foreach (BoxCollider box in Host.Boxes())
            {
                if (box.isTrigger || !box.Meets(origin, direction, maxDistance, out float distance, out Vector3 normal)) continue;
                if (ignore is not null && box.transform.IsChildOf(ignore)) continue;
                maxDistance = distance;
                Rigidbody body = Rigidbody.Above(box);
                hit = new RaycastHit { point = origin + direction * distance, normal = normal, collider = box, transform = body ? body.transform : box.transform };
            }
            return hit.collider is not null;
        }

        // A body whose position has come inside a box outside its own hierarchy hears of it once.
        internal static void Step()
        {
            // Only enter messages go out, only to the body's own scripts, and only its position
            // point is tested; Unity also sends Stay and Exit, tells both objects, and tests the
            // collider shapes.
            foreach (Rigidbody body in Host.Components().OfType<Rigidbody>().ToList())
            {
                var now = Host.Boxes().Where(b => !b.transform.IsChildOf(body.transform) && b.Contains(body.transform.position)).ToHashSet<Collider>();
                foreach (BoxCollider box in now.Except(body.inside).Cast<BoxCollider>().ToList())
                {
                    if (box.isTrigger) Host.Send(body.gameObject, "OnTriggerEnter", box);
                    else
                    {
                        Rigidbody other = Rigidbody.Above(box);
                        Host.Send(body.gameObject, "OnCollisionEnter", new Collision
                        {
                            transform = other ? other.transform : box.transform,
                            relativeVelocity = body.velocity - (other ? other.velocity : Vector3.zero),
                        });
                    }
                }
                body.inside = now;
            }
        }
    }
}
