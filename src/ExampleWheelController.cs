/*
 * Spins a rigidbody wheel with the arrow keys and passes its spin rate to a shader property for a
 * motion effect.
 */
using UnityEngine;

public class ExampleWheelController : MonoBehaviour
{
    public float acceleration;
    public Renderer motionVectorRenderer;

    private Rigidbody m_Rigidbody;

    void Start()
    {
        m_Rigidbody = GetComponent<Rigidbody>();
        // The raised cap lets the wheel spin up to 100 rad/s.
        m_Rigidbody.maxAngularVelocity = 100f;
    }

    void Update()
    {
        if (Input.GetKey(KeyCode.UpArrow))
        {
            m_Rigidbody.AddRelativeTorque(new Vector3(-1f * acceleration, 0f, 0f), ForceMode.Acceleration);
        }
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            m_Rigidbody.AddRelativeTorque(new Vector3(1f * acceleration, 0f, 0f), ForceMode.Acceleration);
        }

        // A spin of -40 rad/s about x gives 0.4, which is clamped to 0.25 below.
        float amt = -m_Rigidbody.angularVelocity.x / 100f;

        // Just apply it to the top material to hide the seam
        if (motionVectorRenderer)
        {
            motionVectorRenderer.material.SetFloat(Uniforms._MotionAmount, Mathf.Clamp(amt, -0.25f, 0.25f));
        }
    }

    static class Uniforms
    {
        /// <summary>
        /// Caches the shader property ID once.
        /// </summary>
        internal static readonly int _MotionAmount = Shader.PropertyToID("_MotionAmount");
    }
}
