/*
 * Power-up that, when activated, opens an optional drop gate and half a second later spawns one
 * randomly chosen drop object at the anchor. It closes the gate two and a half seconds after that,
 * then half a second later hides itself and returns to INACTIVE. Depending on the dropped object's
 * own flags, the copy can be parented to the anchor and given the airplane's current velocity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DropPowerup : Powerup
{
    [SerializeField]
    AnimationToggle _dropGateToggle;

    [SerializeField]
    Transform _dropAnchor;

    [SerializeField]
    Rigidbody _airplaneRigidBody;

    [SerializeField]
    List<DropObject> _dropObjects;

    override protected void Activate()
    {
        _state = State.ACTIVE;
        gameObject.SetActive(true);
        StartCoroutine(DropAction());
    }

    public override string Name
    {
        get { return "Drop Powerup"; }
    }

    IEnumerator DropAction()
    {
        if (_dropGateToggle != null)
        {
            _dropGateToggle.PlayForward();
        }

        yield return new WaitForSeconds(0.5f);

        DropObject();

        yield return new WaitForSeconds(2.5f);

        if (_dropGateToggle != null)
        {
            _dropGateToggle.PlayBackward();
        }

        yield return new WaitForSeconds(0.5f);

        gameObject.SetActive(false);
        _state = State.INACTIVE;
    }

    void DropObject()
    {
        DropObject dropObj = getRandomDropObject();
        if (dropObj == null)
        {
            return;
        }

        // The copy takes the anchor's position but the prefab's own rotation.
        GameObject droppedGameObject = GameObject.Instantiate(dropObj.gameObject, _dropAnchor.position, dropObj.transform.rotation);

        if (dropObj.KeepAttached)
        {
            droppedGameObject.transform.parent = _dropAnchor;
        }
            
        if (dropObj.KeepVelocity)
        {
            droppedGameObject.GetComponent<Rigidbody>().velocity = _airplaneRigidBody.velocity;
        }
    }

    DropObject getRandomDropObject()
    {
        if (_dropObjects == null || _dropObjects.Count == 0)
        {
            return null;
        }

        // The integer overload of Random.Range excludes its upper bound, so every index it returns
        // is valid.
        return _dropObjects[UnityEngine.Random.Range(0, _dropObjects.Count)];
    }
}
