using UnityEngine;

public class CheckpointController : MonoBehaviour {

	// assegna 0 per denotare il traguardo, incrementa poi con il senso di marcia
	public int indice;

	public float rotazioneStrada;
	public int ordineStrada;
	public string direzioneStrada = "";

	void OnDrawGizmos() {
		
		Vector3 tmp = transform.localScale;

		// Make the gizmo rotate with the object it is attached to
		Gizmos.matrix = transform.localToWorldMatrix;
		Color check=new Color(1,1,1,0.2f);
		Color check2=new Color(0,0,0,0.8f);

		// Index 0 is the finish line and draws yellow; all other checkpoints draw blue.
		if(indice==0){
		check=new Color(1,1,0,0.2f);
		check2=new Color(1,1,0,1f);
		}

		else{
			check=new Color(0,0.5f,1,0.2f);
			check2=new Color(0,0.5f,1,1);
		}

		Gizmos.color = (check);
			// The unit cube is drawn in local space, so the object's scale, rotation and position
			// set its size and placement.
			Gizmos.DrawCube(Vector3.zero, Vector3.one);
		Gizmos.color = (check2);
		Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
	}
}
