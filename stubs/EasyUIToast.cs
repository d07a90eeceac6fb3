// Stand-in for EasyUI Toast: Toast.Show(text, seconds) puts the text on screen, as an object
// named "Toast" with a Text, for that many seconds. Not the asset's code.
using UnityEngine;
using UnityEngine.UI;

namespace EasyUI.Toast
{
    public static class Toast
    {
        public static void Show(string text, float duration)
        {
            var toast = new GameObject("Toast");
            toast.AddComponent<Text>().text = text;
            Debug.Log("Toast: " + text);
            Object.Destroy(toast, duration);
        }
    }
}
