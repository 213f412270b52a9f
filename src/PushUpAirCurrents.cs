/*
 * Gathers every PushUpAirTrigger beneath this object at Start and lets callers either reposition
 * them all randomly or deactivate them all.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PushUpAirCurrents : MonoBehaviour
{
    List<PushUpAirTrigger> _currents;
                            
    public Action EventBalloonAquired;

    void Start()
    {
        _currents = new List<PushUpAirTrigger>(GetComponentsInChildren<PushUpAirTrigger>());
    }

    public void PlaceCurrentsRandom()
    {
        // Start must have run first, because the list is null until then.
        for (int i = 0; i < _currents.Count; i++)
        {
            _currents[i].PlaceRandom();
        }
    }

    public void DeactivateAllCurrents()
    {
        for (int i = 0; i < _currents.Count; i++)
        {
            _currents[i].gameObject.SetActive(false);
        }
    }
}
