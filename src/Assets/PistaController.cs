/*
 * Builds and runs a single race on a generated track, then keeps the standings and the on-screen
 * race display current. Start generates the track from the seed saved in PlayerPrefs, lays out the
 * starting grid from the object tagged "Partenza", and calls IniziaGara. IniziaGara spawns one car
 * per grid slot, picks the active car and camera, and runs a countdown before cars may move and
 * their timers start. During play, FixedUpdate re-ranks the cars and redraws the position list,
 * and Update reads keys and applies the pause or time scale. The fields permettiMovimentoAuto,
 * timeScale, inPausa and autoInGara tie these steps together.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Linq;

/// <summary>
/// Snapshot of one car's progress, rebuilt by CalcolaPosizioni each time it runs; the CarController
/// reference lets the sorted order be written back to the car.
/// </summary>
[System.Serializable]
public class RigaPosizione {
	public string nomeAuto;
	public string nomePilota;
	public int contaGiri;
	/// <summary>
	/// Copied from the car, except that a value of 0 is replaced by the checkpoint count before
	/// sorting.
	/// </summary>
	public int indiceProssimoCheckPoint;
	public float distanzaProssimoCheckpoint;
	public bool player;
	public CarController carController;
}

/// <summary>
/// One finishing row; the times are already formatted strings, exactly as passed to
/// AggiungiRigaRisultato.
/// </summary>
[System.Serializable]
public class RigaRisultato {
	/// <summary>
	/// Set from the number of rows already present, so the order of AggiungiRigaRisultato calls
	/// decides the placing.
	/// </summary>
	public int posizione;
	public string nomeAuto;
	public string nomePilota;
	public string tempoMigliorGiro;
	public string tempoTotale;
}
	
public class PistaController : MonoBehaviour {


	[Header("Opzioni generazione Random pista")]	
	public int semeRandom;
	/// <summary>
	/// Seed returned by PistaTiles after generation; it is also saved under "semePista" so the next
	/// Start passes it back.
	/// </summary>
	public int ultimoSemeUsato;
	public PistaTiles.GrandezzaPista grandezzaPista=PistaTiles.GrandezzaPista.Random;	
	public PistaTiles.VarietaPista varietaPista=PistaTiles.VarietaPista.Random;
	/// <summary>
	/// When true, no car is tagged Player: the race-display texts are wired to the first car and
	/// the active car is chosen at random.
	/// </summary>
	public bool soloAI;

	[Header("Blocchi di partenza")]
	public List<Vector3> blocchiPartenza;
		
	[Header("Opzioni per debug")]		
	public string nomePrefabAutoPlayer=string.Empty;
	public string nomePrefabAutoDefault=string.Empty;
	/// <summary>
	/// Recognised values are "primo", "ultimo" and "random"; any other value leaves the player on
	/// slot 0.
	/// </summary>
	public string posizioneInizialePlayer="ultimo";	

	[Space(5)]
	public int maxBlocchiPartenza=6;
	public int giriTotali=3;

	[Space(5)]
	public bool azzeraOggettiGara=true;
	public bool eseguiCountdown=true;

	[Header("Waypoints")]		
	public List<Vector3> waypoints=new List<Vector3>();

	[Header("Checkpoints")]		
	public List<Vector3> checkpoints=new List<Vector3>();

	[Header("Righe posizioni durante la gara")]		
	public List<RigaPosizione> posizioniGara=new List<RigaPosizione>();

	[Header("Righe dei risultati della gara")]		
	public List<RigaRisultato> risultatiGara=new List<RigaRisultato>();

	[Header("Oggetti")]		
	public Light sole;
	public PistaTiles pistaTiles;
	public GiornoNotteController giornoNotteController;
	public GameObject acqua;
	public GameObject projectorBloccoPartenza;
	public GameObject projectorLineaPartenza;
	public GameObject cameraSpecchietto;	
	public GameObject cameraMiniMappa;	

	[Header("Pannelli")]	
	public GameObject countDownPanel;
	public GameObject risultatiPanel;
	public GameObject posizioniPanel;
	public GameObject pausaPanel;
	public Text countDownText;
		
	[Header("Liste")]	
	public List<GameObject> listaAuto=new List<GameObject>();
	public List<string> listaPiloti=new List<string>();
	public List<GameObject> camere=new List<GameObject>();
	
	[Space(10)]
	[Header("Auto attive")]	
	public List<GameObject> autoInGara=new List<GameObject>();

	[Header("UI")]	
	public Text kmhText;
	public Text marciaText;
	public Text posizioneText;
	public Text giriText;
	public Text tempoGiroText;
	public Text tempoGiroMiglioreGiocatoreText;
	public Text tempoGiroMiglioreText;
	public Text tempoTotaleText;
	public GameObject rigaPosizionePrefab;
	public GameObject rigaRisultatoPrefab;
	public GameObject canvasPista;
	
	[Header("Stato gara")]	
	public bool inPausa=false;
	/// <summary>
	/// While false, cars are held in place and UpdateUIAutoCorrente stops refreshing the race
	/// display.
	/// </summary>
	public bool permettiMovimentoAuto=true;	
	/// <summary>
	/// Applied to Time.timeScale on every Update by CheckPausa unless paused; the results panel
	/// sets it to 2.
	/// </summary>
	public float timeScale=1;	
	public float defaultTimeScale=1;	
	int indiceCameraCorrente=0;
	/// <summary>
	/// Read by OnGUI to show the countdown panel, and by IniziaGara to stop a countdown that is
	/// still running.
	/// </summary>
	bool showCountdown=false;	
	string testoCountdown=string.Empty;
	Color coloreTestoCountdown=new Color();
	GameObject autoContainer;
	Transform righePosizioni;
	/// <summary>
	/// Kept so that IniziaGara can stop this exact coroutine instance on restart.
	/// </summary>
	IEnumerator coroutineCountDown;	

	public GameObject autoAttiva;
	public int indiceAutoAttiva=0;
	/// <summary>
	/// Cached by ImpostaAutoAttiva; UpdateUIAutoCorrente reads it on every fixed step.
	/// </summary>
	CarController carControllerAutoAttiva;
	
	/// <summary>
	/// Order matters: the camera index must come from PlayerPrefs before IniziaGara enables a
	/// camera, and autoContainer and righePosizioni must be found before cars are spawned or rows
	/// drawn.
	/// </summary>
	void Start () {
		autoContainer = GameObject.Find("autoContainer");
		this.righePosizioni = this.posizioniPanel.transform.Find("righePosizioni");
		this.AbilitaAcqua();
		this.VisualizzaUI();
		this.PosizionaBlocchiPartenza();

		this.CaricaWaypointsDaPista();
		this.CaricaCheckpointsDaPista();
		this.SettaIndiceCameraSelPlayer();

        // PlayerPrefs.GetInt returns 0 when the key is missing, so a first run passes 0; later
        // runs pass the seed GeneraPistaRandom stored last time.
        if (PlayerPrefs.GetInt("semePista") != 0)
        {
            semeRandom = PlayerPrefs.GetInt("semePista");
        } else
        {
            semeRandom = 0;
        }

        // GeneraPista rebuilds the track and the grid, so the grid laid out a few lines above is
        // replaced with one that matches the new track.
        this.GeneraPista();
		this.IniziaGara();
		this.CheckPausa();
	}

	void Update()
	{
		this.CheckInput();
		this.CheckPausa();
	}

	/// <summary>
	/// Standings and the position list are rebuilt on every fixed step except when Time.frameCount
	/// is a multiple of 30. The race display is refreshed on every step.
	/// </summary>
	void FixedUpdate () {
		if (Time.frameCount % 30 != 0)
		{
			this.CalcolaPosizioni();
			this.UpdateGrigliaPosizioni();
		}
		
		this.UpdateUIAutoCorrente();
	}
	
	public void EsciDaGioco()
	{
		Application.Quit();
	}

	

	/// <summary>
	/// Example with the defaults: deltaIndietro starts at -2, and each slot is placed at
	/// deltaIndietro-2, so slots sit at -4, -10, -16, -22, -28 and -34 behind the line. They
	/// alternate between +3 and -3 to the side, at a height of 2.5.
	/// </summary>
	public void PosizionaBlocchiPartenza() {
		float margblocco=6;
		float sxblocchi=3;
		float dxblocchi=-3;
		float arretraDaLinea=-2;
		float deltaIndietro=arretraDaLinea;
		float altezzaBlocchi=2.5f;

		float currX=0;

		//fai in posizionato rispetto alla partenza
		GameObject projectors=this.transform.Find("projectorsPartenza").gameObject;
		// Existing cars are removed here because the grid they stood on is about to be rebuilt.
		this.AzzeraOggettiGara();
		
		//azzera blocchi partenza
		this.blocchiPartenza.Clear();

		//azzera gli elementi grafici della partenza se esistenti
		for (int i = projectors.transform.childCount-1; i >=0 ; i--) {
			DestroyImmediate(projectors.transform.GetChild(i).gameObject);
		}
		
		GameObject partenza=GameObject.FindWithTag("Partenza");
		Vector3 driverStart=new Vector3(partenza.transform.position.x, 0, partenza.transform.position.z);
		
		// A yaw of exactly 0 lays the grid along -Z with lateral offsets on X. Any other yaw swaps
		// the axes and arranges it along X instead.
		if(partenza.transform.eulerAngles.y==0)
		{
			Instantiate(this.projectorLineaPartenza, new Vector3(partenza.transform.position.x,altezzaBlocchi,partenza.transform.position.z), this.projectorLineaPartenza.transform.rotation * Quaternion.Euler(0, 0, 90), projectors.transform);
		}
		else
		{
			Instantiate(this.projectorLineaPartenza, new Vector3(partenza.transform.position.x,altezzaBlocchi,partenza.transform.position.z), this.projectorLineaPartenza.transform.rotation, projectors.transform);			
		}

		for (var i = 0; i < this.maxBlocchiPartenza; i++)
		{						
			// Even slots go to +3 and odd slots to -3, which produces a two-column staggered grid.
			if(i%2==0) //pari
			{
				currX=sxblocchi; //left
			}
			else //dispari
			{
				currX=dxblocchi; //right
			}

			if(partenza.transform.eulerAngles.y==0)
			{
				Vector3 pos=driverStart + new Vector3(currX, altezzaBlocchi, deltaIndietro+arretraDaLinea);
				this.blocchiPartenza.Add(pos);										
				Instantiate(projectorBloccoPartenza, pos, this.projectorBloccoPartenza.transform.rotation*Quaternion.Euler(0, 0, 90), projectors.transform);						
			}
			else
			{
				Vector3 pos=driverStart + new Vector3(deltaIndietro+arretraDaLinea, altezzaBlocchi, currX);						
				this.blocchiPartenza.Add(pos);										
				Instantiate(projectorBloccoPartenza, pos, this.projectorBloccoPartenza.transform.rotation, projectors.transform);
			}

			// Each later slot is moved 6 units further back.
			deltaIndietro=deltaIndietro-margblocco;
		}	
	}
	
	void AbilitaAcqua()
	{
		this.acqua.SetActive(true);
	}

	void VisualizzaUI()
	{
		this.canvasPista.SetActive(true);
	}

	/// <summary>
	/// The track is built first, because the grid reads the position and rotation of the "Partenza"
	/// object the track provides. Waypoints and checkpoints are then reloaded.
	/// </summary>
	public void GeneraPista()
	{
		this.GeneraPistaRandom();
		
		this.CaricaWaypointsDaPista();
		this.CaricaCheckpointsDaPista();
		
		this.PosizionaBlocchiPartenza();		
		this.CaricaWaypointsDaPista();
		this.CaricaCheckpointsDaPista();
	}
		
	/// <summary>
	/// Restarts the race from scratch. It can be called again mid-race, because it stops a running
	/// countdown and destroys the previous cars before spawning new ones.
	/// </summary>
	public void IniziaGara()
	{		
		this.inPausa=false;
		
		// Without this stop, an old countdown would go on and set permettiMovimentoAuto and the
		// timers during the new start.
		if(this.showCountdown)
		{		
			this.StopCoroutine(coroutineCountDown);
			this.showCountdown=false;
		}
		
		this.timeScale=this.defaultTimeScale;
		
		if(this.giornoNotteController)
		{
			this.giornoNotteController.RandomSole();
		}
				
		this.AzzeraOggettiGara();
		this.CreaOggettiGara();	
		// Must follow CreaOggettiGara, which fills autoInGara and sets indiceAutoAttiva.
		this.ImpostaAutoAttiva();

		this.giornoNotteController.luciAccese=false;		
		this.StartCoroutine(this.giornoNotteController.ImpostaLuci());

		this.ResetPosizioneCamere();
		this.StartCoroutine(this.ImpostaCameraPlayer());

		this.NascondiPannelloPausa();
		this.NascondiPannelloRisultatiGara();
		this.AzzeraRisultatiGara();
		
		// With the countdown disabled, cars are released and timers started straight away, doing
		// the same steps as the end of CountDown.
		if(this.eseguiCountdown)
		{
			this.coroutineCountDown=this.CountDown();
			this.StartCoroutine(this.coroutineCountDown );
		}
		else
		{
			this.showCountdown=false;
			this.permettiMovimentoAuto=true;
			this.CheckPermessoMovimentoAuto();
			this.ResettaTimerAuto();
			this.PartenzaTimerAuto();			
		}
	}

			
	/// <summary>
	/// Holds cars for three one-second steps showing "3", "2" and "1", then shows "GO!", releases
	/// the cars and starts their timers. The text is cleared after one more second.
	/// </summary>
	IEnumerator CountDown()
    {
		// Timers are zeroed while permettiMovimentoAuto may still be true, so
		// UpdateUIAutoCorrente, which only writes while movement is allowed, can still show the
		// zeroed values.
		this.ResettaTimerAuto();

		this.permettiMovimentoAuto=false;
		this.CheckPermessoMovimentoAuto();
		
		showCountdown=true;
		this.testoCountdown="3";
		this.coloreTestoCountdown=new Color(0.8f, 0f, 0f, 0.7f);
		// WaitForSeconds uses scaled time, so with Time.timeScale at 0 during a pause the
		// countdown also waits.
		yield return new WaitForSeconds(1);
		this.testoCountdown="2";
		yield return new WaitForSeconds(1);
		this.testoCountdown="1";
		yield return new WaitForSeconds(1);
		this.testoCountdown="GO!";
		
		this.coloreTestoCountdown=new Color(0f, 0.8f, 0f, 0.7f);
		this.permettiMovimentoAuto=true;		
		this.CheckPermessoMovimentoAuto();
		this.PartenzaTimerAuto();
		
		yield return new WaitForSeconds(1);
		showCountdown=false;
		this.testoCountdown=string.Empty;
		
	}

	/// <summary>
	/// Cycles through the list: after the last camera it goes back to index 0.
	/// </summary>
	public void CambiaCamera()
	{
		indiceCameraCorrente++;
		if(this.indiceCameraCorrente>this.camere.Count-1)
		{
			this.indiceCameraCorrente=0;
		}
		this.StartCoroutine(this.ImpostaCameraPlayer());
	}

	public void AzzeraOggettiGara()
	{		
		if(this.azzeraOggettiGara)
		{	
			GameObject[] aiObjs=GameObject.FindGameObjectsWithTag("AI");
			for (int i = 0; i < aiObjs.Length; i++) {
				// DestroyImmediate is used so the cars are gone before CreaOggettiGara spawns new
				// ones and before any later FindGameObjectsWithTag call.
				DestroyImmediate(aiObjs[i].gameObject);
			}

			aiObjs=GameObject.FindGameObjectsWithTag("Player");
			for (int i = 0; i < aiObjs.Length; i++) {
				DestroyImmediate(aiObjs[i].gameObject);
			}
		}
	}
	
	/// <summary>
	/// Spawns one car per grid slot in slot order. The slot at indiceAutoDaAttivarePlayer becomes
	/// the Player car, with its AIController disabled, and every other slot becomes an AI car with
	/// a random aggressiveness and a random driver name.
	/// </summary>
	public void CreaOggettiGara()
	{
		int c=0; int indiceAutoDaAttivarePlayer=0; int cont=0;				
		string prefabScelto=string.Empty;
		GameObject partenza=GameObject.FindWithTag("Partenza");
		
		if(!this.autoContainer)
		{
			Debug.LogError("no autoContainer");
		}
		
		this.autoInGara.Clear();
		// Reseeds Unity's random generator from the system tick count, so the car, aggressiveness
		// and driver picks below vary between runs.
		Random.InitState(System.Environment.TickCount);		
		
		if(this.blocchiPartenza!=null)
		{
			if(!this.soloAI)
			{
				switch(this.posizioneInizialePlayer)
				{
					case "random":
					indiceAutoDaAttivarePlayer=Random.Range(0,this.blocchiPartenza.Count);
					break;
					
					case "primo":
					indiceAutoDaAttivarePlayer=0;
					break;
					
					case "ultimo":
					indiceAutoDaAttivarePlayer=this.blocchiPartenza.Count-1;
					break;
				}
				
				this.indiceAutoAttiva=indiceAutoDaAttivarePlayer;
			}
			else
			{
				// -1 never matches a slot index, so every car goes down the AI branch.
				indiceAutoDaAttivarePlayer=-1;
			}

			foreach (Vector3 blocco in this.blocchiPartenza)
			{			
				if(this.nomePrefabAutoDefault!=string.Empty)
				{
					prefabScelto=this.nomePrefabAutoDefault;
				}
				else
				{
					prefabScelto=this.listaAuto[Random.Range(0, this.listaAuto.Count)].name;
				}

				AIController aiController;
				CarController carController;
				GameObject autoCreata;
				
				// For example, with 6 slots and "ultimo", the index is 5, so the car on the
				// rearmost slot is the player's.
				if(c==indiceAutoDaAttivarePlayer)
				{
					//controlla se ho settato a livello runtime la lettura di un prefab auto per il player specifico (per test)
					if(this.nomePrefabAutoPlayer!=string.Empty)
					{	
						//se è settato random lo metto per forza come valore cosi carico un'auto random
						if(this.nomePrefabAutoPlayer=="random")
						{
							prefabScelto=this.listaAuto[Random.Range(0, this.listaAuto.Count)].name;
						}
						else
						{
							prefabScelto=this.nomePrefabAutoPlayer;
						}						
					}
					else
					{
						//carica la variabile settaggio preferenze utente
						prefabScelto=PlayerPrefs.GetString("autoSelPlayer");
					}										
					
					// Looks the prefab up by name in listaAuto.
					autoCreata=Instantiate (this.GetPrefabAutoFromNome(prefabScelto), this.autoContainer.transform);					
					autoCreata.transform.position=this.blocchiPartenza[c] + new Vector3(0,0,0); 
					autoCreata.transform.rotation=partenza.transform.rotation;
					
					autoCreata.tag="Player";
					
					aiController=autoCreata.transform.GetComponent<AIController>();
					carController=autoCreata.transform.GetComponent<CarController>();
					aiController.enabled=false;
					carController.nomePilota="Player";
				}
				else
				{
					autoCreata=Instantiate (this.GetPrefabAutoFromNome(prefabScelto), this.autoContainer.transform);
					autoCreata.transform.position=this.blocchiPartenza[c] + new Vector3(0,0,0); 					
					autoCreata.transform.rotation=partenza.transform.rotation;

					autoCreata.tag="AI";
					
					aiController=autoCreata.transform.GetComponent<AIController>();
					carController=autoCreata.transform.GetComponent<CarController>();
					aiController.enabled=true;
										
					//settaggio casuale aggressività
					cont=Random.Range(0, 2);
					
					if(cont==1)
					{
						aiController.aggressivo=true;
					}
					else
					{
						aiController.aggressivo=false;
					}

					// Names are drawn with replacement, so two AI cars can get the same driver
					// name.
					cont=Random.Range(0, this.listaPiloti.Count);
					carController.nomePilota=this.listaPiloti[cont];

				}
				
				//settaggio riferimenti ui auto player in camrbio di gara
				if(c==indiceAutoDaAttivarePlayer || (indiceAutoDaAttivarePlayer==-1 && c==0))
				{
					if(this.kmhText!=null)
					{
						carController.kmhText=this.kmhText;
					}
					if(this.marciaText!=null)
					{
						carController.marciaText=this.marciaText;
					}
					if(this.giriText!=null)
					{
						carController.giriText=this.giriText;
					}
					if(this.tempoGiroText!=null)
					{
						carController.tempoGiroText=this.tempoGiroText;
					}
					if(this.posizioneText!=null)
					{
						carController.posizioneText=this.posizioneText;
					}
					if(this.tempoGiroMiglioreGiocatoreText!=null)
					{
						carController.tempoGiroMiglioreGiocatoreText=this.tempoGiroMiglioreGiocatoreText;
					}
					if(this.tempoTotaleText!=null)
					{
						carController.tempoTotaleText=this.tempoTotaleText;
					}					
				}
				
				this.autoInGara.Add(autoCreata);
				c++;
			}

			// In an AI-only race the car the display follows is chosen at random among the spawned
			// cars.
			if(indiceAutoDaAttivarePlayer==-1)
			{
				this.indiceAutoAttiva=Random.Range(0, this.autoInGara.Count);
			}
		}		
	}
			
	#region [GESTIONE CAMERE]	
	/// <summary>
	/// Finds the camera whose name matches the one saved in PlayerPrefs. If several match, the last
	/// one wins; if none match, index 0 is kept.
	/// </summary>
	void SettaIndiceCameraSelPlayer()
	{
		string nomeCameraPref=PlayerPrefs.GetString("cameraSelPlayer");
		this.indiceCameraCorrente=0;
		int cont=0;

		foreach (GameObject cameraObj in this.camere)
		{
			Camera camAttuale=cameraObj.transform.GetComponent<Camera>();
			if(camAttuale.transform.name==nomeCameraPref)
			{
				this.indiceCameraCorrente=cont;				
			}
			cont++;
		}
	}
	
	/// <summary>
	/// Enables only the camera and AudioListener at indiceCameraCorrente and disables all the
	/// others. This keeps a single listener active. Everything happens before the first yield, so
	/// the switch is done within the StartCoroutine call.
	/// </summary>
	IEnumerator ImpostaCameraPlayer()
    {
		int i=0;
	
		foreach (GameObject cameraObj in this.camere)
		{
			Camera cam=cameraObj.transform.GetComponent<Camera>();
			AudioListener al=cameraObj.transform.GetComponent<AudioListener>();
						
			if(i==this.indiceCameraCorrente)
			{
				cam.enabled=true;
				al.enabled=true;

				// Saves the choice so that SettaIndiceCameraSelPlayer restores it on the next
				// Start.
				PlayerPrefs.SetString("cameraSelPlayer", cam.transform.name);
			}
			else
			{
				cam.enabled=false;
				al.enabled=false;
			}
			i++;
		}
		yield return null;
	}

	/// <summary>
	/// Puts every camera 15 units above the object named "partenza", facing the same way. If that
	/// object is not found, the cameras stay where they are.
	/// </summary>
	void ResetPosizioneCamere()
	{
		GameObject partenza=GameObject.Find("partenza");
		if(partenza)
		{
			foreach (GameObject cameraObj in this.camere)
			{
				cameraObj.transform.position=partenza.transform.position + new Vector3(0,15,0);
				cameraObj.transform.rotation=partenza.transform.rotation;
			}
		}	
	}
	#endregion
	/// <summary>
	/// The field is replaced by the list from pistaTiles, so it has to be called again after every
	/// track generation.
	/// </summary>
	public void CaricaWaypointsDaPista()
	{
		this.waypoints.Clear();
		
		this.waypoints=this.pistaTiles.GetWaypoints();
	}
	
	public void CaricaCheckpointsDaPista()
	{	
		this.checkpoints.Clear();

		this.checkpoints=this.pistaTiles.GetCheckpoints();		
	}

	public void ApriMainMenu()
	{
		SceneManager.LoadScene("MainMenu");
	}

	#region [PAUSA]	
	/// <summary>
	/// Runs on every Update, so a change to inPausa or timeScale takes effect within one frame.
	/// </summary>
	void CheckPausa()
	{
		if(this.inPausa)
		{			
			Time.timeScale = 0.0f;
		}
		else
		{			
			Time.timeScale = this.timeScale;
		}
	}
	#endregion

	#region [MOVIMENTO]		
	/// <summary>
	/// Pushes permettiMovimentoAuto to every car found by the AI and Player tags.
	/// </summary>
	void CheckPermessoMovimentoAuto()
	{

		GameObject[] aiObjs=GameObject.FindGameObjectsWithTag("AI");

		foreach (GameObject item in aiObjs) 
		{
			this.settaPermessoMovimentoAuto(item, this.permettiMovimentoAuto);
		}

		aiObjs=GameObject.FindGameObjectsWithTag("Player");
		foreach (GameObject item in aiObjs) 
		{
			this.settaPermessoMovimentoAuto(item, this.permettiMovimentoAuto);
		}
	}
	
	/// <summary>
	/// AI cars also have their AIController switched on or off. The Player car only gets its
	/// permettiMovimento flag set.
	/// </summary>
	void settaPermessoMovimentoAuto(GameObject auto, bool permettiMovimento)
	{
		AIController ai=auto.transform.GetComponent<AIController>();
		CarController car=auto.transform.GetComponent<CarController>();
		
		if(auto.tag=="AI")
		{				
			ai.enabled=this.permettiMovimentoAuto;				
			car.permettiMovimento=permettiMovimento;
		}
		else
		{			
			car.permettiMovimento=permettiMovimento;
		}			
	}
	#endregion

	public List<Vector3> GetCheckpointList()
	{
		return this.checkpoints;
	}

	/// <summary>
	/// Zeroes the start timers of every child of autoContainer, and refreshes the race display
	/// after each one.
	/// </summary>
	public void ResettaTimerAuto()
	{
		GameObject autoContainer = GameObject.Find("autoContainer");
		if(autoContainer)
		{
			foreach (Transform auto in autoContainer.transform)
			{
				CarController carController = auto.GetComponent<CarController>();
				carController.timerStartGara=0;
				carController.timerStartGiro=0;
				carController.timerStartGiro=0;
				this.UpdateUIAutoCorrente();
			}
		}
	}
	
	/// <summary>
	/// Starts the race, lap and checkpoint timers on every car in autoContainer. CountDown calls it
	/// at "GO!".
	/// </summary>
	public void PartenzaTimerAuto()
	{
		GameObject autoContainer = GameObject.Find("autoContainer");
		if(autoContainer)
		{
			foreach (Transform auto in autoContainer.transform)
			{
				CarController carController = auto.GetComponent<CarController>();
				carController.partenzaTimerGara();
				carController.partenzaTimerGiro();
				carController.partenzaTimerCheckpoint();
			}
		}
	}

	
	/// <summary>
	/// Shows or hides the countdown panel from showCountdown, using the text and colour that
	/// CountDown sets.
	/// </summary>
	void OnGUI () {

		if(this.showCountdown)
		{
			this.countDownPanel.gameObject.SetActive(true);		
			this.countDownText.color=this.coloreTestoCountdown;
			countDownText.text=this.testoCountdown;
		}
		else{

			this.countDownPanel.gameObject.SetActive(false);			
		}
	}


	#region [GIZMOS]
	void OnDrawGizmos() {
		
		this.UpdateLineeWaypoints();
		
		GameObject partenza=GameObject.Find("partenza");
		if(partenza)
		{
			Gizmos.color = Color.yellow;
			Gizmos.DrawSphere(partenza.transform.position, 0.5f);
		}

		foreach (Vector3 item in this.blocchiPartenza)
		{
			Gizmos.color = Color.green;
			Gizmos.DrawSphere(item, 0.5f);
		}
	 }
	
	/// <summary>
	/// Draws the waypoint loop 3 units above the ground, with a sphere and a vertical drop line at
	/// each point and a closing segment from the last point back to the first. The pass runs three
	/// times in red, green and blue.
	/// </summary>
	public void UpdateLineeWaypoints()
	{
		for (int iter = 1; iter <= 3; iter++)
        {
            Vector3 lastPosition = Vector3.zero;
            int i = 0;
                        		
			foreach (var point in waypoints)
            {                
                
                Color cIter=Color.red;
                Color cPoint=Color.red;

                switch(iter)
                {
                    case 1:
                    cIter=Color.red;
                    cPoint=Color.red;
                    break;

                    case 2:
                    cIter=Color.green;
                    cPoint=Color.green;
                    break;

                    case 3:
                    cIter=Color.blue;
                    cPoint=Color.blue;
                    break;
                }


                // Vector3.zero marks "no previous point", so a waypoint at the world origin also
                // suppresses the segment that follows it.
                if (lastPosition != Vector3.zero)
                {
                    Gizmos.color = cIter;
                    Gizmos.DrawLine(point + new Vector3(0, 3, 0), lastPosition+ new Vector3(0, 3, 0));
                }
                
                i++;
                // Only true on the last waypoint, which closes the loop back to waypoints[0].
                if (i == waypoints.Count)
                {
                    Gizmos.color = cIter;
                    Gizmos.DrawLine(point+ new Vector3(0, 3, 0), waypoints[0]+ new Vector3(0, 3, 0));
                }

                Gizmos.color = cPoint;
                Gizmos.DrawSphere(point  + new Vector3(0, 3, 0), 0.7f);
                
                Gizmos.color = cPoint;
                Gizmos.DrawLine(point   + new Vector3(0, 3, 0), point);
                
                lastPosition = point;
            }
        }

	}
	#endregion

	#region [GESTIONE GRIGLIA POSIZIONI]

	/// <summary>
	/// Ranks cars by laps (most first), then by next checkpoint index (highest first), then by
	/// distance to that checkpoint (shortest first). Each car then gets its 1-based place in
	/// posizione.
	/// </summary>
	void CalcolaPosizioni()
	{		
		this.posizioniGara.Clear();
		
		if(this.autoContainer)
		{
			foreach (Transform item in this.autoContainer.transform)
			{
				CarController c=item.GetComponent<CarController>();
				DatiAuto datiAuto=item.GetComponent<DatiAuto>();
				RigaPosizione riga;						
				riga=new RigaPosizione();
				riga.nomeAuto = datiAuto.Nome;
				riga.nomePilota = c.nomePilota;
				riga.contaGiri = c.contaGiri;

				// A car whose next checkpoint is 0 is ranked as if it were past the last one. For
				// example, with 10 checkpoints, index 0 becomes 10 and so sorts ahead of a car on
				// the same lap heading to checkpoint 3.
				if(c.indiceProssimoCheckpoint==0) //concorrente fermo al via
				{
					riga.indiceProssimoCheckPoint=this.checkpoints.Count;				
				}
				else
				{
					riga.indiceProssimoCheckPoint=c.indiceProssimoCheckpoint;
				}

				riga.distanzaProssimoCheckpoint=c.distanzaProssimoCheckpoint;

				if(c.tag=="Player")
				{
					riga.player = true;
				}
				else
				{
					riga.player = false;
				}
				
				riga.carController = c;
				
				this.posizioniGara.Add(riga);
			}

			this.posizioniGara = this.posizioniGara.OrderByDescending(c => c.contaGiri)
                          .ThenByDescending(c => c.indiceProssimoCheckPoint)
                          .ThenBy(c => c.distanzaProssimoCheckpoint).ToList();

			
			int cont=1;							
			foreach (RigaPosizione riga in this.posizioniGara)
			{
				riga.carController.posizione=cont;
				cont++;
			}
		}
	}

	/// <summary>
	/// Rebuilds the results table from risultatiGara. If the "righeRisultato" child is not found,
	/// nothing is drawn.
	/// </summary>
	public void UpdateGrigliaRisultati()
	{
		Transform grigliaRisultati=this.risultatiPanel.transform.Find("righeRisultato");
		
		if(grigliaRisultati)
		{
			foreach (Transform child in grigliaRisultati)
			{
				// Destroy is deferred to the end of the frame, so old rows and new rows coexist
				// until then.
				Destroy(child.gameObject);				
			}

			foreach (RigaRisultato riga in this.risultatiGara)
			{
				
				GameObject rigaGO= Instantiate (rigaRisultatoPrefab, grigliaRisultati);
						
				Text posizioneText=rigaGO.transform.Find("Posizione").GetComponent<Text>();
				posizioneText.text=riga.posizione.ToString();

				Text nomeText=rigaGO.transform.Find("Nome").GetComponent<Text>();
				nomeText.text=riga.nomePilota + " (" + riga.nomeAuto + ")";

				Text tempoMiglioreText=rigaGO.transform.Find("tempoMigliore").GetComponent<Text>();
				tempoMiglioreText.text=riga.tempoMigliorGiro;

				Text tempoTotaleText=rigaGO.transform.Find("tempoTotale").GetComponent<Text>();
				tempoTotaleText.text=riga.tempoTotale;
			}
		}
	} 
		
	/// <summary>
	/// Redraws one row per entry of posizioniGara, in the already sorted order, so this must run
	/// after CalcolaPosizioni.
	/// </summary>
	public void UpdateGrigliaPosizioni()
	{			
		if(this.righePosizioni)
		{
			//cancella se esite la vecchia griglia
			foreach (Transform child in this.righePosizioni)
			{
				Destroy(child.gameObject);				
			}
			
			int cont=1;
			
			foreach (RigaPosizione riga in this.posizioniGara)
			{				
				GameObject rigaGO= Instantiate (this.rigaPosizionePrefab, this.righePosizioni);
				
				Text uiText=rigaGO.transform.Find("testo").GetComponent<Text>();
				uiText.text=cont.ToString()+ ". " + riga.nomeAuto;
				
				// Finished cars are shown in green before anything else, then the player car in
				// yellow, and all others in white.
				if(riga.carController.garaConclusa)
				{
					uiText.color=new Color(0, 1, 0);
				}
				else
				{
					if(riga.player)
					{
						uiText.color=Color.yellow;
					}
					else
					{
						uiText.color=Color.white;
					}
				}
								
				cont++;
			}
		}
	}
	#endregion

	#region [GESTIONE GRIGLIA POSIZIONI RISULTATI FINALI]
	
	/// <summary>
	/// Called on every race start so that results from a previous race do not carry over.
	/// </summary>
	public void AzzeraRisultatiGara()
	{
		this.risultatiGara.Clear();
		this.UpdateGrigliaRisultati();
	}

	/// <summary>
	/// Appends a finisher and redraws the table. For example, the third call gets posizione 3.
	/// </summary>
	public void AggiungiRigaRisultato(string nomeAuto, string nomePilota, string tempoMigliorGiro, string tempoTotale)
	{						
		RigaRisultato riga;						
		riga=new RigaRisultato();
		riga.posizione = this.risultatiGara.Count+1;
		riga.nomeAuto = nomeAuto;		
		riga.nomePilota = nomePilota;
		riga.tempoMigliorGiro=tempoMigliorGiro;
		riga.tempoTotale=tempoTotale;
		
		this.risultatiGara.Add(riga);
		
		this.UpdateGrigliaRisultati();
	}
	#endregion

	#region [PANNELLO RISULTATI]
	/// <summary>
	/// The doubled time scale is applied by CheckPausa on the next Update.
	/// </summary>
	public void VisualizzaPannelloRisultatiGara()
	{
		this.risultatiPanel.gameObject.SetActive(true);
		this.timeScale=2;
	}

	public void NascondiPannelloRisultatiGara()
	{
		this.risultatiPanel.gameObject.SetActive(false);
		this.timeScale=this.defaultTimeScale;
	}
	#endregion
	
	#region [PANNELLO PAUSA]
	public void VisualizzaPannelloPausa()
	{
		this.pausaPanel.gameObject.SetActive(true);
	}

	public void NascondiPannelloPausa()
	{
		this.pausaPanel.gameObject.SetActive(false);
	}

	/// <summary>
	/// Closes the pause the same way Escape does; CheckPausa restores timeScale on the next Update.
	/// </summary>
	public void RiprendiGara()
	{
		this.NascondiPannelloPausa();
		this.inPausa=false;
	}
	#endregion
	
	#region [RANDOM PISTA]
	/// <summary>
	/// Looks up the object named "pistaTiles" and overwrites the pistaTiles field. It then saves
	/// the seed that was used, which Start reads back.
	/// </summary>
	public void GeneraPistaRandom()
	{		
		this.pistaTiles = GameObject.Find("pistaTiles").transform.GetComponent<PistaTiles>();
		this.ultimoSemeUsato=this.pistaTiles.GeneraPistaRandom(this.semeRandom, this.grandezzaPista, this.varietaPista, true);
        PlayerPrefs.SetInt("semePista", this.ultimoSemeUsato);
    }
    #endregion

    #region [INPUT]
    /// <summary>
    /// Escape toggles pause. C (camera), T (active car) and R (respawn) are only read while the
    /// game is not paused.
    /// </summary>
    void CheckInput()
	{
		if(!this.inPausa)
		{
			if (Input.GetKeyDown(KeyCode.Escape)) //esc
			{
				this.VisualizzaPannelloPausa();
				this.inPausa=true;
			} 

			if (Input.GetKeyDown (KeyCode.C)) { //C
										  
				this.CambiaCamera();
			}

			if (Input.GetKeyDown (KeyCode.T)) { //T				
				this.CambiaAutoAttiva();
			}

			if (Input.GetKeyDown (KeyCode.R))
			{
				this.autoAttiva.GetComponent<CarController>().Respawn(-1);
			}
		}
		else
		{
			if (Input.GetKeyDown(KeyCode.Escape)) //esc
			{
				this.NascondiPannelloPausa();
				this.inPausa=false;
			} 
		}
		
	}

	/// <summary>
	/// Fails if indiceAutoAttiva is outside autoInGara, so the list must be filled first.
	/// </summary>
	void ImpostaAutoAttiva()
	{
		this.autoAttiva=this.autoInGara[this.indiceAutoAttiva];
		this.carControllerAutoAttiva=this.autoAttiva.GetComponent<CarController>();
	}

	/// <summary>
	/// Cycles the car followed by the race display, wrapping to 0 after the last one.
	/// </summary>
	void CambiaAutoAttiva()
	{
		this.indiceAutoAttiva++;
		if(this.indiceAutoAttiva>this.autoInGara.Count-1)
		{
			this.indiceAutoAttiva=0;
		}
	
		this.ImpostaAutoAttiva();
	}

	/// <summary>
	/// Writes the active car's speed, gear, place, laps and timers to the texts that are assigned.
	/// Laps are shown against giriTotali, for example "2/3".
	/// </summary>
	public void UpdateUIAutoCorrente()
	{		
		// While cars are held, as in the countdown, the display keeps its last values.
		if(this.permettiMovimentoAuto)
		{
			if(this.kmhText!=null)
			{				
				this.kmhText.text=carControllerAutoAttiva.speedKmh.ToString("F0");
			}

			if(this.marciaText!=null)
			{				
				this.marciaText.text=carControllerAutoAttiva.marcia.ToString("F0");
			}
			
			if(this.posizioneText!=null)
			{				
				this.posizioneText.text=carControllerAutoAttiva.posizione + "/" + carControllerAutoAttiva.autoTotali;
			}
			
			if(this.giriText!=null)
			{				
				this.giriText.text=carControllerAutoAttiva.contaGiri + "/" + this.giriTotali;
			}

			//UI TIMER
			if(this.tempoGiroText!=null)
			{				
				this.tempoGiroText.text=FormatTime(carControllerAutoAttiva.timerGiro);
			}
			
			if(this.tempoGiroMiglioreGiocatoreText!=null)
			{				
				this.tempoGiroMiglioreGiocatoreText.text=FormatTime(carControllerAutoAttiva.timerMigliorGiro);
			}

			if(this.tempoTotaleText!=null)
			{				
				this.tempoTotaleText.text=FormatTime(carControllerAutoAttiva.timerGara);
			}
		}
	}
	#endregion
	
	/// <summary>
	/// Returns the first prefab in listaAuto whose name matches exactly, or null if none does.
	/// </summary>
	GameObject GetPrefabAutoFromNome(string nome)
	{
		foreach (GameObject item in this.listaAuto)
		{
			if(item.name==nome)
			{
				return item;
			}						
		}
		
		return null;		
	}

	/// <summary>
	/// Formats seconds as minutes:seconds:milliseconds. For example, 75.5 gives 75 whole seconds,
	/// so 1 minute and 15 seconds; 75500 % 1000 gives 500, and the result is "01:15:500".
	/// </summary>
	string FormatTime(float time)
    {
        int intTime = (int)time;
        int minutes = intTime / 60;
        int seconds = intTime % 60;
        float fraction = time * 1000;
        fraction = (fraction % 1000);
        return System.String.Format("{0:00}:{1:00}:{2:000}", minutes, seconds, fraction);
    }
}
