using System;

/// <summary>
/// How many responses the player judged human, replicant or inconclusive.
/// </summary>
[Serializable]
public class VKResponseTally
{
    public int Human;
    public int Replicant;
    public int Inconclusive;
}
