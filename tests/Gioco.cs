using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Il gioco come lo avvia l'esempio: le sue scene, i frame del motore, i tasti e le preferenze dell'utente
static class Gioco
{
    /// <summary>
    /// Scenes are registered before any test can load one.
    /// </summary>
    static Gioco() => Scene.Registra();

    public static void Carica(string scena)
    {
        // Input state outlives a scene, so held gas, steering or brake from an earlier test is
        // cleared first.
        Host.SetAxis("Gas", 0);
        Host.SetAxis("Sterzo", 0);
        Host.SetButton("Freno", false);
        SceneManager.LoadScene(scena);
        // LoadScene only records the name; the scene is built during this frame.
        Frames(1);
    }

    public static MenuManager Menu(string auto = "charger", int seme = 0)
    {
        PlayerPrefs.SetString("autoSelPlayer", auto);
        PlayerPrefs.SetInt("semePista", seme);
        Carica("MainMenu");
        return Trova<MenuManager>("MenuManager");
    }

    // La gara subito dopo il via, sulla pista del seme salvato
    public static PistaController Gara(string auto = "charger", int seme = 12345)
    {
        PlayerPrefs.SetString("autoSelPlayer", auto);
        PlayerPrefs.SetInt("semePista", seme);
        Carica("Pista");
        // 3.1 seconds covers the three-second countdown, so the race has started on return.
        Secondi(3.1f);
        return Trova<PistaController>("PistaController");
    }

    // Un'eccezione che Unity scriverebbe nella console fa fallire il test
    public static void SenzaEccezioni(Action azione)
    {
        // The real console is put back in finally, even when the action throws, and only then is
        // the captured text checked.
        TextWriter console = Console.Out;
        var scritto = new StringWriter();
        Console.SetOut(scritto);
        try
        {
            azione();
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.DoesNotContain("Exception", scritto.ToString());
    }

    public static void Frames(int quanti) => SenzaEccezioni(() =>
    {
        for (int i = 0; i < quanti; i++) Host.Frame();
    });

    /// <summary>
    /// Each frame is one fixed step: with a step of 0.02, 3.1 seconds gives ceil(155) = 155 frames.
    /// </summary>
    public static void Secondi(float secondi) => Frames((int)Math.Ceiling(secondi / Time.fixedDeltaTime));

    public static void Tasto(KeyCode tasto)
    {
        Host.PressKey(tasto);
        // The key is read during the two frames that follow.
        Frames(2);
    }

    public static T Trova<T>(string nome) => GameObject.Find(nome).GetComponent<T>();

    public static CarController Giocatore => GameObject.FindWithTag("Player").GetComponent<CarController>();

    public static CarController Avversario => GameObject.FindWithTag("AI").GetComponent<CarController>();

    /// <summary>
    /// Single throws unless exactly one camera is enabled.
    /// </summary>
    public static string CameraAttiva => Object.FindObjectsOfType<Camera>().Single(c => c.enabled).name;

    // Un fondo piatto lontano dalla pista, con l'auto appoggiata sopra
    public static GameObject Fondo(CarController auto, string tag)
    {
        var fondo = new GameObject("fondo di prova") { tag = tag };
        fondo.transform.position = new Vector3(0, 500, 0);
        // Centred at 500 and 1 high, the top is at 500.5; the car is placed just above it at
        // 500.7.
        fondo.AddComponent<BoxCollider>().size = new Vector3(40, 1, 40);
        auto.transform.position = new Vector3(0, 500.7f, 0);
        auto.transform.rotation = Quaternion.identity;
        return fondo;
    }

    // La prima auto della gara messa nel menu, dove non ci sono né PistaController né Skidmarks, su un fondo d'asfalto
    public static CarController FuoriGara()
    {
        // The prefab is taken before the menu is loaded, because the race's PistaController is
        // gone after that.
        GameObject prefab = Trova<PistaController>("PistaController").listaAuto[0];
        Carica("MainMenu");
        CarController auto = null;
        // Inside SenzaEccezioni, so errors from the new car's start-up fail the test.
        SenzaEccezioni(() => auto = Object.Instantiate(prefab, Vector3.zero, Quaternion.identity, null).GetComponent<CarController>());
        Fondo(auto, "Asphalt");
        return auto;
    }

    public static GameObject Ostacolo(Vector3 posizione, float lato)
    {
        var ostacolo = new GameObject("masso") { tag = "Ostacolo" };
        ostacolo.transform.position = posizione;
        ostacolo.AddComponent<BoxCollider>().size = new Vector3(lato, lato, lato);
        return ostacolo;
    }
}
