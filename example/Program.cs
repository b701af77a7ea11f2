using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

// Fa la parte di Unity: registra le due scene, carica il menu principale, esegue i frame e prende da standard input
// i clic e i tasti dell'utente, un comando per riga. Dopo ogni comando stampa lo schermo.
Scene.Registra();
SceneManager.LoadScene("MainMenu");
Host.Frame();
Schermo();

string riga;
while (!Host.QuitRequested && (riga = Console.ReadLine()) != null)
{
    riga = riga.Trim();
    if (riga.Length == 0)
    {
        continue;
    }
    Console.WriteLine("> " + riga);
    try
    {
        Comando(riga);
    }
    catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
    {
        Console.WriteLine("comando non valido: " + riga);
    }
    Schermo();
}
if (Host.QuitRequested)
{
    Console.WriteLine("Application.Quit");
}

static void Comando(string riga)
{
    string[] parti = riga.Split(' ');
    switch (parti[0])
    {
        case "type":
            InputField campo = Object.FindObjectsOfType<InputField>().FirstOrDefault();
            if (campo)
            {
                campo.text = riga.Substring(parti[0].Length).Trim();
            }
            else
            {
                Console.WriteLine("nessun campo di testo sullo schermo");
            }
            Host.Frame();
            break;
        case "key":
            // il tasto vale per un frame; quello dopo mostra il suo effetto
            Host.PressKey(Enum.Parse<KeyCode>(parti[1], true));
            Host.Frame();
            Host.Frame();
            break;
        case "axis":
            Host.SetAxis(parti[1], float.Parse(parti[2], CultureInfo.InvariantCulture));
            Host.Frame();
            break;
        case "button":
            Host.SetButton(parti[1], parti[2] == "on");
            Host.Frame();
            break;
        case "wait":
            float fine = Time.time + float.Parse(parti[1], CultureInfo.InvariantCulture);
            do
            {
                Host.Frame();
            } while (Time.time < fine - 0.001f && Time.timeScale > 0 && !Host.QuitRequested);
            break;
        default:
            Clic(parti[0]);
            Host.Frame();
            break;
    }
}

// Come il clic di un pulsante della UI: il metodo pubblico di uno script della scena
static void Clic(string nome)
{
    foreach (MonoBehaviour script in Object.FindObjectsOfType<MonoBehaviour>())
    {
        MethodInfo metodo = script.GetType().GetMethod(nome, BindingFlags.Instance | BindingFlags.Public, Type.EmptyTypes);
        if (metodo != null && metodo.DeclaringType.Assembly == script.GetType().Assembly)
        {
            try
            {
                metodo.Invoke(script, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return;
        }
    }
    Console.WriteLine("comando sconosciuto: " + nome);
}

static void Schermo()
{
    Camera camera = Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);
    Console.WriteLine("[" + (camera ? camera.name : "nessuna camera") + "]");
    foreach (Text testo in Object.FindObjectsOfType<Text>())
    {
        Console.WriteLine("  " + testo.name + ": " + testo.text);
    }
}
