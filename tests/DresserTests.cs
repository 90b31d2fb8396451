/*
 * xUnit tests drive the Dresser through the same loop a player uses: its single float-menu option,
 * pawn ticks, and click, type and Escape passes at fixed screen positions. Each test gets a fresh
 * window stack, a newly made Dresser at (5, 0, 5) and a pawn wearing a red and a blue item, while
 * the mod folder is loaded once for the class. Results are read from the printed output of a
 * repaint pass, the window stack, the items' DrawColor and the pawn's apparel graphics.
 * ContentFinder's texture cache, Scribe's saved data and Building_Dresser.UniformColours are
 * static and are not reset between tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

namespace Snappy_Dresser.Tests
{
    // Screen positions: the wardrobe window's content starts at (440, 45), a colour window's at (490, 200).
    public class DresserTests
    {
        private static readonly Color Red = new Color(1f, 0f, 0f);
        private static readonly Color Black = new Color(0f, 0f, 0f);
        private readonly Building dresser;
        private readonly Pawn pawn = new Pawn { Label = "Pawn" };

        /// <summary>
        /// Loaded once per class: LoadMod appends to a static def list, so loading per test would
        /// add duplicate defs, and GetNamed would still return the first.
        /// </summary>
        static DresserTests()
        {
            LoadedModManager.LoadMod(System.IO.Path.Combine(AppContext.BaseDirectory, "../../../.."));
        }

        public DresserTests()
        {
            // A new LayerStack keeps a window left open by one test from being the Top of the
            // next.
            Find.LayerStack = new LayerStack();
            dresser = (Building) ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("Dresser"));
            dresser.Position = new IntVec3(5, 0, 5);
            foreach (var colour in new[] { Red, new Color(0f, 0f, 1f) })
            {
                // The label uses the count before the add, so the items are "item 0" (red) and
                // "item 1" (blue).
                var apparel = new Apparel { Label = "item " + pawn.apparel.WornApparelCount };
                apparel.SetColor(colour);
                pawn.apparel.WornApparel.Add(apparel);
            }
        }

        private Apparel Item(int i) => pawn.apparel.WornApparel[i];

        private void OrderAndWait()
        {
            dresser.GetFloatMenuOptions(pawn).Single().action();
            while (pawn.jobs.curJob != null)
                pawn.Tick();
        }

        private static void Click(float x, float y, string typed = null) => Find.LayerStack.Frame(new Vector2(x, y), typed);

        private static void Escape() => Find.LayerStack.Frame(escape: true);

        private static string Draw()
        {
            // Console output is redirected only around one repaint pass, so the returned text
            // holds just what that frame printed.
            var stdout = Console.Out;
            var output = new System.IO.StringWriter();
            Console.SetOut(output);
            Find.LayerStack.Frame();
            Console.SetOut(stdout);
            return output.ToString();
        }

        [Fact]
        public void TheMenuOptionOrdersGetDressedOnTheWardrobe()
        {
            var option = dresser.GetFloatMenuOptions(pawn).Single();
            option.action();
            Assert.Equal(("改变衣服的颜色.", "GetDressed", dresser), (option.label, pawn.jobs.curJob.def.defName, pawn.jobs.curJob.targetA));
        }

        [Fact]
        public void TheJobWaitsASecondWithResearchAtTheInteractionCellThenOpensTheWardrobeForThePawn()
        {
            dresser.GetFloatMenuOptions(pawn).Single().action();
            // The go-to toil moves the pawn at once, and (5, 0, 4) is the dresser's (5, 0, 5) plus
            // the def's interaction cell offset of (0, 0, -1).
            Assert.Equal((new IntVec3(5, 0, 4), "Research"), (pawn.Position, pawn.jobs.curToil.effecter.defName));
            // The wait toil starts with 60 ticks left. After 59 ticks one is left and no window is
            // open; the 60th tick reaches 0 and opens the wardrobe.
            for (var i = 0; i < 59; i++)
                pawn.Tick();
            Assert.Null(Find.LayerStack.Top);
            pawn.Tick();
            Assert.IsType<DresserUI>(Find.LayerStack.Top);
            Assert.Contains("label \"item 1\"", Draw());
        }

        [Fact]
        public void TheWardrobeShadesEveryOtherRowAndAnEditButtonOpensAColourWindowForItsItem()
        {
            OrderAndWait();
            // With two items, shading every other row draws exactly one texture.
            Assert.Single(Draw().Split('\n'), line => line.Contains("texture"));
            // (800, 210) lands on the second row's edit button, so the colour window shows item
            // 1's blue.
            Click(800, 210);
            Assert.IsType<ColourUI>(Find.LayerStack.Top);
            Assert.Contains("box " + Item(1).DrawColor, Draw());
        }

        [Fact]
        public void ChangeAllOpensOneColourWindowPerItemEachApplyingItsOwnColour()
        {
            OrderAndWait();
            // Change all stacks one colour window per item on the wardrobe, which makes three
            // windows.
            Click(640, 120);
            Assert.Equal(3, Find.LayerStack.windows.Count);
            // The top window belongs to item 1. Typing 0 at (600, 445) zeroes its blue, and the
            // two Escapes close both colour windows, leaving item 0 red and item 1 black.
            Click(600, 445, "0");
            Escape();
            Escape();
            Assert.Equal(new[] { Red, Black }, pawn.apparel.WornApparel.Select(a => a.DrawColor));
        }

        [Fact]
        public void TheColourWindowTakesTheTexelUnderAClickAndOnlyWholeChannelValuesUpTo255()
        {
            var picked = new Color(0.2f, 0.4f, 0.6f);
            // ContentFinder caches each texture by path, so these SetPixel calls change the same
            // instances the colour window samples.
            ContentFinder<Texture2D>.Get("UI/Colourpicker_Texture").SetPixel(64, 192, picked);
            ContentFinder<Texture2D>.Get("UI/Presets").SetPixel(32, 64, Black);
            Find.LayerStack.Add(new ColourUI(Item(0)));
            Click(540, 291);
            Assert.Contains("box " + picked, Draw());
            // After the preset texel's black is taken, red is typed as 255 and green as 256. The
            // 256 is refused, so the colour closes as (1, 0, 0), which equals Red.
            Click(745, 341);
            Click(500, 445, "255");
            Click(550, 445, "256");
            Escape();
            Assert.Equal(Red, Item(0).DrawColor);
        }

        [Fact]
        public void TheSeveralItemsWindowSetsItsColourOnEveryItem()
        {
            Find.LayerStack.Add(new ColourUI(pawn.apparel.WornApparel));
            // Both items end black, the blue one included, so the window applies one shared colour
            // to every item instead of editing each item's own.
            Click(500, 445, "0");
            Escape();
            Assert.All(pawn.apparel.WornApparel, a => Assert.Equal(Black, a.DrawColor));
        }

        [Fact]
        public void ClosingTheWardrobeRebuildsTheApparelGraphics()
        {
            OrderAndWait();
            Item(0).SetColor(Black);
            // The graphics were never resolved in this test, so item 0 shows black only because
            // closing the wardrobe rebuilds them from the current colours.
            Escape();
            Assert.Equal(new[] { Black, Item(1).DrawColor }, pawn.drawer.renderer.graphics.apparelGraphics);
        }

        [Fact]
        public void TheWardrobeSavesAndLoadsTheUniformColoursAndKeepsAnEmptyListWhenNoneWereSaved()
        {
            // LookList loads a missing label as null, so the final empty list must come from the
            // dresser's own ExposeData.
            Building_Dresser.UniformColours = new List<UniformItem> { new UniformItem(7, Red) };
            Scribe.mode = LoadSaveMode.Saving;
            dresser.ExposeData();
            Building_Dresser.UniformColours = null;
            Scribe.mode = LoadSaveMode.LoadingVars;
            dresser.ExposeData();
            var loaded = Building_Dresser.UniformColours.Single();
            Assert.Equal((7, Red), (loaded.ID, loaded.Color));
            // Clearing the save while still in LoadingVars mode loads as if no uniform colours had
            // ever been saved.
            Scribe.saved.Clear();
            dresser.ExposeData();
            Assert.Empty(Building_Dresser.UniformColours);
        }
    }
}
