/*
 * Lets a colonist walk to a dresser building and recolour the apparel they are wearing.
 * Right-clicking the building offers one option that orders the pawn to take the GetDressed job;
 * its driver walks the pawn to the building's interaction cell, waits a second with an effect,
 * then opens DresserUI. That window lists the worn apparel and opens a ColourUI either for one
 * item or for all of them at once. ColourUI edits a working colour through two clickable textures
 * and three number fields, and writes it to the apparel only when it closes, while DresserUI
 * re-resolves the pawn's apparel graphics when it closes. Both windows pause the game while open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RimWorld;
using Verse;
using Verse.AI;
using UnityEngine;

namespace Snappy_Dresser
{
    /// <summary>
    /// Pairs a thing ID with a colour; Building_Dresser keeps a list of these in UniformColours.
    /// </summary>
    public class UniformItem
    {
        public UniformItem(int ThingID, Color c)
        {
            ID = ThingID;
            Color = c;
        }
        public Color Color { get; set; }
        public int ID { get; set; }
    }

    internal class JobDriver_GetDressed : JobDriver
    {
        private const TargetIndex Tar = TargetIndex.A;

        /// <summary>
        /// Toils run in yield order, so the pawn first walks to target A's interaction cell and
        /// only then starts the toil that opens the dresser window.
        /// </summary>
        protected override IEnumerable<Toil> MakeNewToils()
        {
            Toil toilGoto = null;
            toilGoto = Toils_Goto.GotoThing(TargetIndex.A, PathEndMode.InteractionCell)
                .FailOn(() =>
                {
                    var curJob = toilGoto.actor.jobs.curJob;
                    return false;
                });
            yield return toilGoto;
            yield return Toils_UseDresser(pawn);
        }

        private void ShowDresserUI(Pawn pawn)
        {
            var layer = new DresserUI(pawn);
            Find.LayerStack.Add(layer);
        }

        private Toil Toils_GetUniform(Pawn pawn)
        {

            Toil toil = null;
            toil = new Toil
            {
                initAction = delegate
                {
                    toil.actor.pather.StopDead();
                },
                defaultCompleteMode = ToilCompleteMode.Delay,
                defaultDuration = 1f.SecondsToTicks()
            };
            toil.WithEffect(EffecterDef.Named("Research"), TargetIndex.A);
            toil.AddFinishAction(delegate
            {
            });
            return toil;
        }

        /// <summary>
        /// Stops the pawn and holds it for one second's worth of ticks with the effect drawn at
        /// target A; the finish action then opens DresserUI for this pawn.
        /// </summary>
        private Toil Toils_UseDresser(Pawn pawn)
        {

            Toil toil = null;
            toil = new Toil
            {
                initAction = delegate
                {
                    toil.actor.pather.StopDead();
                },
                defaultCompleteMode = ToilCompleteMode.Delay,
                defaultDuration = 1f.SecondsToTicks()
            };
            toil.WithEffect(EffecterDef.Named("Research"), TargetIndex.A);
            toil.AddFinishAction(delegate
            {
                ShowDresserUI(pawn);
            });
            return toil;
        }
    }

    /// <summary>
    /// Lists the pawn's worn apparel, one row per item, each with an edit button that opens a
    /// ColourUI for that item.
    /// </summary>
    public class DresserUI : Layer_Window
    {
        private const float padding = 5f;
        private const float row = 50f;

        private Pawn pawn;
        /// <summary>
        /// Loaded once per window when the field initialiser runs, before the constructor body.
        /// </summary>
        private Texture2D editIcon = ContentFinder<Texture2D>.Get("UI/Edit-icon", true);
        private Vector2 scrollPos = Vector2.zero;

        public static Color UniformColour = Color.white;

        /// <summary>
        /// The height is also reused to size the title label in FillWindow.
        /// </summary>
        protected static readonly Vector2 WinSize = new Vector2(420f, 650f);

        public DresserUI(Pawn pawn)
        {
            SetCentered(WinSize.x, WinSize.y);
            drawPriority = 2;
            closeOnEscapeKey = true;
            doCloseButton = true;
            doCloseX = true;
            // absorbAllInput and forcePause keep clicks from reaching the map and hold the game
            // paused while the list is open.
            absorbAllInput = true;
            forcePause = true;
            this.pawn = pawn;
        }

        protected override void FillWindow(Rect inRect)
        {
            Text.Font = GameFont.Tiny;
            GUI.Label(new Rect(0f, 0f, WinSize.y / 2f + 45f, row), "化妆台");
            // WornApparel is passed as a whole, so the overload taking IEnumerable<Thing> is
            // chosen and a single ColourUI recolours every worn item together.
            if (Widgets.TextButton(new Rect(inRect.width / 2f - 75f, row, 150f, row), "改变全部", false, false))
                foreach (var a in pawn.apparel.WornApparel) ShowColourWindow(a);

            {
                var index = 0;

                // buttons & scroll view
                {
                    // The scroll area starts below the title and the change-all button and leaves
                    // 50 units at the bottom for the close button.
                    var outRect = new Rect(0f, 100f, inRect.width, inRect.height - 150f);

                    {
                        // The inner view is 16 units narrower for the vertical scroll bar and
                        // exactly one 50-unit row per worn item tall; with 7 items it is 350 tall
                        // and scrolls only if that exceeds the visible area.
                        var viewRect = new Rect(0f, 0f, outRect.width - 16f, pawn.apparel.WornApparelCount * row);
                        GUI.BeginGroup(outRect);
                        scrollPos = GUI.BeginScrollView(outRect.AtZero(), scrollPos, viewRect);
                        var colour = new Color(0.15f, 0.15f, 0.15f);
                        foreach (var apparel in pawn.apparel.WornApparel)
                        {
                            // Even rows (0, 2, 4, ...) get a dark grey background to stripe the
                            // list; GUI.color is reset straight after so the icon and label are
                            // not tinted.
                            if (index % 2 == 0)
                            {
                                GUI.color = colour;
                                GUI.DrawTexture(new Rect(0f, index * row, outRect.width, row), BaseContent.WhiteTex);
                                GUI.color = Color.white;
                            }

                            var icon = new Rect(0f, index * row, row, row);
                            Widgets.ThingIcon(icon, apparel);
                            Text.Font = GameFont.Tiny;
                            var label = new Rect(row, index * row, outRect.width - 150f, row);
                            Widgets.Label(label, apparel.Label);
                            // The 32-unit button sits in the last 50 units of the row, offset 9
                            // down so it is roughly centred in the row height.
                            var editRect = new Rect(outRect.width - row, index * row + 9f, 32f, 32f);
                            if (Widgets.ImageButton(editRect, editIcon))
                                ShowColourWindow(apparel);
                            index++;
                        }
                        GUI.EndScrollView(true);
                        GUI.EndGroup();
                    }
                }
            }
        }

        /// <summary>
        /// Runs as the window closes, rebuilding the pawn's apparel graphics so colours already set
        /// on its apparel show on the pawn.
        /// </summary>
        public override void PreRemove()
        {
            pawn.drawer.renderer.graphics.ResolveApparelGraphics();
        }

        protected void ShowColourWindow(Apparel a)
        {
            var layer = new ColourUI(a);
            Find.LayerStack.Add(layer);
        }

        protected void ShowColourWindow(IEnumerable<Thing> a)
        {
            var layer = new ColourUI(a);
            Find.LayerStack.Add(layer);
        }
    }

    /// <summary>
    /// Edits a working colour c and applies it to one apparel item or to a whole list only when the
    /// window is removed, so every change made while it is open is previewed but not yet written.
    /// </summary>
    public class ColourUI : Layer_Window
    {
        private Apparel a;
        /// <summary>
        /// When non-null the window is in group mode and PreRemove recolours every item in it; when
        /// null only a is recoloured.
        /// </summary>
        private IEnumerable<Thing> apparelList;
        private Color c;

        private Texture2D colourPicker;
        private Texture2D colourPresets;
        /// <summary>
        /// A blank 100 by 20 texture drawn under GUI.color to preview c; it is created per window
        /// and destroyed in PreRemove.
        /// </summary>
        private Texture2D ctex;

        protected static readonly Vector2 WinSize = new Vector2(320f, 340f);

        public ColourUI(Apparel a)
        {
            ctex = new Texture2D(100, 20);
            colourPicker = ContentFinder<Texture2D>.Get(@"UI/Colourpicker_Texture");
            colourPresets = ContentFinder<Texture2D>.Get(@"UI/Presets");
            SetCentered(WinSize.x, WinSize.y);
            drawPriority = 2;
            closeOnEscapeKey = true;
            doCloseButton = true;
            doCloseX = true;
            absorbAllInput = true;
            forcePause = true;
            this.a = a;
            c = a.DrawColor;
            apparelList = null;
        }

        /// <summary>
        /// Group mode seeds the working colour from the first item, so the list must hold at least
        /// one element and its elements are cast to Apparel.
        /// </summary>
        public ColourUI(IEnumerable<Thing> apparelList)
        {
            ctex = new Texture2D(100, 20);
            colourPicker = ContentFinder<Texture2D>.Get(@"UI/Colourpicker_Texture");
            colourPresets = ContentFinder<Texture2D>.Get(@"UI/Presets");
            SetCentered(WinSize.x, WinSize.y);
            closeOnEscapeKey = true;
            doCloseButton = true;
            doCloseX = true;
            absorbAllInput = true;
            forcePause = true;
            a = (Apparel) apparelList.First();
            c = a.DrawColor;
            this.apparelList = apparelList;
        }

        protected override void FillWindow(Rect inRect)
        {
            var posX = 0f;
            var posY = 0f;
            var rect = new Rect(posX + 10f, posY, 300f, 20f);
            GUI.Label(rect, "选择颜色ကကကကကကကကက");
            rect = new Rect(posX, posY + 20f, 300f, 20f);
            GUI.color = c;
            GUI.Box(rect, ctex);
            GUI.color = Color.white;
            var rect1 = new Rect(0f, posY + 21f + 20f, 200f, 200f);
            // RepeatButton returns true on every frame the mouse is held, so dragging over the
            // picker keeps updating c.
            if (GUI.RepeatButton(rect1, colourPicker, GUI.skin.label))
            {
                var vec = Event.current.mousePosition;
                var X = vec.x - rect1.x;
                var Y = vec.y - rect1.y;
                // GUI y grows downward while texture rows count upward from the bottom, hence the
                // flip; a press 50 right and 150 down in the 200-unit square reads the pixel a
                // quarter of the way across and a quarter of the way up.
                var x = (int) (X * (colourPicker.width / rect1.width));
                var y = (int) ((rect1.height - Y) * (colourPicker.height / rect1.height));
                var pixel = colourPicker.GetPixel(x, y);
                c = pixel;
            }

            // The preset strip is 100 by 200 and is sampled with the same coordinate scaling and
            // flip as the picker.
            var rect2 = new Rect(205f, posY + 21f + 20f, 100f, 200f);
            if (GUI.RepeatButton(rect2, colourPresets, GUI.skin.label))
            {
                var vec = Event.current.mousePosition;
                var X = vec.x - rect2.x;
                var Y = vec.y - rect2.y;
                var x = (int) (X * (colourPresets.width / rect2.width));
                var y = (int) ((rect2.height - Y) * (colourPresets.height / rect2.height));
                var pixel = colourPresets.GetPixel(x, y);
                c = pixel;
            }

            GUI.BeginGroup(new Rect(0f, posY + 21f + 20f + 200f, 300f, 30f));
            var widthForColourMessages = 40f;
            try
            {
                // Each field is refilled from c every frame and limited to three characters, so
                // only text the regex accepts survives into the next frame.
                var stringRed = GUI.TextField(new Rect(0f, 0f, widthForColourMessages, 20f),
                    SillyColourConvert(c.r), 3);
                var stringGreen = GUI.TextField(new Rect(widthForColourMessages + 10f, 0f, widthForColourMessages, 20f),
                    SillyColourConvert(c.g), 3);
                var stringBlue = GUI.TextField(new Rect(widthForColourMessages * 2f + 20f, 0f, widthForColourMessages, 20f),
                    SillyColourConvert(c.b), 3);
                // Accepts 0 to 255 with up to three digits, leading zeros allowed; an empty field
                // or 256 does not match and that channel is left unchanged, while "128" sets the
                // channel to about 0.502.
                var regex = new Regex(@"^([01]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])$");
                if (regex.IsMatch(stringRed)) c.r = float.Parse(stringRed)/255f;
                if (regex.IsMatch(stringGreen)) c.g = float.Parse(stringGreen)/255f;
                if (regex.IsMatch(stringBlue)) c.b = float.Parse(stringBlue)/255f;
            }
            catch (Exception)
            {
            }
            GUI.EndGroup();
        }

        /// <summary>
        /// Writes the working colour to the whole list in group mode or to the single item
        /// otherwise, then frees the preview texture.
        /// </summary>
        public override void PreRemove()
        {
            if (apparelList != null)
                foreach (Apparel restApparel in apparelList)
                    restApparel.SetColor(c);
            else
                a.SetColor(c);
            UnityEngine.Object.Destroy(ctex);
        }

        /// <summary>
        /// Turns a 0 to 1 channel into a 0 to 255 string, 0.2 giving "51"; "0" is returned if the
        /// conversion throws.
        /// </summary>
        private string SillyColourConvert(float f)
        {
            var s = "0";
            try
            {
                s = Mathf.RoundToInt(f * 255).ToString();
            }
            catch (Exception)
            {
            }
            return s;
        }
    }

    /// <summary>
    /// A building that offers the dress-up order; UniformColours is static, so every dresser shares
    /// one list.
    /// </summary>
    public class Building_Dresser : Building
    {
        public static List<UniformItem> UniformColours = new List<UniformItem>();

        private JobDef GetDressed = DefDatabase<JobDef>.GetNamed("GetDressed");

        public override void ExposeData()
        {
            base.ExposeData();
            // The list is saved and loaded deep under the "Uniform" label; loading can leave it
            // null, so it is replaced with an empty list to keep later use from failing.
            Scribe_Collections.LookList(ref UniformColours, "Uniform", LookMode.Deep, StoreUtility.StoringBuilding(this));
            if (UniformColours == null)
                UniformColours = new List<UniformItem>();
        }

        /// <summary>
        /// Returns a single menu option whose action orders the clicked pawn to run the GetDressed
        /// job with this building as target A.
        /// </summary>
        public override IEnumerable<FloatMenuOption> GetFloatMenuOptions(Pawn myPawn)
        {
            var list = new List<FloatMenuOption>();
            Action action = () =>
            {
                myPawn.playerController.TakeOrderedJob(new Job(GetDressed, this));
            };
            list.Add(new FloatMenuOption("改变衣服的颜色.", action));
            return list;
        }

        public override void SpawnSetup()
        {
            base.SpawnSetup();
        }
    }
}
