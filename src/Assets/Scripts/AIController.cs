/*
 * Drives a car each frame from ray sensors and a list of waypoints, writing steering, throttle and
 * brake into the CarController on the same object. Update runs a fixed order: the sensor rays
 * reset and refill the sensor steering and the brake flag, a low-speed timer may switch to
 * reverse, and the sensor steering is clamped. Steering then uses reverse, sensor or waypoint
 * input and advances the waypoint indices, and throttle reads the next waypoints and the steering
 * vector saved by steering. A timer respawns the car when no waypoint is reached in time. Each
 * sensor's debug string colours its gizmo ray.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIController : MonoBehaviour
{
    [Header("Debug sensori")]
    public string sensoreFC = string.Empty;
    public string sensoreFD = string.Empty,
		sensoreFOD = string.Empty,
		sensoreFS = string.Empty,
		sensoreFOS = string.Empty,
		sensoreLD = string.Empty,
		sensoreLS = string.Empty,
		sensoreFCZero = string.Empty;
    /// <summary>
    /// Fetched from this GameObject in Start, then written every frame with steering, throttle and
    /// brake.
    /// </summary>
    private CarController carController;
    private Rigidbody carRigidBody;
    /// <summary>
    /// Local-space vector to the current waypoint, flattened to the car's height; only the waypoint
    /// branch of SetSterzoFromWaypoints updates it, so on sensor or reverse frames
    /// SetGasFrenataFromWaypoints reads the last stored value.
    /// </summary>
    private Vector3 vettoreSterzo;
    private PistaController pistaController;

    /// <summary>
    /// When the flattened distance to the current waypoint drops below this, the index advances and
    /// the respawn timer restarts.
    /// </summary>
    public float distanzaMinimaWaypoint = 10f;
    /// <summary>
    /// Seconds allowed without reaching a waypoint before CheckRespawn moves the car back.
    /// </summary>
    public float attesaRicercaWaypoint = 10f;
    public float altezzaSensori = 0.5f;
    public float lunghezzaSensori = 5f;
    /// <summary>
    /// Shorter reach used only by the rays that look for cars; obstacle rays use lunghezzaSensori
    /// or lunghezzaSensoriLaterali.
    /// </summary>
    public float lunghezzaSensoriAuto = 2f;
    /// <summary>
    /// Distance ahead of the pivot where the front rays start; distanzaSensoriFrontali below shifts
    /// the side-front origins sideways.
    /// </summary>
    public float inizioSensoriFrontali = 5f;
    public float distanzaSensoriFrontali = 5f;
    public float angoloSensoriFrontali = 30f;
    public float lunghezzaSensoriLaterali = 5f;
    /// <summary>
    /// Seconds of speed under 2 before reversing starts; durataRetromarcia is how long reversing
    /// then lasts.
    /// </summary>
    public float attesaRetromarcia = 2f;
    public float durataRetromarcia = 1.5f;
    public float verticalInputRetromarcia = -1f;
    /// <summary>
    /// While reversing, steering is redrawn every frame between this value and its negation.
    /// </summary>
    public float horizontalInputRetromarcia = -1f;
	public float horizontalInput;
	public float verticalInput;
	/// <summary>
	/// Cleared every frame by ControllaSensori; set by the front-centre obstacle ray or by the
	/// sharpest curve band in SetGasFrenataFromWaypoints, then handed to the car as brakeInput.
	/// </summary>
	public bool frenata;
    /// <summary>
    /// Flips the sign of the side-ray car nudges: when true the car steers toward a car alongside,
    /// otherwise away from it.
    /// </summary>
    public bool aggressivo;
    [Space(5)]
    [Header("Waypoints")]
    public int indiceListaWaypoints;
    /// <summary>
    /// Index of the waypoint being steered at; the two following indices wrap to 0 past the end of
    /// the list.
    /// </summary>
    public int indiceWaypointCorrente;
    public int indiceWaypointSuccessivo1;
    public int indiceWaypointSuccessivo2;
    public int indiceWaypointPiuVicino;
    public float distanzaWaypoint;
    /// <summary>
    /// Respawn timer, reset when a waypoint is reached or after a respawn.
    /// </summary>
    public float conteggioRicercaWaypoint;
    public List<Vector3> waypoints;
    [Space(5)]
    [Header("Aree e Sensori")]
    public bool attivaArea;
	/// <summary>
	/// True when any sensor hit this frame; makes steering use horizontalInputSensori instead of
	/// the waypoints.
	/// </summary>
	public bool attivaSensori;
	public float horizontalInputSensori;
    [Space(5)]
    [Header("Retromarcia")]
    public bool inRetromarcia;
    /// <summary>
    /// Shared timer: counts slow time before reversing, then reversing time, and is reset to 0 at
    /// each switch.
    /// </summary>
    public float conteggioRetromarcia;

    /// <summary>
    /// Requires a CarController and a Rigidbody on the same object; Update dereferences both every
    /// frame.
    /// </summary>
    private void Start()
    {
        // Carico riferimenti a CarController, Rigidbody, PistaController
        carController = transform.GetComponent<CarController>();
        carRigidBody = transform.GetComponent<Rigidbody>();
        // Looked up by GameObject name; the null-conditional leaves it null when no object called
        // PistaController exists.
        pistaController = GameObject.Find("PistaController")?.transform.GetComponent<PistaController>();

        // Carico waypoints da pista
        carController.CaricaWaypointsDaPista();
    }

    // Update is called once per frame
    void Update()
    {
        // Sensors run first so attivaSensori and horizontalInputSensori are current when steering
        // reads them.
        ControllaSensori();
        ControllaRetromarcia();

        NormalizzaInput();

		// Steering must precede throttle, which reads vettoreSterzo and the successor indices set
		// here.
		SetSterzoFromWaypoints();

        SetGasFrenataFromWaypoints();

        CheckRespawn();

        // GetGas comes after SetGasFrenataFromWaypoints so the reverse throttle overrides the
        // curve throttle.
        GetGas();
        GetFrenata();
    }

    /// <summary>
    /// Casts up to fifteen rays and sums fixed steering weights into horizontalInputSensori.
    /// Positive means steer right, matching the waypoint steering sign. Example: an obstacle on
    /// both the straight and the angled right rays gives -0.75 - 0.55 = -1.3, later clamped to -1.
    /// </summary>
    private void ControllaSensori()
    {
        RaycastHit hit;
        Vector3 direzioneSensori = transform.TransformDirection(Vector3.forward);
        Vector3 centroSensori = transform.position;
        Vector3 partenzaSensori = transform.position;
        // Rotations about the car's up axis: with the default 30, direzione30 points 30 degrees
        // right of forward and direzione330 30 degrees left.
        Vector3 direzione30 = (Quaternion.AngleAxis(angoloSensoriFrontali, transform.up) * transform.forward);
        Vector3 direzione330 = (Quaternion.AngleAxis(-angoloSensoriFrontali, transform.up) * transform.forward);

        // Centro sensori
        centroSensori.y += altezzaSensori;

        // Reset variabili
        partenzaSensori = centroSensori;
        // Reset each frame so sensor steering and braking reflect only this frame's hits.
        horizontalInputSensori = 0f;
        attivaSensori = false;
        frenata = false;

        sensoreFC = string.Empty;
        sensoreFD = string.Empty;
        sensoreFOD = string.Empty;
        sensoreFS = string.Empty;
        sensoreFOS = string.Empty;
        sensoreLD = string.Empty;
        sensoreLS = string.Empty;
        sensoreFCZero = string.Empty;

        // FRONT CENTER
        partenzaSensori += transform.forward * inizioSensoriFrontali;

        // The front-centre obstacle hit only requests braking and adds no steering; if nothing
        // else fires, the zero check at the end picks a side.
        if (Physics.Raycast(partenzaSensori, direzioneSensori, out hit, lunghezzaSensori) && hit.transform.tag == "Ostacolo")
        {
            sensoreFC = "O";
            attivaSensori = true;
            frenata = true;
        }

        // FRONT DX
        partenzaSensori += transform.right * (distanzaSensoriFrontali);

        if (Physics.Raycast(partenzaSensori, direzioneSensori, out hit, lunghezzaSensori) && hit.transform.tag == "Ostacolo")
        {
            sensoreFD = "O";
            attivaSensori = true;
            // Obstacle ahead on the right steers left by 0.75.
            horizontalInputSensori -= 0.75f;
        }

        // Hits on this car's own Rigidbody are skipped; only Player or AI tags count. Running
        // after the obstacle check, it overwrites "O" with "A" when both rays hit.
        if (Physics.Raycast(partenzaSensori, direzioneSensori, out hit, lunghezzaSensoriAuto) && hit.transform.GetComponent<Rigidbody>() != carRigidBody)
        {
            if (hit.transform.tag == "Player" || hit.transform.tag == "AI")
            {
                sensoreFD = "A";
                attivaSensori = true;
                horizontalInputSensori += 0.25f;
            }
        }

        if (Physics.Raycast(partenzaSensori, direzione30, out hit, lunghezzaSensori) && hit.transform.tag == "Ostacolo")
        {
            sensoreFOD = "O";
            attivaSensori = true;
            // The angled right ray pulls left by a smaller 0.55.
            horizontalInputSensori -= 0.55f;
        }

        if (Physics.Raycast(partenzaSensori, direzione30, out hit, lunghezzaSensoriAuto) && hit.transform.GetComponent<Rigidbody>() != carRigidBody)
        {
            if (hit.transform.tag == "Player" || hit.transform.tag == "AI")
            {
                sensoreFOD = "A";
                attivaSensori = true;
                horizontalInputSensori -= 0.1f;
            }
        }

        // Origin goes back to the raised centre before the left set, which mirrors the right set
        // with opposite obstacle signs.
        partenzaSensori = centroSensori;

        // FRONT SX
        partenzaSensori += transform.forward * inizioSensoriFrontali;
        partenzaSensori -= transform.right * (distanzaSensoriFrontali);

        if (Physics.Raycast(partenzaSensori, direzioneSensori, out hit, lunghezzaSensori) && hit.transform.tag == "Ostacolo")
        {
            sensoreFS = "O";
            attivaSensori = true;
            horizontalInputSensori += 0.75f;
        }

        if (Physics.Raycast(partenzaSensori, direzioneSensori, out hit, lunghezzaSensoriAuto) && hit.transform.GetComponent<Rigidbody>() != carRigidBody)
        {
            if (hit.transform.tag == "Player" || hit.transform.tag == "AI")
            {
                sensoreFS = "A";
                attivaSensori = true;
                horizontalInputSensori += 0.25f;
            }
        }

        if (Physics.Raycast(partenzaSensori, direzione330, out hit, lunghezzaSensori) && hit.transform.tag == "Ostacolo")
        {
            sensoreFOS = "O";
            attivaSensori = true;
            horizontalInputSensori += 0.55f;
        }

        if (Physics.Raycast(partenzaSensori, direzione330, out hit, lunghezzaSensoriAuto) && hit.transform.GetComponent<Rigidbody>() != carRigidBody)
        {
            if (hit.transform.tag == "Player" || hit.transform.tag == "AI")
            {
                sensoreFOS = "A";
                attivaSensori = true;
                horizontalInputSensori += 0.1f;
            }
        }

        // The side rays start at the raised centre with no forward offset; an obstacle within
        // lunghezzaSensoriLaterali pushes 0.25 away, and a car nudges 0.05 in a direction chosen
        // by aggressivo.
        partenzaSensori = centroSensori;

        // LEFT/RIGHT
        if (Physics.Raycast(partenzaSensori, transform.right, out hit, lunghezzaSensoriLaterali) && hit.transform.tag == "Ostacolo")
        {
            sensoreLD = "O";
            attivaSensori = true;
            horizontalInputSensori -= 0.25f;
        }

        if (Physics.Raycast(partenzaSensori, transform.right, out hit, lunghezzaSensoriAuto) && hit.transform.GetComponent<Rigidbody>() != carRigidBody)
        {
            if (hit.transform.tag == "Player" || hit.transform.tag == "AI")
            {
                sensoreLD = "A";
                attivaSensori = true;
                if (aggressivo == true)
                {
                    horizontalInputSensori += 0.05f;
                }
                else
                {
                    horizontalInputSensori -= 0.05f;
                }
            }
        }

        if (Physics.Raycast(partenzaSensori, -transform.right, out hit, lunghezzaSensoriLaterali) && hit.transform.tag == "Ostacolo")
        {
            sensoreLS = "O";
            attivaSensori = true;
            horizontalInputSensori += 0.25f;
        }

        if (Physics.Raycast(partenzaSensori, -transform.right, out hit, lunghezzaSensoriAuto) && hit.transform.GetComponent<Rigidbody>() != carRigidBody)
        {
            if (hit.transform.tag == "Player" || hit.transform.tag == "AI")
            {
                sensoreLS = "A";
                attivaSensori = true;
                if (aggressivo == true)
                {
                    horizontalInputSensori -= 0.05f;
                }
                else
                {
                    horizontalInputSensori += 0.05f;
                }
            }
        }

        // Recupero posizione di partenza dei sensori
        partenzaSensori = centroSensori;

        // Controllo sensore Front Center nuovamente, come workaround
        partenzaSensori += transform.forward * inizioSensoriFrontali;

        // Runs only when the sum is exactly zero: either no steering ray fired or contributions
        // cancelled, for example right obstacle -0.75 and left obstacle +0.75. The result is
        // replaced, not added to.
        if (horizontalInputSensori == 0f)
        {
            // A hit normal whose local x is negative picks -0.5, otherwise +0.5; for example a
            // local normal x of -0.3 gives -0.5.
            if (Physics.Raycast(partenzaSensori, direzioneSensori, out hit, lunghezzaSensori) && hit.transform.tag == "Ostacolo")
            {
                sensoreFCZero = "O";
                attivaSensori = true;

                // Se la normale punta verso sinistra allora devo girare a destra
                if (transform.InverseTransformDirection(hit.normal).x < 0)
                {
                    horizontalInputSensori = -0.5f;
                }
                // Altrimenti devo girare a sinistra
                else
                {
                    horizontalInputSensori = 0.5f;
                }
            }

            // Runs after the obstacle check, so a car hit overwrites that result with the smaller
            // ±0.25.
            if (Physics.Raycast(partenzaSensori, direzioneSensori, out hit, lunghezzaSensoriAuto) && hit.transform.GetComponent<Rigidbody>() != carRigidBody)
            {
                if (hit.transform.tag == "Player" || hit.transform.tag == "AI")
                {
                    sensoreFCZero = "A";
                    attivaSensori = true;

                    // Se la normale punta verso sinistra allora devo girare a destra
                    if (transform.InverseTransformDirection(hit.normal).x < 0)
                    {
                        horizontalInputSensori = -0.25f;
                    }
                    // Altrimenti devo girare a sinistra
                    else
                    {
                        horizontalInputSensori = 0.25f;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Two-phase timer: below speed 2 (Rigidbody velocity units) for attesaRetromarcia seconds
    /// starts reversing, and reversing stops after durataRetromarcia more seconds. With defaults: 2
    /// s stuck, then 1.5 s reverse. Any faster frame before the switch restarts the wait.
    /// </summary>
    private void ControllaRetromarcia()
    {
        if (carRigidBody.velocity.magnitude < 2f && inRetromarcia == false)
        {
            conteggioRetromarcia += Time.deltaTime;
            if (conteggioRetromarcia >= attesaRetromarcia)
            {
                // Aspetto prima di andare in retromarcia negli spazi stretti
                conteggioRetromarcia = 0;
                inRetromarcia = true;
            }
        }
        else if (inRetromarcia == false)
        {
            // Resetto conteggio retromarcia
            conteggioRetromarcia = 0;
        }

        if (inRetromarcia == true)
        {
            // On the frame reverse starts, this block also runs and adds that frame's deltaTime to
            // the reversing time.
            conteggioRetromarcia += Time.deltaTime;
            if (conteggioRetromarcia >= durataRetromarcia)
            {
                conteggioRetromarcia = 0;
                inRetromarcia = false;
            }
        }
    }

    /// <summary>
    /// Only sensor steering needs clamping to [-1, 1]; waypoint steering is x over magnitude and
    /// already lies in that range.
    /// </summary>
    private void NormalizzaInput()
    {
        // Sterzo
        if (horizontalInputSensori > 1)
        {
            horizontalInputSensori = 1;
        }
        else if (horizontalInputSensori < -1)
        {
            horizontalInputSensori = -1;
        }
    }

    /// <summary>
    /// Sets throttle from how far off-axis the upcoming waypoints lie. Each angle is the absolute
    /// local x over the distance, 0 straight ahead and 1 at ninety degrees. Below the approach
    /// speed the nearer successor is used, above it the further one. Three angle bands cut throttle
    /// or go negative when going too fast for the curve.
    /// </summary>
    private void SetGasFrenataFromWaypoints()
    {
        // With no waypoints the throttle is zero, and frenata keeps whatever the sensors set.
        if (waypoints.Count == 0)
        {
            verticalInput = 0f;
            return;
        }

        // Vector to Target (two points)
        Vector3 vettoreWaypoint1 = transform.InverseTransformPoint(new Vector3(waypoints[indiceWaypointSuccessivo1].x, transform.position.y, waypoints[indiceWaypointSuccessivo1].z));
        // Example: a waypoint at local (5, 0, 5) gives 5 / 7.07 ≈ 0.71.
        float direzioneWaypoint1 = (vettoreWaypoint1.x / vettoreWaypoint1.magnitude);

        // Vector to next Target (two points minus one)
        Vector3 vettoreWaypoint2 = transform.InverseTransformPoint(new Vector3(waypoints[indiceWaypointSuccessivo2].x, transform.position.y, waypoints[indiceWaypointSuccessivo2].z));
        float direzioneWaypoint2 = (vettoreWaypoint2.x / vettoreWaypoint2.magnitude);

        // Angoli Waypoint
        float angoloWaypoint1 = Mathf.Abs(direzioneWaypoint1);
        float angoloWaypoint2 = Mathf.Abs(direzioneWaypoint2);

        // Valori di velocità dall'auto
        float kmh = carController.speedKmh;
        float velocitaCurvaDefault = carController.velocitaCurvaDefault;
        float velocitaApproccioCurvaDefault = carController.velocitaApproccioCurvaDefault;
        float velocitaMassimaDefault = carController.maxSpeedKmh;

        // Calcoliamo velocita attese per la curva e diminuiamo anche in base all'angolo
        float velocitaCurva = velocitaCurvaDefault * (1 - angoloWaypoint1);
        float velocitaCurva2 = velocitaCurvaDefault * (1 - angoloWaypoint2);

        // Prendiamo le percentuali di velocita
        float percVelocitaCurva = Mathf.InverseLerp(0, velocitaCurvaDefault, kmh);
        float percVelocitaMassima = Mathf.InverseLerp(0, velocitaMassimaDefault, kmh);


		// Set Minimo Soglie Angoli
	    float sogliaMinAngolo = 0.2f;
        float sogliaMaxAngolo = 0.6f;
        float sogliaMaxAngoloMassimo = 0.9f;

        // Set Gas Iniziali, Ridotti e Minimi
        float gasIniziale = 1f;
        float gasCurva1 = 0.9f;
		float gasCurva2 = 0.7f;
        float gasCurva3 = 0.4f;
		float gasRidotto1 = 0.8f;
        float gasRidotto2 = 0.75f;
		float gasRidotto3 = 0.7f;
	    float gasMinimo1 = -0.1f;
	    float gasMinimo2 = -0.2f;
	    float gasMinimo3 = -0.3f;

        // Inizializzazione variabili per le curve, in base alla presenza del secondo waypoint
        float angoloWaypoint = 0f;
        float velocitaApproccioCurva = 0f;

        // Faster cars judge the curve by the second successor, which lies further ahead.
        if (kmh < velocitaApproccioCurvaDefault)
        {
            angoloWaypoint = angoloWaypoint1;
			velocitaApproccioCurva = velocitaCurva;
        }
        else
        {
            angoloWaypoint = angoloWaypoint2;
			velocitaApproccioCurva = velocitaCurva2;
		}

		// Attivazione GAS e FRENO per CURVE
		if (vettoreSterzo.z > 0)
		{
            verticalInput = gasIniziale;

		    // Up to 30% of top speed the throttle stays full whatever the curve.
		    if (percVelocitaMassima > 0.3f)
		    {
                // CURVA 1
                if (angoloWaypoint >= sogliaMinAngolo && angoloWaypoint <= sogliaMaxAngolo && kmh > velocitaApproccioCurva)
                {
                    verticalInput = gasCurva1 - angoloWaypoint;

                    if (percVelocitaCurva > gasRidotto1)
                    {
                        verticalInput = gasMinimo1;
                    }
                }

                // CURVA 2
                if (angoloWaypoint > sogliaMaxAngolo && angoloWaypoint <= sogliaMaxAngoloMassimo && kmh > velocitaApproccioCurva)
                {
                    verticalInput = gasCurva2 - angoloWaypoint;

                    if (percVelocitaCurva > gasRidotto2)
                    {
                        verticalInput = gasMinimo2;
                    }
                }

                // CURVA 3
                if (angoloWaypoint > sogliaMaxAngoloMassimo && kmh > velocitaApproccioCurva)
                {
                    verticalInput = gasCurva3 - angoloWaypoint;

                    if (percVelocitaCurva > gasRidotto3)
                    {
                        frenata = true;
                        verticalInput = gasMinimo3;
                    }
                }
            }
		}
		else
		{
			// A waypoint beside or behind the car gets half throttle and no curve logic.
			verticalInput = 0.5f;
		}
    }

    /// <summary>
    /// Priority is reverse first, then sensors, then waypoint pursuit; only the last branch
    /// advances the indices, so the respawn timer keeps running during sensor or reverse steering.
    /// </summary>
    void SetSterzoFromWaypoints()
    {
        if (waypoints.Count > 0)
        {
            if (inRetromarcia == true)
            {
                horizontalInput = Random.Range(-horizontalInputRetromarcia, horizontalInputRetromarcia);
            }
            else if (attivaSensori == true)
            {
                horizontalInput = horizontalInputSensori;
            }
            else
            {
                indiceWaypointPiuVicino = carController.indiceWaypointPiuVicino();

                // Jumps forward only when the nearest waypoint is 1 to 5 ahead and both indices
                // are positive, so it never moves backwards or across the lap wrap. Example:
                // current 10, nearest 13 jumps to 13; nearest 17 keeps 10.
                if(indiceWaypointPiuVicino > 0 && indiceWaypointCorrente > 0 && indiceWaypointPiuVicino > indiceWaypointCorrente && indiceWaypointPiuVicino <= indiceWaypointCorrente + 5)
                {
                    indiceWaypointCorrente = indiceWaypointPiuVicino;
                }

                // The waypoint's height is replaced by the car's so slopes affect neither steering
                // nor distance.
                vettoreSterzo = transform.InverseTransformPoint(new Vector3(waypoints[indiceWaypointCorrente].x, transform.position.y, waypoints[indiceWaypointCorrente].z));
                horizontalInput = vettoreSterzo.x / vettoreSterzo.magnitude;
                distanzaWaypoint = vettoreSterzo.magnitude;

                if (vettoreSterzo.magnitude < distanzaMinimaWaypoint)
                {
                    // Reaching a waypoint is the only thing besides a respawn that resets the
                    // respawn timer.
                    indiceWaypointCorrente++;
                    conteggioRicercaWaypoint = 0f;
                }

                // Controlliamo che non si sia superata la lunghezza della lista
                if (indiceWaypointCorrente > waypoints.Count - 1)
                {
                    indiceWaypointCorrente = 0;
                }

                indiceWaypointSuccessivo1 = indiceWaypointCorrente + 1;

                // Controlliamo che non si sia superata la lunghezza della lista
                if (indiceWaypointSuccessivo1 > waypoints.Count - 1)
                {
                    indiceWaypointSuccessivo1 = 0;
                }

                indiceWaypointSuccessivo2 = indiceWaypointSuccessivo1 + 1;

                // Controlliamo che non si sia superata la lunghezza della lista
                if (indiceWaypointSuccessivo2 > waypoints.Count - 1)
                {
                    indiceWaypointSuccessivo2 = 0;
                }
            }
        }
        else
        {
            horizontalInput = 0f;
        }

        // Aggiungiamo randomizzazione allo sterzo, per diminuire un poco prestazioni AI, in contemporanea a sensori.
        horizontalInput = horizontalInput + Random.Range(-0.05f, 0.05f);

        // Passiamo i calcoli direttamente all'auto
        carController.horizontalInput = horizontalInput;
    }

    /// <summary>
    /// Counts frames' time while waypoints exist; after attesaRicercaWaypoint seconds (10 by
    /// default) without reaching one, the car respawns at the waypoint before the current one, or
    /// at 0 when the index is 0, and reversing is cancelled.
    /// </summary>
    private void CheckRespawn()
    {
        if (waypoints.Count > 0)
        {
            conteggioRicercaWaypoint += Time.deltaTime;
            if (conteggioRicercaWaypoint >= attesaRicercaWaypoint)
            {
                conteggioRicercaWaypoint = 0;

                if (indiceWaypointCorrente < 1)
                {
                    carController.Respawn(0);
                }
                else
                {
                    carController.Respawn(indiceWaypointCorrente - 1);
                }

                inRetromarcia = false;
            }
        }
    }

    /// <summary>
    /// While reversing, verticalInputRetromarcia (-1 by default) replaces the curve throttle.
    /// </summary>
    private void GetGas()
    {
        if (inRetromarcia == true)
        {
            verticalInput = verticalInputRetromarcia;
        }

        carController.verticalInput = verticalInput;
    }
    /// <summary>
    /// The brake flag comes from the front-centre obstacle ray or the sharpest curve band.
    /// </summary>
    private void GetFrenata()
    {
        carController.brakeInput = frenata;
    }

    /// <summary>
    /// Draws the waypoint lines only when the index is above 0, then redraws every sensor ray from
    /// the same origins as ControllaSensori, so any change to the ray layout must be repeated here.
    /// Rays are drawn at obstacle length even where the car rays are shorter.
    /// </summary>
    void OnDrawGizmos()
    {
        if (indiceWaypointCorrente > 0)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawSphere(transform.position + new Vector3(0f, 2f, 0f), 0.25f);
            Gizmos.DrawWireSphere(transform.position + new Vector3(0f, 2f, 0f), 0.25f);

            // Waypoints Gizmos
            Gizmos.color = Color.cyan;
            // Cyan line to the current waypoint, green to the next, both raised 3 units.
            Gizmos.DrawLine(transform.position + new Vector3(0f, altezzaSensori, 0f), waypoints[indiceWaypointCorrente] + new Vector3(0f, 3f, 0f));
            Gizmos.color = Color.green;
            Gizmos.DrawLine(transform.position + new Vector3(0f, altezzaSensori, 0f), waypoints[indiceWaypointSuccessivo1] + new Vector3(0f, 3f, 0f));
        }

        // Sensori Gizmos
        Vector3 direzioneSensori = transform.TransformDirection(Vector3.forward);
        Vector3 centroSensori = transform.position;
        Vector3 partenzaSensori = transform.position;
        Vector3 direzione30 = (Quaternion.AngleAxis(angoloSensoriFrontali, transform.up) * transform.forward);
        Vector3 direzione330 = (Quaternion.AngleAxis(-angoloSensoriFrontali, transform.up) * transform.forward);

        // Centro sensori
        centroSensori.y += altezzaSensori;

        // Centro Centro
        partenzaSensori = centroSensori;
        Gizmos.color = getColoreFromStringaSensore(sensoreFC);
        partenzaSensori += (transform.forward * inizioSensoriFrontali);
        Vector3 dir = (direzioneSensori * lunghezzaSensori);
        Gizmos.DrawRay(partenzaSensori, dir); // FRONT CENTER
        // The zero-fallback result is drawn over the same front-centre ray with its own colour
        // set.
        Gizmos.color = getColoreFromStringaSensore(sensoreFCZero, true);
		dir = (direzioneSensori * lunghezzaSensori);
		Gizmos.DrawRay(partenzaSensori, dir); // FRONT CENTER

        // Destra
	    Gizmos.color = getColoreFromStringaSensore(sensoreFD);
	    partenzaSensori += (transform.right * distanzaSensoriFrontali);
		dir = (direzioneSensori * lunghezzaSensori);
		Gizmos.DrawRay(partenzaSensori, dir); //FRONT OUTSIDE DX
		Gizmos.color = getColoreFromStringaSensore(sensoreFOD);
		dir = (direzione30 * lunghezzaSensori);
		Gizmos.DrawRay(partenzaSensori, dir); //30°

        //Sinistra
	    Gizmos.color = getColoreFromStringaSensore(sensoreFS);
	    partenzaSensori = centroSensori;
	    partenzaSensori += (transform.forward * inizioSensoriFrontali);
	    partenzaSensori -= (transform.right * distanzaSensoriFrontali);
		dir = (direzioneSensori * lunghezzaSensori);
		Gizmos.DrawRay(partenzaSensori, dir); //FRONT OUTSIDE SX
	    Gizmos.color = getColoreFromStringaSensore(sensoreFOS);
		dir = (direzione330 * lunghezzaSensori);
		Gizmos.DrawRay(partenzaSensori, dir); //330°

        // Laterali
	    Gizmos.color = getColoreFromStringaSensore(sensoreLD);
	    partenzaSensori = centroSensori;
	    dir = (transform.right * lunghezzaSensoriLaterali);
		Gizmos.DrawRay(partenzaSensori, dir); // RIGHT
	    Gizmos.color = getColoreFromStringaSensore(sensoreLS);
		dir = (-transform.right * lunghezzaSensoriLaterali);
		Gizmos.DrawRay(partenzaSensori, dir); // LEFT
	}

	/// <summary>
	/// Maps "O" to yellow and "A" to cyan, or to red and magenta for the zero-fallback sensor; any
	/// other string gives white.
	/// </summary>
	private Color getColoreFromStringaSensore(string stringaSensore, bool sensoreZero = false)
	{
		Color resultingColor = Color.white;

		if (stringaSensore == "O")
		{
			resultingColor = Color.yellow;
			if (sensoreZero == true)
			{
				resultingColor = Color.red;
			}
		}

		if (stringaSensore == "A")
		{
			resultingColor = Color.cyan;
			if (sensoreZero == true)
			{
				resultingColor = Color.magenta;
			}
		}

		return resultingColor;
	}
}
