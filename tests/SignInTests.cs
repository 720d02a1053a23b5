/*
 * Checks signing in and out against the backend the tests run, and how the organisation's identity
 * colour reaches UI components after sign-in. Each test starts an app, signs in through the base
 * helper or through Login, and reads the AuthenticationSystem credentials or ColorPresetSystem
 * colours. The seed data can be edited before the app starts to cover an organisation with no
 * colour.
 */
using Echo.Shared.Api;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Echo.Tests
{
    public class SignInTests : EngineTest
    {
        [Fact]
        public void Y8_SignInKeepsTheTokensAndTheUserOfTheOrganisation()
        {
            StartApp(EchoAppType.GUIDE);
            var authentication = EchoApp.GetSharedSystem<AuthenticationSystem>();
            string signedInAs = null;
            // The success callback receives the user's display name.
            authentication.OnAuthSuccess += name => signedInAs = name;

            UserInOrganization user = SignIn();

            Assert.Equal("Demo Trainer", signedInAs);
            Assert.True(authentication.Credentials.IsAccessTokenValid());
            Assert.Equal(Email, authentication.Credentials.User.Email);
            // The returned user mirrors the credentials: the same email, the organisation, the
            // backend URL and the same access token.
            Assert.Equal((Email, "demo-organisation", Backend.ApiUrl), (user.email, user.organization, user.api_url));
            Assert.Equal(authentication.Credentials.AccessToken, user.api_access_token);

            bool loggedOut = false;
            authentication.LoggedOut += () => loggedOut = true;
            // Logout raises LoggedOut and leaves no tokens and no current user.
            authentication.Logout();
            Assert.True(loggedOut);
            Assert.False(authentication.Credentials.AreTokensAvailable());
            Assert.Null(authentication.currentUser);
        }

        [Fact]
        public void Y8_WrongPasswordIsRefused()
        {
            StartApp(EchoAppType.GUIDE);
            var authentication = EchoApp.GetSharedSystem<AuthenticationSystem>();
            RequestResult result = null;

            authentication.Login(Email, "wrong", r => result = r);
            // The result arrives after one engine step; it fails, and no user or tokens are kept.
            EngineLoop.Step();

            Assert.False(result.success);
            Assert.Null(authentication.currentUser);
            Assert.False(authentication.Credentials.AreTokensAvailable());
        }

        [Fact]
        public void F7_SignInTintsTheOrganisationColourEverywhere()
        {
            StartApp(EchoAppType.EXPLORE);
            var colors = EchoApp.GetSharedSystem<ColorPresetSystem>();
            Color echoBlue = colors.GetPresetColor(ColorPresetSystem.ColorTypes.EchoIdentity);
            GameObject panel = NewObject("Panel");
            var image = panel.AddComponent<Image>();
            // The panel image and label text follow OrgIdentity; the toggle uses OrgIdentity when
            // on and GenericGrey when off.
            Add<SetColorPreset>(panel, "color", ColorPresetSystem.ColorTypes.OrgIdentity);
            GameObject label = NewObject("Label");
            var text = label.AddComponent<TextMeshProUGUI>();
            var toggle = Add<SetColorPresetToggle>(label, "onColor", ColorPresetSystem.ColorTypes.OrgIdentity, "offColor", ColorPresetSystem.ColorTypes.GenericGrey, "isOn", true);
            panel.SetActive(true);
            label.SetActive(true);
            // Before sign-in, OrgIdentity resolves to the Echo colour.
            Assert.Equal(echoBlue, image.color);

            SignIn();

            ColorUtility.TryParseHtmlString("#E86A10", out Color orange);
            Assert.Equal(orange, image.color);
            Assert.Equal(orange, text.color);
            // The hex form carries the alpha as FF after the colour.
            Assert.Equal("E86A10FF", colors.GetOrgColorHex());
            toggle.Toggle(false);
            // Toggled off, the text takes GenericGrey, which StartTests pins at (0.5, 0.5, 0.5,
            // 1).
            Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1f), text.color);
        }

        [Fact]
        public void F7_OrganisationWithoutColourFallsBackToEcho()
        {
            var data = Echo.Backend.BackendServer.LoadSeed();
            // The first seeded user's organisation content gets an empty identityColor.
            data["users"][0]["claims"]["organization_content"]["identityColor"] = "";
            StartApp(EchoAppType.EXPLORE, data);
            var colors = EchoApp.GetSharedSystem<ColorPresetSystem>();
            int changes = 0;
            colors.ColorChanged += () => changes++;

            SignIn();

            // Sign-in still raises ColorChanged once, OrgIdentity equals the Echo colour and the
            // hex string is empty.
            Assert.Equal(1, changes);
            Assert.Equal(colors.GetPresetColor(ColorPresetSystem.ColorTypes.EchoIdentity), colors.GetPresetColor(ColorPresetSystem.ColorTypes.OrgIdentity));
            Assert.Equal("", colors.GetOrgColorHex());
        }
    }
}
