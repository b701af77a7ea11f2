/*
 * Drives the main menu scene. Start restores the saved track seed and car from PlayerPrefs, builds
 * the track through PistaTiles, and shows the start panel with the camera at its start pose.
 * Buttons switch between the start, car-selection and track-selection panels while a coroutine
 * glides the camera to the matching pose. Other buttons cycle through listaAuto for a car preview,
 * rebuild the track randomly or from a typed seed, or load the "Pista" scene. The seed and car
 * name are written to "semePista" and "autoSelPlayer" as soon as they change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuManager : MonoBehaviour {

	public GameObject mainCamera;
	public Transform posCameraStart;
	public Transform posCameraSelAuto;
	public Transform posCameraSelPista;

	public GameObject canvas;
	public GameObject panelStart;
	public GameObject panelSelAuto;
	public GameObject panelSelPista;

	public InputField inputNuovoSeme;

	public Text txtNomeAuto;

	public int semeRandom = 0;
	public int ultimoSemeUsato = 0;

	// Tipo generazione pista
	PistaTiles.GrandezzaPista grandezzaPista = PistaTiles.GrandezzaPista.Random;
	PistaTiles.VarietaPista varietaPista = PistaTiles.VarietaPista.Random;

	PistaTiles pistaTiles;
	GameObject autoContainer;
	

	public int indiceAutoSelezionata = 0;
	public List<GameObject> listaAuto = new List<GameObject>();


	private void Start() {

		// Time.timeScale is static and carries over between scene loads, so it is put back to
		// normal speed here.
		Time.timeScale = 1f;

		autoContainer = GameObject.Find("autoContainer");

		//Carico il component della pista (generata con tiles)
		pistaTiles = GameObject.Find("pistaTiles").transform.GetComponent<PistaTiles>();

		// Verifico se è stato impostato un seme per la generazione della pista
		if (PlayerPrefs.GetInt("semePista") != 0) {
			// A stored seed of 0 counts as unset, which leaves semeRandom at its inspector value.
			semeRandom = PlayerPrefs.GetInt("semePista");
		}

		// Richiamo la funzione di generazione della pista e passo il seme per amagiare il percorso
		ultimoSemeUsato = pistaTiles.GeneraPistaRandom(semeRandom, grandezzaPista, varietaPista);
		// Salvo il seme usato nelle preferenze dell'utente
		PlayerPrefs.SetInt("semePista", ultimoSemeUsato);
		// Visualizzo il seme utilizzato nell'input per l'utente
		inputNuovoSeme.text = ultimoSemeUsato.ToString();

		SelezionaAutoPlayer();
		
		SpostaCamera(posCameraStart);
		canvas.SetActive(true);

		panelStart.SetActive(true);
		panelSelAuto.SetActive(false);
		panelSelPista.SetActive(false);
	}

	/// <summary>
	/// Turns the preview 50° per second around Y, independent of frame rate; Start must have found
	/// an object named "autoContainer".
	/// </summary>
	public void Update() {

		// Ruotiamo l'anteprima dell'auto
		autoContainer.transform.Rotate(0, 50f * Time.deltaTime, 0);
	}

	public void SelezionaAuto() {

		panelStart.SetActive(false); // Nascondo il pannelloStart

		panelSelAuto.SetActive(true); // Visualizzo il pannelloSelectAuto
		panelSelPista.SetActive(false);

		// Cancels any camera move still running so that two moves never drive the camera at once;
		// the new move starts from the camera's current pose.
		StopAllCoroutines();
		StartCoroutine(MuoviCamera(posCameraSelAuto, 1f));
	}

	public void SelezionaPista() {

		panelStart.SetActive(false); // Nascondo il pannelloStart
		panelSelAuto.SetActive(false); // Nascondo il pannelloSelectAuto

		panelSelPista.SetActive(true); // Visualizzo il pannelloSelectPista

		StopAllCoroutines();
		StartCoroutine(MuoviCamera(posCameraSelPista, 1f));
	}

	public void Gioca() {

		// Carico la scena di gioca
		SceneManager.LoadScene("Pista");
	}


	public void GeneraPistaRandom() {

		// Passes 0 instead of a stored seed; the seed GeneraPistaRandom returns is saved and shown
		// so the same track can be rebuilt from it.
		ultimoSemeUsato = pistaTiles.GeneraPistaRandom(0, grandezzaPista, varietaPista);

		PlayerPrefs.SetInt("semePista", ultimoSemeUsato); 

		inputNuovoSeme.text = ultimoSemeUsato.ToString();

	}

	public void GeneraPistaDaSeme() {

		// Reads the visible text component and not InputField.text; a failed parse leaves
		// semeInput at 0.
		int.TryParse(inputNuovoSeme.textComponent.text, out int semeInput);

		semeInput = pistaTiles.GeneraPistaRandom(semeInput, grandezzaPista, varietaPista);

		PlayerPrefs.SetInt("semePista", semeInput);

		inputNuovoSeme.text = semeInput.ToString();
	}


	public void EsciDalGioco() {
		Application.Quit();
	}

	public void AutoSuccessiva() {

		indiceAutoSelezionata++;

		// Wraps around: with 14 cars, moving past index 13 returns to 0.
		if (indiceAutoSelezionata > listaAuto.Count - 1) {
			indiceAutoSelezionata = 0;
		}

		MostraAutoSelezionata();

	}

	public void AutoPrecedente() {

		indiceAutoSelezionata--;

		if (indiceAutoSelezionata < 0) {
			indiceAutoSelezionata = listaAuto.Count - 1;
		}

		MostraAutoSelezionata();

	}


	public void MostraAutoSelezionata() {

		// Hides every active object tagged as a preview, then tags the chosen car so that the next
		// call finds and hides it.
		GameObject[] autoAnteprima = GameObject.FindGameObjectsWithTag("AnteprimaAuto");

		for (int i = 0; i < autoAnteprima.Length; i++) {
			autoAnteprima[i].SetActive(false);
		}

		GameObject autoTemp = listaAuto[indiceAutoSelezionata].gameObject;

		autoTemp.SetActive(true);

		autoTemp.tag = "AnteprimaAuto";

		
		// Saves the GameObject's name, which SelezionaAutoPlayer matches against listaAuto on the
		// next Start.
		PlayerPrefs.SetString("autoSelPlayer", autoTemp.name);



		// Activating the car above runs DatiAuto.Awake if it had not run yet, so Nome is already
		// filled when it is read here.
		DatiAuto infoAutoTemp = autoTemp.transform.GetComponent<DatiAuto>();

		txtNomeAuto.text = infoAutoTemp.Nome;


	}

	public void SelezionaAutoPlayer() {

		// The first launch defaults to "charger". The loop has no break, so the last matching name
		// wins; if nothing matches, the index keeps its current value.
		if (PlayerPrefs.GetString("autoSelPlayer", string.Empty) == string.Empty) {
			PlayerPrefs.SetString("autoSelPlayer", "charger");
		}

		string modelloAuto = PlayerPrefs.GetString("autoSelPlayer");

		for (int i = 0; i < listaAuto.Count; i++) {
			if (listaAuto[i].name == modelloAuto) {
				indiceAutoSelezionata = i;
			}
		}

		MostraAutoSelezionata();

	}

	public void SpostaCamera(Transform transform) {
		mainCamera.transform.position = transform.position;
		mainCamera.transform.rotation = transform.rotation;
	}


	public IEnumerator MuoviCamera(Transform transform, float time) {

		Vector3 startPosition = mainCamera.transform.position;
		Quaternion startRotation = mainCamera.transform.rotation;

		Vector3 endPosition = transform.position;
		Quaternion endRotation = transform.rotation;

		float elapsedTime = 0;

		// Example: with time 1 at 60 fps the loop runs about 60 steps, with t rising by roughly
		// 0.017 each. Because t stays below 1 inside the loop, the assignments after it snap the
		// camera exactly onto the target.
		while (elapsedTime < time) {

			var t = elapsedTime / time;

			mainCamera.transform.position = Vector3.Lerp(startPosition, endPosition, t);
			mainCamera.transform.rotation = Quaternion.Slerp(startRotation, endRotation, t);

			yield return new WaitForEndOfFrame();
			elapsedTime += Time.deltaTime;
		}

		mainCamera.transform.position = endPosition;
		mainCamera.transform.rotation = endRotation;
	}
}
