/*
 * Provides the base for the Create app's tests. StartCreate brings up the backend and the app,
 * signs in, and runs the organisation data download until it finishes. The other helpers build the
 * UI objects that a screen under test expects. NewObject makes every object inactive, so a
 * component's fields can be set before it wakes. NewUIObject then adds a RectTransform and
 * activates the object itself. Under the inactive Prefabs holder, such an object stays inactive in
 * the hierarchy.
 */
using Echo.Networking;
using Echo.Platform.Systems;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Xunit;

namespace Echo.Tests
{
    /// <summary>
    /// Base of the Create app's tests: the signed-in app with the organisation's data downloaded,
    /// and helpers to build the screens' objects.
    /// </summary>
    public abstract class CreateTest : EngineTest
    {
        private GameObject _prefabs;

        /// <summary>
        /// With data left null, StartApp serves the backend's seed instead. Sign-in comes first
        /// because the download is built for the signed-in user. The wait ends on IsDone, and the
        /// assertion fails if that takes more than 30 seconds of engine time.
        /// </summary>
        protected void StartCreate(JObject data = null, EchoAppType appType = EchoAppType.CREATE)
        {
            StartApp(appType, data);
            UserInOrganization user = SignIn();
            ContentLoadOperation download = EchoApp.GetSharedSystem<ContentSystem>().DownloadOrganisationData(user);
            download.Localize(new LocalizedStringTable("Content"));
            download.Start();
            Assert.True(EngineLoop.RunUntil(() => download.IsDone, 30f));
        }

        /// <summary>An inactive holder: objects under it that are active themselves are as prefab assets are.</summary>
        protected Transform Prefabs => (_prefabs ??= NewObject("Prefabs")).transform;

        /// <summary>
        /// The Prefabs holder is created on first use and reused for the rest of the test, so every
        /// prefab shares one inactive parent.
        /// </summary>
        protected GameObject Prefab(string name) => NewUIObject(name, Prefabs);

        /// <summary>
        /// The RectTransform is added while the object is still inactive. Only then is the object
        /// activated; with an inactive parent it stays inactive in the hierarchy.
        /// </summary>
        protected static GameObject NewUIObject(string name, Transform parent)
        {
            GameObject go = NewObject(name, parent);
            go.AddComponent<RectTransform>();
            go.SetActive(true);
            return go;
        }

        protected static void Set(object target, params object[] fields)
        {
            // Names sit at even indices and their values at the following odd index, as in
            // EngineTest.Add.
            for (int i = 0; i < fields.Length; i += 2) EngineLoop.SetSerializedField(target, (string)fields[i], fields[i + 1]);
        }

        /// <summary>Gives each LocalizedString field of the component its own name as text.</summary>
        protected static void SetTexts(Component component)
        {
            foreach (System.Reflection.FieldInfo field in component.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
            {
                // Only non-public instance fields whose type is exactly LocalizedString are set. A
                // field named _title, for example, gets the key "_title" in the EchoCreate table.
                if (field.FieldType == typeof(LocalizedString)) field.SetValue(component, Text(field.Name));
            }
        }

        /// <summary>
        /// The object is already active and has its RectTransform when T is added, so T wakes at
        /// once unless a parent is inactive.
        /// </summary>
        protected static T Child<T>(Transform parent, string name) where T : Component => NewUIObject(name, parent).AddComponent<T>();

        protected static TMP_Dropdown NewDropdown(string name, Transform parent)
        {
            var dropdown = Child<TMP_Dropdown>(parent, name);
            // The caption text object is created and assigned after the dropdown exists, and
            // Caption reads its text back.
            dropdown.captionText = NewText("Caption", dropdown.transform);
            return dropdown;
        }

        protected static string Caption(TMP_Dropdown dropdown) => dropdown.captionText.text;

        protected static LocalizedString Text(string key) => new LocalizedString("EchoCreate", key);

        /// <summary>
        /// Invokes the Button's onClick listeners directly, with no pointer event involved.
        /// </summary>
        protected static void Click(Component component) => component.GetComponent<Button>().onClick.Invoke();
    }
}
