/*
 * Checks behaviour outside the car physics: the day and night cycle (clock text, sun intensity,
 * ambient light and street lamps), the old main menu that keeps one panel open beside the top bar,
 * the flag of an on-screen button, and gizmo drawing. Each test first loads a scene through Gioco
 * and then either runs frames or calls component methods directly.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class AltriTests
{
    [Fact]
    public void GiornoENotteOrologioSoleELuci()
    {
        Gioco.Gara();
        GiornoNotteController giornoNotte = Gioco.Trova<GiornoNotteController>("GiornoNotte");
        Light[] fanali = GameObject.FindGameObjectsWithTag("LuceFanale").Select(f => f.GetComponent<Light>()).ToArray();
        // The race scene is expected to hold six lamps tagged LuceFanale, each with a Light
        // component.
        Assert.Equal(6, fanali.Length);

        // oraDelGiorno is a fraction of a day: 0.875 × 24 = 21, so the clock reads "21:00", and
        // 0.5 gives "12:00" below.
        giornoNotte.oraDelGiorno = 0.875f;
        Gioco.Frames(1);
        Assert.Equal("21:00", giornoNotte.orologioText.text);
        Assert.Equal(0, giornoNotte.sole.intensity);
        // The lamps are checked only after eight more frames, so the test does not require them to
        // switch on the same frame as the clock.
        Gioco.Frames(8);
        Assert.All(fanali, f => Assert.True(f.enabled));

        giornoNotte.oraDelGiorno = 0.5f;
        Gioco.Frames(1);
        Assert.Equal("12:00", giornoNotte.orologioText.text);
        Assert.Equal(1, giornoNotte.sole.intensity);
        Assert.Equal(Color.white, RenderSettings.ambientLight);
        Gioco.Frames(8);
        Assert.All(fanali, f => Assert.False(f.enabled));
    }

    [Fact]
    public void VecchioMenuUnPannelloAllaVolta()
    {
        Gioco.Menu();
        // The component and its nine panels are created in the test, and all fields are filled
        // before the first frame runs.
        MainMenuManagerOLD menu = new GameObject("MainMenuManagerOLD").AddComponent<MainMenuManagerOLD>();
        RectTransform Pannello(string nome) => new GameObject(nome).AddComponent<RectTransform>();
        menu.topPanel = Pannello("top");
        menu.mainPanel = Pannello("main");
        menu.garagePanel = Pannello("garage");
        menu.selPistaPanel = Pannello("selPista");
        menu.pistaPanel = Pannello("pista");
        menu.opzioniPanel = Pannello("opzioni");
        menu.utentePanel = Pannello("utente");
        menu.loginPanel = Pannello("login");
        menu.creaUtentePanel = Pannello("creaUtente");
        var pannelli = new[] { menu.topPanel, menu.mainPanel, menu.garagePanel, menu.selPistaPanel, menu.pistaPanel, menu.opzioniPanel, menu.utentePanel, menu.loginPanel, menu.creaUtentePanel };
        // Lists the names of the active panels in the array's order, separated by spaces: after
        // the first frame only "top main".
        string Attivi() => string.Join(" ", pannelli.Where(p => p.gameObject.activeSelf).Select(p => p.name));

        Gioco.Frames(1);
        Assert.Equal("top main", Attivi());
        // Each Apri call is expected to turn off the panel that was open and leave the top panel
        // on, giving "top garage", then "top login".
        menu.ApriGarage();
        Assert.Equal("top garage", Attivi());
        menu.ApriLogin();
        Assert.Equal("top login", Attivi());
    }

    [Fact]
    public void StatoDelPulsanteSulloSchermo()
    {
        Gioco.Menu();
        CheckInput pulsante = new GameObject("pulsanteGas").AddComponent<CheckInput>();
        // The flag changes on the call itself, with no frame needed.
        pulsante.ButtonPressed();
        Assert.True(pulsante.isButtonPressed);
        pulsante.ButtonNotPressed();
        Assert.False(pulsante.isButtonPressed);
    }

    [Fact]
    public void GizmosDellEditorSenzaErrori()
    {
        Gioco.Gara();
        Gioco.Avversario.GetComponent<AIController>().indiceWaypointCorrente = 1;
        // The opponent's waypoint index is set to 1 first, so the gizmos are drawn with a current
        // waypoint other than the first.
        Gioco.SenzaEccezioni(Host.DrawGizmos);
    }
}
