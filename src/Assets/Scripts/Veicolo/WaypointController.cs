using UnityEngine;

public class WaypointController : MonoBehaviour
{
    public int ordine;//serve a segnare l ordine del percorso da seguire
    [SerializeField] public string motivoRallentamento = "Nessuno";
    [SerializeField] public string materialeRallentamento = "Asphalt";
    void OnDrawGizmos()
    {
        Gizmos.color = new Color(1, 1, 0, 0.5f);
        Gizmos.DrawSphere(transform.position, 2f);//colore scultura waypoint nella vista di unity
        // Opaque outline at the same 2f radius marks the edge of the half-transparent sphere.
        Gizmos.color = new Color(1, 1, 0);
        Gizmos.DrawWireSphere(transform.position, 2f);
    }
}
