// Stand-in for the game's RimWorld namespace: what the mod calls.
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace RimWorld;

public class Apparel : Thing
{
    public void SetColor(Color color) => DrawColor = color;
}

public class Pawn_ApparelTracker
{
    public List<Apparel> WornApparel = new();
    public int WornApparelCount => WornApparel.Count;
}

public static class StoreUtility
{
    // No building stores things in the stand-in.
    public static Building StoringBuilding(Thing t) => null;
}
