/*
 * Drives a WheelCollider car and tracks its race progress, and ComportamentoSuperfice entries
 * scale grip by the tag of the ground under each wheel. Start finds the track controller, sets up
 * the suspension, and loads checkpoints and randomly offset waypoints. Update stores player axes
 * when input is enabled. FixedUpdate then sets friction, handles a flip respawn, advances timers
 * and, unless paused, turns the stored inputs into steering, torque, brakes and downforce.
 * Checkpoint triggers count only in index order, and crossing index 0 closes a lap. After the last
 * lap a result row is posted, and a player car passes to its AIController.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pairs a ground collider tag with a factor that getGripTipoSuperfice multiplies into all four
/// default grip stiffnesses. It is serializable so the list can be edited in the Inspector.
/// </summary>
[System.Serializable]
public class ComportamentoSuperfice
{
    /// <summary>
    /// Compared by exact string equality against the tag of the collider under a wheel.
    /// </summary>
    public string tagSuperfice;
    /// <summary>
    /// A value of 1 keeps the default grip, while 0.2 turns a front side grip of 1.2 into 0.24.
    /// </summary>
    public float fattoreGrip;
}

/**
    <summary>
        Project:    		DemoRacerKit
        Script:     		CarController
        Description: 		This script defines the functioning of the car
        Movement & 			It makes use of WheelColliders to set wheel positions and acceleration
        Wheel Colliders		functioning. Acceleration amount is defined with the verticalInput var.
    </summary>
 */
public class CarController : MonoBehaviour
{

    private GameObject gasButton;

    private GameObject brakeButton;
    private GameObject leftTurnButton;
    private GameObject rightTurnButton;
    private AIController myAIController;
    private DatiAuto datiAuto;
    private Rigidbody carRigidBody;
    private PistaController pistaController;                    // PistaController controllore della pista che si utilizza

    private CheckpointController checkpointController;          // checkpoint toccato

    /// <summary>
    /// Written into the results row next to the car name when this car finishes.
    /// </summary>
    public string nomePilota = string.Empty;


    ///////////////////////////////////////////////////////////////////////
    //---------------------------------------------------------------------/
    //                        Trazione e frenata                           /
    //---------------------------------------------------------------------/
    ///////////////////////////////////////////////////////////////////////
    [Header("Trazione e frenata")]
    public bool trazioneAnteriore = true;


    /// <summary>
    /// Independent of trazioneAnteriore: with both true, CheckMotor gives the same torque to all
    /// four wheels, and with both false no wheel is driven.
    /// </summary>
    public bool trazionePosteriore = false;

    [Space(5)]
    public bool frenoAnteriore = true;

    /// <summary>
    /// Also selects which axle gets the heavier brake share in CheckBrakes, and which side grip the
    /// handbrake lowers in getGripTipoSuperfice.
    /// </summary>
    public bool frenoPosteriore = true;

    /// <summary>
    /// Cap in km/h. Awake divides it by conversioneKmh into maxSpeed, and CheckMotor cuts torque
    /// once the measured speed reaches it.
    /// </summary>
    [Header("Dati performance")]
    [Range(20, 250)]
    public float maxSpeedKmh = 100;

    /// <summary>
    /// Scaled by input, by 10 and by the gear factor in CheckMotor: 600 × 1 × 10 × 1.5 gives 9000
    /// in first gear.
    /// </summary>
    [Range(0, 2000)]
    public float engineTorque = 600.0f;

    /// <summary>
    /// Multiplied by 10 for full brake torque and by 5 for the lighter axle, so 300 gives 3000 and
    /// 1500.
    /// </summary>
    [Range(0, 120000)]
    public float brakingPower = 300f;

    /// <summary>
    /// Force applied against the car's forward direction, only while reverse input is held at a
    /// forward speed above 0.1.
    /// </summary>
    [Range(0, 100000)]
    public float brakingForce = 300f;

    /// <summary>
    /// Multiplier on side grip while brakeInput is set: 0.5 halves it on each axle enabled by
    /// frenoAnteriore or frenoPosteriore.
    /// </summary>
    [Header("Freno a mano e sterzata")]
    [Range(0f, 1f)]
    public float fattoreFrenoAMano = 0.5f;

    /// <summary>
    /// Steer angle in degrees at full input. The front wheels get this times horizontalInput, so -1
    /// gives -20.
    /// </summary>
    [Tooltip("Sensibilità di sterzata")]
    public float steeringSensitivity = 20.0f;

    /// <summary>
    /// Coefficient on squared speed; ApplicaDownForce turns it into a force.
    /// </summary>
    [Tooltip("DownForce")]
    public float downForce = 1.0f;

    /// <summary>
    /// Magnitude of the last downward force applied, kept public for inspection.
    /// </summary>
    public float downForceApplicata;

    /// <summary>
    /// Gear factor per gear, indexed by marcia - 1. The first entry also serves negative gears, and
    /// the last entry any gear above the array length.
    /// </summary>
    [Header("Ingranaggi Marce")]
    public float[] ingranaggiMarce = { 1.5f, 1.4f, 1.3f, 1.2f, 1.0f };


    /// <summary>
    /// Copied into suspensionDistance of both front WheelColliders, and read only in Start.
    /// </summary>
    [Header("Sospensioni")]
    [Tooltip("Aumentare per sospensioni più alte")]
    public float frontSuspHeight = .3f;

    public float rearSuspHeight = .3f;

    /// <summary>
    /// This spring rate and the damping below go into one JointSpring that Start assigns to all
    /// four wheels.
    /// </summary>
    [Tooltip("Aumentare per stringere le sospensioni, abbassare per allentare le sospensioni")]
    public float suspSpring = 35000.0f;
    [Tooltip("Aumentare per rendere le sospensioni più reattive")]
    public float suspDamping = 1200.0f;

    /// <summary>
    /// Becomes the targetPosition of the suspension spring, the rest point along the suspension
    /// travel.
    /// </summary>
    public float suspTarget = .5f;

    /// <summary>
    /// Base stiffnesses used when the ground tag has no entry in comportamentoSuperfici, and the
    /// base that a matching factor scales.
    /// </summary>
    [Header("Grip di default")]
    [Range(.5f, 2.5f)]
    public float frontForwardGripDefault = 1.8f;

    [Range(.5f, 2.5f)]
    public float frontSideGripDefault = 1.2f;

    [Range(.5f, 2.5f)]
    public float rearForwardGripDefault = 1.8f;

    [Range(.5f, 2.5f)]
    public float rearSideGripDefault = 1.3f;

    [Header("Velocità di riferimento in curva")]
    public float velocitaCurvaDefault = 100;

    public float velocitaApproccioCurvaDefault = 120;

    [Space(5)]
    [Space(5)]
    public float limiteSlideSpeed = 0.2f;

    public float limiteForwardSlideSpeed = 2f;

    /// <summary>
    /// Per-tag grip factors. CheckValoriDefault fills in any of its standard tags that are missing.
    /// </summary>
    [Header("Superfici")]
    public List<ComportamentoSuperfice> comportamentoSuperfici;

    /// <summary>
    /// Index into checkpoints of the only checkpoint OnTriggerEnter accepts next. It starts at 1
    /// because index 0 is the start line, which is crossed to close a lap.
    /// </summary>
    [Header("Dati Checkpoints")]
    public int indiceProssimoCheckpoint;

    /// <summary>
    /// Flat distance to that checkpoint, refreshed every physics step for the position ranking.
    /// </summary>
    public float distanzaProssimoCheckpoint;

    /// <summary>
    /// Current lap, starting at 1. It goes one past giriTotali when the race ends, so the finish
    /// check cannot match twice.
    /// </summary>
    public int contaGiri;

    public int giriTotali;

    public int posizione;

    [HideInInspector]
    public int autoTotali;

    /// <summary>
    /// The timerStart fields hold Time.time stamps set by the partenzaTimer methods, and
    /// UpdateTimers turns each into elapsed seconds.
    /// </summary>
    [HideInInspector]
    public float timerStartGara;

    [HideInInspector]
    public float timerStartGiro;

    [HideInInspector]
    public float timerStartCheckpoint;

    [HideInInspector]
    public float timerGara;

    [HideInInspector]
    public float timerGiro;

    [HideInInspector]
    public float timerUltimoGiro;

    /// <summary>
    /// 0 means no lap has been completed yet; otherwise it holds the shortest timerUltimoGiro so
    /// far.
    /// </summary>
    [HideInInspector]
    public float timerMigliorGiro;

    [HideInInspector]
    public float timerCheckpoint;

    public List<Vector3> checkpoints;

    [Header("Dati Waypoints")]
    public List<Vector3> waypoints;

    /// <summary>
    /// Consecutive seconds spent upside down, reset whenever the car is upright.
    /// </summary>
    [Space(5)]
    [Header("Ribaltamento")]
    [HideInInspector]
    private float conteggioRibaltamento;

    /// <summary>
    /// Seconds upside down before ControllaRibaltamento respawns the car.
    /// </summary>
    [HideInInspector]
    private float attesaRibaltamento = 3;

    /// <summary>
    /// While true, FixedUpdate skips speed, steering, torque and downforce, and Respawn does
    /// nothing. Grip, the flip check and timers still update.
    /// </summary>
    [Header("Generale")]
    [HideInInspector]
    public bool inPausa;

    /// <summary>
    /// Set once on finishing. It zeroes motor torque in CheckMotor and blocks Respawn.
    /// </summary>
    [HideInInspector]
    public bool garaConclusa;

    /// <summary>
    /// When false, FixedUpdate forces brakeInput on and skips the motor, holding the car with brake
    /// torque.
    /// </summary>
    [HideInInspector]
    public bool permettiMovimento = true;

    /// <summary>
    /// Turned off in Start when the AIController is enabled, and again when a player car finishes,
    /// so Update stops reading the axes.
    /// </summary>
    [Header("Input giocatore")]
    public bool abilitaInput = true;

    public bool mobileInput;


    [Header("Wheel Colliders")]
    public WheelCollider wheelColliderASx;

    public WheelCollider wheelColliderADx;
    public WheelCollider wheelColliderPSx;
    public WheelCollider wheelColliderPDx;


    [Header("UI")]
    public Text kmhText;

    public Text marciaText;
    public Text giriText;
    public Text posizioneText;
    public Text tempoGiroText;
    public Text tempoGiroMiglioreGiocatoreText;
    public Text tempoTotaleText;

    /// <summary>
    /// Throttle in -1..1, from the Gas axis or from ControlGas and ControlBrakes. Negative values
    /// at forward speed act as braking in CheckBrakes.
    /// </summary>
    [Header("Valori per debug")]
    public float verticalInput;

    public float horizontalInput;

    public bool brakeInput;

    /// <summary>
    /// maxSpeedKmh converted by conversioneKmh in Awake.
    /// </summary>
    public float maxSpeed;

    /// <summary>
    /// Signed speed along the car's forward axis: sideways motion contributes nothing and reversing
    /// gives a negative value.
    /// </summary>
    public float speed;

    public float speedKmh;

    /// <summary>
    /// Gear number. A value of 0 matches none of CheckMotor's cases and leaves ingranaggioMarcia at
    /// its last value.
    /// </summary>
    public int marcia;

    public float ingranaggioMarcia;

    /// <summary>
    /// Working grips, overwritten for every grounded wheel in checkGrip because they are passed as
    /// the out arguments of getGripTipoSuperfice.
    /// </summary>
    private float frontForwardGrip = 2f;
    private float frontSideGrip = 1.5f;
    private float rearForwardGrip = 2f;
    private float rearSideGrip = 1.65f;

    /// <summary>
    /// Factor between the speed units and km/h: speedKmh = speed × 3.5 and maxSpeed = maxSpeedKmh /
    /// 3.5, so 100 gives about 28.6.
    /// </summary>
    private float conversioneKmh = 3.5f;


    void Awake()
    {
        maxSpeed = maxSpeedKmh / conversioneKmh;
    }

    void Start()
    {
        // The null-conditional leaves pistaController null when no object named PistaController
        // exists, and checkpoint and waypoint loading then skip the track data.
        pistaController = GameObject.Find("PistaController")?.transform.GetComponent<PistaController>();
        // Global physics setting shared by the whole scene, not only by this car.
        Physics.defaultSolverIterations = 24;
        carRigidBody = GetComponent<Rigidbody>();
        myAIController = transform.GetComponent<AIController>();
        // An AI-driven car gets its inputs from AIController, so player axes are not read.
        if (myAIController.enabled)
        {
            abilitaInput = false;
        }
        datiAuto = transform.GetComponent<DatiAuto>();
        // Requires a child named Baricentro: Find returns null without it and this line throws.
        carRigidBody.centerOfMass = transform.Find("Baricentro").transform.localPosition;
        wheelColliderASx.suspensionDistance = frontSuspHeight;
        wheelColliderADx.suspensionDistance = frontSuspHeight;
        wheelColliderPSx.suspensionDistance = rearSuspHeight;
        wheelColliderPDx.suspensionDistance = rearSuspHeight;

        // JointSpring is a struct, so each wheel receives its own copy of the same values.
        JointSpring suspensionSpring = new JointSpring();
        suspensionSpring.damper = suspDamping;
        suspensionSpring.spring = suspSpring;
        suspensionSpring.targetPosition = suspTarget;
        wheelColliderASx.suspensionSpring = suspensionSpring;
        wheelColliderADx.suspensionSpring = suspensionSpring;
        wheelColliderPSx.suspensionSpring = suspensionSpring;
        wheelColliderPDx.suspensionSpring = suspensionSpring;
        // Both loads read from the pistaController found above.
        GetDatiCheckpoints();
        CaricaWaypointsDaPista();
    }

    /// <summary>
    /// Rebuilds waypoints from the track's list, moving each point by a random offset of up to ±3.5
    /// on x and z. Each car and each call therefore gets a different line, and the call made at the
    /// finish draws new offsets. With no track controller the list ends empty. The result is handed
    /// to the AIController.
    /// </summary>
    public void CaricaWaypointsDaPista()
    {
        float scostamento = 3.5f;
        waypoints.Clear();
        if (pistaController)
        {
            foreach (var waypoint in pistaController.waypoints)
            {
                Vector3 newWayPoint = waypoint + new Vector3(Random.Range(-scostamento, scostamento), 0, Random.Range(-scostamento, scostamento));
                waypoints.Add(newWayPoint);
            }
        }
        myAIController.waypoints = waypoints;
    }

    void Update()
    {
        // Input is read once per frame, and FixedUpdate consumes whatever values were last stored.
        if (abilitaInput)
        {
            CheckInput();
        }
    }

    void FixedUpdate()
    {
        // Grip is set before the torque code, so this step's friction already reflects the ground
        // and handbrake state.
        checkGrip();

        // The flip check and timers run even while paused.
        ControllaRibaltamento();

        UpdateTimers();

        if (inPausa == false)
        {
            speed = Vector3.Dot(carRigidBody.velocity, transform.forward);
            speedKmh = speed * conversioneKmh;
            speedKmh = Mathf.Abs(speedKmh);
            // Clamping to exactly maxSpeedKmh makes CheckMotor's strict less-than test fail at the
            // limit, which cuts torque.
            if (speedKmh > maxSpeedKmh)
            {
                speedKmh = maxSpeedKmh;
            }

            // Only the front wheels steer.
            wheelColliderASx.steerAngle = steeringSensitivity * horizontalInput;
            wheelColliderADx.steerAngle = steeringSensitivity * horizontalInput;

            if (permettiMovimento)
            {
                CheckBrakes();
                CheckMotor();
            }
            else
            {
                // Forcing brakeInput and skipping CheckMotor applies full brake torque on the
                // enabled axles.
                brakeInput = true;
                CheckBrakes();
            }
            ApplicaDownForce();
        }

        // Runs outside the pause check so the ranking distance stays current.
        UpdateDistanzaProssimoCheckpoint();
    }

    void ApplicaDownForce()
    {
        // Force grows with squared speed: downForce 1 at 20 units/s gives 400, applied along the
        // car's own down axis at the transform origin.
        downForceApplicata = downForce * carRigidBody.velocity.sqrMagnitude;
        carRigidBody.AddForceAtPosition(downForceApplicata * -transform.up, transform.position);
    }

    /// <summary>
    /// Ottiene numero checkpoints e imposta le variabili per partenza dello script
    /// </summary>
    void GetDatiCheckpoints()
    {
        if (pistaController)
        {
            checkpoints = pistaController.GetCheckpointList();           // lista dei checkpoints
            indiceProssimoCheckpoint = 1;                               // per calcolatore posizione
            contaGiri = 1;
            giriTotali = pistaController.giriTotali;
            // autoTotali is taken as the count of pistaController.blocchiPartenza.
            autoTotali = pistaController.blocchiPartenza.Count;
        }
    }

    void CheckInput()
    {
        // The Gas, Sterzo and Freno names must be defined in the Input Manager, or these calls
        // throw.
        verticalInput = Input.GetAxis("Gas");
        horizontalInput = Input.GetAxis("Sterzo");
        brakeInput = Input.GetButton("Freno");
    }

    /// <summary>
    /// Each pressed call moves horizontalInput 10% of the way to -1, and each released call moves
    /// it 10% back toward 0. From 0 the value goes to -0.1, then -0.19, so steering eases in over
    /// repeated calls.
    /// </summary>
    void ControlLeftTurn(bool pressed)
    {
        if (pressed == true)
        {
            horizontalInput = Mathf.Lerp(horizontalInput, -1, 0.1f);
        }
        else
        {
            horizontalInput = Mathf.Lerp(horizontalInput, 0, 0.1f);
        }
    }

    /// <summary>
    /// Each pressed call moves horizontalInput 10% of the way toward +1. A false argument leaves
    /// the value unchanged.
    /// </summary>
    void ControlRightTurn(bool pressed)
    {
        if (pressed == true)
        {
            horizontalInput = Mathf.Lerp(horizontalInput, 1, 0.1f);
        }
    }

    /// <summary>
    /// Sets full throttle while pressed and zero otherwise, with no easing.
    /// </summary>
    void ControlGas(bool pressed)
    {
        if (pressed == true)
        {
            verticalInput = 1.0f;
        }
        else
        {
            verticalInput = 0;
        }
    }

    /// <summary>
    /// Sets reverse input, and a false argument leaves verticalInput as is. At forward speed,
    /// CheckBrakes treats -1 as braking.
    /// </summary>
    void ControlBrakes(bool pressed)
    {
        if (pressed == true)
        {
            verticalInput = -1;
        }
    }

    /// <summary>
    /// Controlla se la vettura è ribaltata
    /// </summary>
    void ControllaRibaltamento()
    {
        // A dot product above 0.85 means the car's up axis lies within about 32° of straight down.
        if (Vector3.Dot(transform.up, Vector3.down) > 0.85f)
        {
            // Inside FixedUpdate, Time.deltaTime is the fixed step, so the sum counts seconds: 3 s
            // at a 0.02 s step is 150 steps.
            conteggioRibaltamento += Time.deltaTime;
            if (conteggioRibaltamento >= attesaRibaltamento)
            {
                conteggioRibaltamento = 0;
                // Passing -1 makes Respawn pick the nearest waypoint.
                Respawn(-1);
            }
        }
        else
        {
            conteggioRibaltamento = 0;
        }
    }

    void CheckMotor()
    {
        // At or above the cap, every wheel's motor torque is zeroed regardless of input.
        if (speedKmh < maxSpeedKmh)
        {
            // With the default array, marcia 3 reads entry 2 (1.3) and marcia 7 reads the last
            // entry (1.0).
            if (marcia < 0)
            {
                ingranaggioMarcia = ingranaggiMarce[0];
            }
            if (marcia > 0 && marcia <= ingranaggiMarce.Length)
            {
                ingranaggioMarcia = ingranaggiMarce[marcia - 1];
            }
            if (marcia > ingranaggiMarce.Length)
            {
                ingranaggioMarcia = ingranaggiMarce[ingranaggiMarce.Length - 1];
            }
            // Negative verticalInput gives negative torque, which drives the car backward.
            float torque = engineTorque * verticalInput * 10f * ingranaggioMarcia;
            if (!garaConclusa)
            {
                if (trazioneAnteriore)
                {
                    wheelColliderADx.motorTorque = torque;
                    wheelColliderASx.motorTorque = torque;
                }
                if (trazionePosteriore)
                {
                    wheelColliderPDx.motorTorque = torque;
                    wheelColliderPSx.motorTorque = torque;
                }
            }
            else
            {
                // A finished car coasts with zero torque on all wheels.
                wheelColliderADx.motorTorque = 0;
                wheelColliderASx.motorTorque = 0;
                wheelColliderPDx.motorTorque = 0;
                wheelColliderPSx.motorTorque = 0;
            }
        }
        else
        {
            wheelColliderADx.motorTorque = 0;
            wheelColliderASx.motorTorque = 0;
            wheelColliderPDx.motorTorque = 0;
            wheelColliderPSx.motorTorque = 0;
        }
    }

    /// <summary>
    /// Brake input zeroes motor torque and puts 10 × brakingPower on each enabled axle. Without it,
    /// brake torque is first cleared so none lingers from the previous step. Reverse input at a
    /// forward speed above 0.1 then adds a backward push and splits brake torque 10:5 in favour of
    /// the enabled axle. With both flags on, the rear block runs last: for brakingPower 300 the
    /// rear gets 3000 and the front 1500.
    /// </summary>
    void CheckBrakes()
    {
        if (brakeInput)
        {
            if (frenoAnteriore)
            {
                wheelColliderPDx.motorTorque = 0;
                wheelColliderPSx.motorTorque = 0;
                wheelColliderADx.motorTorque = 0;
                wheelColliderASx.motorTorque = 0;

                wheelColliderADx.brakeTorque = brakingPower * 10f;
                wheelColliderASx.brakeTorque = brakingPower * 10f;
            }

            if (frenoPosteriore)
            {
                wheelColliderPDx.motorTorque = 0;
                wheelColliderPSx.motorTorque = 0;
                wheelColliderADx.motorTorque = 0;
                wheelColliderASx.motorTorque = 0;

                wheelColliderPDx.brakeTorque = brakingPower * 10f;
                wheelColliderPSx.brakeTorque = brakingPower * 10f;
            }
        }
        else
        {
            wheelColliderADx.brakeTorque = 0;
            wheelColliderASx.brakeTorque = 0;
            wheelColliderPSx.brakeTorque = 0;
            wheelColliderPDx.brakeTorque = 0;


            if (speed > 0.1f && verticalInput < 0.0f)
            {
                carRigidBody.AddForceAtPosition(brakingForce * transform.forward * -1, transform.position);

                wheelColliderADx.motorTorque = 0;
                wheelColliderASx.motorTorque = 0;
                wheelColliderPDx.motorTorque = 0;
                wheelColliderPSx.motorTorque = 0;

                if (frenoAnteriore)
                {
                    wheelColliderADx.brakeTorque = brakingPower * 10f;
                    wheelColliderASx.brakeTorque = brakingPower * 10f;

                    wheelColliderPDx.brakeTorque = brakingPower * 5f;
                    wheelColliderPSx.brakeTorque = brakingPower * 5f;
                }
                if (frenoPosteriore)
                {
                    wheelColliderADx.brakeTorque = brakingPower * 5f;
                    wheelColliderASx.brakeTorque = brakingPower * 5f;

                    wheelColliderPDx.brakeTorque = brakingPower * 10f;
                    wheelColliderPSx.brakeTorque = brakingPower * 10f;
                }
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Only a trigger tagged Checkpoint counts, and only if its CheckpointController indice
        // equals indiceProssimoCheckpoint; skipped or repeated checkpoints change nothing.
        if (other.tag == "Checkpoint")                      // è un checkpoint
        {
            checkpointController = other.transform.GetComponent<CheckpointController>();
            if (checkpointController)
            {
                if (checkpointController.indice == indiceProssimoCheckpoint)     // è il checkpoint giusto da attraversare
                {
                    //Se passa per il blocco di partenza aumenta i giri
                    //Se ha finito i giri termina la gara
                    if (checkpointController.indice == 0)
                    {
                        // Crossing index 0 ends a lap: the lap time is saved and becomes the best
                        // lap if it is the first one or faster.
                        timerUltimoGiro = timerGiro;
                        if (timerMigliorGiro == 0)
                        {
                            timerMigliorGiro = timerUltimoGiro;
                        }
                        else
                        {
                            if (timerUltimoGiro < timerMigliorGiro)
                            {
                                timerMigliorGiro = timerUltimoGiro;
                            }
                        }

                        partenzaTimerGiro();
                        // With giriTotali 3, crossings made with contaGiri at 1 and 2 only
                        // increment it, and the crossing made at 3 finishes the race.
                        if (contaGiri == giriTotali)
                        {
                            if (!garaConclusa)     //prima era in FixedUpdate per cui ripeteva la riga più volte
                            {
                                garaConclusa = true;
                                contaGiri++;
                                pistaController.AggiungiRigaRisultato(datiAuto.Nome, nomePilota, FormatTime(timerMigliorGiro), FormatTime(timerGara));
                                // Only the player car is switched to AI driving with fresh
                                // waypoints and shown the results panel.
                                if (transform.tag == "Player")
                                {
                                    CaricaWaypointsDaPista();
                                    myAIController.enabled = true;
                                    abilitaInput = false;
                                    pistaController.VisualizzaPannelloRisultatiGara();
                                }
                            }
                        }
                        else
                        {
                            contaGiri++;
                        }
                    }

                    // Every accepted checkpoint restarts the checkpoint timer. With 5 checkpoints,
                    // accepting index 4 makes the next target 0, the start line.
                    partenzaTimerCheckpoint();
                    //Verifica se il prossimo checkpoint è il blocco di partenza
                    if (indiceProssimoCheckpoint >= checkpoints.Count - 1)
                    {
                        indiceProssimoCheckpoint = 0;
                    }
                    else
                    {
                        indiceProssimoCheckpoint++;
                    }
                }
            }
        }
    }

    void UpdateTimers()
    {
        // Before any partenzaTimer call the stamps are 0, so each timer equals Time.time.
        timerGara = Time.time - timerStartGara;
        timerGiro = Time.time - timerStartGiro;
        timerCheckpoint = Time.time - timerStartCheckpoint;
    }

    /// <summary>
    /// Calcola la distanza del prossimo checkpoint da raggiungere utilizzata per
    /// determinare la posizione di gara.
    /// </summary>
    void UpdateDistanzaProssimoCheckpoint()
    {
        if (checkpoints.Count > 0)
        {
            // The checkpoint is moved to the car's height so the vertical gap is ignored. The
            // distance is measured in the car's local space, so the transform's scale affects it.
            Vector3 distanceToCheckpoint = transform.InverseTransformPoint(new Vector3(checkpoints[indiceProssimoCheckpoint].x, transform.position.y, checkpoints[indiceProssimoCheckpoint].z));
            distanzaProssimoCheckpoint = distanceToCheckpoint.magnitude;
        }
    }

    public void partenzaTimerGara()
    {
        timerStartGara = Time.time;
    }

    public void partenzaTimerGiro()
    {
        timerStartGiro = Time.time;
    }

    public void partenzaTimerCheckpoint()
    {
        timerStartCheckpoint = Time.time;
    }

    /// <summary>
    /// Each grounded wheel reads the tag of the collider it touches, so wheels on different
    /// surfaces get different grip. A wheel in the air keeps its last friction. Front wheels take
    /// the front curves and rear wheels the rear ones.
    /// </summary>
    void checkGrip()
    {
        string terrainTag = string.Empty;

        WheelFrictionCurve frFrontForward = new WheelFrictionCurve();
        WheelFrictionCurve frFrontSideways = new WheelFrictionCurve();
        WheelFrictionCurve frRearForward = new WheelFrictionCurve();
        WheelFrictionCurve frRearSideways = new WheelFrictionCurve();

        // Forward grip peaks at slip 0.4 and falls to half by 0.8. Sideways grip peaks at 0.2 and
        // settles at 0.75 by 0.5. The stiffness set below scales these curves.
        frFrontForward.extremumSlip = .4f;
        frFrontForward.extremumValue = 1f;
        frFrontForward.asymptoteSlip = .8f;
        frFrontForward.asymptoteValue = .5f;

        frFrontSideways.extremumSlip = .2f;
        frFrontSideways.extremumValue = 1f;
        frFrontSideways.asymptoteSlip = .5f;
        frFrontSideways.asymptoteValue = .75f;

        frRearForward.extremumSlip = .4f;
        frRearForward.extremumValue = 1f;
        frRearForward.asymptoteSlip = .8f;
        frRearForward.asymptoteValue = .5f;

        frRearSideways.extremumSlip = .2f;
        frRearSideways.extremumValue = 1f;
        frRearSideways.asymptoteSlip = .5f;
        frRearSideways.asymptoteValue = .75f;


        WheelHit driveWheel;
        //Wheel Collider ASx
        wheelColliderASx.GetGroundHit(out driveWheel);
        //If there is no collision then do not run
        if (driveWheel.collider != null)
        {
            terrainTag = driveWheel.collider.tag;
            // The out arguments are the grip fields themselves, so they are rewritten on each
            // call.
            getGripTipoSuperfice(terrainTag, out frontForwardGrip, out frontSideGrip, out rearForwardGrip, out rearSideGrip);
            frFrontForward.stiffness = frontForwardGrip;
            frFrontSideways.stiffness = frontSideGrip;
            frRearForward.stiffness = rearForwardGrip;
            frRearSideways.stiffness = rearSideGrip;
            wheelColliderASx.forwardFriction = frFrontForward;
            wheelColliderASx.sidewaysFriction = frFrontSideways;
        }

        //Wheel Collider ADx
        wheelColliderADx.GetGroundHit(out driveWheel);
        //If there is no collision then do not run
        if (driveWheel.collider != null)
        {
            terrainTag = driveWheel.collider.tag;
            getGripTipoSuperfice(terrainTag, out frontForwardGrip, out frontSideGrip, out rearForwardGrip, out rearSideGrip);
            frFrontForward.stiffness = frontForwardGrip;
            frFrontSideways.stiffness = frontSideGrip;
            frRearForward.stiffness = rearForwardGrip;
            frRearSideways.stiffness = rearSideGrip;
            wheelColliderADx.forwardFriction = frFrontForward;
            wheelColliderADx.sidewaysFriction = frFrontSideways;
        }

        //Wheel Collider PSx
        wheelColliderPSx.GetGroundHit(out driveWheel);
        //If there is no collision then do not run
        if (driveWheel.collider != null)
        {
            terrainTag = driveWheel.collider.tag;
            getGripTipoSuperfice(terrainTag, out frontForwardGrip, out frontSideGrip, out rearForwardGrip, out rearSideGrip);
            frFrontForward.stiffness = frontForwardGrip;
            frFrontSideways.stiffness = frontSideGrip;
            frRearForward.stiffness = rearForwardGrip;
            frRearSideways.stiffness = rearSideGrip;
            wheelColliderPSx.forwardFriction = frRearForward;
            wheelColliderPSx.sidewaysFriction = frRearSideways;
        }

        //Wheel Collider PDx
        wheelColliderPDx.GetGroundHit(out driveWheel);
        //If there is no collision then do not run
        if (driveWheel.collider != null)
        {
            terrainTag = driveWheel.collider.tag;
            getGripTipoSuperfice(terrainTag, out frontForwardGrip, out frontSideGrip, out rearForwardGrip, out rearSideGrip);
            frFrontForward.stiffness = frontForwardGrip;
            frFrontSideways.stiffness = frontSideGrip;
            frRearForward.stiffness = rearForwardGrip;
            frRearSideways.stiffness = rearSideGrip;
            wheelColliderPDx.forwardFriction = frRearForward;
            wheelColliderPDx.sidewaysFriction = frRearSideways;
        }
    }

    /// <summary>
    /// Ottiene il grip secondo superficie sotto alla vettura
    /// </summary>
    /// <param name="tipoSuperfice">Tag del materiale della superfice sotto la vettura</param>
    /// <param name="myFrontForwardGrip"></param>
    /// <param name="myFrontSideGrip"></param>
    /// <param name="myRearForwardGrip"></param>
    /// <param name="myRearSideGrip"></param>
    void getGripTipoSuperfice(string tipoSuperfice, out float myFrontForwardGrip, out float myFrontSideGrip, out float myRearForwardGrip, out float myRearSideGrip)
    {
        //setta i default
        myFrontForwardGrip = frontForwardGripDefault;
        // Unmatched tags keep these defaults.
        myFrontSideGrip = frontSideGripDefault;
        myRearForwardGrip = rearForwardGripDefault;
        myRearSideGrip = rearSideGripDefault;

        //calcola i grip in base alla superfice
        foreach (var comportamentoSuperfice in comportamentoSuperfici)
        {
            if (comportamentoSuperfice.tagSuperfice == tipoSuperfice)
            {
                // When called from checkGrip, the fields are the out arguments, so they already
                // hold the defaults and a match scales those. For example, Grass 0.7 gives a front
                // forward grip of 0.7 × 1.8 = 1.26.
                myFrontForwardGrip = frontForwardGrip * comportamentoSuperfice.fattoreGrip;
                myFrontSideGrip = frontSideGrip * comportamentoSuperfice.fattoreGrip;
                myRearForwardGrip = rearForwardGrip * comportamentoSuperfice.fattoreGrip;
                myRearSideGrip = rearSideGrip * comportamentoSuperfice.fattoreGrip;
            }
        }

        //se faccio il freno a mano lo cambio
        if (brakeInput)
        {
            // Handbrake lowers side grip only: a front side grip of 1.2 with factor 0.5 becomes
            // 0.6.
            if (frenoAnteriore)
            {
                myFrontSideGrip = myFrontSideGrip * fattoreFrenoAMano;
            }
            if (frenoPosteriore)
            {
                myRearSideGrip = myRearSideGrip * fattoreFrenoAMano;
            }
        }
    }

    /// <summary>
    /// Adds any of the seven standard tags missing from comportamentoSuperfici, leaving existing
    /// entries and their factors untouched. Matching is by exact tag string.
    /// </summary>
    public void CheckValoriDefault()
    {
        List<ComportamentoSuperfice> elementidefault = new List<ComportamentoSuperfice>()
        {
            new ComportamentoSuperfice() { tagSuperfice = "Asphalt", fattoreGrip = 1.0f },
            new ComportamentoSuperfice() { tagSuperfice = "Dirt", fattoreGrip = 0.9f },
            new ComportamentoSuperfice() { tagSuperfice = "Sand", fattoreGrip = 0.9f },
            new ComportamentoSuperfice() { tagSuperfice = "Grass", fattoreGrip = 0.7f },
            new ComportamentoSuperfice() { tagSuperfice = "Ice", fattoreGrip = 0.2f },
            new ComportamentoSuperfice() { tagSuperfice = "Snow", fattoreGrip = 0.5f },
            new ComportamentoSuperfice() { tagSuperfice = "Water", fattoreGrip = 0.5f }
        };

        //controlla che ci siano tutti gli elementi di default
        foreach (var elementodefault in elementidefault)
        {
            bool presente = false;
            foreach (var elementoComportamentoSuperfice in comportamentoSuperfici)
            {
                if (elementodefault.tagSuperfice == elementoComportamentoSuperfice.tagSuperfice)
                {
                    presente = true;
                }
            }
            if (!presente)
            {
                comportamentoSuperfici.Add(elementodefault);
            }
        }
    }

    /// <summary>
    /// Riposiziona la vettura in pista
    /// </summary>
    public void Respawn(int indiceWaypoint)
    {
        // Does nothing while paused, after finishing, or while movement is blocked.
        if (inPausa == false && garaConclusa == false && permettiMovimento == true)
        {
            if (indiceWaypoint == -1)
            {
                indiceWaypoint = indiceWaypointPiuVicino();
            }
            Vector3 posizione = waypoints[indiceWaypoint];
            // Places the car 10 units above the waypoint.
            posizione.y = posizione.y + 10f;
            transform.position = posizione;
            // The car faces the next waypoint, wrapping to the first one after the last.
            if (indiceWaypoint + 1 >= waypoints.Count)
            {
                transform.LookAt(waypoints[0]);
            }
            else
            {
                transform.LookAt(waypoints[indiceWaypoint + 1]);
            }
            horizontalInput = 0;
            verticalInput = 0;
            // Zeroing both velocities keeps the car from carrying its old motion into the new
            // position.
            carRigidBody.velocity = Vector3.zero;
            carRigidBody.angularVelocity = Vector3.zero;
        }
    }

    /// <summary>
    /// Compares flat distances with each waypoint lifted to the car's height. A tie keeps the
    /// earlier index, and an empty list returns 0.
    /// </summary>
    public int indiceWaypointPiuVicino()
    {
        int indiceWaypointPiuVicino = 0;
        float distanza = Mathf.Infinity;
        Vector3 currentPosition = transform.position;
        for (int t = 0; t < waypoints.Count; t++)
        {
            float currentDistance = Vector3.Distance(new Vector3(waypoints[t].x, transform.position.y, waypoints[t].z), currentPosition);
            if (currentDistance < distanza)
            {
                indiceWaypointPiuVicino = t;
                distanza = currentDistance;
            }
        }
        return indiceWaypointPiuVicino;
    }

    private string FormatTime(float time)
    {
        // For 83.4567 s: 83 gives 1 minute and 23 seconds, and 83456.7 % 1000 = 456.7 rounds to
        // 457, giving "01:23:457".
        int intTime = (int)time;
        int minutes = intTime / 60;
        int seconds = intTime % 60;
        float fraction = time * 1000;
        fraction %= 1000;
        return string.Format("{0:00}:{1:00}:{2:000}", minutes, seconds, fraction);
    }
}
