using UnityEngine;

/**
    <summary>
        Project:    		DemoRacerKit
        Script:     		CarFXController
        Description: 		This script defines the functioning of tyre particle effects.
                            To set the effect on the tyre use the WheelCollider component (eg CarController).
    </summary>
 */
public class CarFXController : MonoBehaviour
{
    /// <summary>
    /// One particle system per surface type, chosen by the ground under each tyre.
    /// </summary>
    [Space(5)]
    public ParticleSystem asphaltParticleFX;

    public ParticleSystem grassParticleFX;
    public ParticleSystem iceParticleFX;
    public ParticleSystem snowParticleFX;
    public ParticleSystem sandParticleFX;
    public ParticleSystem dirtParticleFX;
}
