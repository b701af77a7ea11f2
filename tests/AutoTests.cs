/*
 * Drives cars through the host and checks what the controllers compute. For the player this covers
 * motor, steering and brake torque, grip for each surface tag, downforce, the speed limit and
 * recovery after flipping. For the AI it covers steering towards a waypoint, braking for
 * obstacles, symmetric sensor steering, throttle before bends and reverse when stuck. Further
 * tests cover gears, engine pitch, impact sound, skid marks and the stabiliser. Each step sets
 * inputs, velocities or poses, runs a few frames or seconds, and then reads the public fields the
 * controllers write.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class AutoTests
{
    [Fact]
    public void GuidaGiocatoreGripDownforceERibaltamento()
    {
        Gioco.Gara();
        CarController auto = Gioco.Giocatore;
        Host.SetAxis("Gas", 1);
        Host.SetAxis("Sterzo", -0.5f);
        Gioco.Frames(2);
        Assert.True(auto.wheelColliderADx.motorTorque > 0);
        // Only the front wheels get torque: engineTorque × 10 × the gear factor on the front left,
        // and zero on the rear left.
        Assert.Equal(auto.engineTorque * 10 * auto.ingranaggioMarcia, auto.wheelColliderASx.motorTorque);
        Assert.Equal(0, auto.wheelColliderPSx.motorTorque);
        // A steering axis of -0.5 is expected to give a steer angle of -10 degrees.
        Assert.Equal(-10, auto.wheelColliderASx.steerAngle);

        Host.SetButton("Freno", true);
        Gioco.Frames(2);
        // Braking torque on the rear wheels is brakingPower × 10.
        Assert.Equal(auto.brakingPower * 10, auto.wheelColliderPDx.brakeTorque);

        // il grip segue la superficie sotto le ruote
        GameObject fondo = Gioco.Fondo(auto, "Ice");
        Gioco.Frames(1);
        Assert.Equal(auto.frontForwardGripDefault * 0.2f, auto.wheelColliderADx.forwardFriction.stiffness, 4);
        // The brake button is still held here, so the expected rear sideways grip is the default ×
        // 0.2 for ice × fattoreFrenoAMano.
        Assert.Equal(auto.rearSideGripDefault * 0.2f * auto.fattoreFrenoAMano, auto.wheelColliderPSx.sidewaysFriction.stiffness, 4);
        // Retagging the same surface restores the default grip on the next frame, so the surface
        // is read again each frame.
        fondo.tag = "Asphalt";
        Gioco.Frames(1);
        Assert.Equal(auto.frontForwardGripDefault, auto.wheelColliderADx.forwardFriction.stiffness, 4);

        Rigidbody corpo = auto.GetComponent<Rigidbody>();
        corpo.velocity = new Vector3(0, 0, 10);
        Gioco.Frames(1);
        // At a speed of 10 the expected downforce is downForce × 100, and the force added to the
        // body points against the car's up vector.
        Assert.Equal(auto.downForce * 100, auto.downForceApplicata, 3);
        Assert.Equal(-auto.downForceApplicata, Vector3.Dot(corpo.GetAccumulatedForce(), auto.transform.up), 3);

        // alla velocità massima il motore non spinge più
        Host.SetButton("Freno", false);
        // At 1.1 × maxSpeed the motor torque drops to 0, even with the throttle still at 1.
        corpo.velocity = auto.transform.forward * auto.maxSpeed * 1.1f;
        Gioco.Frames(1);
        Assert.Equal(0, auto.wheelColliderADx.motorTorque);

        // ribaltata per tre secondi torna in pista
        auto.transform.rotation = Quaternion.Euler(0, 0, 180);
        Gioco.Secondi(3.1f);
        Assert.True(auto.transform.up.y > 0);
        // After 3.1 seconds upside down, the car is expected upright and placed 10 units above one
        // of its waypoints.
        Assert.Contains(auto.waypoints, w => Vector3.Distance(w + new Vector3(0, 10, 0), auto.transform.position) < 0.01f);
    }

    [Fact]
    public void AiSterzaVersoIlWaypointEFrenaPerUnOstacolo()
    {
        Gioco.Gara();
        CarController auto = Gioco.Avversario;
        AIController ai = auto.GetComponent<AIController>();
        Vector3 meta = ai.waypoints[0];
        ai.indiceWaypointCorrente = 0;
        // The waypoint is 15 units along +x while the car faces +z, so it lies to the right and
        // steering should be close to full right.
        auto.transform.position = new Vector3(meta.x - 15, 100, meta.z);
        auto.transform.rotation = Quaternion.identity;
        Gioco.Frames(1);
        Assert.InRange(auto.horizontalInput, 0.9f, 1.05f);
        Assert.False(auto.brakeInput);

        // A size-2 obstacle 7 units ahead shows in the front centre sensor as "O" and sets the
        // brake.
        GameObject masso = Gioco.Ostacolo(auto.transform.position + new Vector3(0, 0.5f, 7), 2);
        Gioco.Frames(1);
        Assert.Equal("O", ai.sensoreFC);
        Assert.True(auto.brakeInput);

        // la faccia del masso vista dall'auto: la stessa scena girata di 180 gradi dà lo stesso sterzo
        masso.transform.rotation = Quaternion.Euler(0, 30, 0);
        Gioco.Frames(1);
        float sterzo = ai.horizontalInputSensori;
        Assert.NotEqual(0, sterzo);
        // The car is turned 180° and the obstacle is moved to -7 z and turned from 30° to 210°,
        // which gives the same geometry relative to the car, so the sensor steering must match
        // exactly.
        auto.transform.rotation = Quaternion.Euler(0, 180, 0);
        masso.transform.position = auto.transform.position + new Vector3(0, 0.5f, -7);
        masso.transform.rotation = Quaternion.Euler(0, 210, 0);
        Gioco.Frames(1);
        Assert.Equal(sterzo, ai.horizontalInputSensori);

        // senza pista non ci sono waypoints: i sensori frenano lo stesso
        CarController fuori = Gioco.FuoriGara();
        Assert.Empty(fuori.waypoints);
        Gioco.Ostacolo(fuori.transform.position + new Vector3(0, 0.5f, 7), 2);
        Gioco.Frames(1);
        Assert.True(fuori.brakeInput);
        // A car outside the race has no waypoints, but its sensors still brake and leave the
        // throttle at 0.
        Assert.Equal(0, fuori.verticalInput);
    }

    [Fact]
    public void AiGasEFreniDalleCurveERetromarciaSeFerma()
    {
        Gioco.Gara();
        CarController auto = Gioco.Avversario;
        AIController ai = auto.GetComponent<AIController>();
        auto.transform.position = new Vector3(0, 100, 0);
        auto.transform.rotation = Quaternion.identity;
        auto.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 28);
        // Replaces the AI's waypoints, restarts from index 0 and runs one frame, so each path is
        // judged from the same pose and the same speed of 28 along +z.
        void Percorso(params Vector3[] punti)
        {
            ai.waypoints.Clear();
            ai.waypoints.AddRange(punti);
            ai.indiceWaypointCorrente = 0;
            Gioco.Frames(1);
        }

        Percorso(new Vector3(0, 0, 20), new Vector3(0, 0, 40), new Vector3(0, 0, 60));
        Assert.Equal(1, auto.verticalInput);
        Assert.False(auto.brakeInput);
        // The second waypoint turns sharply, from (0,0,20) to (60,0,5), so at speed 28 the AI is
        // expected to lift to -0.3 and brake.
        Percorso(new Vector3(0, 0, 20), new Vector3(60, 0, 5), new Vector3(100, 0, 5));
        Assert.Equal(-0.3f, auto.verticalInput);
        Assert.True(auto.brakeInput);

        auto.GetComponent<Rigidbody>().velocity = Vector3.zero;
        // After 2.1 seconds standing still the AI switches to reverse and uses its reverse
        // throttle value.
        Gioco.Secondi(2.1f);
        Assert.True(ai.inRetromarcia);
        Assert.Equal(ai.verticalInputRetromarcia, auto.verticalInput);
    }

    [Fact]
    public void MarciaPitchESuonoDegliUrti()
    {
        Gioco.Gara();
        CarController auto = Gioco.Giocatore;
        AudioController audio = auto.GetComponent<AudioController>();
        Rigidbody corpo = auto.GetComponent<Rigidbody>();
        corpo.velocity = auto.transform.forward * 5;
        Gioco.Frames(1);
        Assert.Equal(2, auto.marcia);
        Host.SetAxis("Gas", 1);
        corpo.velocity = auto.transform.forward * 20;
        Gioco.Frames(70);
        Assert.Equal(5, auto.marcia);
        // The expected pitch uses speed 20 and gear 5: 20/5 × 0.05 = 0.2, Lerp(0.4, 1.5, 0.2) =
        // 0.62, and 1.2 × 0.62 = 0.744.
        Assert.Equal(1.2f * Mathf.Lerp(0.4f, 1.5f, 20 / 5 * 0.05f), audio.engineAudio.pitch, 3);

        // un urto leggero non si sente, uno forte con un'altra auto sì
        corpo.velocity = auto.transform.forward * 0.5f;
        // At 0.5 forward against an obstacle no impact sound plays. At 10, with the car placed
        // 0.75 above the opponent, it plays.
        Gioco.Ostacolo(auto.transform.position, 4);
        Gioco.Frames(1);
        Assert.False(audio.impactSoundAudio.isPlaying);
        corpo.velocity = auto.transform.forward * 10;
        auto.transform.position = Gioco.Avversario.transform.position + new Vector3(0, 0.75f, 0);
        Gioco.Frames(1);
        Assert.True(audio.impactSoundAudio.isPlaying);

        // un'auto fuori dalla gara, senza PistaController, ha il suo motore
        CarController fuori = Gioco.FuoriGara();
        fuori.GetComponent<Rigidbody>().velocity = fuori.transform.forward * 5;
        Gioco.Frames(1);
        // Without a PistaController the car still picks gear 2 at speed 5.
        Assert.Equal(2, fuori.marcia);
    }

    [Fact]
    public void RuotaCheScivolaLasciaSegniUnitiSuAsfalto()
    {
        Gioco.Gara();
        CarController auto = Gioco.Giocatore;
        GameObject fondo = Gioco.Fondo(auto, "Asphalt");
        Skidmarks skidmarks = Object.FindObjectOfType(typeof(Skidmarks)) as Skidmarks;
        Rigidbody corpo = auto.GetComponent<Rigidbody>();
        WheelAlignment ruota = auto.transform.Find("Ruote/ruota_adx").GetComponent<WheelAlignment>();
        Gioco.Frames(1);
        // The wheel model is expected one collider radius above 500.5 once the surface is under
        // the car.
        Assert.Equal(500.5f + auto.wheelColliderADx.radius, ruota.transform.position.y, 3);

        corpo.velocity = auto.transform.right * 5;
        Gioco.Frames(3);
        // Sliding sideways for three frames leaves 12 marks, four wheels × three frames.
        Assert.Equal(12, skidmarks.contaSegni);
        Assert.All(skidmarks.segni.Take(4), s => Assert.Equal(-1, s.indicePrecedente));
        // The first four marks each start a strip (-1). Marks 4 to 11 point to 0 to 7, so each
        // mark links to the same wheel's mark from the frame before.
        Assert.Equal(Enumerable.Range(0, 8), skidmarks.segni.Skip(4).Take(8).Select(s => s.indicePrecedente));
        Assert.True(ruota.wheelSlipAudio.isPlaying);

        corpo.velocity = Vector3.zero;
        Gioco.Frames(1);
        Assert.False(ruota.wheelSlipAudio.isPlaying);
        corpo.velocity = auto.transform.right * 5;
        Gioco.Frames(1);
        // After one frame without sliding, the four new marks 12 to 15 start fresh strips and do
        // not join the old ones.
        Assert.All(skidmarks.segni.Skip(12).Take(4), s => Assert.Equal(-1, s.indicePrecedente));

        // sul ghiaccio non restano segni
        fondo.tag = "Ice";
        Gioco.Frames(2);
        // Two frames on ice add no marks, so the count stays at 16.
        Assert.Equal(16, skidmarks.contaSegni);

        // senza Skidmarks nella scena la ruota scivola e suona lo stesso; quella del giocatore trova il suo suono
        Gioco.Trova<PistaController>("PistaController").listaAuto[0].transform.Find("Ruote/ruota_adx").gameObject.tag = "Player";
        CarController fuori = Gioco.FuoriGara();
        WheelAlignment ruotaFuori = fuori.transform.Find("Ruote/ruota_adx").GetComponent<WheelAlignment>();
        Assert.Equal(0, ruotaFuori.wheelSlipAudio.dopplerLevel);
        fuori.GetComponent<Rigidbody>().velocity = fuori.transform.right * 5;
        Gioco.Frames(1);
        Assert.True(ruotaFuori.wheelSlipAudio.isPlaying);
    }

    [Fact]
    public void StabilizzatoreRaddrizzaLAuto()
    {
        Gioco.Gara();
        CarController auto = Gioco.Giocatore;
        auto.transform.rotation = Quaternion.Euler(0, 0, 30);
        Gioco.Frames(1);
        Vector3 coppia = auto.GetComponent<Rigidbody>().GetAccumulatedTorque();
        Vector3 su = auto.transform.up;
        // The accumulated torque is treated as a rotation axis. Turning the up vector 5° about it
        // must bring the up vector closer to world up, so the torque rights the car rolled by 30°.
        Assert.True(Vector3.Dot(Quaternion.AngleAxis(5, coppia) * su, Vector3.up) > Vector3.Dot(su, Vector3.up));
    }
}
