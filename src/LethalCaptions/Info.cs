/*
 * Holds one caption's text, its Cat category, and Danger and Self flags that default to false.
 */
using UnityEngine;

namespace LethalCaptions
{
    internal sealed class Info
    {
        public string Text;
        public Cat Cat;
        public bool Danger, Self;
        public Info(string t, Cat c, bool d = false, bool s = false) { Text = t; Cat = c; Danger = d; Self = s; }
    }
}
