// What the screens' builders make a scene's objects with: UI objects, texts and the serialized fields the inspector would set.
using TMPro;
using UnityEngine;

internal static class ScreenObjects
{
    internal static GameObject Child(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.AddComponent<RectTransform>();
        go.transform.SetParent(parent, false);
        return go;
    }

    internal static TMP_Text Text(string name, Transform parent) => Child(name, parent).AddComponent<TextMeshProUGUI>();

    internal static T Set<T>(T target, params object[] fields)
    {
        for (int i = 0; i < fields.Length; i += 2) EngineLoop.SetSerializedField(target, (string)fields[i], fields[i + 1]);
        return target;
    }
}
