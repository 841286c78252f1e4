// Stands in for Unity's UI: an image keeps its colour; nothing is drawn.
namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color;
    }
}
