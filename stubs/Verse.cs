// Stand-in for the game's Verse namespace: what the mod calls, and what the game does to drive it:
// loading a mod folder, the window stack, saving.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using RimWorld;
using UnityEngine;
using Verse.AI;

namespace Verse;

public static class LoadedModManager
{
    // The game's own Core defs that the mod names.
    internal static List<Def> defs = new() { new EffecterDef { defName = "Research" } };
    internal static List<string> folders = new();

    public static void LoadMod(string folder)
    {
        folders.Add(folder);
        foreach (var file in Directory.GetFiles(Path.Combine(folder, "Assemblies"), "*.dll"))
            if (AppDomain.CurrentDomain.GetAssemblies().All(a => a.GetName().Name != Path.GetFileNameWithoutExtension(file)))
                Assembly.LoadFrom(file);
        foreach (var file in Directory.GetFiles(Path.Combine(folder, "Defs"), "*.xml", SearchOption.AllDirectories))
            foreach (var element in XDocument.Load(file).Root.Elements())
            {
                // Each top-level element becomes the Def type of the same name, looked up only in
                // this assembly, and each child sets the public field of its name. Unlike the
                // game's loader, there is no ParentName inheritance, no cross-references between
                // defs and no list fields.
                var def = (Def) Activator.CreateInstance(typeof(Def).Assembly.GetTypes().First(t => t.Name == element.Name.LocalName));
                foreach (var child in element.Elements())
                {
                    var field = def.GetType().GetField(child.Name.LocalName);
                    field.SetValue(def, Parse(field.FieldType, child.Value));
                }
                defs.Add(def);
            }
    }

    private static object Parse(Type type, string text)
    {
        if (type == typeof(Type))
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(text)).First(t => t != null);
        if (type != typeof(IntVec3))
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        var p = text.Trim('(', ')').Split(',').Select(int.Parse).ToArray();
        return new IntVec3(p[0], p[1], p[2]);
    }
}

public class Def
{
    public string defName;
    public string label;
}

public class ThingDef : Def
{
    public Type thingClass;
    public string designationCategory;
    public IntVec3 interactionCellOffset;
}

public class EffecterDef : Def
{
    public static EffecterDef Named(string defName) => DefDatabase<EffecterDef>.GetNamed(defName);
}

public static class DefDatabase<T> where T : Def
{
    public static T GetNamed(string defName)
    {
        var def = LoadedModManager.defs.OfType<T>().FirstOrDefault(d => d.defName == defName);
        if (def == null)
            Console.Error.WriteLine($"Could not find a {typeof(T).Name} named {defName}");
        return def;
    }
}

public static class ContentFinder<T> where T : class
{
    private static Dictionary<string, Texture2D> loaded = new();

    // Only the size is read from the PNG header; the pixels stay blank.
    public static T Get(string itemPath, bool reportFailure = true)
    {
        if (loaded.TryGetValue(itemPath, out var texture))
            return texture as T;
        var file = LoadedModManager.folders.Select(f => Path.Combine(f, "Textures", itemPath + ".png")).FirstOrDefault(File.Exists);
        if (file == null)
        {
            if (reportFailure)
                Console.Error.WriteLine($"Could not load {typeof(T).Name} at {itemPath}");
            return null;
        }
        var header = File.ReadAllBytes(file).AsSpan();
        return (loaded[itemPath] = new Texture2D(BinaryPrimitives.ReadInt32BigEndian(header[16..]), BinaryPrimitives.ReadInt32BigEndian(header[20..]))) as T;
    }
}

public record struct IntVec3(int x, int y, int z)
{
    public static IntVec3 operator +(IntVec3 a, IntVec3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
}

public static class ThingMaker
{
    public static Thing MakeThing(ThingDef def)
    {
        var thing = (Thing) Activator.CreateInstance(def.thingClass);
        thing.def = def;
        thing.Label = def.label;
        return thing;
    }
}

public class Thing
{
    public ThingDef def;
    public string Label;
    public IntVec3 Position;
    public Color DrawColor = Color.white;

    public IntVec3 InteractionCell => Position + def.interactionCellOffset;

    public virtual void ExposeData()
    {
    }

    public virtual void SpawnSetup() => Console.WriteLine($"{Label} spawned at {Position}");
}

public class Building : Thing
{
    public virtual IEnumerable<FloatMenuOption> GetFloatMenuOptions(Pawn myPawn) => new List<FloatMenuOption>();
}

public class Pawn : Thing
{
    public Pawn_ApparelTracker apparel = new();
    public Pawn_DrawTracker drawer = new();
    public Pawn_JobTracker jobs = new();
    public Pawn_PathFollower pather = new();
    public Pawn_PlayerController playerController = new();

    public Pawn()
    {
        drawer.renderer.graphics.pawn = jobs.pawn = playerController.pawn = this;
    }

    public void Tick() => jobs.Tick();
}

public class Pawn_DrawTracker
{
    public PawnRenderer renderer = new();
}

public class PawnRenderer
{
    public PawnGraphicSet graphics = new();
}

public class PawnGraphicSet
{
    internal Pawn pawn;
    public List<Color> apparelGraphics = new();

    /// <summary>
    /// The game builds apparel graphic records here; this keeps only a copy of each worn item's
    /// DrawColor at call time, so later colour changes show only after another call.
    /// </summary>
    public void ResolveApparelGraphics() => apparelGraphics = pawn.apparel.WornApparel.Select(a => a.DrawColor).ToList();
}

public record FloatMenuOption(string label, Action action);

public static class Find
{
    public static LayerStack LayerStack = new();
}

// Only the top window (highest drawPriority, newest among equals) is drawn and takes input.
public class LayerStack
{
    public List<Layer_Window> windows = new();

    public Layer_Window Top => windows.LastOrDefault(w => w.drawPriority == windows.Max(o => o.drawPriority));

    public void Add(Layer_Window window) => windows.Add(window);

    public void Remove(Layer_Window window)
    {
        window.PreRemove();
        windows.Remove(window);
    }

    // A pass with no click and no Escape is a repaint.
    public void Frame(Vector2? click = null, string typed = null, bool escape = false)
    {
        Event.current = new Event { click = click, typed = typed, escape = escape };
        Top?.Draw();
        Event.current = new Event();
    }
}

public abstract class Layer_Window
{
    public Rect winRect;
    public int drawPriority;
    public bool closeOnEscapeKey;
    public bool doCloseButton;
    public bool doCloseX;
    public bool absorbAllInput;
    public bool forcePause;

    protected void SetCentered(float width, float height) => winRect = new Rect((1280f - width) / 2f, (720f - height) / 2f, width, height);

    protected abstract void FillWindow(Rect inRect);

    public virtual void PreRemove()
    {
    }

    internal void Draw()
    {
        if (Event.current.IsRepaint)
            Console.WriteLine($"{GetType().Name} window at ({winRect.x}, {winRect.y}) size {winRect.width}x{winRect.height}");
        GUI.origin = new Vector2(winRect.x + 10f, winRect.y + 10f);
        var inRect = new Rect(0f, 0f, winRect.width - 20f, winRect.height - 20f);
        FillWindow(inRect);
        var close = doCloseButton && Widgets.TextButton(new Rect(inRect.width / 2f - 60f, inRect.height - 35f, 120f, 35f), "Close");
        close |= doCloseX && Widgets.TextButton(new Rect(inRect.width - 20f, 0f, 20f, 20f), "X");
        if (close || Event.current.escape && closeOnEscapeKey)
            Find.LayerStack.Remove(this);
    }
}

public enum GameFont
{
    Tiny
}

public static class Text
{
    public static GameFont Font;
}

public static class Widgets
{
    public static bool TextButton(Rect r, string label, bool drawBackground = true, bool doMouseoverSound = true)
    {
        GUI.Print($"button \"{label}\"", r);
        return GUI.Hit(r);
    }

    public static bool ImageButton(Rect r, Texture2D image) => TextButton(r, $"image {image.width}x{image.height}");
    public static void Label(Rect r, string label) => GUI.Label(r, label);
    public static void ThingIcon(Rect r, Thing thing) => GUI.Print($"icon of {thing.Label} in {thing.DrawColor}", r);
}

public static class BaseContent
{
    public static Texture2D WhiteTex = new(1, 1);
}

public static class GenUI
{
    public static Rect AtZero(this Rect r) => new(0f, 0f, r.width, r.height);
}

public static class GenTicks
{
    public static int SecondsToTicks(this float seconds) => Mathf.RoundToInt(seconds * 60f);
}

public enum LoadSaveMode
{
    Saving,
    LoadingVars
}

public enum LookMode
{
    Deep
}

// saved is the save file: what was saved under each label.
public static class Scribe
{
    public static LoadSaveMode mode;
    public static Dictionary<string, object> saved = new();
}

public static class Scribe_Collections
{
    /// <summary>
    /// Unlike RimWorld's Deep mode, items are not saved through their own ExposeData: a shallow
    /// copy of the list is kept under the label, and lookMode and ctorArgs are ignored. A label
    /// with nothing saved still loads as null, as in the game.
    /// </summary>
    public static void LookList<T>(ref List<T> list, string label, LookMode lookMode, params object[] ctorArgs)
    {
        if (Scribe.mode == LoadSaveMode.Saving)
            Scribe.saved[label] = list?.ToList();
        else
            list = (Scribe.saved.GetValueOrDefault(label) as List<T>)?.ToList();
    }
}
