namespace User.Profile
{
    /// <summary>
    /// The powerups an airplane can carry.
    /// </summary>
    public enum PowerupType
    {
        Drop,
        Flare,
        Smoke,
        Water
    }
}
