/*
 * Builds a random race track on a grid of Tile records, then turns it into scene objects and guide
 * points for the AI. GeneraPistaRandom seeds UnityEngine.Random and picks the grid size and road
 * settings. It then repeats a fixed pipeline: fresh tiles, five Perlin layers (height,
 * temperature, rain, vegetation, houses), the road layout and a road check. The road is drawn as
 * rings of road tiles around random rectangular blocks, then walked from a random straight to give
 * each piece an order, a heading and, for curves, a rotation. CreazioneGameObjects then spawns one
 * prefab per tile and hands it to TileView, and CreaElementiAI adds waypoints and checkpoints in
 * road order. GetWaypoints and GetCheckpoints later read those back from the scene hierarchy,
 * sorted by the order held on each TileView.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Several public fields (righe, colonne, sezioniStrada and the section side limits) are
/// overwritten by GeneraPistaRandom on every run, so their inspector values are replaced whenever a
/// track is generated; the private tiles array is the state every step below reads and writes,
/// which is why their call order matters.
/// </summary>
public class PistaTiles : MonoBehaviour
{
    /// <summary>
    /// Track size; Random is resolved by GeneraPistaRandom into Piccola (7x7 grid) or Grande (11x11
    /// grid) with equal odds.
    /// </summary>
    public enum GrandezzaPista
    {
        Piccola,
        Grande,
        Random
    }

    /// <summary>
    /// Road layout style; Random becomes PocoVaria or MoltoVaria with equal odds, where MoltoVaria
    /// uses more sections whose blocks are all 1x1 and PocoVaria fewer, larger ones.
    /// </summary>
    public enum VarietaPista
    {
        PocoVaria,
        MoltoVaria,
        Random
    }

    /// <summary>
    /// semeGenerazione ends up holding the seed actually used by the last GeneraPistaRandom call,
    /// so passing it back in with the same size and variety replays the same Random sequence.
    /// </summary>
    [Header("Opzioni generazione Random pista")]
    public int semeGenerazione;
    public GrandezzaPista grandezzaPista = GrandezzaPista.Random;
    public VarietaPista varietaPista = VarietaPista.Random;

    /// <summary>
    /// Grid rows and columns; GeneraPistaRandom sets both to 7 or 11 before the grid is allocated.
    /// </summary>
    [Header("Grandezza della griglia")]
    public int righe = 20;
    public int colonne = 20;

    /// <summary>
    /// Span of Perlin coordinates across the whole grid: with 1, row 3 of 7 samples at 3/7 ≈ 0.43
    /// past the offset, so the whole grid covers one noise unit and heights change slowly; larger
    /// values give more bumps.
    /// </summary>
    [Header("Altezza")]
    public float scalaPerlinAltezza = 1;
    /// <summary>
    /// Added to the raw Perlin output; with -0.2 a raw 0.5 becomes height 0.3.
    /// </summary>
    public float modificatorePerlinAltezza = -0.2f;
    /// <summary>
    /// Upper height limits for ground material, tested from lowest up in CreazioneGameObjects;
    /// limiteAltezzaAcqua has no initializer so it is 0, meaning heights up to 0 are water or ice,
    /// up to 0.1 sand, up to 0.4 grass and up to 1 mud; heights above the last limit get no
    /// material.
    /// </summary>
    [Header("Range per materiali")]
    public float limiteAltezzaAcqua;
    public float limiteAltezzaSabbia = 0.1f;
    public float limiteAltezzaErba = 0.4f;
    public float limiteAltezzaFango = 1f;

    /// <summary>
    /// Height limits for ground shape, tested in the same ascending way but independently of the
    /// material limits.
    /// </summary>
    [Header("Range per forma")]
    public float limiteAltezzaPiatto = 0.1f;
    public float limiteAltezzaCollina = 0.6f;
    public float limiteAltezzaMontagna = 1f;

    /// <summary>
    /// Only the sign of temperatura is used later, choosing warm or frozen materials and rain or
    /// snow; the -0.5 modifier moves the raw noise so values fall on both sides of 0.
    /// </summary>
    [Header("Temperatura")]
    public float scalaPerlinTemperatura = 1;
    public float modificatorePerlinTemperatura = -0.5f;

    /// <summary>
    /// Only a result above 0 produces rain or snow, so this modifier decides how much of the map
    /// stays dry.
    /// </summary>
    [Header("Precipitazioni")]
    public float scalaPerlinPrecipitazioni = 1;
    public float modificatorePerlinPrecipitazioni = -0.5f;

    /// <summary>
    /// Vegetation is (perlin + modificatore) * densita: a raw 0.8 gives (0.8 - 0.5) * 10 = 3, and
    /// low noise gives negative values.
    /// </summary>
    [Header("Vegetazione")]
    public float scalaPerlinVegetazione = 1;
    public float densitaGeneraleVegetazione = 10;
    public float modificatorePerlinVegetazione = -0.5f;

    /// <summary>
    /// Houses use the same formula as vegetation with their own scale, density and modifier.
    /// </summary>
    [Header("Abitazioni")]
    public float scalaPerlinAbitazioni = 1;
    public float densitaGeneraleAbitazioni = 10;
    public float modificatorePerlinAbitazioni = -0.5f;

    /// <summary>
    /// Number of blocks drawn by GenerazioneStrada and the range of their side lengths, both ends
    /// inclusive; GeneraPistaRandom sets all three from size and variety.
    /// </summary>
    [Header("Strada (calcolati da script)")]
    public int sezioniStrada = 5;
    public int minLatoSezione = 1;
    public int maxLatoSezione = 5;

    /// <summary>
    /// prefabTile must carry a TileView and children named model_strada, waypoints and checkpoint
    /// (the last with a CheckpointController), all looked up by name later.
    /// </summary>
    [Header("Prefabs vari")]
    public GameObject prefabTile;
    /// <summary>
    /// Instantiated once per waypoint; CreaWaypoints reads its WaypointController.
    /// </summary>
    public GameObject waypointPrefab;

    /// <summary>
    /// scalaSingoloBlocco is each tile's uniform scale; tiles are spaced half this value apart, so
    /// with 20 the tile in column 3 sits at local x = 30.
    /// </summary>
    [Header("Render finale")]
    public float scalaSingoloBlocco = 20;

    //questi settings sono intrpretati da script
    private int colonneZonaStrada = 12;
    /// <summary>
    /// Bounds of the block placement zone; GenerazioneStrada recomputes all four at its start, so
    /// these initial values are replaced before they are read.
    /// </summary>
    private int righeZonaStrada = 12;

    private int colonnaInizioZonaStrada = 4;
    private int rigaInizioZonaStrada = 4;


    //campi utilizzati dallo script
    private Tile[,] tiles = new Tile[0, 0];
    /// <summary>
    /// Set by CheckCorrettezzaStrada when any road tile fails a check; GeneraPistaRandom reads it
    /// to decide whether to generate again.
    /// </summary>
    private bool stradaSbagliata;
    /// <summary>
    /// When true, CheckCorrettezzaStrada logs each bad tile and GeneraPistaRandom keeps the first
    /// attempt even if it failed; only when false does the generation loop retry until the check
    /// passes.
    /// </summary>
    public bool debugStradeSbagliate = true;
    /// <summary>
    /// The child named "tiles", found by CreazioneGameObjects; GeneraPistaRandom moves it
    /// afterwards, so it must be set by then.
    /// </summary>
    private GameObject tilesContainer;
    /// <summary>
    /// acqua and bordi are optional scene objects moved after generation; an unassigned one is
    /// simply skipped.
    /// </summary>
    public GameObject acqua;
    public GameObject bordi;

    /// <summary>
    /// Passes no arguments, so seed, size and variety are all chosen at random and the inspector
    /// values of semeGenerazione, grandezzaPista and varietaPista are not used.
    /// </summary>
    public void GeneraPistaRandomDaMenu()
    {
        GeneraPistaRandom();
    }

    /// <summary>
    /// Runs the whole generation and returns the seed used. A seed of 0 means pick one; any other
    /// value, with the same size and variety, replays the same Random sequence. With
    /// riposizionaPista false the container, water and borders stay where they are.
    /// </summary>
    public int GeneraPistaRandom(int _semeGenerazione = 0, GrandezzaPista _grandezzaPista = GrandezzaPista.Random, VarietaPista _varietaPista = VarietaPista.Random, bool riposizionaPista = true)
    {
        int conta = 0;
        int combo = 0;

        //imposta il seme
        if (_semeGenerazione == 0)
        {
            // Random.Range with ints excludes the upper bound, so the seed lands in 1..99999999
            // and is never 0, keeping 0 free as the signal to pick one.
            _semeGenerazione = Random.Range(1, 100000000);
        }
        
        // Everything after this, including the size and variety coin flips and each Perlin offset,
        // draws from this seeded state, so the order of Random calls below decides the track for a
        // given seed.
        Random.InitState(_semeGenerazione);

        // Random size becomes Piccola or Grande on a 0 or 1 draw; a size passed in explicitly
        // skips the draw, which also shifts every later value drawn from the sequence.
        if (_grandezzaPista == GrandezzaPista.Random) //non ancora implementato nel menu
        {
            combo = Random.Range(0, 2); //ultimo valore escluso
            switch (combo)
            {
                case 0:
                    _grandezzaPista = GrandezzaPista.Piccola;
                    break;
                case 1:
                    _grandezzaPista = GrandezzaPista.Grande;
                    break;
            }
        }

        // Same coin flip for variety; it is drawn after the size one, so both depend on the seed
        // in this order.
        if (_varietaPista == VarietaPista.Random) //non ancora implementato nel menu
        {
            combo = Random.Range(0, 2); //ultimo valore escluso
            switch (combo)
            {
                case 0:
                    _varietaPista = VarietaPista.PocoVaria;
                    break;
                case 1:
                    _varietaPista = VarietaPista.MoltoVaria;
                    break;
            }
        }

        // Written back to the public fields so callers and the inspector can see which seed and
        // options produced the track.
        semeGenerazione = _semeGenerazione;
        grandezzaPista = _grandezzaPista;
        varietaPista = _varietaPista;

        // Fixed presets: Piccola is 7x7 with 3 sections of side 1 to 3 or 5 of side 1; Grande is
        // 11x11 with 4 sections of side 3 to 5 or 8 of side 1. The sides fit the placement zone:
        // on 7x7 a block occupies rows 2..4 at most, so a side-3 block can only start at row 2.
        switch (grandezzaPista)
        {
            case GrandezzaPista.Piccola:

                righe = 7;
                colonne = 7;

                switch (varietaPista)
                {
                    case VarietaPista.PocoVaria:
                        sezioniStrada = 3;
                        minLatoSezione = 1;
                        maxLatoSezione = 3;
                        break;

                    case VarietaPista.MoltoVaria:
                        sezioniStrada = 5;
                        minLatoSezione = 1;
                        maxLatoSezione = 1;
                        break;
                }

                break;

            case GrandezzaPista.Grande:

                righe = 11;
                colonne = 11;

                switch (varietaPista)
                {
                    case VarietaPista.PocoVaria:
                        sezioniStrada = 4;
                        minLatoSezione = 3;
                        maxLatoSezione = 5;
                        break;

                    case VarietaPista.MoltoVaria:
                        sezioniStrada = 8;
                        minLatoSezione = 1;
                        maxLatoSezione = 1;
                        break;
                }

                break;


        }




        // Each pass rebuilds every tile and continues the same Random stream, so a retry gives a
        // different layout that is still fixed by the seed.
        do
        {

            // Fresh Tile objects each pass, so road flags and orders from a failed attempt do not
            // carry over.
            Inizializzazione();

            // Each layer draws one Random offset when it runs; reordering these calls changes
            // which noise each layer gets for a given seed.
            GenerazioneDatiAltezza();
            GenerazioneDatiTemperatura();
            GenerazioneDatiPrecipitazioni();
            GenerazioneDatiVegetazione();
            GenerazioneDatiAbitazioni();

            // Needs the grid from Inizializzazione and sets the road flags that
            // CheckCorrettezzaStrada reads right after.
            GenerazioneStrada(); //uso valori calcolati per default

            //metodo check: se ci sono errori rifai la generazione

            CheckCorrettezzaStrada();

            conta++;

        } while (stradaSbagliata && debugStradeSbagliate == false);

        // Scene objects are built once, for the accepted layout; CreaElementiAI must follow
        // because it looks up children of each tile's gameObject created here.
        CreazioneGameObjects();
        CreaElementiAI();

        // The water depth is drawn after all tile generation, so it does not change the track for
        // a given seed.
        if (riposizionaPista == true)
        {
            if (bordi)
            {
                bordi.transform.position = new Vector3(0, 0, 0);
            }

            if (acqua)
            {
                // Random depth between -8.5 and -0.05.
                acqua.transform.position = new Vector3(0, Random.Range(-8.5f, -0.05f), 0);
            }

            // Uses the resolved size; the container offset differs for the small and large grid.
            switch (_grandezzaPista)
            {
                case (GrandezzaPista.Piccola):
                    tilesContainer.transform.position = new Vector3(-275, 0, -275);
                    break;
                case GrandezzaPista.Grande:
                    tilesContainer.transform.position = new Vector3(-450, 0, -450);
                    break;
            }
        }

        // Returns the stored seed, which is the generated one when 0 was passed in.
        return semeGenerazione;

    }

    /// <summary>
    /// Allocates a righe x colonne grid of new Tile records, each knowing its own row and column;
    /// it must run first because every generator below indexes tiles directly.
    /// </summary>
    void Inizializzazione()
    {
        //inizializza array di tiles:
        tiles = new Tile[righe, colonne];
        for (int riga = 0; riga < righe; riga++)
        {
            for (int colonna = 0; colonna < colonne; colonna++)
            {
                tiles[riga, colonna] = new Tile();
                tiles[riga, colonna].riga = riga;
                tiles[riga, colonna].colonna = colonna;
            }
        }
    }

    /// <summary>
    /// Fills altezza with Perlin noise. riga and colonna are floats so riga / righe is real
    /// division rather than integer division, which would give 0 for every row but none; each tile
    /// samples at offset + index / size * scale on both axes.
    /// </summary>
    private void GenerazioneDatiAltezza()
    {
        float riga = 0;
        float colonna;
        float offsetScaleRighe = 0;
        float offsetScaleColonne = 0;

        // One offset per call, shared by both axes, so each run reads a different patch of the
        // noise; the offsetScale values are 0 and add nothing.
        float randomOffsetPerlin = Random.Range(0f, 1000f);

        for (; riga < righe; riga++)
        {
            for (colonna = 0; colonna < colonne; colonna++)
            {

                // Example: with colonne = 11 and scale 1, column 5 samples at offset + 5/11 ≈
                // offset + 0.45.
                float colonnaOffsettata = offsetScaleColonne + colonna / colonne * scalaPerlinAltezza;
                float rigaOffsettata = offsetScaleRighe + riga / righe * scalaPerlinAltezza;

                // With the default -0.2 modifier, a raw 0.5 gives height 0.3, which
                // CreazioneGameObjects maps to grass and hill.
                float perlin = Mathf.PerlinNoise(randomOffsetPerlin + rigaOffsettata,
                    randomOffsetPerlin + colonnaOffsettata);

                // The float counters hold whole numbers, so the casts give exact array indices.
                tiles[(int) riga, (int) colonna].altezza = perlin + modificatorePerlinAltezza;
            }
        }
    }

    /// <summary>
    /// Same sampling as GenerazioneDatiAltezza with its own scale, offset and modifier.
    /// </summary>
    private void GenerazioneDatiTemperatura()
    {
        float riga = 0;
        float colonna;
        float offsetScaleRighe = 0;
        float offsetScaleColonne = 0;

        float randomOffsetPerlin = Random.Range(0f, 1000f);

        for (; riga < righe; riga++)
        {
            for (colonna = 0; colonna < colonne; colonna++)
            {

                // Uses scalaPerlinTemperatura, so temperature can vary at a different rate than
                // height across the same grid.
                float colonnaOffsettata = offsetScaleColonne + colonna / colonne * scalaPerlinTemperatura;
                float rigaOffsettata = offsetScaleRighe + riga / righe * scalaPerlinTemperatura;

                float perlin = Mathf.PerlinNoise(randomOffsetPerlin + rigaOffsettata,
                    randomOffsetPerlin + colonnaOffsettata);

                tiles[(int) riga, (int) colonna].temperatura = perlin + modificatorePerlinTemperatura;
            }
        }
    }

    /// <summary>
    /// Same sampling again; a positive result later means precipitation, rain or snow depending on
    /// temperature.
    /// </summary>
    private void GenerazioneDatiPrecipitazioni()
    {
        float riga = 0;
        float colonna;
        float offsetScaleRighe = 0;
        float offsetScaleColonne = 0;

        float randomOffsetPerlin = Random.Range(0f, 1000f);

        for (; riga < righe; riga++)
        {
            for (colonna = 0; colonna < colonne; colonna++)
            {

                float colonnaOffsettata = offsetScaleColonne + colonna / colonne * scalaPerlinPrecipitazioni;
                float rigaOffsettata = offsetScaleRighe + riga / righe * scalaPerlinPrecipitazioni;

                float perlin = Mathf.PerlinNoise(randomOffsetPerlin + rigaOffsettata,
                    randomOffsetPerlin + colonnaOffsettata);

                tiles[(int) riga, (int) colonna].precipitazioni = perlin + modificatorePerlinPrecipitazioni;
            }
        }
    }

    /// <summary>
    /// Builds the road in four passes over tiles: draw rectangular blocks (sezioneStrada) ringed by
    /// road (strada); turn road tiles squeezed between blocks into block; mark straights and their
    /// rotation; then pick a straight as start and walk the loop, numbering each piece and
    /// recording its heading. Headings follow the layout in CreazioneGameObjects, where rows map to
    /// z and columns to x: "n" is row+1, "e" column+1, "s" row-1, "o" column-1.
    /// </summary>
    void GenerazioneStrada()
    {
        int latoRigheCorrente = 8;
        int latoColonneCorrente = 8;
        int pRigaCorrente = 0;
        int pColonnaCorrente = 0;
        int varTipo = 0;
        bool trovatoPunto = false;
        int rigaStrada = 0;
        int colonnaStrada = 0;

        float limiteColMassimaStrada = 2;
        float limiteRigheMassimoStrada = 2;

        float limiteColMinimaStrada = 2;
        float limiteRigheMinimoStrada = 2;
        // The zone keeps a 2-tile margin: with righe = 7, block tiles fall in rows 2..4 and ring
        // tiles in rows 1..5, so rows 0 and 6 are never road, and that margin keeps the r+1 and
        // r-1 lookups on road tiles below inside the array.
        colonneZonaStrada = (int) (colonne - limiteColMassimaStrada);
        righeZonaStrada = (int) (righe - limiteRigheMassimoStrada);
        colonnaInizioZonaStrada = (int) limiteColMinimaStrada;
        rigaInizioZonaStrada = (int) limiteRigheMinimoStrada;


        //individuazione elementi strada:
        for (int i = 1; i <= sezioniStrada; i++)
        {
            //dimensione di lato e larghezza sezione:
            latoRigheCorrente = Random.Range(minLatoSezione, maxLatoSezione + 1);
            // Row and column sides are drawn independently, with the +1 making maxLatoSezione
            // reachable, so blocks can be rectangles.
            latoColonneCorrente = Random.Range(minLatoSezione, maxLatoSezione + 1);

            //punto di partenza della sezione:
            pRigaCorrente = Random.Range(rigaInizioZonaStrada, righeZonaStrada - latoRigheCorrente + 1);
            // The start is chosen so the block and its ring fit the zone: on 7x7 with side 1, the
            // row start is 2..4 and the ring spans rows start-1 to start+1.
            pColonnaCorrente = Random.Range(colonnaInizioZonaStrada, colonneZonaStrada - latoColonneCorrente + 1);

            //materiale della strada
            varTipo = Random.Range(0, 2);

            // Walks a rectangle one tile larger than the block on every side: border cells become
            // road, inner cells become block. A cell already marked block by an earlier section is
            // not turned into road, while inner cells are marked block even where an earlier ring
            // set strada, leaving both flags on.
            for (int r = pRigaCorrente - 1; r <= latoRigheCorrente + pRigaCorrente; r++)
            {
                for (int c = pColonnaCorrente - 1; c <= latoColonneCorrente + pColonnaCorrente; c++)
                {
                    if (r == pRigaCorrente - 1 || r == latoRigheCorrente + pRigaCorrente ||
                        c == pColonnaCorrente - 1 || c == latoColonneCorrente + pColonnaCorrente)
                    {
                        if (tiles[r, c].sezioneStrada == false)
                        {
                            tiles[r, c].strada = true;

                            // One surface per ring, 0 asphalt or 1 mud; a later ring overwrites
                            // the surface of road tiles it shares with an earlier one.
                            switch (varTipo)
                            {
                                case 0:
                                    tiles[r, c].materiale_strada = "asfalto";
                                    break;
                                case 1:
                                    tiles[r, c].materiale_strada = "fango";
                                    break;

                            }
                        }
                    }
                    else
                    {
                        // The inner cell keeps any strada flag a previous ring gave it.
                        tiles[r, c].sezioneStrada = true;
                    }
                }
            }

        }

        //posiziona tutte le parti di strada correttamente
        //inizzia usando come riferimento le sezioni a 1 tile strada (ora è un rettilineo ma deve diventare un incrocio)
        for (int r = 0; r < righe; r++){
            // Cleanup pass, row by row and in place, so a tile changed here already counts as
            // block for tiles checked after it. A road tile with blocks on both opposite sides
            // (above and below, or left and right) is a one-tile gap between blocks and becomes
            // block.
            for (int c = 0; c < colonne; c++){
                if (tiles[r,c].strada == true && 
                    tiles[r+1, c].sezioneStrada == true &&
                    tiles[r-1, c].sezioneStrada == true){
                    tiles[r, c].strada = false;
                    tiles[r, c].sezioneStrada = true;            
                }

                // The horizontal gap case; a tile converted by the test above fails the strada
                // check here and is skipped.
                if (tiles[r,c].strada == true &&
                    tiles[r, c+1].sezioneStrada == true &&
                    tiles[r, c-1].sezioneStrada == true){
                    tiles[r, c].strada = false;
                    tiles[r, c].sezioneStrada = true;                   
                }
                
                if (tiles[r,c].strada == true)
                {
                    // Counts blocks on all four sides; three or four turn the road tile into block
                    // too.
                    int countStella = 0;
            
                    if (tiles[r + 1,c].sezioneStrada == true){
                        countStella++;
                    }

                    if (tiles[r,c+1].sezioneStrada == true){
                        countStella++;
                    }

                    if (tiles[r-1,c].sezioneStrada == true){
                        countStella++;
                    }

                    if (tiles[r,c-1].sezioneStrada == true){
                        countStella++;
                    }

                    if (countStella >= 3){
                        tiles[r, c].strada = false;
                        tiles[r, c].sezioneStrada = true;
                    }
                }
        
            }
        }

        //posiziona le rotazioni per le sezioni di strada che sono rettilinei
        for (int r = 0; r < righe; r++){
            // Classifies straights: a road tile with exactly one block neighbour runs along that
            // block's side. The rotation names the side: block at column+1 gives 0, row-1 gives
            // 90, column-1 gives 180, row+1 gives 270. Ring corners touch blocks only diagonally
            // (count 0) and are left for the walk.
            for (int c = 0; c < colonne; c++){
                if (tiles[r,c].strada)
                {
                    int countDirezioni = 0;
                    float rotazione = 0;
                    
                    if (tiles[r,c+1].sezioneStrada == true){
                        countDirezioni++;
                        rotazione = 0f;
                    }
                    
                    if (tiles[r-1,c].sezioneStrada == true)
                    {
                        countDirezioni++;
                        rotazione = 90f;
                    }

                    if (tiles[r,c-1].sezioneStrada == true){
                        countDirezioni++;
                        rotazione = 180f;
                    }

                    if (tiles[r+1,c].sezioneStrada == true){
                        countDirezioni++;
                        rotazione = 270f;
                    }

                    // With several matches the rotation is just the last side tested, so it is
                    // only stored when the count is exactly 1.
                    if (countDirezioni == 1){
                        //siamo su un rettilineo

                        tiles[r, c].rotazione_strada = rotazione;
                        tiles[r, c].rettilineo = true;
                    }
                }
            }
        }

        //trova il punto intermedio di una sezione di rettilineo che segna il 
        //punto di partenza del pacchetto checkpoint e waypoint
        trovatoPunto = false;
        // Samples random cells until one is a straight road tile that is not also block; that tile
        // gets partenza and the walk begins there.
        do {
            rigaStrada = Random.Range(0, righe);
            colonnaStrada = Random.Range(0, colonne);

            if (tiles[rigaStrada, colonnaStrada].rettilineo == true && 
                tiles[rigaStrada, colonnaStrada].strada == true && 
                tiles[rigaStrada, colonnaStrada].sezioneStrada == false){
                
                tiles[rigaStrada, colonnaStrada].partenza = true;
                trovatoPunto = true;
            }
        } while (trovatoPunto == false);

        //trovata partenza, inizia ad orientarsi

        int rigaCorrente = rigaStrada;
        int colonnaCorrente = colonnaStrada;
        int ordineCorrente = 0;
        string direzioneCorrente = string.Empty;

        // Rotation 0 means the block is at column+1, so the road runs along rows and the walk
        // heads "n"; rotation 90 means a block at row-1 and heading "e". Only these two rotations
        // assign a heading here.
        if (tiles[rigaStrada, colonnaStrada].rotazione_strada == 0f)
        {
            direzioneCorrente = "n";
        }

        if (tiles[rigaStrada, colonnaStrada].rotazione_strada == 90f)
        {
            direzioneCorrente = "e";
        }

        // The start keeps order 0 for now. The end test looks for order 1, the tile after the
        // start; on coming back round the start is a straight and takes the last order, so in a
        // closed loop the start ends up numbered last.
        tiles[rigaCorrente, colonnaCorrente].ordineStrada = ordineCorrente;
        tiles[rigaCorrente, colonnaCorrente].direzione_strada = direzioneCorrente;

        //da questo punto in poi troverà tutti i punti della strada in ordine dal primo -> ultimo
        bool errore = false;
        // Each pass steps one tile in the current heading. The walk stops when it leaves the
        // interior (row or column 0, or past the last) or reaches the tile numbered 1; errore is
        // the stop flag for both.
        do
        {

            switch (direzioneCorrente)
            {
                case "n":
                    rigaCorrente++;
                    break;
                case "e":
                    colonnaCorrente++;
                    break;
                case "s":
                    rigaCorrente--;
                    break;
                case "o":
                    colonnaCorrente--;
                    break;
            }

            //durante il ciclo fai dei check per verificare se può andare avanti (finire l'anello o no)

            if (rigaCorrente > 0 &&
                rigaCorrente < righe &&
                colonnaCorrente > 0 &&
                colonnaCorrente < colonne)
            {
                // Back at the first numbered tile, so the loop is closed.
                if (tiles[rigaCorrente, colonnaCorrente].ordineStrada == 1)
                {
                    ordineCorrente++;
                    errore = true;
                }
                else
                {
                    Tile t;
                    // precessoreStrada counts road, non-block neighbours ahead and to either side,
                    // skipping the side the walker came from; all three means a crossing.
                    int precessoreStrada = 0;
                    switch (direzioneCorrente)
                    {
                        case "n":
                            // For "n" the checked cells are column-1, row+1 and column+1; the
                            // bound guard keeps these lookups inside the grid, and on an edge the
                            // count stays 0.
                            if (rigaCorrente > 0 &&
                                colonnaCorrente > 0 &&
                                rigaCorrente < righe - 1 &&
                                colonnaCorrente < colonne - 1)
                            {

                                t = tiles[rigaCorrente, colonnaCorrente - 1];
                                if (t.strada == true)
                                {
                                    if (t.sezioneStrada == false)
                                    {
                                        precessoreStrada++;
                                    }
                                }

                                t = tiles[rigaCorrente + 1, colonnaCorrente];
                                if (t.strada == true)
                                {
                                    if (t.sezioneStrada == false)
                                    {
                                        precessoreStrada++;
                                    }

                                }

                                t = tiles[rigaCorrente, colonnaCorrente + 1];
                                if (t.strada == true)
                                {
                                    if (t.sezioneStrada == false)
                                    {
                                        precessoreStrada++;
                                    }
                                }
                            }

                            break;
                        // For "e" the checked cells are row+1, column+1 and row-1, leaving out
                        // column-1 where the walker came from.
                        case "e":
                            if (rigaCorrente > 0 &&
                                colonnaCorrente > 0 &&
                                rigaCorrente < righe - 1 &&
                                colonnaCorrente < colonne - 1)
                            {

                                t = tiles[rigaCorrente + 1, colonnaCorrente];
                                if (t.strada == true)
                                {
                                    if (t.sezioneStrada == false)
                                    {
                                        precessoreStrada++;
                                    }
                                }

                                t = tiles[rigaCorrente, colonnaCorrente + 1];
                                if (t.strada == true)
                                {
                                    if (t.sezioneStrada == false)
                                    {
                                        precessoreStrada++;
                                    }
                                }

                                t = tiles[rigaCorrente - 1, colonnaCorrente];
                                if (t.strada == true)
                                {
                                    if (t.sezioneStrada == false)
                                    {
                                        precessoreStrada++;
                                    }
                                }
                            }
                            break;
                        // For "s" the checked cells are column+1, row-1 and column-1.
                        case "s":
                            if (rigaCorrente > 0 &&
                                colonnaCorrente > 0 &&
                                rigaCorrente < righe - 1 &&
                                colonnaCorrente < colonne - 1)
                            {

                                t = tiles[rigaCorrente, colonnaCorrente + 1];
                                if (t.strada == true)
                                {
                                    if (t.sezioneStrada == false)
                                    {
                                        precessoreStrada++;
                                    }
                                }

                                t = tiles[rigaCorrente - 1, colonnaCorrente];
                                if (t.strada == true)
                                {
                                    if (t.sezioneStrada == false)
                                    {
                                        precessoreStrada++;
                                    }
                                }

                                t = tiles[rigaCorrente, colonnaCorrente - 1];
                                if (t.strada == true)
                                {
                                    if (t.sezioneStrada == false)
                                    {
                                        precessoreStrada++;
                                    }
                                }
                            }

                            break;
                        // For "o" the checked cells are row-1, column-1 and row+1.
                        case "o":
                            if (rigaCorrente > 0 &&
                                colonnaCorrente > 0 &&
                                rigaCorrente < righe - 1 &&
                                colonnaCorrente < colonne - 1)
                            {

                                t = tiles[rigaCorrente - 1, colonnaCorrente];
                                if (t.strada == true)
                                {
                                    if (t.sezioneStrada == false)
                                    {
                                        precessoreStrada++;
                                    }
                                }

                                t = tiles[rigaCorrente, colonnaCorrente - 1];
                                if (t.strada == true)
                                {
                                    if (t.sezioneStrada == false)
                                    {
                                        precessoreStrada++;
                                    }
                                }

                                t = tiles[rigaCorrente + 1, colonnaCorrente];
                                if (t.strada == true)
                                {
                                    if (t.sezioneStrada == false)
                                    {
                                        precessoreStrada++;
                                    }
                                }
                            }
                            break;
                    }

                    if (precessoreStrada == 3)
                    {
                        // A crossing is passed straight through, keeping the current heading.
                        tiles[rigaCorrente, colonnaCorrente].incrocio = true;
                    }

                    // Straights keep the heading and take the next order number.
                    if (tiles[rigaCorrente, colonnaCorrente].rettilineo == true)
                    {
                        ordineCorrente++;
                        // This is also where the start tile is renumbered when the walk comes back
                        // to it.
                        tiles[rigaCorrente, colonnaCorrente].ordineStrada = ordineCorrente;
                        tiles[rigaCorrente, colonnaCorrente].direzione_strada = direzioneCorrente;
                    }
                    else
                    {
                        if (tiles[rigaCorrente, colonnaCorrente].incrocio == true)
                        {
                            // Crossings get order 0, so the walk can cross them again later, and
                            // CreaElementiAI, which needs an order above 0, gives them no
                            // waypoints or checkpoint.
                            tiles[rigaCorrente, colonnaCorrente].ordineStrada = 0;
                            tiles[rigaCorrente, colonnaCorrente].direzione_strada = direzioneCorrente;
                        }
                        else
                        {
                            ordineCorrente++;
                            tiles[rigaCorrente, colonnaCorrente].ordineStrada = ordineCorrente;
                            // The stored heading is the one the walker arrived with, before the
                            // turn below; CreaWaypoints and CreaCheckpoint rely on this arrival
                            // heading.
                            tiles[rigaCorrente, colonnaCorrente].direzione_strada = direzioneCorrente;

                            //non è neppure un incrocio, bisogna trovare l'orientazione della curva

                            tiles[rigaCorrente, colonnaCorrente].curva = false;
                            // A turn goes toward a side neighbour that is road, not block and
                            // still at order 0. If neither side qualifies, curva stays false and
                            // the walker keeps going straight; if both do, the second test wins.
                            switch (direzioneCorrente)
                            {
                                // Example: heading "n" with a free road at column+1 turns "e" with
                                // rotation 180; at column-1 it turns "o" with rotation 270.
                                case "n":
                                    t = tiles[rigaCorrente, colonnaCorrente + 1];

                                    if (t.strada == true && t.ordineStrada == 0 && t.sezioneStrada == false)
                                    {
                                        direzioneCorrente = "e";
                                        tiles[rigaCorrente, colonnaCorrente].rotazione_strada = 180;
                                        tiles[rigaCorrente, colonnaCorrente].curva = true;
                                    }

                                    t = tiles[rigaCorrente, colonnaCorrente - 1];

                                    if (t.strada == true && t.ordineStrada == 0 && t.sezioneStrada == false)
                                    {
                                        direzioneCorrente = "o";
                                        tiles[rigaCorrente, colonnaCorrente].rotazione_strada = 270;
                                        tiles[rigaCorrente, colonnaCorrente].curva = true;
                                    }

                                    break;

                                // Heading "e" turns "n" (rotation 0) toward row+1 or "s" (rotation
                                // 270) toward row-1.
                                case "e":
                                    t = tiles[rigaCorrente + 1, colonnaCorrente];

                                    if (t.strada == true && t.ordineStrada == 0 && t.sezioneStrada == false)
                                    {
                                        direzioneCorrente = "n";
                                        tiles[rigaCorrente, colonnaCorrente].rotazione_strada = 0;
                                        tiles[rigaCorrente, colonnaCorrente].curva = true;
                                    }

                                    t = tiles[rigaCorrente - 1, colonnaCorrente];

                                    if (t.strada == true && t.ordineStrada == 0 && t.sezioneStrada == false)
                                    {
                                        direzioneCorrente = "s";
                                        tiles[rigaCorrente, colonnaCorrente].rotazione_strada = 270;
                                        tiles[rigaCorrente, colonnaCorrente].curva = true;
                                    }

                                    break;
                                // Heading "s" turns "e" with rotation 90 or "o" with rotation 0.
                                case "s":
                                    t = tiles[rigaCorrente, colonnaCorrente + 1];

                                    if (t.strada == true && t.ordineStrada == 0 && t.sezioneStrada == false)
                                    {
                                        direzioneCorrente = "e";
                                        tiles[rigaCorrente, colonnaCorrente].rotazione_strada = 90;
                                        tiles[rigaCorrente, colonnaCorrente].curva = true;
                                    }

                                    t = tiles[rigaCorrente, colonnaCorrente - 1];

                                    if (t.strada == true && t.ordineStrada == 0 && t.sezioneStrada == false)
                                    {
                                        direzioneCorrente = "o";
                                        tiles[rigaCorrente, colonnaCorrente].rotazione_strada = 0;
                                        tiles[rigaCorrente, colonnaCorrente].curva = true;
                                    }

                                    break;
                                // Heading "o" turns "n" with rotation 90 or "s" with rotation 180.
                                case "o":
                                    t = tiles[rigaCorrente + 1, colonnaCorrente];

                                    if (t.strada == true && t.ordineStrada == 0 && t.sezioneStrada == false)
                                    {
                                        direzioneCorrente = "n";
                                        tiles[rigaCorrente, colonnaCorrente].rotazione_strada = 90;
                                        tiles[rigaCorrente, colonnaCorrente].curva = true;
                                    }

                                    t = tiles[rigaCorrente - 1, colonnaCorrente];

                                    if (t.strada == true && t.ordineStrada == 0 && t.sezioneStrada == false)
                                    {
                                        direzioneCorrente = "s";
                                        tiles[rigaCorrente, colonnaCorrente].rotazione_strada = 180;
                                        tiles[rigaCorrente, colonnaCorrente].curva = true;
                                    }

                                    break;
                            }
                        }

                    }
                }
            }
            else
            {
                //se raggiunge un bordo termina il ciclo.
                errore = true;
            }

        } while (errore == false);
    }

    /// <summary>
    /// Same sampling as the other layers, but the shifted value is multiplied by
    /// densitaGeneraleVegetazione, so the result can be negative; it is only stored here and
    /// reaches TileView with the whole Tile.
    /// </summary>
    private void GenerazioneDatiVegetazione()
    {
        float riga = 0;
        float colonna;
        float offsetScaleRighe = 0;
        float offsetScaleColonne = 0;

        float randomOffsetPerlin = Random.Range(0f, 1000f);

        for (; riga < righe; riga++)
        {
            for (colonna = 0; colonna < colonne; colonna++)
            {

                float colonnaOffsettata = offsetScaleColonne + colonna / colonne * scalaPerlinVegetazione;
                float rigaOffsettata = offsetScaleRighe + riga / righe * scalaPerlinVegetazione;

                float perlin = Mathf.PerlinNoise(randomOffsetPerlin + rigaOffsettata,
                    randomOffsetPerlin + colonnaOffsettata);

                // Example: raw 0.3 gives (0.3 - 0.5) * 10 = -2.
                tiles[(int) riga, (int) colonna].vegetazione =
                    (perlin + modificatorePerlinVegetazione) * densitaGeneraleVegetazione;
            }
        }
    }

    /// <summary>
    /// Houses use the same scheme as vegetation, with their own offset drawn from Random.
    /// </summary>
    private void GenerazioneDatiAbitazioni()
    {
        float riga = 0;
        float colonna;
        float offsetScaleRighe = 0;
        float offsetScaleColonne = 0;

        float randomOffsetPerlin = Random.Range(0f, 1000f);

        for (; riga < righe; riga++)
        {
            for (colonna = 0; colonna < colonne; colonna++)
            {

                float colonnaOffsettata = offsetScaleColonne + colonna / colonne * scalaPerlinAbitazioni;
                float rigaOffsettata = offsetScaleRighe + riga / righe * scalaPerlinAbitazioni;

                float perlin = Mathf.PerlinNoise(randomOffsetPerlin + rigaOffsettata,
                    randomOffsetPerlin + colonnaOffsettata);

                // Stored as is; interpretation is left to the code that receives the Tile.
                tiles[(int) riga, (int) colonna].abitazioni =
                    (perlin + modificatorePerlinAbitazioni) * densitaGeneraleAbitazioni;
            }
        }
    }

    /// <summary>
    /// Replaces the scene tiles with one prefab per grid cell, derives each tile's ground material,
    /// shape and weather from the generated layers, then lets TileView build the rest. It needs a
    /// child named "tiles" under this object and must run after the data and road passes, since
    /// GeneraElementiRandom receives the finished Tile.
    /// </summary>
    private void CreazioneGameObjects()
    {
        //significa che il transform con nome "tiles" lo trovo in this tramite ricerca
        tilesContainer = transform.Find("tiles").gameObject;

        //elimina le istanze vecchie
        for (int i = tilesContainer.transform.childCount - 1; i >= 0; --i)
        {
            // Destroys from the last index down, because DestroyImmediate removes each child at
            // once and counting up would skip every other one.
            DestroyImmediate(tilesContainer.transform.GetChild(i).gameObject);
        }

        //detach children dal parent
        tilesContainer.transform.DetachChildren();

        // Row-major order, so tiles become children of the container in row then column order.
        for (int r = 0; r < righe; r++)
        {
            for (int c = 0; c < colonne; c++)
            {
                // The Tile keeps references to its new gameObject and TileView, which
                // CreaElementiAI uses later.
                Tile tile = tiles[r, c];

                //spawn mesh "tile" dentro "tiles" container
                tile.gameObject = Instantiate(prefabTile, tilesContainer.transform);

                //recupero il component TileView dal prefab e salvo una referenza per uso futuro
                tile.tileView = tile.gameObject.transform.GetComponent<TileView>();

                //posiziona tile rispetto al ground 0,0
                float x = c * scalaSingoloBlocco / 2;
                float z = r * scalaSingoloBlocco / 2;


                // Rows map to local z and columns to local x, the same axes the road headings use:
                // "n" is +z and "e" is +x.
                tile.gameObject.transform.localPosition = new Vector3(x, 0.0f, z);
                // The scale is twice the spacing, so neighbouring tiles are laid out at half a
                // tile scale apart.
                tile.gameObject.transform.localScale = new Vector3(scalaSingoloBlocco, scalaSingoloBlocco,
                    scalaSingoloBlocco);


                // Height bands are tested from the lowest limit up, so the first limit a tile fits
                // wins; temperature above 0 picks the warm material. Example: height 0.25 and
                // temperature -0.1 give "neve"; height 0.05 and temperature 0.2 give "sabbia".
                if (tile.altezza <= limiteAltezzaAcqua)
                {
                    if (tile.temperatura > 0f)
                    {
                        tile.materiale_fondo = "acqua";
                    }
                    else
                    {
                        tile.materiale_fondo = "ghiaccio";
                    }
                }
                else if (tile.altezza <= limiteAltezzaSabbia)
                {
                    if (tile.temperatura > 0f)
                    {
                        tile.materiale_fondo = "sabbia";
                    }
                    else
                    {
                        tile.materiale_fondo = "fangoinnevato";
                    }
                }
                else if (tile.altezza <= limiteAltezzaErba)
                {
                    if (tile.temperatura > 0f){
                        tile.materiale_fondo = "erba";
                    } else {
                        tile.materiale_fondo = "neve";
                    }
                }
                else if (tile.altezza <= limiteAltezzaFango)
                {
                    if (tile.temperatura > 0f){
                        tile.materiale_fondo = "fango";
                    } else {
                        tile.materiale_fondo = "neve";
                    }
                }

                // Shape uses its own limits: height 0.05 is flat, 0.3 hill, 0.8 mountain; above
                // limiteAltezzaMontagna forma_fondo is left unset.
                if (tile.altezza <= limiteAltezzaPiatto)
                {
                    tile.forma_fondo = "piatto";
                }
                else if (tile.altezza <= limiteAltezzaCollina)
                {
                    tile.forma_fondo = "collina";
                }
                else if (tile.altezza <= limiteAltezzaMontagna)
                {
                    tile.forma_fondo = "montagna";
                }

                // Only a positive value sets a flag: cold tiles get snow instead of rain, and a
                // dry tile leaves both flags untouched.
                if (tile.precipitazioni > 0f)
                {
                    if (tile.temperatura > 0f)
                    {
                        tile.precipitazioni_pioggia = true;
                    }
                    else
                    {
                        tile.precipitazioni_neve = true;
                    }
                }


                //delega alla classe tile di posizionare gli elementi (altezza, ostacoli, materiale) sul game object (prefab)
                tile.tileView.GeneraElementiRandom(tile);
            }
        }
    }

    /// <summary>
    /// Scans every road tile after GenerazioneStrada and sets stradaSbagliata if any fails. A road
    /// tile fails when it is none of straight, curve, crossing, start or block. A rotation 0
    /// straight also fails on a bad neighbour at row±1, and a rotation 90 one at column±1;
    /// straights with rotation 180 or 270 get no neighbour checks.
    /// </summary>
    void CheckCorrettezzaStrada()
    {
        // Reset first, so the flag reflects only this attempt.
        stradaSbagliata = false;

        for (int r = 0; r < righe; r++){
            for (int c = 0; c < colonne; c++){


                if (tiles[r,c].strada == true)
                {
                    // Such a tile was ringed as road but neither the straight pass nor the walk
                    // gave it a role.
                    if (tiles[r, c].rettilineo == false && 
                        tiles[r, c].curva == false &&
                        tiles[r, c].incrocio == false &&
                        tiles[r, c].partenza == false &&
                        tiles[r, c].sezioneStrada == false)
                    {

                        // Checking continues after a failure, so with debugging on every bad tile
                        // is logged, not just the first.
                        stradaSbagliata = true;

                        if (debugStradeSbagliate == true)
                        {
                            Debug.Log("r:" + r + " c:" + c + " - blocco vuoto");
                        }
                    } else
                    {
                        if (tiles[r, c].rettilineo == true)
                        {
                            Tile t;
                            // A rotation 0 straight runs along rows, so a straight at row+1 or
                            // row-1 must also be 0, a curve at row+1 must be 180 or 270 and one at
                            // row-1 must be 0 or 90, the same rotations the walk gives curves
                            // entered heading "n" and "s".
                            if (tiles[r, c].rotazione_strada == 0f)
                            {
                                //rotazioni corrette per un rettilineo nord-sud e cioe 0 e 180

                                t = tiles[r + 1, c];
                                if (t.rettilineo == true && t.rotazione_strada != 0f)
                                {
                                    stradaSbagliata = true;

                                    if (debugStradeSbagliate == true)
                                    {
                                        Debug.Log("r:" + r + " c:" + c + " - rettilineo nord nella direzione sbagliata (" + t.rotazione_strada + ")");
                                    }
                                }
                                
                                if (t.curva == true && t.rotazione_strada != 180f && t.rotazione_strada != 270f)
                                {
                                    stradaSbagliata = true;

                                    if (debugStradeSbagliate == true)
                                    {
                                        Debug.Log("r:" + r + " c:" + c + " - curva nord nella direzione sbagliata (" + t.rotazione_strada + ")");
                                    }
                                }



                                // Same two tests for the neighbour at row-1.
                                t = tiles[r - 1, c];
                                if (t.rettilineo == true && t.rotazione_strada != 0f)
                                {
                                    stradaSbagliata = true;

                                    if (debugStradeSbagliate == true)
                                    {
                                        Debug.Log("r:" + r + " c:" + c + " - rettilineo sud nella direzione sbagliata (" + t.rotazione_strada + ")");
                                    }
                                }
                                
                                if (t.curva == true && t.rotazione_strada != 90f && t.rotazione_strada != 0f)
                                {
                                    stradaSbagliata = true;

                                    if (debugStradeSbagliate == true)
                                    {
                                        Debug.Log("r:" + r + " c:" + c + " - curva sud nella direzione sbagliata (" + t.rotazione_strada + ")");
                                    }
                                }

                            }

                            // A rotation 90 straight runs along columns: a curve at column+1 must
                            // be 0 or 270 and one at column-1 must be 90 or 180, matching the
                            // rotations the walk gives curves entered heading "e" and "o".
                            if (tiles[r, c].rotazione_strada == 90f)
                            {
                                //rotazioni corrette per un rettilineo est-ovest e cioe 90 e 270

                                t = tiles[r, c + 1];
                                if (t.rettilineo == true && t.rotazione_strada != 90f)
                                {
                                    stradaSbagliata = true;

                                    if (debugStradeSbagliate == true)
                                    {
                                        Debug.Log("r:" + r + " c:" + c + " - rettilineo est nella direzione sbagliata (" + t.rotazione_strada + ")");
                                    }
                                }

                                if (t.curva == true && t.rotazione_strada != 0f && t.rotazione_strada != 270f)
                                {
                                    stradaSbagliata = true;

                                    if (debugStradeSbagliate == true)
                                    {
                                        Debug.Log("r:" + r + " c:" + c + " - curva est nella direzione sbagliata (" + t.rotazione_strada + ")");
                                    }
                                }

                                // Same two tests for the neighbour at column-1.
                                t = tiles[r, c - 1];
                                if (t.rettilineo == true && t.rotazione_strada != 90f)
                                {
                                    stradaSbagliata = true;

                                    if (debugStradeSbagliate == true)
                                    {
                                        Debug.Log("r:" + r + " c:" + c + " - rettilineo ovest nella direzione sbagliata (" + t.rotazione_strada + ")");
                                    }
                                }
                                
                                if (t.curva == true && t.rotazione_strada != 90f && t.rotazione_strada != 180f)
                                {
                                    stradaSbagliata = true;

                                    if (debugStradeSbagliate == true)
                                    {
                                        Debug.Log("r:" + r + " c:" + c + " - curva ovest nella direzione sbagliata (" + t.rotazione_strada + ")");
                                    }
                                }

                            }

                        }
                   
                    }

                    
                }
    
            }
        }
    }

    /// <summary>
    /// Rebuilds the AI path from the scene rather than from tiles, so it reflects whatever tiles
    /// are currently under the "tiles" child. Tiles are keyed by TileView.ordineStrada and the
    /// SortedDictionary yields them in ascending order; each tile's waypoint children are then
    /// added in hierarchy order, which is the order CreaWaypoints instantiated them.
    /// </summary>
    public List<Vector3> GetWaypoints()
    {
        List<Vector3> waypoints = new List<Vector3>();

        //cerco prima SortedDictionary - mi serve per avere elementi nell'ordine corretto
        SortedDictionary<int, GameObject> waypointContainers = new SortedDictionary<int, GameObject>();
        GameObject tilesGo = transform.Find("tiles").gameObject;

        //cerco i figli "Waypoints" di ogni tile game object
        foreach (Transform child in tilesGo.transform)
        {
            TileView tileView = child.GetComponent<TileView>();
            // Negative orders are skipped, and for a repeated order only the first child found is
            // kept.
            if (waypointContainers.ContainsKey(tileView.ordineStrada) == false && tileView.ordineStrada > -1)
            {
                //aggiungo elemento ordinato per ordine strada
                GameObject wpGo = child.Find("waypoints").gameObject;
                waypointContainers.Add(tileView.ordineStrada, wpGo);
            }
        }

        //ciclo sul go waypoints per ottenere una list di vector 3
        foreach (KeyValuePair<int, GameObject> entry in waypointContainers)
        {
            //ciclo i figli di questo waypoint
            foreach (Transform child in entry.Value.transform)
            {
                // World positions, so the list already includes the container offset applied in
                // GeneraPistaRandom.
                waypoints.Add(child.position);
            }
        }

        return waypoints;
    }

    /// <summary>
    /// Same lookup as GetWaypoints, but keeps one position per tile and only for checkpoint
    /// children that CreaCheckpoint activated. The list is sorted by TileView.ordineStrada, not by
    /// the CheckpointController index, so the start gate with index 0 is placed by its tile's
    /// order.
    /// </summary>
    public List<Vector3> GetCheckpoints()
    {
        List<Vector3> checkpoints = new List<Vector3>();

        //cerco prima SortedDictionary - mi serve per avere elementi nell'ordine corretto
        SortedDictionary<int, GameObject> checkpointContainers = new SortedDictionary<int, GameObject>();
        GameObject tilesGo = transform.Find("tiles").gameObject;

        //cerco i figli "checkpoint" di ogni tile game object
        foreach (Transform child in tilesGo.transform)
        {
            TileView tileView = child.GetComponent<TileView>();
            if (tileView.ordineStrada > -1)
            {
                //aggiungo elemento ordinato per ordine strada
                GameObject cpGo = child.Find("checkpoint").gameObject;

                // activeSelf reads only this object's own flag, not those of its parents.
                if (cpGo.activeSelf)
                {
                    checkpointContainers.Add(tileView.ordineStrada, cpGo);
                }
            }
        }

        //ciclo sui go checkpoint per ottenere una list di vector 3
        foreach (KeyValuePair<int, GameObject> entry in checkpointContainers)
        {
            //salvo solo la posizione del checkpoint.
            checkpoints.Add(entry.Value.transform.position);
        }

        return checkpoints;
    }

    /// <summary>
    /// Questo metodo prima ordinerà tutti i pezzi di strada per ordineStrada, 
    /// poi aggiungerà i waypoint corrispondenti con metodo CreaWaypoints()
    /// </summary>
    public void CreaElementiAI()
    {
        //uso sortedDictionary perchè ordina automaticamente
        SortedDictionary<int, Tile> tempOrd = new SortedDictionary<int, Tile>();

        // Collects numbered straights and curves (order above 0, not block) keyed by their order;
        // crossings at order 0 are left out, and when the walk closed, the start tile carries the
        // highest order and comes last.
        for (int r = 0; r < righe; r++)
        {
            for (int c = 0; c < colonne; c++)
            {
                Tile tile = tiles[r, c];

                if (tile.strada == true && tile.sezioneStrada == false)
                {
                    if ((tile.rettilineo == true || tile.curva == true) && tile.ordineStrada > 0)
                    {
                        tempOrd.Add(tile.ordineStrada, tile);
                    }
                }
            }
        }

        // conta counts processed tiles and contaCheck non-curve tiles since the last checkpoint.
        // With divisore at 1 every non-curve piece gets a checkpoint; at 3 only every third would,
        // plus the last. divisoreStart numbers the gates from 1 upward.
        int contaCheck = 0;
        int conta = 0;
        int divisore = 1;
        int divisoreStart = 1;
        foreach (KeyValuePair<int, Tile> t in tempOrd)
        {
            //crea waypoint una volta trovato l'ordine dei pezzi strada (tiles)

            Tile tempTile = t.Value;
            // The mesh name on model_strada decides the waypoint layout in CreaWaypoints.
            GameObject childMesh = tempTile.gameObject.transform.Find("model_strada").gameObject;
            GameObject childWP =  tempTile.gameObject.transform.Find("waypoints").gameObject;
            GameObject childCheckPoint = tempTile.gameObject.transform.Find("checkpoint").gameObject;
            MeshFilter mf = childMesh.transform.GetComponent<MeshFilter>();

            conta++;

            // Waypoints are added only to an empty container, so a tile whose waypoints child
            // already has children is not filled twice.
            if (childWP.transform.childCount == 0)
            {
                CreaWaypoints(mf.sharedMesh.name, tempTile.rotazione_strada, tempTile.direzione_strada, childWP);
            }

            if (tempTile.curva == false)
            {
                contaCheck++;
                // The last tile passes this test whenever it is not a curve, and gets the start
                // gate instead of a numbered one.
                if (contaCheck >= divisore || conta >= tempOrd.Count)
                {
                    bool partenza = false;
                    if (conta >= tempOrd.Count)
                    {
                        partenza = true;
                    }

                    // The count is passed before being raised, so the first numbered gate gets 1.
                    CreaCheckpoint(tempTile.rotazione_strada, tempTile.direzione_strada, childCheckPoint, partenza, divisoreStart);
                    contaCheck = 0;
                    divisoreStart++;
                }
            }
        }
    }

    /// <summary>
    /// Places the local guide points for one road piece under its waypoints child. Straights get
    /// one point at the tile centre; the three curve kinds get entry edge, corner and exit edge,
    /// listed in travel order from the rotation and the arrival heading stored by the walk.
    /// Crossings, unknown mesh names and rotation and heading pairs not listed match no case and
    /// get no waypoints.
    /// </summary>
    private void CreaWaypoints(string nomeMeshStrada,float rotazioneStrada, string direzioneStrada, GameObject parentTileGO)
    {
        GameObject go;
        List<Vector3> waypoints = new List<Vector3>();

        //piste tutte con centro 0
        string tipoStrada = TipoStradaFromNomeMesh(nomeMeshStrada);


        // Edge points for the wide and angle curves sit 0.23 from the centre in local units.
        float off = 0.23f;

        // Both side offsets are 0, so the assignments to the edge points below keep entry and exit
        // on the axes; non-zero values would slide them sideways along the edge.
        float xWpOffEwTop1 = 0;
        float zWpOffEwTop2 = 0;

        Vector3 geoNorthTop1 = new Vector3(0, 0, off);
        Vector3 geoSouthTop1 = new Vector3(0, 0, -off);
        Vector3 geoEastTop1 = new Vector3(off, 0, 0);
        Vector3 geoWestTop1 = new Vector3(-off, 0, 0);

        // Corner points lie in the quadrant between the two edges, 0.115, 0.075 or 0.03 from the
        // centre on each axis by curve kind.
        Vector3 center = new Vector3(0, 0, 0);

        Vector3 corner1Oblique = new Vector3(-0.115f, 0, 0.115f);
        Vector3 corner2Oblique = new Vector3(0.115f, 0, 0.115f);
        Vector3 corner3Oblique = new Vector3(0.115f, 0, -0.115f);
        Vector3 corner4Oblique = new Vector3(-0.115f, 0, -0.115f);

        Vector3 corner1Angle = new Vector3(-0.03f, 0, 0.03f);
        Vector3 corner2Angle = new Vector3(0.03f, 0, 0.03f);
        Vector3 corner3Angle = new Vector3(0.03f, 0, -0.03f);
        Vector3 corner4Angle = new Vector3(-0.03f, 0, -0.03f);

        Vector3 corner1Wide = new Vector3(-0.075f, 0, 0.075f);
        Vector3 corner2Wide = new Vector3(0.075f, 0, 0.075f);
        Vector3 corner3Wide = new Vector3(0.075f, 0, -0.075f);
        Vector3 corner4Wide = new Vector3(-0.075f, 0, -0.075f);

        // Oblique curves use edge points 0.25 from the centre instead of 0.23.
        Vector3 northObl = new Vector3(0, 0, 0.25f);
        Vector3 southObl = new Vector3(0, 0, -0.25f);
        Vector3 eastObl = new Vector3(0.25f, 0, 0);
        Vector3 westObl = new Vector3(-0.25f, 0, 0);

        switch (tipoStrada)
        {
            case "rettilineo":
                waypoints.Add(center);
                break;
            case "rettilineo_salto":
                waypoints.Add(center);
                break;
            case "curva_obliqua":
                // Example: rotation 0 arriving "e" enters from the west edge (-x), passes corner1
                // at (-0.115, 0, 0.115) and leaves north at (0, 0, 0.25); arriving "s" lists the
                // same points reversed.
                if (rotazioneStrada == 0f)
                {
                    //rotazioni possibili: 0 e 270 da centro waypoint
                    switch (direzioneStrada)
                    {
                        case "e":
                            waypoints.Add(westObl);
                            waypoints.Add(corner1Oblique);
                            waypoints.Add(northObl);
                            break;
                        case "s":
                            waypoints.Add(northObl);
                            waypoints.Add(corner1Oblique);
                            waypoints.Add(westObl);
                            break;
                    }
                }

                if (rotazioneStrada == 90f)
                {
                    //rotazioni possibili: 90 e 180 da centro waypoint
                    switch (direzioneStrada)
                    {
                        case "s":
                            waypoints.Add(northObl);
                            waypoints.Add(corner2Oblique);
                            waypoints.Add(eastObl);
                            break;
                        case "o":
                            waypoints.Add(eastObl);
                            waypoints.Add(corner2Oblique);
                            waypoints.Add(northObl);
                            break;
                    }
                }

                if (rotazioneStrada == 180f)
                {
                    //rotazioni possibili: 90 e 180 da centro waypoint
                    switch (direzioneStrada)
                    {
                        case "n":
                            waypoints.Add(southObl);
                            waypoints.Add(corner3Oblique);
                            waypoints.Add(eastObl);
                            break;
                        case "o":
                            waypoints.Add(eastObl);
                            waypoints.Add(corner3Oblique);
                            waypoints.Add(southObl);
                            break;
                    }
                }

                if (rotazioneStrada == 270f)
                {
                    //rotazioni possibili: 270 e 0 da centro waypoint
                    switch (direzioneStrada)
                    {
                        case "e":
                            waypoints.Add(westObl);
                            waypoints.Add(corner4Oblique);
                            waypoints.Add(southObl);
                            break;
                        case "n":
                            waypoints.Add(southObl);
                            waypoints.Add(corner4Oblique);
                            waypoints.Add(westObl);
                            break;
                    }
                }

                break;

            // Wide curves follow the same entry and exit pattern with edges at 0.23 and corners at
            // 0.075.
            case "curva_larga":

                if (rotazioneStrada == 0f)
                {
                    //rotazioni possibili: 0 e 270 da centro waypoint
                    switch (direzioneStrada)
                    {
                        case "e":
                            geoWestTop1.z = xWpOffEwTop1;
                            waypoints.Add(geoWestTop1);
                            waypoints.Add(corner1Wide);
                            waypoints.Add(geoNorthTop1);
                            break;
                        case "s":
                            geoNorthTop1.x = -xWpOffEwTop1;
                            waypoints.Add(geoNorthTop1);
                            waypoints.Add(corner1Wide);
                            waypoints.Add(geoWestTop1);
                            break;
                    }
                }

                if (rotazioneStrada == 90f)
                {
                    //rotazioni possibili: 90 e 180 da centro waypoint

                    switch (direzioneStrada)
                    {
                        case "s":
                            geoNorthTop1.x = xWpOffEwTop1;
                            waypoints.Add(geoNorthTop1);
                            waypoints.Add(corner2Wide);
                            waypoints.Add(geoEastTop1);
                            break;
                        case "o":
                            geoEastTop1.z = xWpOffEwTop1;
                            waypoints.Add(geoEastTop1);
                            waypoints.Add(corner2Wide);
                            waypoints.Add(geoNorthTop1);
                            break;
                    }

                }

                if (rotazioneStrada == 180f)
                {
                    //rotazioni possibili: 90 e 180 da centro waypoint

                    switch (direzioneStrada)
                    {
                        case "n":
                            geoSouthTop1.x = xWpOffEwTop1;
                            waypoints.Add(geoSouthTop1);
                            waypoints.Add(corner3Wide);
                            waypoints.Add(geoEastTop1);
                            break;
                        case "o":
                            geoEastTop1.z = -xWpOffEwTop1;
                            waypoints.Add(geoEastTop1);
                            waypoints.Add(corner3Wide);
                            waypoints.Add(geoSouthTop1);
                            break;
                    }

                }

                if (rotazioneStrada == 270f)
                {
                    //rotazioni possibili: 270 e 0 da centro waypoint
                    switch (direzioneStrada)
                    {
                        case "e":
                            geoWestTop1.z = -xWpOffEwTop1;
                            waypoints.Add(geoWestTop1);
                            waypoints.Add(corner4Wide);
                            waypoints.Add(geoSouthTop1);
                            break;
                        case "n":
                            geoSouthTop1.x = -xWpOffEwTop1;
                            waypoints.Add(geoSouthTop1);
                            waypoints.Add(corner4Wide);
                            waypoints.Add(geoWestTop1);
                            break;
                    }
                }

                break;

            // Angle curves keep the corner close to the centre, 0.03 on each axis.
            case "curva_angolo":

                if (rotazioneStrada == 0f)
                {
                    //rotazioni possibili: 0 e 270 da centro waypoint
                    switch (direzioneStrada)
                    {
                        case "e":
                            geoWestTop1.z = -zWpOffEwTop2;
                            waypoints.Add(geoWestTop1);
                            waypoints.Add(corner1Angle);
                            waypoints.Add(geoNorthTop1);
                            break;
                        case "s":
                            geoNorthTop1.x = zWpOffEwTop2;
                            waypoints.Add(geoNorthTop1);
                            waypoints.Add(corner1Angle);
                            waypoints.Add(geoWestTop1);
                            break;
                    }
                }

                if (rotazioneStrada == 90f)
                {
                    //rotazioni possibili: 90 e 180 da centro waypoint

                    switch (direzioneStrada)
                    {
                        case "s":
                            geoNorthTop1.x = -zWpOffEwTop2;
                            waypoints.Add(geoNorthTop1);
                            waypoints.Add(corner2Angle);
                            waypoints.Add(geoEastTop1);
                            break;
                        case "o":
                            geoEastTop1.z = -zWpOffEwTop2;
                            waypoints.Add(geoEastTop1);
                            waypoints.Add(corner2Angle);
                            waypoints.Add(geoNorthTop1);
                            break;
                    }

                }

                if (rotazioneStrada == 180f)
                {
                    //rotazioni possibili: 90 e 180 da centro waypoint

                    switch (direzioneStrada)
                    {
                        case "n":
                            geoSouthTop1.x = -zWpOffEwTop2;
                            waypoints.Add(geoSouthTop1);
                            waypoints.Add(corner3Angle);
                            waypoints.Add(geoEastTop1);
                            break;
                        case "o":
                            geoEastTop1.z = zWpOffEwTop2;
                            waypoints.Add(geoEastTop1);
                            waypoints.Add(corner3Angle);
                            waypoints.Add(geoSouthTop1);
                            break;
                    }

                }

                if (rotazioneStrada == 270f)
                {
                    //rotazioni possibili: 270 e 0 da centro waypoint
                    switch (direzioneStrada)
                    {
                        case "e":
                            geoWestTop1.z = zWpOffEwTop2;
                            waypoints.Add(geoWestTop1);
                            waypoints.Add(corner4Angle);
                            waypoints.Add(geoSouthTop1);
                            break;
                        case "n":
                            geoSouthTop1.x = zWpOffEwTop2;
                            waypoints.Add(geoSouthTop1);
                            waypoints.Add(corner4Angle);
                            waypoints.Add(geoWestTop1);
                            break;
                    }
                }

                break;
        }


        // An empty list leaves the waypoints child without children, and CreaElementiAI will try
        // again for that tile on a later call.
        if (waypoints.Count > 0)
        {
            int contaWaypoints = 1;

            foreach (Vector3 v in waypoints)
            {
                // Parented to the tile's waypoints child and placed in local space, so each point
                // follows the tile's position and scale.
                go = Instantiate(waypointPrefab, new Vector3(0, 0, 0), Quaternion.identity, parentTileGO.transform);
                go.transform.localPosition = v;

                // ordine counts from 1 in list order, which is the travel order through the piece.
                WaypointController wc = go.transform.GetComponent<WaypointController>();
                wc.ordine = contaWaypoints;

                contaWaypoints++;
            }
        }
    }

    /// <summary>
    /// Turns the tile's existing checkpoint child into an active, tagged gate rotated with the
    /// road. The start gate gets indice 0, a smaller scale and keeps its current position. The
    /// others take the running count and move to the edge the car enters from, 0.25 from the
    /// centre: arriving "n" (+z) places the gate at z = -0.25.
    /// </summary>
    void CreaCheckpoint(float rotazioneStrada, string direzioneStrada, GameObject checkpointGO, bool partenza, int contaCheckpoints)
    {
        CheckpointController cp = checkpointGO.GetComponent<CheckpointController>();
        checkpointGO.SetActive(true);
        // Unity requires the "Checkpoint" tag to be defined in the project's tag list.
        checkpointGO.tag = "Checkpoint";
        checkpointGO.transform.localScale = new Vector3(1.2f, 0.5f, 0.001f);
        // Only rotations around the vertical axis, taken from the tile's road rotation.
        checkpointGO.transform.localEulerAngles = new Vector3(0, rotazioneStrada, 0);

        cp.rotazioneStrada = rotazioneStrada;
        cp.direzioneStrada = direzioneStrada;

        // The start gate overrides the scale set above.
        if (partenza == true)
        {
            cp.indice = 0;
            checkpointGO.transform.localScale = new Vector3(0.14f, 0.12f, 0.001f);
        }
        else
        {
            // Numbered gates get their count as index, so the start gate's 0 sorts before them by
            // index.
            cp.indice = contaCheckpoints;

            switch (direzioneStrada)
            {
                case "n":
                    checkpointGO.transform.localPosition = new Vector3(0,0, -0.25f);
                    break;
                case "e":
                    checkpointGO.transform.localPosition = new Vector3(-0.25f, 0, 0);
                    break;
                case "s":
                    checkpointGO.transform.localPosition = new Vector3(0, 0, 0.25f);
                    break;
                case "o":
                    checkpointGO.transform.localPosition = new Vector3(0.25f, 0, 0);
                    break;
            }
        }
    }

    /// <summary>
    /// Maps a mesh name to a road kind by prefix. "Rettilineo_salto" is tested before "Rettilineo"
    /// because both names start with "Rettilineo"; in the other order jump straights would be read
    /// as plain ones. Unknown names give an empty string, for which CreaWaypoints adds no
    /// waypoints.
    /// </summary>
    private string TipoStradaFromNomeMesh(string nomeMeshStrada)
    {
        if (nomeMeshStrada.StartsWith("Rettilineo_salto"))
        {
            return "rettilineo_salto";
        }
        else if (nomeMeshStrada.StartsWith("Rettilineo"))
        {
            return "rettilineo";
        }
        else if (nomeMeshStrada.StartsWith("Incrocio"))
        {
            // Crossings are recognised here, but CreaWaypoints has no case for them.
            return "incrocio";
        }
        else if (nomeMeshStrada.StartsWith("Curva_larga"))
        {
            return "curva_larga";
        }
        else if (nomeMeshStrada.StartsWith("Curva_angolo"))
        {
            return "curva_angolo";
        }
        else if (nomeMeshStrada.StartsWith("Curva_obliqua"))
        {
            return "curva_obliqua";
        }
        else
        {
            // The empty string matches no case in CreaWaypoints.
            return string.Empty;
        }
    }
}
