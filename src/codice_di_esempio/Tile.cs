using UnityEngine;

/// <summary>
/// Dati di una cella della griglia della pista: li calcola PistaTiles, li usa TileView per costruire il tile
/// </summary>
public class Tile
{
    public int riga;
    public int colonna;

    //dati generati con perlin noise
    public float altezza;
    public float temperatura;
    public float precipitazioni;
    public float vegetazione;
    public float abitazioni;

    //strada
    public bool strada;
    public bool sezioneStrada;
    public string materiale_strada;
    public float rotazione_strada;
    public bool rettilineo;
    public bool curva;
    public bool incrocio;
    public bool partenza;
    public int ordineStrada;
    public string direzione_strada;

    //fondo
    public string materiale_fondo;
    public string forma_fondo;
    public bool precipitazioni_pioggia;
    public bool precipitazioni_neve;

    //oggetti creati in scena
    public GameObject gameObject;
    public TileView tileView;
}
