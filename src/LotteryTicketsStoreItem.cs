/*
 * A store item that adds its fixed ticket amount times the quantity to the user's tickets; for
 * example, 5 × 3 adds 15.
 */
using UnityEngine;

public class LotteryTicketsStoreItem : StoreItem
{
    [SerializeField]
    private int _amount = 5;

    public int Amount
    {
        get
        {
            return _amount;
        }
    }

    public override bool Apply(int quantity)
    {
        App.User.LotteryTickets += _amount * quantity;

        return true;
    }
}
