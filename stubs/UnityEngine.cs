// Stand-in for the UnityEngine engine: what the mod calls, with an immediate-mode GUI that prints
// each element it draws.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public record struct Color(float r, float g, float b, float a = 1f)
{
    public static Color white => new(1f, 1f, 1f);
    public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
}

public record struct Vector2(float x, float y)
{
    public static Vector2 zero => default;
    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
}

public record struct Rect(float x, float y, float width, float height)
{
    public bool Contains(Vector2 p) => p.x >= x && p.y >= y && p.x < x + width && p.y < y + height;
}

public class Object
{
    // The stand-in holds no native memory, so there is nothing to free.
    public static void Destroy(Object obj)
    {
    }
}

public class Texture : Object
{
    public int width;
    public int height;
}

public class Texture2D : Texture
{
    private Color[] pixels;

    public Texture2D(int width, int height)
    {
        this.width = width;
        this.height = height;
        pixels = new Color[width * height];
        Array.Fill(pixels, Color.white);
    }

    // Coordinates outside the texture are clamped to its edge.
    public Color GetPixel(int x, int y) => pixels[Index(x, y)];
    public void SetPixel(int x, int y, Color c) => pixels[Index(x, y)] = c;
    private int Index(int x, int y) => Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1);
}

public class GUIStyle
{
}

public class GUISkin
{
    public GUIStyle label = new();
}

public static class Mathf
{
    public static int RoundToInt(float f) => (int) Math.Round(f);
}

// The input of the current pass: a click at a screen position, the text typed there, or Escape.
public class Event
{
    public static Event current = new();
    internal Vector2? click;
    internal string typed;
    internal bool escape;
    public Vector2 mousePosition => (click ?? Vector2.zero) - GUI.origin;
    internal bool IsRepaint => click == null && !escape;
}

public static class GUI
{
    public static Color color = Color.white;
    public static GUISkin skin = new();
    internal static Vector2 origin;
    private static Stack<Vector2> origins = new();

    internal static void Print(string element, Rect r)
    {
        if (Event.current.IsRepaint)
            Console.WriteLine($"  {element} at ({origin.x + r.x}, {origin.y + r.y}) size {r.width}x{r.height}");
    }

    internal static bool Hit(Rect r) => Event.current.click != null && r.Contains(Event.current.mousePosition);

    public static void Label(Rect r, string text) => Print($"label \"{text}\"", r);
    public static void Box(Rect r, Texture image) => Print($"box {color}", r);
    public static void DrawTexture(Rect r, Texture image) => Print($"texture {color}", r);

    /// <summary>
    /// Unity's RepeatButton returns true on every frame the mouse is held on it; here it is true
    /// only in a click pass whose click falls inside r.
    /// </summary>
    public static bool RepeatButton(Rect r, Texture image, GUIStyle style)
    {
        Print($"picture button {image.width}x{image.height}", r);
        return Hit(r);
    }

    public static string TextField(Rect r, string text, int maxLength)
    {
        Print($"field \"{text}\"", r);
        var typed = Event.current.typed;
        // Unity's TextField edits at the cursor; here the typed text, cut to maxLength, replaces
        // the whole content.
        return Hit(r) && typed != null ? typed.Substring(0, Math.Min(maxLength, typed.Length)) : text;
    }

    public static void BeginGroup(Rect r)
    {
        origins.Push(origin);
        origin += new Vector2(r.x, r.y);
    }

    public static void EndGroup() => origin = origins.Pop();

    public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
    {
        Print(viewRect.height > position.height ? $"scroll view of {viewRect.height} high content" : "view", position);
        BeginGroup(position);
        origin -= scrollPosition;
        // Unlike Unity, no scroll input is handled, so the position comes back unchanged.
        return scrollPosition;
    }

    public static void EndScrollView(bool handleScrollWheel) => EndGroup();
}
