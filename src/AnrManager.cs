/*
 * Attaches the ANR supervisor to the manager's game object so it receives application pause and
 * quit callbacks, then configures and starts it.
 */
using BRIBEVEL.Modules;
using UnityEngine;

public class AnrManager : BRIBEVEL.AutoCreateManager<AnrManager>
{
    private AnrSupervisor _anrSupervisor;

    public static void Initialize()
    {
        Debug.Log("Initializing ANR Manager");

        //create anr supervisor
        Instance.gameObject.AddComponent<AnrSupervisor>();

        //initialize anr supervisor
        AnrSupervisor.Initialize(true, 6, 8, "anr");
        AnrSupervisor.StartSession();
    }
}
