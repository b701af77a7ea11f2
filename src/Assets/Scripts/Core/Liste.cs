/*
 * Builds fresh name lists: the car prefab keys, which are the same fourteen keys DatiAuto
 * recognises, and a roster of pilot names. Every call creates a new List, so a caller can change
 * the result without affecting later calls.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Liste {

    /// <summary>
    /// Callers receive the fourteen keys in the order they are added here.
    /// </summary>
    public static List<string> Auto() {

        List<string> veicoli = new List<string>();

            veicoli.Add("ateam");
            veicoli.Add("buggy");
            veicoli.Add("charger");
            veicoli.Add("delorean");
            veicoli.Add("f1");
            veicoli.Add("gokart");
            veicoli.Add("grantorino");

            veicoli.Add("bluesmobile");
            veicoli.Add("flintstones");
            veicoli.Add("gto");
            veicoli.Add("kitt");
            veicoli.Add("bigfoot");
            veicoli.Add("apetto");
            veicoli.Add("maribella");

        return veicoli;
    }

    /// <summary>
    /// Returns 21 pilot names in a fixed order.
    /// </summary>
    public static List<string> Piloti() {
        List<string> nomi = new List<string>();

        nomi.Add("Jonno");
        nomi.Add("Mak");
        nomi.Add("Frenz");
        nomi.Add("J.J.");
        nomi.Add("Manlio");
        nomi.Add("Mr. Falasco");
        nomi.Add("Laudio");
        nomi.Add("Calandro Junior");
        nomi.Add("Stefeno");
        nomi.Add("Ms. Uoller");
        nomi.Add("Elvenio");
        nomi.Add("Karlio");
        nomi.Add("Pavenio");
        nomi.Add("Metodio");
        nomi.Add("Al Tereggo");
        nomi.Add("Gevurio");
        nomi.Add("Jangiacque");
        nomi.Add("H293P4");
        nomi.Add("Bellario");
        nomi.Add("Manolipo");
        nomi.Add("Poppo");

        return nomi;
    }

}
