/*
 * Shows one menu panel at a time below a top panel that stays visible. Start hides every panel and
 * then opens the main one. Each public open method swaps the visible panel through
 * VisualizzaPannello, which hides the previous panel first.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenuManagerOLD : MonoBehaviour {

	// Assegnazione pannelli
	public RectTransform topPanel;
	public RectTransform mainPanel;
	public RectTransform garagePanel;
	public RectTransform selPistaPanel;
	public RectTransform pistaPanel;
	public RectTransform opzioniPanel;
	public RectTransform utentePanel;
	public RectTransform loginPanel;
	public RectTransform creaUtentePanel;

	/// <summary>
	/// The only record of which panel is open; it is read and replaced on every switch.
	/// </summary>
	private RectTransform pannelloAttivo;


	// Avvio
	void Start () {
		topPanel.gameObject.SetActive(true);
		mainPanel.gameObject.SetActive(false);
		garagePanel.gameObject.SetActive(false);
		selPistaPanel.gameObject.SetActive(false);
		pistaPanel.gameObject.SetActive(false);
		opzioniPanel.gameObject.SetActive(false);
		utentePanel.gameObject.SetActive(false);
		loginPanel.gameObject.SetActive(false);
		creaUtentePanel.gameObject.SetActive(false);

		ApriMain();
	}

    #region Visualizzazione pannelli
	public void ApriMain() { VisualizzaPannello(mainPanel); }
	public void ApriGarage() { VisualizzaPannello(garagePanel); }
	/// <summary>
	/// ApriSelPista, CreaNuovaPista and ApriPista all open pistaPanel.
	/// </summary>
	public void ApriSelPista() { VisualizzaPannello(pistaPanel); } // Tolgo la selezione di una pista già generata
	public void CreaNuovaPista() { VisualizzaPannello(pistaPanel); }
	public void ApriPista() { VisualizzaPannello(pistaPanel); }
	public void ApriOpzioni() { VisualizzaPannello(opzioniPanel); }
	public void ApriUtente() { VisualizzaPannello(utentePanel); }
	public void ApriLogin() { VisualizzaPannello(loginPanel); }
	public void ApriCreaUtente() { VisualizzaPannello(creaUtentePanel); }
	public void EsciDalGioco() { Application.Quit(); }
    #endregion

    private void VisualizzaPannello(RectTransform pannello) {
		// Null on the first call from Start, so nothing is hidden then. Passing the panel that is
		// already active hides it and shows it again.
		if (pannelloAttivo) { pannelloAttivo.gameObject.SetActive(false); }

		pannello.gameObject.SetActive(true);
		pannelloAttivo = pannello;
	}
}
