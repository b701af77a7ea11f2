/*
 * Runs a day/night cycle. oraDelGiorno is a 0–1 fraction of the day; it advances every frame and
 * sets the sun's rotation and intensity, the ambient colour and an HH:MM clock. When the
 * accensioneLuci curve crosses 0.5, a coroutine switches the lamp, building and headlight lights
 * tagged in the scene, handling one object per frame. Start picks a random time of day and a
 * random sun heading.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GiornoNotteController : MonoBehaviour {

	public Light sole;

	public bool permettiPartenzaNotturna = false;

	[Header("UI")]
	public Text orologioText;

	[Space(10)]
	[Range(0.0f, 1.0f)]
	public float oraDelGiorno = 0.0f;
	public Gradient coloreLuceAmbiente;
	public AnimationCurve accensioneLuci;
	public AnimationCurve intensitaSole;
	public bool luciAccese = false;

	private float ore = 0f;
	private float minuti = 0;

	public float intensitaInizialeSole = 0f;
	public float secondiInUnGiorno = 120f;

	[Space(10)]
	public float rotazioneYsole = 170f;

	[HideInInspector]
	public float moltiplicatoreTempo = 1f;

	private void Start() {
		RandomSole();
	}

	void Update() {
		UpdateSole();
		UpdateLuceAmbiente();
		UpdateOra();

		// With secondiInUnGiorno = 120 and a multiplier of 1, a full day takes 120 seconds; a
		// multiplier of 2 halves that.
		oraDelGiorno += Time.deltaTime / (secondiInUnGiorno) * moltiplicatoreTempo;

		// Wraps to exactly 0 instead of carrying the remainder, so any overshoot past 1 in that
		// frame is dropped.
		if (oraDelGiorno >= 1f) {
			oraDelGiorno = 0f;
		}

		float accensioneLuciEvaluation = accensioneLuci.Evaluate(oraDelGiorno);
		// luciAccese records the last state, so ImpostaLuci starts once per crossing of 0.5 and
		// not on every frame.
		if (accensioneLuciEvaluation > 0.5f && luciAccese == false) {
			luciAccese = true;
			StartCoroutine(ImpostaLuci());
		} else if (accensioneLuciEvaluation <= 0.5f && luciAccese == true) {
			luciAccese = false;
			StartCoroutine(ImpostaLuci());
		}
	}

	public void RandomSole() {
		if (permettiPartenzaNotturna) {
			oraDelGiorno = Random.Range(0f, 1f);
		} else {
			// Without night starts, the clock begins between 07:12 and 16:48.
			oraDelGiorno = Random.Range(0.3f, 0.7f);
		}

		rotazioneYsole = Random.Range(0f, 360f);

		// Pitch runs from -90° at 0 to 90° at 0.5, where a directional light points straight down;
		// UpdateSole repeats this formula every frame.
		sole.transform.localRotation = Quaternion.Euler(
			(oraDelGiorno * 360f) - 90f,
			rotazioneYsole,
			0f);
	}

	public void UpdateOra() {
		ore = 24 * oraDelGiorno;
		// Example: oraDelGiorno 0.6 gives ore 14.4 and minuti 24, displayed as "14:24".
		minuti = 60 * (ore - Mathf.Floor(ore));

		if (orologioText != null) {
			orologioText.text = Mathf.Floor(ore).ToString("00") + ":" + Mathf.Floor(minuti).ToString("00");
		}
	}

	public void UpdateSole() {
		sole.transform.localRotation = Quaternion.Euler((oraDelGiorno * 360) - 90, rotazioneYsole, 0);
		
		sole.intensity = intensitaSole.Evaluate(oraDelGiorno);
	}

	public void UpdateLuceAmbiente() {
		RenderSettings.ambientLight = coloreLuceAmbiente.Evaluate(oraDelGiorno);
	}

	/// <summary>
	/// Each loop reads luciAccese when it reaches an object, so an older run still in progress
	/// applies the newest state. Yielding after every object spreads the work over frames.
	/// </summary>
	public IEnumerator ImpostaLuci() {

		GameObject[] gos = GameObject.FindGameObjectsWithTag("LuceLampione");

		for (int i = 0; i < gos.Length; i++) {

			Light lightTemp = gos[i].transform.GetComponent<Light>();

			if (lightTemp) {
				lightTemp.renderMode = LightRenderMode.ForcePixel;
				lightTemp.enabled = luciAccese;
			}
			yield return null;
		}


		gos = GameObject.FindGameObjectsWithTag("LuceEdificio");

		for (int i = 0; i < gos.Length; i++) {

			if (gos[i] != null) {
				Light lightTemp = gos[i].transform.GetComponent<Light>();

				if (lightTemp) {
					lightTemp.renderMode = LightRenderMode.ForcePixel;
					lightTemp.enabled = luciAccese;
				}
			}

			yield return null;
		}


		gos = GameObject.FindGameObjectsWithTag("LuceFanale");

		for (int i = 0; i < gos.Length; i++) {

			if (gos[i] != null) {
				Light lightTemp = gos[i].transform.GetComponent<Light>();

				if (lightTemp) {
					lightTemp.renderMode = LightRenderMode.ForcePixel;
					lightTemp.enabled = luciAccese;
				}
			}
			yield return null;
		}
	}
}
