/*
 * Spins a Rigidbody wheel about its local X axis while an arrow key is held, and passes its spin
 * rate to a material as a clamped motion-blur amount.
 */
using UnityEngine;

public class ExampleWheelController : MonoBehaviour
{
    public float acceleration = 0.0f;
    public Renderer motionVectorRenderer;
    static class Uniforms {
     internal static readonly int _MotionAmount = Shader.PropertyToID("_MotionAmount");
    }
    
    private Rigidbody m_Rigidbody;

    void Start()
    {
        m_Rigidbody = GetComponent<Rigidbody>();
        // Raised above Unity's low default so the wheel can spin fast.
        m_Rigidbody.maxAngularVelocity = 100;
    }

    void Update()
    {
        if(Input.GetKey(KeyCode.UpArrow)){        
          // VelocityChange adds acceleration to the angular velocity each frame regardless of
          // mass; up gives negative X torque.
          m_Rigidbody.AddRelativeTorque( new Vector3(-1*acceleration, 0, 0 ),ForceMode.VelocityChange);
 
        }else if(Input.GetKey(KeyCode.DownArrow)){
              m_Rigidbody.AddRelativeTorque(new Vector3 (1*acceleration, 0, 0),ForceMode.VelocityChange);
        }

        //how much motion is happening
        float uvMotion = -m_Rigidbody.angularVelocity.x/100;

        //Apply motion blur vectors to for wheels.
        if (motionVectorRenderer)
        {
            // For example, an angular velocity of 20 gives -0.2, which passes, while 30 gives
            // -0.3, which clamps to -0.25. Reading material gives this renderer its own material
            // instance.
            motionVectorRenderer.material.SetFloat(Uniforms._MotionAmount,Mathf.Clamp(uvMotion,-.25f,.25f));
        }
        
        
   
    
    }
}
