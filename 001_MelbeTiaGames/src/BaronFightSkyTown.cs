/*
 * An FX type with a single animation id, IdleFireLoop, and no behavior of its own.
 */
using DG.Tweening;
using MelbeTiaGames.Tools;
using UnityEngine;

public class BaronFightSkyTown : FX
{
    public enum AnimID
    {
        IdleFireLoop,
    };
}
