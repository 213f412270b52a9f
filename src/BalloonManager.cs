using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps track of all placed balloons to save states.
/// </summary>
public class BalloonManager : MonoBehaviour
{
    // all balloons placed under this manager
    private List<Balloon> _balloons;
    public Action EventBalloonAquired;

    /// <summary>
    /// _balloons stays null until Start runs, so calling the public methods earlier throws.
    /// </summary>
    private void Start()
    {
        // get all balloons in the scene
        _balloons = new List<Balloon>(GetComponentsInChildren<Balloon>());
        // has their own instance id and subscribe to their aquired event
        for (int i = 0; i < _balloons.Count; i++)
        {
            // Ids are list indices, so the child order under this manager decides each balloon's
            // id.
            _balloons[i].Id = i;
            _balloons[i].EventAquired += AquiredLoon;
        }
    }

    /// <summary>
    /// The id is unused; every collection adds exactly one.
    /// </summary>
    private void AquiredLoon(int id)
    {
        var user = App.User;
        user.TotalLoons += 1;
        App.SaveGame(null);

        // invoke the actions
        if (EventBalloonAquired != null)
        {
            EventBalloonAquired();
        }
    }

    /// <summary>
    /// Restarts the collected loons.
    /// </summary>
    public void RestartCollectedLoons()
    {
        for (int i = 0; i < _balloons.Count; i++)
        {
            // Only balloons whose own GameObject is inactive are restarted.
            if (!_balloons[i].gameObject.activeSelf)
            {
                _balloons[i].RestartLoon();
            }
        }
    }

    public void PlaceLoonsRandom()
    {
        for (int i = 0; i < _balloons.Count; i++)
        {
            _balloons[i].PlaceRandom();
        }
    }
}
