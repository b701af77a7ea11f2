/*
 * A track is generated from fixed seeds in the menu scene, and its structure is checked: the
 * spacing of the closed waypoint ring, the order of the checkpoints, the single start line, the
 * surface tags and where obstacles may be. Then the debug mode for broken tracks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class PistaTests
{
    [Fact]
    public void AnelloInOrdineConUnaPartenzaESuperficiTaggate()
    {
        Gioco.Menu();
        PistaTiles pista = Gioco.Trova<PistaTiles>("pistaTiles");
        // Given a non-zero seed, generation returns that same seed.
        Assert.Equal(777, pista.GeneraPistaRandom(777));

        // i waypoints si seguono tile dopo tile (un incrocio non ne ha) e chiudono l'anello
        List<Vector3> waypoints = pista.GetWaypoints();
        for (int i = 0; i < waypoints.Count; i++)
        {
            // The modulo pairs the last waypoint with the first, so the ring must also close
            // within 0.5 to 20.5 units.
            Assert.InRange(Vector3.Distance(waypoints[i], waypoints[(i + 1) % waypoints.Count]), 0.5f, 20.5f);
        }

        // i checkpoint in ordine di strada: 1, 2, ... e per ultimo il traguardo, 0
        var tiles = pista.transform.Find("tiles").Cast<Transform>().ToList();
        // Tiles with ordineStrada -1 are not part of the ring and are left out.
        var anello = tiles.Where(t => t.GetComponent<TileView>().ordineStrada > -1).OrderBy(t => t.GetComponent<TileView>().ordineStrada).ToList();
        var checkpoint = anello.Select(t => t.Find("checkpoint")).Where(c => c.gameObject.activeSelf).ToList();
        Assert.Equal(checkpoint.Select(c => c.position), pista.GetCheckpoints());
        // With four active checkpoints, the expected indices are 1, 2, 3, 0.
        Assert.Equal(Enumerable.Range(1, checkpoint.Count - 1).Append(0), checkpoint.Select(c => c.GetComponent<CheckpointController>().indice));

        GameObject partenza = Assert.Single(GameObject.FindGameObjectsWithTag("Partenza"));
        Assert.Same(anello.Last(), partenza.transform.parent);
        // The start line sits on the last ring tile, turned only by 0 or 90 degrees around y.
        Assert.Contains(partenza.transform.eulerAngles.y, new[] { 0f, 90f });

        foreach (Transform tile in tiles)
        {
            GameObject strada = tile.Find("model_strada").gameObject;
            Assert.Contains(tile.Find("fondo").tag, new[] { "Water", "Ice", "Sand", "Grass", "Snow", "Dirt" });
            if (strada.activeSelf)
            {
                Assert.Contains(strada.tag, new[] { "Asphalt", "Dirt" });
                // Obstacles are allowed only as children of tiles whose road model is inactive.
                Assert.DoesNotContain(tile.Cast<Transform>(), t => t.tag == "Ostacolo");
            }
        }
        Assert.All(anello, t => Assert.Matches("^(Rettilineo|Curva)", t.Find("model_strada").GetComponent<MeshFilter>().sharedMesh.name));
        Assert.NotEmpty(GameObject.FindGameObjectsWithTag("Ostacolo"));

        // per il debug una pista sbagliata resta com'è: i pezzi fuori dall'anello non entrano nell'ordine
        pista.debugStradeSbagliate = true;
        // In debug mode, generation must still finish and return the seed it was given.
        Assert.Equal(7, pista.GeneraPistaRandom(7));
    }
}
