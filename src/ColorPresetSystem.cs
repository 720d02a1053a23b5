using System;
using UnityEngine;
using UnityEngine.Events;
using Echo;
using Echo.Shared;
using Echo.Shared.Api;
using UnityEngine.Localization;

/// <summary>
/// This system handles the color definitions and distribution of color presets around the Explore UI.
/// </summary>
public class ColorPresetSystem : EchoSystem
{
    /// <summary>
    /// Keys for GetPresetColor. Any value not listed here falls back to the Echo identity colour.
    /// </summary>
    public enum ColorTypes
    {
        EchoIdentity,
        EchoText,
        OrgIdentity,
        OrgText,
        GenericTransparent,
        GenericGrey,
    }

    [Header("Echo")]
    [SerializeField] private Color echoIdentityColor;
    [SerializeField] private Color echoTextColor;
    [Header("Organisation")]
    [SerializeField] private Color orgIdentityColor;
    [SerializeField] private Color orgTextColor;
    [Header("Generic")]
    [SerializeField] private Color genericTransparentColor;
    [SerializeField] private Color genericGreyColor;
    [Header("Debug Options")]
    [SerializeField] private bool ignoreOrganisationColor;

    /// <summary>
    /// Set by GetOrgColor when the signed-in user's organisation has no parsable colour. While it
    /// is true, SetOrganizationColor ignores its argument and GetOrgColorHex returns an empty
    /// string.
    /// </summary>
    private bool useEchoColorAsIdentityColor;

    private AuthenticationSystem _authentication;
    public event Action ColorChanged;

    private void Awake()
    {
        _authentication = EchoApp.GetSharedSystem<AuthenticationSystem>();
    }

    private void OnEnable()
    {
        if (_authentication != null)
        {
            // Subscribed here and removed in OnDisable, so a disabled system does not react to
            // sign-ins.
            _authentication.OnAuthSuccess += GetOrgColor;
        }
    }

    private void OnDisable()
    {
        if (_authentication != null)
        {
            _authentication.OnAuthSuccess -= GetOrgColor;
        }
    }

    private void GetOrgColor(string userName)
    {
        // TryParseHtmlString accepts forms such as "#RRGGBB" or "#RRGGBBAA". Anything else,
        // including an empty value, takes the fallback branch.
        if (ColorUtility.TryParseHtmlString(_authentication.currentUser.organization_content.identityColor, out Color orgColor))
        {
            useEchoColorAsIdentityColor = false;
            SetOrganizationColor(orgColor);
        }
        else
        {
            Debug.Log($"[{typeof(ColorPresetSystem)}] No organisation color found, using the default!");
            // The flag has to be set before the call, because SetOrganizationColor reads it to
            // choose the colour.
            useEchoColorAsIdentityColor = true;
            SetOrganizationColor(echoIdentityColor);
        }
    }

    /// <summary>
    /// Set the organization color as identity color.
    /// </summary>
    public void SetOrganizationColor(Color orgColor)
    {
        // Either flag forces the Echo identity colour, so the argument only takes effect when both
        // flags are false.
        if (ignoreOrganisationColor ||  useEchoColorAsIdentityColor)
            orgIdentityColor = echoIdentityColor;
        else
            orgIdentityColor = orgColor;

        // Raised on every call, even when the colour did not change, so listeners can re-read
        // colours through GetPresetColor.
        ColorChanged?.Invoke();
    }

    /// <summary>
    /// Get the RGBA hex value of an Organization color (that could include an alpha value)
    /// </summary>
    /// <returns>Organization color hex value.</returns>
    public string GetOrgColorHex()
    {
        // An empty string tells callers that there is no organisation-specific colour.
        if (ignoreOrganisationColor || useEchoColorAsIdentityColor)
            return string.Empty;

        // Returns eight hex digits with no leading '#'. For example, opaque red gives "FF0000FF".
        return ColorUtility.ToHtmlStringRGBA(orgIdentityColor);
    }

    /// <summary>
    /// Gets a color preset from a specific color type.
    /// </summary>
    /// <param name="type">Color type to define.</param>
    /// <returns>Chosen color definition.</returns>
    public Color GetPresetColor(ColorTypes type)
    {
        switch (type)
        {
            case ColorTypes.EchoIdentity:
                return echoIdentityColor;
            case ColorTypes.EchoText:
                return echoTextColor;
            case ColorTypes.OrgIdentity:
                return orgIdentityColor;
            case ColorTypes.OrgText:
                return orgTextColor;
            case ColorTypes.GenericTransparent:
                return genericTransparentColor;
            case ColorTypes.GenericGrey:
                return genericGreyColor;
            default:
                return echoIdentityColor;
        }
    }

    /// <summary>
    /// Will tell all active SetColorPreset instances in scene to refresh and retrieve new color values.
    /// </summary>
    private void OnValidate()
    {
        // Runs in the editor whenever an inspector value changes, so edited colours show at once
        // on every SetColorPreset in the scene.
        foreach (SetColorPreset setColor in FindObjectsByType<SetColorPreset>(FindObjectsSortMode.None))
        {
            setColor.SetColor();
        }
    }

    /// <summary>
    /// Resets the Organisation color to default values
    /// </summary>
    public void ResetOrganisationColor()
    {
        // Does not clear useEchoColorAsIdentityColor. The next successful sign-in decides that
        // flag again.
        orgIdentityColor = echoIdentityColor;
        ColorChanged?.Invoke();
    }
}
