// The console host: plays the game's part through the stand-in in stubs/. It loads the mod folder,
// builds the wardrobe, dresses a pawn, then reads commands: menu [N], click X Y, type X Y TEXT, esc.
using System;
using System.IO;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

// Sets up one scene (a spawned Dresser, and a pawn wearing three coloured items whose apparel
// graphics are resolved once), then handles one input line per loop pass. Each pass echoes the
// line, rebuilds the dresser's menu options from the pawn's current state, and runs the command.
// It then ends with a plain repaint pass, the worn colours and the cached apparel graphics, so
// every command prints the same report, failed ones included.
LoadedModManager.LoadMod(Path.Combine(AppContext.BaseDirectory, "../../../.."));
var dresser = (Building) ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("Dresser"));
dresser.Position = new IntVec3(10, 0, 10);
dresser.SpawnSetup();
var pawn = new Pawn { Label = "Pawn", Position = new IntVec3(2, 0, 3) };
foreach (var (label, colour) in new[] { ("shirt", new Color(0.8f, 0.2f, 0.2f)), ("trousers", new Color(0.2f, 0.3f, 0.7f)), ("hat", new Color(0.9f, 0.8f, 0.3f)) })
{
    var apparel = new Apparel { Label = label };
    apparel.SetColor(colour);
    pawn.apparel.WornApparel.Add(apparel);
}
var graphics = pawn.drawer.renderer.graphics;
graphics.ResolveApparelGraphics();

string line;
while ((line = Console.ReadLine()) != null)
{
    Console.WriteLine("> " + line);
    // Splitting into at most four parts keeps the spaces in the text after "type X Y".
    var words = line.Split(' ', 4);
    var options = dresser.GetFloatMenuOptions(pawn).ToList();
    try
    {
        switch (words[0])
        {
            case "menu" when words.Length == 1:
                for (var i = 0; i < options.Count; i++)
                    Console.WriteLine($"{i}: {options[i].label}");
                break;
            case "menu":
                options[int.Parse(words[1])].action();
                // Ticks until the job tracker clears curJob, so a job started by the chosen option
                // runs to its end before the next command.
                while (pawn.jobs.curJob != null)
                    pawn.Tick();
                break;
            case "click":
            case "type":
                // A null typed text makes the pass a plain click, and "type" with no text types an
                // empty string.
                Find.LayerStack.Frame(new Vector2(float.Parse(words[1]), float.Parse(words[2])), words[0] == "type" ? words.ElementAtOrDefault(3) ?? "" : null);
                break;
            case "esc":
                Find.LayerStack.Frame(escape: true);
                break;
            default:
                throw new FormatException();
        }
    }
    catch (Exception e) when (e is FormatException or IndexOutOfRangeException or ArgumentOutOfRangeException)
    {
        Console.WriteLine("unknown command: " + line);
    }
    Find.LayerStack.Frame();
    foreach (var apparel in pawn.apparel.WornApparel)
        Console.WriteLine($"{apparel.Label}: {apparel.DrawColor}");
    Console.WriteLine("apparel graphics: " + string.Join(", ", graphics.apparelGraphics));
}
