/*
 * Builds the two scenes in code: Registra gives Host one builder per scene name, and MainMenu and
 * Pista create GameObjects, attach the game's components and fill their public fields. Both
 * builders start with PistaTiles, which makes the track grid object with its waypoint and tile
 * prefabs, so each scene gets its own copy. Pista also makes one car prefab per name from
 * Liste.Auto through Auto, wiring wheels, audio, particle effects and a headlight. The small
 * helpers at the end do the repeated steps: creating and parenting an object, turning it into a
 * prefab, and adding boxes, texts, panels and camera poses.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Le due scene che gli script caricano per nome, costruite come le avrebbe salvate l'editor di Unity: solo gli
/// oggetti che gli script cercano e i campi pubblici che la scena imposta. La grafica (mesh, suoni, particelle,
/// ostacoli) manca: al suo posto ci sono segnaposto vuoti.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Only hands each builder to Host under the name that LoadScene uses; no object is created
    /// here.
    /// </summary>
    public static void Registra()
    {
        Host.AddScene("MainMenu", MainMenu);
        Host.AddScene("Pista", Pista);
    }

    static void MainMenu()
    {
        // The menu scene also gets a track grid object, but no track is generated in it here.
        PistaTiles();
        Transform autoContainer = Oggetto("autoContainer").transform;
        MenuManager menu = Oggetto("MenuManager").AddComponent<MenuManager>();
        // mainCamera holds the GameObject and the Camera goes on it next; Program's screen print
        // shows the name of the first enabled camera it finds.
        menu.mainCamera = Oggetto("Main Camera");
        menu.mainCamera.AddComponent<Camera>();
        // Camera poses as empty transforms: a world position and a pitch in degrees;
        // posCameraSelPista sits 300 up, pitched 90, facing straight down.
        menu.posCameraStart = Posizione("posCameraStart", new Vector3(0, 3, -10), 10);
        menu.posCameraSelAuto = Posizione("posCameraSelAuto", new Vector3(0, 2, -6), 5);
        menu.posCameraSelPista = Posizione("posCameraSelPista", new Vector3(0, 300, 0), 90);
        // The canvas and its three panels start inactive.
        menu.canvas = Oggetto("Canvas", null, false);
        menu.panelStart = Pannello("panelStart", menu.canvas, "Racer");
        menu.panelSelAuto = Pannello("panelSelAuto", menu.canvas, "Scegli l'auto");
        menu.panelSelPista = Pannello("panelSelPista", menu.canvas, "Scegli la pista");
        menu.txtNomeAuto = Testo("txtNomeAuto", menu.panelSelAuto.transform);
        // Wiring textComponent makes any value set on inputNuovoSeme.text, as Program's type
        // command does, show up in the testoSeme Text that the screen print lists.
        menu.inputNuovoSeme = Oggetto("inputNuovoSeme", menu.panelSelPista.transform).AddComponent<InputField>();
        menu.inputNuovoSeme.textComponent = Testo("testoSeme", menu.inputNuovoSeme.transform);
        // One inactive preview per car name under autoContainer, added to listaAuto in the order
        // Liste.Auto returns.
        foreach (string nome in Liste.Auto())
        {
            GameObject anteprima = Oggetto(nome, autoContainer, false);
            anteprima.AddComponent<DatiAuto>();
            menu.listaAuto.Add(anteprima);
        }
    }

    static void Pista()
    {
        PistaTiles pistaTiles = PistaTiles();
        // la scena salvata conteneva già una pista
        pistaTiles.GeneraPistaRandomDaMenu();
        // An autoContainer for this scene, left empty here.
        Oggetto("autoContainer");
        Oggetto("Skidmarks").AddComponent<Skidmarks>();
        GameObject canvas = Oggetto("canvasPista", null, false);

        GameObject oggetto = Oggetto("PistaController");
        Oggetto("projectorsPartenza", oggetto.transform);
        PistaController pista = oggetto.AddComponent<PistaController>();
        pista.pistaTiles = pistaTiles;
        pista.giornoNotteController = GiornoNotte(canvas.transform);
        pista.acqua = Oggetto("acqua", null, false);
        pista.projectorBloccoPartenza = Prefab("projectorBloccoPartenza");
        pista.projectorLineaPartenza = Prefab("projectorLineaPartenza");
        pista.canvasPista = canvas;
        pista.countDownPanel = Oggetto("countDownPanel", canvas.transform, false);
        pista.countDownText = Testo("countDownText", pista.countDownPanel.transform);
        pista.risultatiPanel = Pannello("risultatiPanel", canvas, "Risultati");
        Oggetto("righeRisultato", pista.risultatiPanel.transform);
        pista.posizioniPanel = Oggetto("posizioniPanel", canvas.transform);
        Oggetto("righePosizioni", pista.posizioniPanel.transform);
        pista.pausaPanel = Pannello("pausaPanel", canvas, "Pausa");
        pista.kmhText = Testo("kmhText", canvas.transform);
        pista.marciaText = Testo("marciaText", canvas.transform);
        pista.posizioneText = Testo("posizioneText", canvas.transform);
        pista.giriText = Testo("giriText", canvas.transform);
        pista.tempoGiroText = Testo("tempoGiroText", canvas.transform);
        pista.tempoGiroMiglioreGiocatoreText = Testo("tempoGiroMiglioreGiocatoreText", canvas.transform);
        pista.tempoTotaleText = Testo("tempoTotaleText", canvas.transform);

        // Row prefabs carry child Texts: rigaPosizione has one named testo, and rigaRisultato has
        // one for each of the four names below.
        pista.rigaPosizionePrefab = Prefab("rigaPosizione");
        Testo("testo", pista.rigaPosizionePrefab.transform);
        pista.rigaRisultatoPrefab = Prefab("rigaRisultato");
        foreach (string nome in new[] { "Posizione", "Nome", "tempoMigliore", "tempoTotale" })
        {
            Testo(nome, pista.rigaRisultatoPrefab.transform);
        }

        // The order of this list matters: Auto reads the particle prefabs by index 0 to 5, so
        // reordering it swaps which surface gets which effect.
        var particelle = new List<ParticleSystem>();
        foreach (string nome in new[] { "asfalto", "erba", "ghiaccio", "neve", "sabbia", "fango" })
        {
            particelle.Add(Prefab("particelle " + nome).AddComponent<ParticleSystem>());
        }
        foreach (string nome in Liste.Auto())
        {
            pista.listaAuto.Add(Auto(nome, particelle));
        }
        // Both cameras start enabled, each with its own AudioListener; camere holds
        // CameraInseguimento at index 0 and CameraCofano at index 1.
        pista.listaPiloti = Liste.Piloti();

        foreach (string nome in new[] { "CameraInseguimento", "CameraCofano" })
        {
            GameObject camera = Oggetto(nome);
            camera.AddComponent<Camera>();
            camera.AddComponent<AudioListener>();
            pista.camere.Add(camera);
        }
    }

    /// <summary>
    /// Shared by both scenes: the grid object with an empty tiles child, plus the waypoint and tile
    /// prefabs it is given.
    /// </summary>
    static PistaTiles PistaTiles()
    {
        GameObject oggetto = Oggetto("pistaTiles");
        Oggetto("tiles", oggetto.transform);
        PistaTiles pistaTiles = oggetto.AddComponent<PistaTiles>();
        pistaTiles.debugStradeSbagliate = false;
        pistaTiles.waypointPrefab = Prefab("waypoint");
        pistaTiles.waypointPrefab.AddComponent<WaypointController>();

        GameObject tile = Prefab("tile");
        TileView tileView = tile.AddComponent<TileView>();
        // Empty meshes that carry only a name.
        tileView.rettilineo = new Mesh { name = "Rettilineo" };
        tileView.rettilineoSalto = new Mesh { name = "Rettilineo_salto" };
        tileView.curvaLarga = new Mesh { name = "Curva_larga" };
        tileView.curvaAngolo = new Mesh { name = "Curva_angolo" };
        tileView.curvaObliqua = new Mesh { name = "Curva_obliqua" };
        tileView.incrocio = new Mesh { name = "Incrocio" };
        // Obstacle prefabs scaled down; see Ostacolo for where their colliders sit.
        tileView.prefabVegetazione.Add(Ostacolo("albero", new Vector3(0.05f, 0.2f, 0.05f)));
        tileView.prefabAbitazioni.Add(Ostacolo("casa", new Vector3(0.15f, 0.1f, 0.15f)));

        GameObject strada = Oggetto("model_strada", tile.transform);
        strada.AddComponent<MeshFilter>();
        // Road box half a unit square and 0.1 thick, centred at -0.045, so its top is at 0.005,
        // just above the fondo box below, whose top is at 0.
        Scatola(strada, new Vector3(0, -0.045f, 0), new Vector3(0.5f, 0.1f, 0.5f));
        Oggetto("waypoints", tile.transform);
        GameObject checkpoint = Oggetto("checkpoint", tile.transform, false);
        checkpoint.AddComponent<CheckpointController>();
        // A unit trigger box on an inactive checkpoint child.
        Scatola(checkpoint, Vector3.zero, Vector3.one).isTrigger = true;
        Oggetto("partenza", tile.transform, false);
        Scatola(Oggetto("fondo", tile.transform), new Vector3(0, -0.05f, 0), new Vector3(0.5f, 0.1f, 0.5f));
        pistaTiles.prefabTile = tile;
        return pistaTiles;
    }

    /// <summary>
    /// Builds one car prefab: a body box, the game's car components, four wheels with colliders,
    /// visual wheels and slip audio, engine and impact audio, surface particles and a headlight.
    /// </summary>
    static GameObject Auto(string nome, List<ParticleSystem> particelle)
    {
        GameObject auto = Prefab(nome);
        auto.AddComponent<Rigidbody>();
        // Body box 2 wide, 1 high and 4.2 long, centred 0.75 up, so it spans y 0.25 to 1.25.
        Scatola(auto, new Vector3(0, 0.75f, 0), new Vector3(2, 1, 4.2f));
        CarController carController = auto.AddComponent<CarController>();
        auto.AddComponent<AIController>();
        auto.AddComponent<DatiAuto>();
        AudioController audio = auto.AddComponent<AudioController>();
        CarFXController fx = auto.AddComponent<CarFXController>();
        auto.AddComponent<Stabilizer>();
        Oggetto("Baricentro", auto.transform).transform.localPosition = new Vector3(0, 0.3f, 0);

        Transform colliders = Oggetto("WheelColliders", auto.transform).transform;
        Transform ruote = Oggetto("Ruote", auto.transform).transform;
        Transform suoni = Oggetto("Audio", auto.transform).transform;
        var wheelColliders = new Dictionary<string, WheelCollider>();
        foreach (string ruota in new[] { "ADX", "ASX", "PDX", "PSX" })
        {
            GameObject wheelCollider = Oggetto("WheelCollider " + ruota, colliders);
            // The letters of the wheel name place it: second letter D puts it on the right (+0.9
            // x), any other on the left; first letter A puts it in front (+1.4 z), any other at
            // the rear. For example, PSX goes to (-0.9, 0.4, -1.4).
            wheelCollider.transform.localPosition = new Vector3(ruota[1] == 'D' ? 0.9f : -0.9f, 0.4f, ruota[0] == 'A' ? 1.4f : -1.4f);
            wheelColliders[ruota] = wheelCollider.AddComponent<WheelCollider>();
            wheelColliders[ruota].radius = 0.4f;
            Oggetto("ruota_" + ruota.ToLower(), ruote).AddComponent<WheelAlignment>();
            Oggetto("WheelSlipAudio " + ruota, suoni).AddComponent<AudioSource>();
        }
        carController.wheelColliderADx = wheelColliders["ADX"];
        carController.wheelColliderASx = wheelColliders["ASX"];
        carController.wheelColliderPDx = wheelColliders["PDX"];
        carController.wheelColliderPSx = wheelColliders["PSX"];
        // Runs after all four wheel colliders are assigned and before ingranaggiMarce[0] is read
        // on the next line, so that array must not be empty by then.
        carController.CheckValoriDefault();
        // valore salvato nel prefab: la marcia di partenza, prima che AudioController calcoli quella vera
        carController.ingranaggioMarcia = carController.ingranaggiMarce[0];

        // The engine source sits on the Audio object itself; the impact sound gets its own child.
        audio.engineAudio = suoni.gameObject.AddComponent<AudioSource>();
        audio.impactSoundAudio = Oggetto("Impatto", suoni).AddComponent<AudioSource>();
        audio.impactSounds = new[] { new AudioClip { name = "impatto" } };
        audio.Marce = new[] { new Marcia(), new Marcia(), new Marcia(), new Marcia(), new Marcia() };

        // The indexes follow the particle list built in Pista.
        fx.asphaltParticleFX = particelle[0];
        fx.grassParticleFX = particelle[1];
        fx.iceParticleFX = particelle[2];
        fx.snowParticleFX = particelle[3];
        fx.sandParticleFX = particelle[4];
        fx.dirtParticleFX = particelle[5];

        GameObject fanale = Oggetto("fanale", auto.transform);
        fanale.tag = "LuceFanale";
        fanale.AddComponent<Light>();
        return auto;
    }

    /// <summary>
    /// Curve and gradient times are fractions of 0 to 1: the ambient colour is night at 0.2 and 0.8
    /// and white at 0.5; the lights curve is 1 until 0.25 and from 0.75, and 0 from 0.3 to 0.7; the
    /// sun's intensity rises from 0 at 0.2 to 1 at 0.5 and falls back to 0 at 0.8.
    /// </summary>
    static GiornoNotteController GiornoNotte(Transform canvas)
    {
        GiornoNotteController giornoNotte = Oggetto("GiornoNotte").AddComponent<GiornoNotteController>();
        giornoNotte.sole = Oggetto("sole").AddComponent<Light>();
        giornoNotte.orologioText = Testo("orologioText", canvas);
        Color notte = new Color(0.05f, 0.05f, 0.15f);
        giornoNotte.coloreLuceAmbiente = new Gradient
        {
            colorKeys = new[] { new GradientColorKey(notte, 0.2f), new GradientColorKey(Color.white, 0.5f), new GradientColorKey(notte, 0.8f) }
        };
        giornoNotte.accensioneLuci = new AnimationCurve(new Keyframe(0.25f, 1), new Keyframe(0.3f, 0), new Keyframe(0.7f, 0), new Keyframe(0.75f, 1));
        giornoNotte.intensitaSole = new AnimationCurve(new Keyframe(0.2f, 0), new Keyframe(0.5f, 1), new Keyframe(0.8f, 0));
        return giornoNotte;
    }

    /// <summary>
    /// Parents with worldPositionStays false, so the child keeps its local values. SetActive runs
    /// last, so passing attivo false leaves the object inactive from the start.
    /// </summary>
    static GameObject Oggetto(string nome, Transform padre = null, bool attivo = true)
    {
        GameObject oggetto = new GameObject(nome);
        if (padre)
        {
            oggetto.transform.SetParent(padre, false);
        }
        oggetto.SetActive(attivo);
        return oggetto;
    }

    /// <summary>
    /// The object is created as a normal active scene object before Host.MakePrefab receives it.
    /// </summary>
    static GameObject Prefab(string nome)
    {
        GameObject prefab = Oggetto(nome);
        Host.MakePrefab(prefab);
        return prefab;
    }

    /// <summary>
    /// A unit box centred 0.5 up spans local y 0 to 1, so after scaling it rests on the origin;
    /// albero's box spans y 0 to 0.2.
    /// </summary>
    static GameObject Ostacolo(string nome, Vector3 scala)
    {
        GameObject ostacolo = Prefab(nome);
        ostacolo.transform.localScale = scala;
        Scatola(ostacolo, new Vector3(0, 0.5f, 0), Vector3.one);
        return ostacolo;
    }

    static BoxCollider Scatola(GameObject oggetto, Vector3 centro, Vector3 grandezza)
    {
        BoxCollider box = oggetto.AddComponent<BoxCollider>();
        box.center = centro;
        box.size = grandezza;
        return box;
    }

    static Text Testo(string nome, Transform padre, string testo = "")
    {
        Text text = Oggetto(nome, padre).AddComponent<Text>();
        text.text = testo;
        return text;
    }

    static GameObject Pannello(string nome, GameObject canvas, string titolo)
    {
        GameObject pannello = Oggetto(nome, canvas.transform, false);
        Testo("titolo", pannello.transform, titolo);
        return pannello;
    }

    /// <summary>
    /// Sets world position and a rotation about x only.
    /// </summary>
    static Transform Posizione(string nome, Vector3 posizione, float inclinazione)
    {
        Transform t = Oggetto(nome).transform;
        t.position = posizione;
        t.rotation = Quaternion.Euler(inclinazione, 0, 0);
        return t;
    }
}
