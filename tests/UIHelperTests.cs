/*
 * Drives UI helper components through simulated engine time and checks what they leave on their
 * objects. The covered helpers are panel fades, a draining timer bar, fullscreen switching, a
 * search bar, toggled fonts and sprites, the touchscreen keyboard, a bouncing arrow and an
 * introduction popup. Each test builds and activates its objects, then steps or runs EngineLoop
 * for set seconds. The timings asserted bound how long each fade or timer takes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

namespace Echo.Tests
{
    public class UIHelperTests : EngineTest
    {
        private static FadeableElement NewPanel(bool active, float alpha)
        {
            // The panel gets a CanvasGroup at the given alpha and a FadeableElement, and is left
            // active or inactive as asked.
            GameObject panel = NewObject("Panel");
            panel.AddComponent<CanvasGroup>().alpha = alpha;
            var fadeable = panel.AddComponent<FadeableElement>();
            panel.SetActive(active);
            return fadeable;
        }

        [Fact]
        public void F4_PanelFadesInAfterItsDelayAndOutToInactive()
        {
            FadeableElement panel = NewPanel(false, 1f);
            var group = panel.GetComponent<CanvasGroup>();

            // Enable(false) activates the panel at once at alpha 0. Alpha is still 0 at 0.25 s and
            // full by 0.51 s, so the fade waits before it starts.
            panel.Enable(false);
            Assert.True(panel.gameObject.activeSelf);
            Assert.Equal(0f, group.alpha);
            EngineLoop.RunFor(0.25f);
            Assert.Equal(0f, group.alpha);
            EngineLoop.RunFor(0.26f);
            Assert.Equal(1f, group.alpha);
            Assert.True(panel.IsEnabled);

            // Disable(false) clears IsEnabled at once; within 0.26 s alpha is 0 and the object is
            // inactive.
            panel.Disable(false);
            Assert.False(panel.IsEnabled);
            EngineLoop.RunFor(0.26f);
            Assert.Equal(0f, group.alpha);
            Assert.False(panel.gameObject.activeSelf);
        }

        [Fact]
        public void F4_ToggleAndInstantChangesSkipTheFade()
        {
            FadeableElement panel = NewPanel(true, 0f);
            // An active panel at alpha 0 counts as not enabled, so Toggle enables it.
            Assert.False(panel.IsEnabled);

            panel.Toggle();
            EngineLoop.RunFor(0.26f);
            Assert.Equal(1f, panel.GetComponent<CanvasGroup>().alpha);

            // Instant changes apply at once: inactive right away, then alpha 1 right away.
            panel.Disable(true);
            Assert.False(panel.gameObject.activeSelf);
            panel.Enable(true);
            Assert.Equal(1f, panel.GetComponent<CanvasGroup>().alpha);
        }

        [Fact]
        public void F4_PanelReopenedMidFadeStaysShown()
        {
            FadeableElement panel = NewPanel(true, 1f);

            panel.Disable(false);
            EngineLoop.RunFor(0.1f);
            // Toggling 0.1 s into a fade-out turns it back, and 0.6 s later the panel is still
            // enabled, active and fully opaque.
            panel.Toggle();
            EngineLoop.RunFor(0.6f);

            Assert.True(panel.IsEnabled);
            Assert.True(panel.gameObject.activeSelf);
            Assert.Equal(1f, panel.GetComponent<CanvasGroup>().alpha);
        }

        [Fact]
        public void F4_TimedBarDrainsThenCompletes()
        {
            GameObject timer = NewObject("Timer");
            var bar = new GameObject("Bar").AddComponent<Image>();
            var completed = new UnityEvent();
            int calls = 0;
            completed.AddListener(() => calls++);
            var element = Add<TimedElement>(timer, "duration", 2f, "bar", bar, "onComplete", completed);
            timer.SetActive(true);

            element.StartTimer();
            // After 1 s of the 2 s timer the bar is half full, checked to two decimals because
            // time advances in frames. At 2.05 s the bar is empty and onComplete has fired once.
            EngineLoop.RunFor(1f);
            Assert.Equal(0.5f, bar.fillAmount, 2);
            Assert.Equal(0, calls);
            EngineLoop.RunFor(1.05f);
            Assert.Equal(0f, bar.fillAmount);
            Assert.Equal(1, calls);
        }

        [Fact]
        public void F5_FullscreenSwapsResolutionAndButtons()
        {
            GameObject host = NewObject("Fullscreen");
            var fullscreenButton = new GameObject("ToFullscreen");
            var windowedButton = new GameObject("ToWindowed");
            var fullscreen = Add<Fullscreen>(host, "_fullscreenButton", fullscreenButton, "_windowedButton", windowedButton);
            // The window is 1280x720 before the component starts, and the step lets it start.
            Screen.SetResolution(1280, 720, false);
            host.SetActive(true);
            EngineLoop.Step();

            // Fullscreen goes to 1920x1080 and shows only the windowed button; going back returns
            // to 1280x720 and shows the fullscreen button again.
            fullscreen.ToggleFullscreen(true);
            Assert.Equal((1920, 1080, true), (Screen.width, Screen.height, Screen.fullScreen));
            Assert.False(fullscreenButton.activeSelf);
            Assert.True(windowedButton.activeSelf);

            fullscreen.ToggleFullscreen(false);
            Assert.Equal((1280, 720, false), (Screen.width, Screen.height, Screen.fullScreen));
            Assert.True(fullscreenButton.activeSelf);
        }

        [Fact]
        public void F5_SearchBarShowsClearButtonOnlyWithText()
        {
            GameObject bar = NewObject("SearchBar");
            var clearButton = new GameObject("Clear");
            var input = bar.AddComponent<TMP_InputField>();
            var searchBar = Add<SearchBar>(bar, "_clearButton", clearButton);
            // The test wires this listener itself so that text changes reach ValidateSearchText.
            input.onValueChanged.AddListener(searchBar.ValidateSearchText);
            bar.SetActive(true);

            // Typed text shows the clear button; clearing empties the field and hides the button.
            input.text = "lamp";
            Assert.True(clearButton.activeSelf);
            searchBar.ClearSearchbar();
            Assert.Equal("", input.text);
            Assert.False(clearButton.activeSelf);
        }

        [Fact]
        public void F5_ToggleFontAndSpriteFollowTheToggle()
        {
            GameObject label = NewObject("Label");
            var text = label.AddComponent<TextMeshProUGUI>();
            var regular = ScriptableObject.CreateInstance<TMP_FontAsset>();
            var bold = ScriptableObject.CreateInstance<TMP_FontAsset>();
            var font = Add<ToggleFont>(label, "defaultFont", regular, "selectedFont", bold);

            GameObject toggleObject = NewObject("Toggle");
            var image = toggleObject.AddComponent<Image>();
            // The toggle's target graphic is the image whose sprite gets swapped.
            Add<Toggle>(toggleObject, "targetGraphic", image);
            var on = new Sprite();
            var off = new Sprite();
            var sprite = Add<ToggleSprite>(toggleObject, "_onSprite", on, "_offSprite", off);
            label.SetActive(true);
            toggleObject.SetActive(true);
            EngineLoop.Step();

            // On gives the bold font and the on sprite; off gives the regular font and the off
            // sprite.
            font.Toggle(true);
            sprite.SetSprite(true);
            Assert.Same(bold, text.font);
            Assert.Same(on, image.sprite);
            font.Toggle(false);
            sprite.SetSprite(false);
            Assert.Same(regular, text.font);
            Assert.Same(off, image.sprite);
        }

        [Fact]
        public void F5_KeyboardOpensWithTextAndCloses()
        {
            var keyboard = new GameObject("Keyboard").AddComponent<TouchscreenKeyboard>();

            // Opening sets the text of the current system keyboard and activates it; closing
            // deactivates it.
            keyboard.OpenKeyboard("hello");
            Assert.Equal("hello", UnityEngine.TouchScreenKeyboard.Current.text);
            Assert.True(UnityEngine.TouchScreenKeyboard.Current.active);
            keyboard.CloseKeyboard();
            Assert.False(UnityEngine.TouchScreenKeyboard.Current.active);
        }

        [Fact]
        public void F5_ViewpointArrowBouncesUpAndBack()
        {
            GameObject viewpoint = NewObject("Viewpoint");
            var arrow = new GameObject("Arrow");
            Add<Viewpoint>(viewpoint, "m_Arrow", arrow, "m_BounceSpeed", 1f);
            viewpoint.SetActive(true);

            // At bounce speed 1, the arrow is 0.125 up after 1 s and back at 0 after 2 s, to three
            // decimals.
            EngineLoop.RunFor(1f);
            Assert.Equal(0.125f, arrow.transform.localPosition.y, 3);
            EngineLoop.RunFor(1f);
            Assert.Equal(0f, arrow.transform.localPosition.y, 3);
        }

        [Fact]
        public void F6_IntroductionShowsTextDrainsBarAndReportsCompletion()
        {
            GameObject popup = NewObject("Popup");
            popup.AddComponent<CanvasGroup>().alpha = 0f;
            var fadeable = popup.AddComponent<FadeableElement>();
            TMP_Text title = new GameObject("Title").AddComponent<TextMeshProUGUI>();
            TMP_Text body = new GameObject("Text").AddComponent<TextMeshProUGUI>();
            TMP_Text barText = new GameObject("BarText").AddComponent<TextMeshProUGUI>();
            // The bar text starts non-empty so the test shows that starting the introduction
            // clears it.
            barText.text = "old";
            var bar = new GameObject("Bar").AddComponent<Image>();
            GameObject host = NewObject("Introduction");
            var introduction = Add<IntroductionContent>(host, "introductionPopup", fadeable, "introductionPopupTitle", title,
                "introductionPopupText", body, "introductionPopupBar", bar, "introductionPopupBarText", barText);
            host.SetActive(true);
            bool completed = false;

            // A three-second introduction sets the title and text, empties the bar text and shows
            // the popup at once. At 1.5 s the bar is half full, and by 3.1 s completion is
            // reported with the popup still fully shown.
            introduction.StartIntroductionWithText("Welcome", "Find the valve.", 3f, () => completed = true);
            Assert.Equal(("Welcome", "Find the valve.", ""), (title.text, body.text, barText.text));
            Assert.True(popup.activeSelf);
            EngineLoop.RunFor(1.5f);
            Assert.Equal(0.5f, bar.fillAmount, 2);
            Assert.False(completed);
            EngineLoop.RunFor(1.6f);
            Assert.True(completed);
            Assert.Equal(1f, popup.GetComponent<CanvasGroup>().alpha);

            // Hiding the popup leaves it inactive within 0.3 s.
            introduction.HideIntroductionPopup();
            EngineLoop.RunFor(0.3f);
            Assert.False(popup.activeSelf);
        }
    }
}
