using System;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

namespace Snappy_Dresser.Tests
{
    public class DresserTests
    {
        private readonly Building dresser;
        private readonly Pawn pawn = new Pawn { Label = "Pawn" };

        static DresserTests()
        {
            LoadedModManager.LoadMod(System.IO.Path.Combine(AppContext.BaseDirectory, "../../../.."));
        }

        public DresserTests()
        {
            Find.LayerStack = new LayerStack();
            dresser = (Building) ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("Dresser"));
            dresser.Position = new IntVec3(5, 0, 5);
            dresser.SpawnSetup();
            foreach (var colour in new[] { new Color(1f, 0f, 0f), new Color(0f, 0f, 1f) })
            {
                var apparel = new Apparel { Label = "item " + pawn.apparel.WornApparelCount };
                apparel.SetColor(colour);
                pawn.apparel.WornApparel.Add(apparel);
            }
        }

        private void OrderAndWait()
        {
            dresser.GetFloatMenuOptions(pawn).Single().action();
            while (pawn.jobs.curJob != null)
                pawn.Tick();
        }

        private static string Draw()
        {
            var stdout = Console.Out;
            var output = new System.IO.StringWriter();
            Console.SetOut(output);
            Find.LayerStack.Frame();
            Console.SetOut(stdout);
            return output.ToString();
        }

        [Fact]
        public void ChoosingTheMenuOptionOpensTheWardrobeWindowForThePawn()
        {
            OrderAndWait();
            Assert.IsType<DresserUI>(Find.LayerStack.Top);
            Assert.Contains("label \"item 1\"", Draw());
        }
    }
}
