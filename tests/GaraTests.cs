/*
 * Exercises a full race scene. It covers the starting grid and countdown, the keys for camera,
 * respawn, the watched car and pause, the standings panel and HUD texts, the ranking rule, and lap
 * timing through to the results panel. Tests load the track through Gioco, move cars or press
 * keys, run frames or seconds, and read the fields of PistaController and CarController.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class GaraTests
{
    [Fact]
    public void GrigliaPilotiEConteggioAllaRovescia()
    {
        // The player's car is read from this saved key, so it must be set before the track loads.
        PlayerPrefs.SetString("autoSelPlayer", "gto");
        Gioco.Carica("Pista");
        PistaController pista = Gioco.Trova<PistaController>("PistaController");
        Assert.Equal(pista.blocchiPartenza, pista.autoInGara.Select(a => a.transform.position));
        // Cars stand on the start blocks in list order, and the player is the last car and the
        // only one tagged Player.
        Assert.Same(pista.autoInGara.Last(), Assert.Single(GameObject.FindGameObjectsWithTag("Player")));
        Assert.Equal("gto", Gioco.Giocatore.GetComponent<DatiAuto>().NomePrefab);
        Assert.Equal("Player", Gioco.Giocatore.nomePilota);
        var avversari = GameObject.FindGameObjectsWithTag("AI").Select(a => a.GetComponent<CarController>()).ToList();
        // The other five cars are AI, each named from Liste.Piloti().
        Assert.Equal(5, avversari.Count);
        Assert.All(avversari, a => Assert.Contains(a.nomePilota, Liste.Piloti()));

        Assert.Equal("3", pista.countDownText.text);
        Assert.All(pista.autoInGara, a => Assert.False(a.GetComponent<CarController>().permettiMovimento));
        Assert.All(avversari, a => Assert.False(a.GetComponent<AIController>().enabled));
        // After 1.05 s the countdown shows "2". After a further 2.1 s it shows "GO!", and movement
        // and the AI are enabled.
        Gioco.Secondi(1.05f);
        Assert.Equal("2", pista.countDownText.text);

        Gioco.Secondi(2.1f);
        Assert.Equal("GO!", pista.countDownText.text);
        Assert.All(pista.autoInGara, a => Assert.True(a.GetComponent<CarController>().permettiMovimento));
        Assert.All(avversari, a => Assert.True(a.GetComponent<AIController>().enabled));
        // The race timer starts at GO, so about 0.3 s at most has passed.
        Assert.InRange(Gioco.Giocatore.timerGara, 0, 0.3f);
        Gioco.Secondi(1);
        Assert.False(pista.countDownPanel.activeSelf);
    }

    [Fact]
    public void TastiCameraAutoRespawnPausa()
    {
        PistaController pista = Gioco.Gara();
        string camera = Gioco.CameraAttiva;
        Gioco.Tasto(KeyCode.C);
        Assert.NotEqual(camera, Gioco.CameraAttiva);
        camera = Gioco.CameraAttiva;

        CarController giocatore = Gioco.Giocatore;
        giocatore.transform.position = new Vector3(2000, 0, 2000);
        // R moves a car that is far off the track to 10 units above one of its waypoints.
        Gioco.Tasto(KeyCode.R);
        Vector3 posizione = giocatore.transform.position;
        Assert.Contains(giocatore.waypoints, w => w + new Vector3(0, 10, 0) == posizione);

        Gioco.Tasto(KeyCode.T);
        // T makes the first car in the race the watched one, and the position text follows it as
        // "rank/6".
        Assert.Same(pista.autoInGara[0], pista.autoAttiva);
        Assert.Equal(pista.autoInGara[0].GetComponent<CarController>().posizione + "/6", pista.posizioneText.text);

        // in pausa il tempo è fermo e R non riposiziona
        Gioco.Tasto(KeyCode.Escape);
        Assert.True(pista.pausaPanel.activeSelf);
        Assert.Equal(0, Time.timeScale);
        pista.autoAttiva.transform.position = new Vector3(2000, 0, 2000);
        // While paused the time scale is 0 and R leaves the car where it is.
        Gioco.Tasto(KeyCode.R);
        Assert.Equal(new Vector3(2000, 0, 2000), pista.autoAttiva.transform.position);
        Gioco.Tasto(KeyCode.Escape);
        Assert.False(pista.pausaPanel.activeSelf);
        Assert.Equal(1, Time.timeScale);
        Gioco.Tasto(KeyCode.Escape);
        // Pressing Escape and then calling RiprendiGara also resumes the race once a frame has
        // run.
        pista.RiprendiGara();
        Gioco.Frames(1);
        Assert.False(pista.pausaPanel.activeSelf);
        Assert.Equal(1, Time.timeScale);

        // la camera scelta resta per la gara dopo
        Gioco.Carica("Pista");
        // The camera chosen before reloading the track is active again.
        Assert.Equal(camera, Gioco.CameraAttiva);
    }

    [Fact]
    public void ClassificaEHud()
    {
        PistaController pista = Gioco.Gara("kitt");
        Gioco.Frames(2);
        var righe = pista.posizioniPanel.transform.Find("righePosizioni").Cast<Transform>().Select(r => r.Find("testo").GetComponent<UnityEngine.UI.Text>()).ToList();
        CarController giocatore = Gioco.Giocatore;
        Assert.Equal(6, righe.Count);
        Assert.Equal(Color.yellow, righe[giocatore.posizione - 1].color);
        // Rows are indexed by position minus 1, and the player's row is yellow and shows the car's
        // display name after the rank.
        Assert.Equal(giocatore.posizione + ". K.I.T.T.", righe[giocatore.posizione - 1].text);
        Assert.Equal("0", pista.kmhText.text);
        Assert.Equal(giocatore.posizione + "/6", pista.posizioneText.text);
        // "1/3" means the first of three laps.
        Assert.Equal("1/3", pista.giriText.text);
        Assert.Matches(@"^00:00:\d{3}", pista.tempoTotaleText.text);
    }

    [Fact]
    public void OrdineGiriPoiCheckpointPoiDistanza()
    {
        PistaController pista = Gioco.Gara();
        var auto = pista.autoInGara.Select(a => a.GetComponent<CarController>()).ToList();
        // The ranking is by lap, then checkpoint, then distance. Car 5, on lap 2, is expected
        // first, and car 4, whose next checkpoint is 0, second.
        auto[5].contaGiri = 2;
        auto[4].indiceProssimoCheckpoint = 0;
        Vector3 prossimo = pista.checkpoints[2];
        for (int i = 0; i < 4; i++)
        {
            auto[i].indiceProssimoCheckpoint = 2;
            // The four cars heading for checkpoint 2 stand 40, 30, 20 and 10 units from it, so car
            // 3 ranks third and car 0 sixth.
            auto[i].transform.position = prossimo + new Vector3(40 - 10 * i, 50, 0);
        }
        Gioco.Frames(3);
        Assert.Equal(new[] { 6, 5, 4, 3, 2, 1 }, auto.Select(a => a.posizione));
    }

    [Fact]
    public void GiriMigliorGiroERisultati()
    {
        PistaController pista = Gioco.Gara();
        CarController giocatore = Gioco.Giocatore;
        List<Vector3> checkpoints = pista.checkpoints;
        // i checkpoint sono piani larghi: l'auto esce da quello di prima, poi entra nel nuovo
        void Passa(Vector3 checkpoint)
        {
            giocatore.transform.position = new Vector3(2000, 0, 2000);
            Gioco.Frames(1);
            giocatore.transform.position = checkpoint + Vector3.up;
            Gioco.Frames(1);
        }
        // Each checkpoint takes `attesa` frames plus two for Passa, so a wait of 6 gives a slower
        // lap than 3, and a wait of 0 a faster one.
        float Giro(int attesa)
        {
            foreach (Vector3 checkpoint in checkpoints)
            {
                Gioco.Frames(attesa);
                Passa(checkpoint);
            }
            return giocatore.timerUltimoGiro;
        }

        // un checkpoint fuori ordine non conta
        Passa(checkpoints[1]);
        // Passing checkpoint 1 first leaves the next expected index at 1.
        Assert.Equal(1, giocatore.indiceProssimoCheckpoint);

        float primo = Giro(3);
        // A full lap raises the lap count from 1 to 2, and the first lap becomes the best lap.
        Assert.Equal(2, giocatore.contaGiri);
        Assert.Equal(primo, giocatore.timerMigliorGiro);
        Assert.True(Giro(6) > primo);
        Assert.Equal(primo, giocatore.timerMigliorGiro);
        Assert.Empty(pista.risultatiGara);

        float ultimo = Giro(0);
        Assert.True(ultimo < primo);
        Assert.Equal(ultimo, giocatore.timerMigliorGiro);
        // The third lap ends the race, matching the "1/3" lap count. The result row shows rank 1,
        // the player and the default car.
        Assert.True(giocatore.garaConclusa);
        RigaRisultato riga = Assert.Single(pista.risultatiGara);
        Assert.Equal((1, "Player", "Dodge charger"), (riga.posizione, riga.nomePilota, riga.nomeAuto));
        Transform righe = pista.risultatiPanel.transform.Find("righeRisultato");
        Assert.Equal("Player (Dodge charger)", Assert.Single(righe.Cast<Transform>()).Find("Nome").GetComponent<UnityEngine.UI.Text>().text);
        Assert.True(pista.risultatiPanel.activeSelf);
        // After the finish the time scale is 2.
        Assert.Equal(2, Time.timeScale);

        // a gara finita l'auto va avanti guidata dall'AI e non si riposiziona
        Assert.True(giocatore.GetComponent<AIController>().enabled);
        Assert.False(giocatore.abilitaInput);
        giocatore.transform.position = new Vector3(2000, 0, 2000);
        giocatore.Respawn(-1);
        // Once the race is over, the AI drives the player's car and Respawn leaves it in place.
        Assert.Equal(new Vector3(2000, 0, 2000), giocatore.transform.position);
    }
}
