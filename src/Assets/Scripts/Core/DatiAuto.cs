/*
 * Gives each spawned car its display name in Awake. The instance name has Unity's "(Clone)" suffix
 * removed and is then matched against a fixed set of prefab keys. A key with no match leaves Nome
 * empty.
 */
using UnityEngine;

public class DatiAuto : MonoBehaviour {

	public string Nome = string.Empty;
	public string NomePrefab = string.Empty;

	private void Awake() {
		// Example: an instance named "kitt(Clone)" becomes "kitt", which selects "K.I.T.T." below.
		NomePrefab = transform.gameObject.name.Replace("(Clone)",string.Empty);

		switch (NomePrefab) {
			case "apetto":
				Nome = "Ape 50";
				break;

			case "ateam":
				Nome = "GMC Vandura";
				break;

			case "bigfoot":
				Nome = "Bigfoot";
				break;

			case "bluesmobile":
				Nome = "Blues mobile";
				break;

			case "buggy":
				Nome = "Dune buggy";
				break;

			case "charger":
				Nome = "Dodge charger";
				break;

			case "delorean":
				Nome = "Delorean";
				break;

			case "f1":
				Nome = "Formula";
				break;

			case "flintstones":
				Nome = "Flintstones";
				break;

			case "gokart":
				Nome = "Kart";
				break;

			case "grantorino":
				Nome = "Gran Torino";
				break;

			case "gto":
				Nome = "Ferrari 308 GTS";
				break;

			case "kitt":
				Nome = "K.I.T.T.";
				break;

		case "maribella":
				Nome = "Marbella";
				break;

		}
	}

}
