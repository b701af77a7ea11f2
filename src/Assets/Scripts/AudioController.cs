using System;
using UnityEngine;

/// <summary>
/// Pitch range of one gear. It is interpolated from giriMinimi to giriMassimi as speed rises within
/// the gear.
/// </summary>
[Serializable]
public class Marcia
{
	public float giriMinimi = 0.4f;
	public float giriMassimi = 1.5f;
}

public class AudioController : MonoBehaviour
{
	public AudioSource engineAudio;
	public AudioSource impactSoundAudio;
	public AudioClip[] impactSounds;
	
	public float impactThreshold = 1f;
	public float idlePitch = 0.7f; 
	public float fullAccelPitch = 1.2f;
	public float fullReversePitch = -1.1f;
	public float rateOfPitchChange = 0.012f;

	private int whichCue;
	private Rigidbody myRigidbody;
	private CarController myCarController;
    private float carSpeed;

    public Marcia[] Marce;
    private int marciaAttuale;
    
    private float percVelocita;
    private float verticalInput;
    private float tempEngineAudioPitch;
    private PistaController pistaController;

    void Start()
    {
        // Carico riferimento esplicito a PistaController
        pistaController = GameObject.Find("PistaController")?.transform.GetComponent<PistaController>();

        // Carico riferimenti auto
        myRigidbody = transform.GetComponent<Rigidbody>();
        myCarController = transform.GetComponent<CarController>();

        if (engineAudio != null)
        {
            // Disattiviamo avviamento automatico
            engineAudio.playOnAwake = false;

            // Attiviamo loop
            engineAudio.loop = true;
        }
    }

    /// <summary>
    /// Only obstacles and cars trigger an impact sound, and only above impactThreshold relative
    /// speed.
    /// </summary>
    void OnCollisionEnter(Collision otherCollider)
    {
        // Se il tag è Ostacolo o Player o AI ...
        if (otherCollider.transform.tag == "Ostacolo" || otherCollider.transform.tag == "Player" || otherCollider.transform.tag == "AI")
        {
            // ... e la velocità di collisione è superiore a quella settata ...
            if (otherCollider.relativeVelocity.magnitude > impactThreshold)
            {
                // ... generiamo un audio a caso per l'impatto ...
                whichCue = UnityEngine.Random.Range(0, impactSounds.Length);

                // ... e facciamo partire l'audio dell'impatto.
                impactSoundAudio.PlayOneShot(impactSounds[whichCue]);
            }
        }
        
    }

    /// <summary>
    /// The speed is sampled in the physics step and read by CheckGears in Update.
    /// </summary>
    private void FixedUpdate()
    {
        if (myRigidbody != null)
        {
            carSpeed = myCarController.speed;
        }
    }

	void Update ()
	{
		// Se siamo sulla macchina seguita inizialmente, il suono di default sarò quello maggiore rispetto alle AI
		if (pistaController)
		{
			// The followed car plays at full volume and the others at half. The Doppler level is
			// the same for both.
			if (transform.gameObject == pistaController.autoAttiva)
			{
				engineAudio.volume = 1f;
				impactSoundAudio.volume = 1f;
				engineAudio.dopplerLevel = 0.3f;
				impactSoundAudio.dopplerLevel = 0.3f;
			}
			else
			{
				engineAudio.volume = 0.5f;
				impactSoundAudio.volume = 0.5f;
				engineAudio.dopplerLevel = 0.3f;
				impactSoundAudio.dopplerLevel = 0.3f;
			}
		}

        // Prendiamo il vertical input dall'auto
        verticalInput = myCarController.verticalInput;

        // Controlliamo i valori di vertical input, per impostare pitch del suono
        if (verticalInput == 0) // Se siamo fermi / folle
        {
            // MoveTowards changes the pitch by at most rateOfPitchChange per frame.
            // tempEngineAudioPitch still holds the previous frame's gear value, and 0 on the first
            // frame.
            engineAudio.pitch = Mathf.MoveTowards(engineAudio.pitch, idlePitch * tempEngineAudioPitch * 1.35f, rateOfPitchChange);
        }
        else if (verticalInput > 0) // Se siamo in acceleratore
        {
            engineAudio.pitch = Mathf.MoveTowards(engineAudio.pitch, fullAccelPitch * tempEngineAudioPitch, rateOfPitchChange);
        }
        else if (verticalInput < 0) // Se stiamo frenando o andando in retromarcia / reverse
        {
            engineAudio.pitch = Mathf.MoveTowards(engineAudio.pitch, fullReversePitch * tempEngineAudioPitch,rateOfPitchChange);
        }

        CheckGears();
    }

    /// <summary>
    /// Splits the speed range into Marce.Length + 1 equal bands. With 4 gears each band is 20%:
    /// gear 1 covers (0, 20] and gear 4 covers (60, 80]. At 0 or above 80%, no band matches, so the
    /// previous gear and pitch are kept.
    /// </summary>
    private void CheckGears()
    {
        // Calcoliamo la percentuale di velocita, tra 0% e 100%
        percVelocita = (carSpeed / myCarController.maxSpeed) * 100;

        float rangeMin = 0;
        int stepMarcia = 1;
        float step = 100f / (Marce.Length + 1);
        foreach (Marcia marciaTemp in Marce)
        {
            // Definiamo in quale marcia andare, e settiamo la partenza del pitch
            if (percVelocita > rangeMin && percVelocita <= rangeMin + step)
            {
                // t = speed / gear number * 0.05, clamped by Lerp. Speed 10 in gear 2 gives 0.25.
                tempEngineAudioPitch = Mathf.Lerp(marciaTemp.giriMinimi, marciaTemp.giriMassimi, (carSpeed / stepMarcia) * 0.05f);
                marciaAttuale = stepMarcia;
            }

            rangeMin += step;
            stepMarcia += 1;
        }

        // Settiamo marcia attuale per CarController
        myCarController.marcia = marciaAttuale;
    }
}
