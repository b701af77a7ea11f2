/*
 * Each test loads the main menu through Gioco.Menu, which first stores a car name and track seed
 * in PlayerPrefs. It then calls MenuManager's button methods directly and checks the panels, the
 * camera, the shown texts, the saved preferences and the track that PistaTiles builds. Preferences
 * carry over between scenes, so a test can prove a value was saved by reloading the menu.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
    static PistaTiles Pista => Gioco.Trova<PistaTiles>("pistaTiles");

    [Fact]
    public void AvvioConPistaNuovaPoiSalvataEAutoDiDefault()
    {
        // An empty car name and seed 0 must lead to a new non-zero seed, saved and shown, and to
        // the default car "charger".
        MenuManager menu = Gioco.Menu("", 0);
        int seme = PlayerPrefs.GetInt("semePista");
        var waypoints = Pista.GetWaypoints();
        Assert.NotEqual(0, seme);
        Assert.Equal(seme.ToString(), menu.inputNuovoSeme.text);
        Assert.Equal("charger", PlayerPrefs.GetString("autoSelPlayer"));
        Assert.Equal("Dodge charger", menu.txtNomeAuto.text);
        Assert.True(menu.panelStart.activeSelf && !menu.panelSelAuto.activeSelf && !menu.panelSelPista.activeSelf);

        // PlayerPrefs are not reset here, so the reload reads the saved seed and must rebuild
        // exactly the same waypoints.
        Gioco.Carica("MainMenu");
        Assert.Equal(seme, Pista.semeGenerazione);
        Assert.Equal(waypoints, Pista.GetWaypoints());
    }

    [Fact]
    public void PannelliECamera()
    {
        MenuManager menu = Gioco.Menu();
        menu.SelezionaAuto();
        // Secondi runs ceil(1.1 / fixedDeltaTime) frames, for example 55 frames at 0.02, so the
        // camera has time to reach its target.
        Gioco.Secondi(1.1f);
        Assert.True(!menu.panelStart.activeSelf && menu.panelSelAuto.activeSelf && !menu.panelSelPista.activeSelf);
        Assert.Equal(menu.posCameraSelAuto.position, menu.mainCamera.transform.position);

        menu.SelezionaPista();
        Gioco.Secondi(1.1f);
        Assert.True(!menu.panelStart.activeSelf && !menu.panelSelAuto.activeSelf && menu.panelSelPista.activeSelf);
        Assert.Equal(menu.posCameraSelPista.position, menu.mainCamera.transform.position);
        Assert.Equal(menu.posCameraSelPista.rotation, menu.mainCamera.transform.rotation);
    }

    [Fact]
    public void SceltaAutoGiraNeiDueSensi()
    {
        MenuManager menu = Gioco.Menu("ateam");
        // Starting from "ateam", one step back gives "maribella", and two steps forward from there
        // give "buggy". Each step also saves the name of the prefab.
        menu.AutoPrecedente();
        Assert.Equal("Marbella", menu.txtNomeAuto.text);
        Assert.Equal("maribella", PlayerPrefs.GetString("autoSelPlayer"));
        menu.AutoSuccessiva();
        menu.AutoSuccessiva();
        Assert.Equal("Dune buggy", menu.txtNomeAuto.text);
        Assert.Equal("buggy", PlayerPrefs.GetString("autoSelPlayer"));
        // Only the selected car's model may stay active in the showroom list.
        Assert.Equal(new[] { "buggy" }, menu.listaAuto.Where(a => a.activeSelf).Select(a => a.name));
    }

    [Fact]
    public void PistaRandomConSemeNuovo()
    {
        MenuManager menu = Gioco.Menu(seme: 111);
        var prima = Pista.GetWaypoints();
        // A random regeneration must pick a seed other than 111, put it in the field and save it.
        menu.GeneraPistaRandom();
        int seme = PlayerPrefs.GetInt("semePista");
        Assert.NotEqual(111, seme);
        Assert.Equal(seme.ToString(), menu.inputNuovoSeme.text);
        Assert.NotEqual(prima, Pista.GetWaypoints());
    }

    [Fact]
    public void PistaDaSemeScritto()
    {
        MenuManager menu = Gioco.Menu();
        menu.SelezionaPista();
        menu.inputNuovoSeme.text = "12345";
        menu.GeneraPistaDaSeme();
        var pista = Pista.GetWaypoints();
        Assert.Equal(12345, PlayerPrefs.GetInt("semePista"));

        // Building a random track in between shows that the same typed seed gives the same
        // waypoints, whatever the previous track was.
        menu.GeneraPistaRandom();
        menu.inputNuovoSeme.text = "12345";
        menu.GeneraPistaDaSeme();
        Assert.Equal(pista, Pista.GetWaypoints());

        // il campo vuoto vale come seme 0: una pista nuova, con il suo seme nel campo e salvato
        menu.inputNuovoSeme.text = "";
        menu.GeneraPistaDaSeme();
        int seme = PlayerPrefs.GetInt("semePista");
        Assert.NotEqual(0, seme);
        Assert.Equal(seme, Pista.semeGenerazione);
        Assert.Equal(seme.ToString(), menu.inputNuovoSeme.text);
    }

    [Fact]
    public void GiocaConAutoEPistaSceltePoiTornaAlMenu()
    {
        MenuManager menu = Gioco.Menu("charger", 4242);
        menu.AutoSuccessiva();
        menu.Gioca();
        // One frame lets the race scene finish loading before its objects are looked up.
        Gioco.Frames(1);
        PistaController pista = Gioco.Trova<PistaController>("PistaController");
        Assert.Null(GameObject.Find("MenuManager"));
        // One AutoSuccessiva step from "charger" selects "delorean".
        Assert.Equal("delorean", Gioco.Giocatore.GetComponent<DatiAuto>().NomePrefab);
        Assert.Equal(4242, pista.ultimoSemeUsato);

        pista.ApriMainMenu();
        Gioco.Frames(1);
        Assert.Null(GameObject.Find("PistaController"));
        Assert.Equal("Delorean", Gioco.Trova<MenuManager>("MenuManager").txtNomeAuto.text);
    }

    [Fact]
    public void UscitaDalMenuEDallaGara()
    {
        // The flag is cleared before each exit call, so each assertion checks only its own call.
        Host.QuitRequested = false;
        Gioco.Menu().EsciDalGioco();
        Assert.True(Host.QuitRequested);

        Host.QuitRequested = false;
        Gioco.Carica("Pista");
        Gioco.Trova<PistaController>("PistaController").EsciDaGioco();
        Assert.True(Host.QuitRequested);
    }
}
