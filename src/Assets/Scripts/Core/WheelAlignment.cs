/*
 * Keeps a visible wheel model in step with its WheelCollider and produces the wheel's skid marks,
 * surface particles and slip sound. Awake looks up the collider and audio source by the wheel's
 * object name under the car root, two levels up. Start fetches the car's Rigidbody, CarController
 * and CarFXController and clones one particle system per surface as children of the wheel. Each
 * FixedUpdate places the model on the ground, spins and steers it from the collider, and then
 * reads the ground hit. The hit's tag picks the surface, and sideways slip against CarController's
 * limits decides on marks, particles and sound.
 */
using UnityEngine;

public class WheelAlignment : MonoBehaviour {

	public WheelCollider colliderRotazione;
	/// <summary>
	/// True in any step where the ground tag differs from the previous step's; it forces the slip
	/// clip to restart with the new surface's sound.
	/// </summary>
	public bool tipoSuperficeCambiato;
	
	[Space(5)]
	public WheelCollider correspondingCollider;
	
	/// <summary>
	/// Clones made in Start from CarFXController's prefabs. They stay null when that controller is
	/// missing, and EmitParticleSystem skips null systems.
	/// </summary>
	[Space(5)]
	private ParticleSystem asphaltParticleFX;
	private ParticleSystem grassParticleFX;
	private ParticleSystem iceParticleFX;
	private ParticleSystem snowParticleFX;
	private ParticleSystem sandParticleFX;
	private ParticleSystem dirtParticleFX;

	[Space(5)]
	public AudioClip asphaltSkidSound;
	public AudioClip dirtSkidSound;
	public AudioClip grassSkidSound;
	public AudioClip waterSkidSound;
	
	[Space(5)]
	public float grassSlipVolume = 1f;
	public float dirtSlipVolume = 1f;
	public float asphaltSlipVolume = 1f;
	public float waterSlipVolume = 1f;

	[Space(5)]
	public AudioSource wheelSlipAudio;
	
	private Transform tempSkidTrail;
	
	[Space(5)]
	public float larghezzaSkidmarks = 0.35f;
	[Space(5)]
	public bool visualizzaSterzata = true;
	public bool riposizionaModelRuota = true;
	
	[Space(5)]
	public string tipoSuperfice = string.Empty;
	public string vecchioTipoSuperfice = string.Empty;
	
	/// <summary>
	/// Accumulated spin angle around the wheel's X axis, in degrees; it grows without wrapping.
	/// </summary>
	private float rotationValue;
	
	private Rigidbody myRigidbody;
	private CarController myCarController;
	private CarFXController myCarFXController;
	private float carSpeed;
	
	private float slideSpeed;
	private float forwardSlideSpeed;
	private bool slide;

	/// <summary>
	/// Scales slip volume: 1 on the player's wheels, 0.5 on all others.
	/// </summary>
	private float fattoreWheelSlipSound = 1f;
	/// <summary>
	/// rpm × 2 degrees per second: at 60 rpm the model turns 120°/s, a third of the true 360°/s.
	/// </summary>
	private float fattoreRotazione = 2f;
	
	/// <summary>
	/// Index returned by Skidmarks.AddSkidMark and passed back on the next mark; set to -1 whenever
	/// a step lays no mark.
	/// </summary>
	private int lastSkid;
	private Skidmarks skidmarks;

	private RaycastHit hit;
	private Vector3 colliderCenterPoint;

	private void Awake() {
		
		// Bisogna estrarre l'id del Wheelslip Audio in base al nome del GameObject a cui è assegnato
		if (wheelSlipAudio == null) {
			// Each of the four slots is reached by two names; any other name leaves wheelSlipAudio
			// null and the wheel silent.
			switch (transform.name) {
				case "ruota_adx":
				case "ruota_a":
					wheelSlipAudio = transform.parent.parent.Find("Audio/WheelSlipAudio ADX").GetComponent<AudioSource>();
					break;
				case "ruota_asx":
				case "ruota_a_fake":
					wheelSlipAudio = transform.parent.parent.Find("Audio/WheelSlipAudio ASX").GetComponent<AudioSource>();
					break;
				case "ruota_pdx":
				case "ruota_p":
					wheelSlipAudio = transform.parent.parent.Find("Audio/WheelSlipAudio PDX").GetComponent<AudioSource>();
					break;
				case "ruota_psx":
				case "ruota_p_fake":
					wheelSlipAudio = transform.parent.parent.Find("Audio/WheelSlipAudio PSX").GetComponent<AudioSource>();
					break;
			}
		}

		// Checks this wheel object's own tag; doppler is switched off only on the player's wheels.
		if (transform.gameObject.tag == "Player") {
			if (wheelSlipAudio != null) {
				wheelSlipAudio.dopplerLevel = 0f;
			}
			fattoreWheelSlipSound = 1f;
		} else {
			fattoreWheelSlipSound = 0.5f;
		}
		
		// Uses the same name table as the audio lookup above, but FixedUpdate cannot run without
		// this collider, so a wheel with another name needs it assigned in the inspector.
		if (correspondingCollider == null) {
			switch (transform.name) {
				case "ruota_adx":
				case "ruota_a":
					correspondingCollider = transform.parent.parent.Find("WheelColliders/WheelCollider ADX").GetComponent<WheelCollider>();
					break;
				case "ruota_asx":
				case "ruota_a_fake":
					correspondingCollider = transform.parent.parent.Find("WheelColliders/WheelCollider ASX").GetComponent<WheelCollider>();
					break;
				case "ruota_pdx":
				case "ruota_p":
					correspondingCollider = transform.parent.parent.Find("WheelColliders/WheelCollider PDX").GetComponent<WheelCollider>();
					break;
				case "ruota_psx":
				case "ruota_p_fake":
					correspondingCollider = transform.parent.parent.Find("WheelColliders/WheelCollider PSX").GetComponent<WheelCollider>();
					break;
			}
		}
	}
	
	private void Start () {
		myRigidbody = transform.parent.parent.GetComponent<Rigidbody>();
		myCarController = transform.parent.parent.GetComponent<CarController>();
		
		// Uses the first Skidmarks found in the scene; without one, no marks are drawn.
		if (FindObjectOfType(typeof(Skidmarks))) {
			skidmarks = FindObjectOfType(typeof(Skidmarks)) as Skidmarks;
		}

		myCarFXController = transform.parent.parent.GetComponent<CarFXController>();
		
		if (myCarFXController) {
			// Each clone is parented to the wheel and stopped at once, so it only emits through
			// EmitParticleSystem.
			asphaltParticleFX = Instantiate<ParticleSystem>(myCarFXController.asphaltParticleFX, transform.position, Quaternion.identity, transform);
			grassParticleFX = Instantiate<ParticleSystem>(myCarFXController.grassParticleFX, transform.position, Quaternion.identity, transform);
			iceParticleFX = Instantiate<ParticleSystem>(myCarFXController.iceParticleFX, transform.position, Quaternion.identity, transform);
			snowParticleFX = Instantiate<ParticleSystem>(myCarFXController.snowParticleFX, transform.position, Quaternion.identity, transform);
			sandParticleFX = Instantiate<ParticleSystem>(myCarFXController.sandParticleFX, transform.position, Quaternion.identity, transform);
			dirtParticleFX = Instantiate<ParticleSystem>(myCarFXController.dirtParticleFX, transform.position, Quaternion.identity, transform);

			asphaltParticleFX.Stop();
			grassParticleFX.Stop();
			iceParticleFX.Stop();
			snowParticleFX.Stop();
			sandParticleFX.Stop();
			dirtParticleFX.Stop();

		} else {
			Debug.Log("CarFXController non trovato");
		}
	}
	
	private void FixedUpdate () {
		
		colliderCenterPoint = correspondingCollider.transform.TransformPoint(correspondingCollider.center);

			if (myRigidbody != null) {
				carSpeed = myCarController.speed;
			}

			if (riposizionaModelRuota) {
				// The ray length, suspension travel plus radius, reaches the lowest point the tyre
				// can touch. On a hit the model's centre sits one radius above the contact: a hit
				// at y = 0 with radius 0.35 puts it at y = 0.35 along the collider's up.
				if (Physics.Raycast(colliderCenterPoint, -correspondingCollider.transform.up, out hit, correspondingCollider.suspensionDistance + correspondingCollider.radius)) {
					transform.position = hit.point + (correspondingCollider.transform.up * correspondingCollider.radius);
				} else {
					// With no ground in reach, the wheel hangs at full suspension extension.
					transform.position = colliderCenterPoint - (correspondingCollider.transform.up * correspondingCollider.suspensionDistance);
				}
			}
			
			// Se non è stato forzato un collider per la rotazione
			if (colliderRotazione == null) {
				if (visualizzaSterzata) {
					// The steer angle is applied as yaw and rotationValue as pitch; rotationValue
					// is advanced only after being applied, so this step shows last step's spin.
					transform.rotation = correspondingCollider.transform.rotation * Quaternion.Euler(rotationValue, correspondingCollider.steerAngle, 0f);
					rotationValue += correspondingCollider.rpm * fattoreRotazione * Time.deltaTime;
				}else {
					transform.rotation = correspondingCollider.transform.rotation * Quaternion.Euler(rotationValue, 0f, 0f);
					rotationValue += correspondingCollider.rpm * fattoreRotazione * Time.deltaTime;
				}
			}else {
				// When colliderRotazione is set, it replaces correspondingCollider as the source
				// of frame, steer and rpm, while position still follows correspondingCollider.
				if (visualizzaSterzata) {
					transform.rotation = colliderRotazione.transform.rotation * Quaternion.Euler(rotationValue, colliderRotazione.steerAngle, 0f);
					rotationValue += colliderRotazione.rpm * fattoreRotazione * Time.deltaTime;
				}else {
					transform.rotation = colliderRotazione.transform.rotation * Quaternion.Euler(rotationValue, 0f, 0f);
					rotationValue += colliderRotazione.rpm * fattoreRotazione * Time.deltaTime;
				}
			}

			WheelHit CorrespondingGroundHit;
			
			// collider stays null when the tyre is airborne, which leads to the final branch that
			// silences the audio.
			correspondingCollider.GetGroundHit(out CorrespondingGroundHit);
			
			if (CorrespondingGroundHit.collider != null) {
				tipoSuperfice = CorrespondingGroundHit.collider.tag;

				slideSpeed = Mathf.Abs(CorrespondingGroundHit.sidewaysSlip);
				// Forward slip is held at 0, so with a positive limiteForwardSlideSpeed only
				// sideways slip can start a slide.
				forwardSlideSpeed = 0f;


				// Example: with limiteSlideSpeed 0.3, a sidewaysSlip of -0.4 gives slideSpeed 0.4
				// and a slide, and 0.2 ends it. With positive limits the second test holds
				// whenever the first fails, so the slide state never carries over between steps.
				if (slideSpeed >= myCarController.limiteSlideSpeed || forwardSlideSpeed >= myCarController.limiteForwardSlideSpeed) {
					slide = true;
				} else if(slideSpeed <= myCarController.limiteSlideSpeed && slideSpeed > (myCarController.limiteSlideSpeed * -1f) && forwardSlideSpeed <= myCarController.limiteForwardSlideSpeed && forwardSlideSpeed > (myCarController.limiteForwardSlideSpeed * -1f)){
					slide = false;
				}

				if (slide) {
					// Water and Ice lay no marks, and lastSkid is reset there.
					if (skidmarks != null && CorrespondingGroundHit.collider != null && tipoSuperfice != "Water" && tipoSuperfice != "Ice") {
						// Places the mark where the contact will be one physics step later at the
						// current velocity.
						Vector3 skidPos = CorrespondingGroundHit.point + myRigidbody.velocity * (Time.fixedDeltaTime);
						// Opacity grows with speed up to 0.5: half of maxSpeed gives 0.25, and
						// InverseLerp clamps anything above maxSpeed.
						float skidmarkOpacity = Mathf.InverseLerp(0f, myCarController.maxSpeed, myCarController.speed) / 2f;

						lastSkid = skidmarks.AddSkidMark(skidPos, CorrespondingGroundHit.normal, skidmarkOpacity, lastSkid, larghezzaSkidmarks);
						
					}else {
						lastSkid = -1;
					}

					if (CorrespondingGroundHit.collider != null && tipoSuperfice == "Asphalt") {
						EmitParticleSystem(asphaltParticleFX, CorrespondingGroundHit.point, 1);
					}

					if (CorrespondingGroundHit.collider != null && tipoSuperfice == "Ice") {
						EmitParticleSystem(iceParticleFX, CorrespondingGroundHit.point, 1);
					}


				}else {
					lastSkid = -1;
				}

				// Dirt, Grass, Sand and Snow emit whenever speed is above 1, whether or not the
				// wheel slides; Asphalt and Ice particles need a slide.
				if (carSpeed > 1) {
					if (CorrespondingGroundHit.collider != null && tipoSuperfice == "Dirt") {
						EmitParticleSystem(dirtParticleFX, CorrespondingGroundHit.point, 1);
					}

					if (CorrespondingGroundHit.collider != null && tipoSuperfice == "Grass") {
						EmitParticleSystem(grassParticleFX, CorrespondingGroundHit.point, 1);
					}

					if (CorrespondingGroundHit.collider != null && tipoSuperfice == "Sand") {
						EmitParticleSystem(sandParticleFX, CorrespondingGroundHit.point, 1);
					}

					if (CorrespondingGroundHit.collider != null && tipoSuperfice == "Snow") {
						EmitParticleSystem(snowParticleFX, CorrespondingGroundHit.point, 1);
					}
				}


				// Compared against the previous step's tag before it is overwritten. The first
				// grounded step compares against the empty initial value, so it counts as a
				// change.
				tipoSuperficeCambiato = false;

				if (tipoSuperfice != vecchioTipoSuperfice) {
					tipoSuperficeCambiato = true;
				}

				vecchioTipoSuperfice = tipoSuperfice;


				// Asphalt sound plays only during a slide, Grass, Water and Dirt play above speed
				// 0.5, and any other tag leaves the current clip as it is.
				if (wheelSlipAudio != null) {
					if (tipoSuperfice == "Asphalt") {
						// A change of surface starts the asphalt clip even without a slide; the
						// next step stops it if there is still no slide.
						if((slide && !wheelSlipAudio.isPlaying) || tipoSuperficeCambiato) {
							wheelSlipAudio.volume = asphaltSlipVolume * fattoreWheelSlipSound;
							wheelSlipAudio.clip = asphaltSkidSound;
							wheelSlipAudio.Play();
						}else if (!slide) {
							wheelSlipAudio.volume = 0f;
							wheelSlipAudio.Stop();
						}
					}


					if (tipoSuperfice == "Grass" || tipoSuperfice == "Water" || tipoSuperfice == "Dirt") {

						if (carSpeed > 0.5f) {
							if(!wheelSlipAudio.isPlaying || tipoSuperficeCambiato) {

								if (tipoSuperfice == "Dirt") {
									wheelSlipAudio.volume = dirtSlipVolume * fattoreWheelSlipSound;
									wheelSlipAudio.clip = dirtSkidSound;
									wheelSlipAudio.Play();
								}

								if (tipoSuperfice == "Grass") {
									wheelSlipAudio.volume = grassSlipVolume * fattoreWheelSlipSound;
									wheelSlipAudio.clip = grassSkidSound;
									wheelSlipAudio.Play();
								}

								if (tipoSuperfice == "Water") {
									wheelSlipAudio.volume = waterSlipVolume * fattoreWheelSlipSound;
									wheelSlipAudio.clip = waterSkidSound;
									wheelSlipAudio.Play();
								}
							}
						}else {
							wheelSlipAudio.volume = 0f;
							wheelSlipAudio.Stop();
						}
					}
				}
			} else if (wheelSlipAudio != null) {
				wheelSlipAudio.volume = 0f;
				wheelSlipAudio.Stop();
			}
	}

	private int timeStepCounter = 0;
	public int timeStepIncrement = 1;

	/// <summary>
	/// Moves the wheel's own clone to the contact point and emits count particles; a null system
	/// does nothing.
	/// </summary>
	private void EmitParticleSystem(ParticleSystem ps, Vector3 posizione, int count = 1) {
		if (ps) {
			ps.transform.position = posizione;
			ps.Emit(count);
		}
	}
}
