namespace PelroNia.Client.Model;

public class Constants
{
    /// <summary>
    /// Ids of the sports in the backend's data.
    /// </summary>
    public enum Sports
    {
        FOOTBALL = 1,
        TENNIS = 2,
        PADEL = 3,
    }
}

/// <summary>
/// The backend's Status in every response: 0 means the request was refused.
/// </summary>
public enum PGResultEnum
{
    Error = 0,
}
