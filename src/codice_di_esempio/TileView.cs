/*
 * Dresses one instance of the tile prefab from the data of a Tile. GeneraElementiRandom finds the
 * children model_strada, fondo and partenza by name, then shows or hides them, sets their tags and
 * rotations, and uses Random.Range to pick road meshes and obstacles. Road tiles get a mesh.
 * Off-road tiles, and road tiles marked sezioneStrada, get a raised ground and obstacles instead.
 * The ground height is added to its current position and obstacles are added as new children, so
 * the method expects a fresh instance and a single call.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Component del prefab tile: posiziona sul game object gli elementi del tile (strada, fondo, ostacoli, partenza)
/// </summary>
public class TileView : MonoBehaviour
{
    //posizione del tile nell'anello della pista, -1 se il tile non ne fa parte
    public int ordineStrada = -1;

    [Header("Mesh strada")]
    public Mesh rettilineo;
    public Mesh rettilineoSalto;
    public Mesh curvaLarga;
    public Mesh curvaAngolo;
    public Mesh curvaObliqua;
    public Mesh incrocio;

    [Header("Ostacoli")]
    public List<GameObject> prefabVegetazione;
    public List<GameObject> prefabAbitazioni;

    [Header("Altezza fondo")]
    public float altezzaCollina = 0.05f;
    public float altezzaMontagna = 0.1f;

    public void GeneraElementiRandom(Tile tile)
    {
        // Each of the three children must exist, or reading .gameObject on the missing child
        // throws.
        GameObject modelStrada = transform.Find("model_strada").gameObject;
        GameObject fondo = transform.Find("fondo").gameObject;
        GameObject partenza = transform.Find("partenza").gameObject;
        // Tiles marked sezioneStrada count as off-road here, so they get ground and obstacles
        // rather than a road mesh.
        bool suStrada = tile.strada && !tile.sezioneStrada;

        //fanno parte dell'anello i pezzi di strada che CreaElementiAI ordina
        ordineStrada = -1;
        // The order is reset first so the view never keeps an old value; crossings and order 0
        // stay at -1.
        if (suStrada && (tile.rettilineo || tile.curva) && tile.ordineStrada > 0)
        {
            ordineStrada = tile.ordineStrada;
        }

        fondo.tag = TagFondo(tile.materiale_fondo);

        modelStrada.SetActive(suStrada);
        if (suStrada)
        {
            // A road tile that is neither curve nor straight keeps the crossing mesh, and because
            // curve is tested first, a tile flagged as both gets a curve.
            Mesh mesh = incrocio;
            if (tile.curva)
            {
                Mesh[] curve = { curvaLarga, curvaAngolo, curvaObliqua };
                mesh = curve[Random.Range(0, curve.Length)];
            }
            else if (tile.rettilineo)
            {
                // The int Range excludes 4, so 0 comes up one time in four and gives the jump.
                mesh = Random.Range(0, 4) == 0 ? rettilineoSalto : rettilineo;
            }

            modelStrada.GetComponent<MeshFilter>().sharedMesh = mesh;
            modelStrada.transform.localEulerAngles = new Vector3(0, tile.rotazione_strada, 0);
            // Any material other than fango, null included, is tagged Asphalt.
            modelStrada.tag = tile.materiale_strada == "fango" ? "Dirt" : "Asphalt";
        }
        else
        {
            switch (tile.forma_fondo)
            {
                case "collina":
                    fondo.transform.localPosition += new Vector3(0, altezzaCollina, 0);
                    break;
                case "montagna":
                    fondo.transform.localPosition += new Vector3(0, altezzaMontagna, 0);
                    break;
            }

            CreaOstacoli(prefabVegetazione, tile.vegetazione, fondo);
            CreaOstacoli(prefabAbitazioni, tile.abitazioni, fondo);
        }

        partenza.SetActive(tile.partenza);
        if (tile.partenza)
        {
            partenza.tag = "Partenza";
            partenza.transform.localEulerAngles = new Vector3(0, tile.rotazione_strada, 0);
        }
    }

    private void CreaOstacoli(List<GameObject> prefabs, float densita, GameObject fondo)
    {
        if (prefabs.Count == 0)
        {
            return;
        }

        // The count is the density rounded up: 0.3 gives 1, 2 gives 2, and 0 or less gives none.
        for (int i = 0; i < Mathf.CeilToInt(densita); i++)
        {
            GameObject ostacolo = Instantiate(prefabs[Random.Range(0, prefabs.Count)], transform);
            // y is read after the hill or mountain raise, so obstacles sit on the raised ground.
            ostacolo.transform.localPosition = new Vector3(Random.Range(-0.2f, 0.2f), fondo.transform.localPosition.y, Random.Range(-0.2f, 0.2f));
            ostacolo.tag = "Ostacolo";
        }
    }

    /// <summary>
    /// An unknown or null material falls through to Dirt.
    /// </summary>
    private string TagFondo(string materialeFondo)
    {
        switch (materialeFondo)
        {
            case "acqua":
                return "Water";
            case "ghiaccio":
                return "Ice";
            case "sabbia":
                return "Sand";
            case "erba":
                return "Grass";
            case "neve":
            case "fangoinnevato":
                return "Snow";
            default:
                return "Dirt";
        }
    }
}
