/*
 * Tests for the utility helpers, run on the engine harness from EngineTest. They cover fuzzy
 * search ranking and limits, transform and UI geometry helpers, and a coroutine wait that the
 * stepped engine loop drives. Each test builds its own objects and checks the helper results by
 * name, position or time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Echo.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Echo.Tests
{
    public class UtilityTests : EngineTest
    {
        /// <summary>
        /// Creates one new GameObject per name, in argument order, so results can be compared by
        /// name.
        /// </summary>
        private static List<GameObject> Named(params string[] names) => names.Select(n => new GameObject(n)).ToList();

        [Fact]
        public void F2_SearchRanksExactThenPrefixThenTypos()
        {
            List<GameObject> items = Named("Hippopotamus", "Horse", "Hip", "Lamp");

            // "Hip" matches exactly and "Hippopotamus" by prefix. The test expects only these two,
            // with the exact match first.
            GameObject[] found = FuzzySearch.Search(items, "hip", 10, 3, SearchType.AutoComplete);

            Assert.Equal(new[] { "Hip", "Hippopotamus" }, found.Select(g => g.name));
            // "Horse" is one insertion away from "hrse", and the test expects it to be the only
            // result.
            Assert.Equal(new[] { "Horse" }, FuzzySearch.Search(items, "hrse", 10, 3, SearchType.AutoComplete).Select(g => g.name));
        }

        [Fact]
        public void F2_SearchRulesForEmptyQueriesLimitsAndShortItems()
        {
            var words = new List<string> { "cat", "cart", "dog" };

            // An empty query with 0 as the third argument is expected to return the whole list in
            // its original order.
            Assert.Equal(words, FuzzySearch.Search(words, "", 0));
            // With 1 as the third argument, only "cat" comes back, even though "cart" is also
            // close.
            Assert.Equal(new[] { "cat" }, FuzzySearch.Search(words, "cat", 1));
            // "carts" is longer than every word, and AutoComplete mode is expected to return
            // nothing for it.
            Assert.Empty(FuzzySearch.Search(words, "carts", 5, 3, SearchType.AutoComplete));
            // Fuzzy mode does return "cart", which is one deletion away from "carts".
            Assert.Equal(new[] { "cart" }, FuzzySearch.Search(words, "carts", 5, 3, SearchType.Fuzzy));
            // "kitten" to "sitting" takes two substitutions (k to s, e to i) and one insertion
            // (g), so the distance is 3.
            Assert.Equal(3, FuzzySearch.LevenshteinDistance("kitten", "sitting"));
        }

        [Fact]
        public void F3_TransformHelpersFollowTheHierarchy()
        {
            var parent = new GameObject("Parent");
            var a = new GameObject("A");
            var b = new GameObject("B");
            var c = new GameObject("C");
            // Parenting in array order gives sibling indices A=0, B=1 and C=2.
            foreach (GameObject child in new[] { a, b, c }) child.transform.SetParent(parent.transform);
            b.SetActive(false);

            // With B inactive, C is the second active sibling, so its active index is 1 rather
            // than its raw index 2.
            Assert.Equal(1, c.transform.GetActiveSiblingIndex());
            // The test expects A itself and the inactive B to be passed over, leaving C.
            Assert.Equal(c.transform, a.transform.GetFirstActiveSibling());

            var viewer = new GameObject("Viewer");
            var target = new GameObject("Target");
            target.transform.position = new Vector3(0, 0, 5);
            // The viewer sits at the origin facing +Z by default, and the target lies straight
            // ahead at z=5.
            Assert.True(TransformUtility.IsLookingAt(viewer.transform, target.transform, 1f));
            viewer.transform.rotation = Quaternion.Euler(0, 90, 0);
            // A 90° turn about Y points the viewer along +X, putting the target 90° off its
            // forward axis. The 3 is xunit's decimal precision.
            Assert.Equal(90f, viewer.transform.GetLookAtAngle(target.transform), 3);

            var images = new List<Image>();
            a.AddComponent<Image>();
            // Only A carries an Image, so exactly one entry is collected.
            images.PopulateWithChildrenOf(parent.transform);
            Assert.Single(images);
        }

        [Fact]
        public void F3_ButtonOverlapsASphereInFrontOrAtItsEdge()
        {
            var canvas = new GameObject("Button", typeof(RectTransform));
            var button = canvas.AddComponent<Button>();
            ((RectTransform)button.transform).sizeDelta = new Vector2(100, 100);
            var finger = new GameObject("Finger").AddComponent<SphereCollider>();
            finger.radius = 15f;

            // The sphere's centre is 10 in front of the plane and its radius is 15, so it reaches
            // 5 past the plane.
            finger.transform.position = new Vector3(0, 0, -10);
            Assert.True(UIUtility.IsButtonOverlappingCollider(button, finger));
            // At 20 in front, the sphere's surface stops 5 short of the plane.
            finger.transform.position = new Vector3(0, 0, -20);
            Assert.False(UIUtility.IsButtonOverlappingCollider(button, finger));
            // x=60 is 10 beyond the right edge at 50, which is within the 15 radius.
            finger.transform.position = new Vector3(60, 0, 0);
            Assert.True(UIUtility.IsButtonOverlappingCollider(button, finger));
            // At x=70 the centre is 20 beyond the edge, out of reach of the sphere.
            finger.transform.position = new Vector3(70, 0, 0);
            Assert.False(UIUtility.IsButtonOverlappingCollider(button, finger));
        }

        private class Waiter : MonoBehaviour
        {
            /// <summary>
            /// The value -1 means the coroutine has not resumed yet.
            /// </summary>
            public float ResumedAt = -1;

            public IEnumerator Wait(float seconds)
            {
                yield return WaitFor.Seconds(seconds);
                ResumedAt = Time.time;
            }
        }

        [Fact]
        public void F3_WaitForSecondsResumesAfterThatMuchTime()
        {
            var waiter = new GameObject("Waiter").AddComponent<Waiter>();
            waiter.StartCoroutine(waiter.Wait(0.5f));

            // Running to one frame short of 0.5 s leaves the wait unfinished. The next Step
            // reaches 0.5 s, and the coroutine records Time.time.
            EngineLoop.RunFor(0.5f - EngineLoop.DeltaTime);
            Assert.Equal(-1, waiter.ResumedAt);
            EngineLoop.Step();
            Assert.Equal(0.5f, waiter.ResumedAt);
        }
    }
}
