// Stands in for Unity's TextMeshPro: the renderer prints "name: text" whenever a text is set to
// something non-empty and new.
using System;
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : Behaviour
    {
        string shown = "";

        public string text
        {
            get => shown;
            set
            {
                if (!string.IsNullOrEmpty(value) && value != shown)
                {
                    Console.WriteLine(gameObject.name + ": " + value);
                }
                shown = value;
            }
        }
    }
}
