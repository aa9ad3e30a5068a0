// Stand-in for the game's windows, widgets, menus, messages and translation (namespace Verse);
// not the real game. Nothing is drawn: widgets record their labels, and the host sets the slider
// and names the button to press.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Verse
{
    public abstract class Window
    {
        public bool doCloseX, forcePause, absorbInputAroundWindow;
        public Rect windowRect;

        public abstract void DoWindowContents(Rect inRect);

        public void Close() => Find.WindowStack.Windows.Remove(this);
    }

    public class WindowStack
    {
        public List<Window> Windows = new List<Window>();

        public void Add(Window window) => Windows.Add(window);

        /// <summary>Draws every open window once, as one frame of the game's GUI.</summary>
        public void WindowStackOnGUI()
        {
            foreach (Window window in Windows.ToArray())
                window.DoWindowContents(window.windowRect);
        }
    }

    public static class Widgets
    {
        public static List<string> labels = new List<string>();
        public static float? sliderValue;
        public static string buttonToPress;

        public static void Label(Rect rect, string label) => labels.Add(label);

        public static float HorizontalSlider(Rect rect, float value, float min, float max, bool middleAlignment)
        {
            return Math.Min(Math.Max(sliderValue ?? value, min), max);
        }

        public static bool ButtonText(Rect rect, string label)
        {
            labels.Add(label);
            return label == buttonToPress;
        }
    }

    public abstract class Gizmo
    {
    }

    /// <summary>Pressing the command runs its action.</summary>
    public class Command_Action : Gizmo
    {
        public string defaultLabel;
        public Action action;
    }

    public class FloatMenu : Window
    {
        public List<FloatMenuOption> options;

        public FloatMenu(List<FloatMenuOption> options)
        {
            this.options = options;
            options.ForEach(o => o.menu = this);
        }

        public override void DoWindowContents(Rect inRect)
        {
        }
    }

    public class FloatMenuOption
    {
        public string Label;
        public Action action;
        internal FloatMenu menu;

        public FloatMenuOption(string label, Action action)
        {
            Label = label;
            this.action = action;
        }

        /// <summary>Closes the menu and runs the option, as a click on it does.</summary>
        public void Chosen()
        {
            menu?.Close();
            action();
        }
    }

    public static class Messages
    {
        public static List<string> sent = new List<string>();

        public static void Message(string text, Thing lookTarget, MessageTypeDef def) => sent.Add(text);
    }

    public static class Translator
    {
        public static Dictionary<string, string> keyed = new Dictionary<string, string>();

        /// <summary>The key's Keyed string with {0}, {1} filled in; the key itself when none is loaded.</summary>
        public static string Translate(this string key, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, keyed.TryGetValue(key, out string text) ? text : key, args);
        }
    }
}
