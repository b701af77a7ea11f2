/*
 * Each physics step pushes the rigidbody back toward upright: it predicts the up axis after
 * rotating by the angular velocity, scaled by stability over speed, and applies torque toward
 * world up.
 */
using UnityEngine;

public class Stabilizer : MonoBehaviour
{
    private Rigidbody carRigidBody;

    public float stability = 0.3f;
    public float speed = 2.0f;

    // Use this for initialization
    private void Start()
    {
        carRigidBody = transform.GetComponent<Rigidbody>();
    }

    private void FixedUpdate()
    {
        Vector3 normalizedEulerAngle =
            Quaternion.AngleAxis(carRigidBody.angularVelocity.magnitude * Mathf.Rad2Deg * stability / speed, carRigidBody.angularVelocity) * transform.up;

        Vector3 direction = Vector3.Cross(normalizedEulerAngle, Vector3.up);

        GetComponent<Rigidbody>().AddTorque(direction * speed * speed);
    }
}
