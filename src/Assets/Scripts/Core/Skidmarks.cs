using UnityEngine;

[System.Serializable]
public struct SegnoSkid {
	public Vector3 posizione;
	public Vector3 normale;
	public float intensita;
	public Vector3 bordoSinistro;
	public Vector3 bordoDestro;
	public int indicePrecedente;
}

/// <summary>
/// Segni delle gomme sulla strada: un anello di segni di grandezza fissa, ogni segno unito al precedente della sua scia
/// </summary>
public class Skidmarks : MonoBehaviour {

	public int maxSegni = 1024;
	public SegnoSkid[] segni;
	public int contaSegni;

	private void Awake() {
		segni = new SegnoSkid[maxSegni];
	}

	// lastIndex -1 inizia una nuova scia; restituisce l'indice del nuovo segno
	public int AddSkidMark(Vector3 pos, Vector3 normal, float intensity, int lastIndex, float width) {
		int indice = contaSegni % maxSegni;
		SegnoSkid segno = new SegnoSkid();
		segno.posizione = pos;
		segno.normale = normal;
		segno.intensita = intensity;
		segno.indicePrecedente = lastIndex;

		if (lastIndex != -1) {
			Vector3 traverso = Vector3.Cross(pos - segni[lastIndex].posizione, normal).normalized * (width / 2f);
			segno.bordoSinistro = pos + traverso;
			segno.bordoDestro = pos - traverso;
		}

		segni[indice] = segno;
		contaSegni++;
		return indice;
	}
}
