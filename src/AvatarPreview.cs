using UnityEngine;

/// <summary>
/// The 3D preview beside the scenario wizard: the chosen avatar on a turntable, a camera framing
/// the avatar, the environment or both, and the avatar speaking a voice sample.
/// </summary>
public class AvatarPreview : MonoBehaviour
{
    public enum CameraFovModes
    {
        avatar,
        combined,
        environment,
    }

    [SerializeField] private Camera _camera;
    [Tooltip("The field of view of each camera mode, in the order of CameraFovModes.")]
    [SerializeField] private float[] _fieldOfViews = { 30f, 45f, 60f };
    [SerializeField] private Transform _turntable;
    [Tooltip("The avatars under the turntable, by avatar id.")]
    [SerializeField] private GameObject[] _avatars;
    [SerializeField] private AudioSource _voiceSource;

    public void EnableAvatar()
    {
        _turntable.gameObject.SetActive(true);
    }

    public void DisableAvatar()
    {
        _turntable.gameObject.SetActive(false);
    }

    public void SetCameraFovMode(CameraFovModes mode)
    {
        _camera.fieldOfView = _fieldOfViews[(int)mode];
    }

    /// <summary>
    /// Turns the avatar back to face the camera and stops its voice sample.
    /// </summary>
    public void ResetAvatarPreview()
    {
        _turntable.localRotation = Quaternion.identity;
        _voiceSource.Stop();
    }

    public void SelectAvatar(int id)
    {
        for (int i = 0; i < _avatars.Length; i++)
        {
            _avatars[i].SetActive(i == id);
        }
    }

    /// <summary>
    /// The avatar speaks the sample of the voice.
    /// </summary>
    public void StartPreview(AudioClip clip, string voiceIdentifier)
    {
        _voiceSource.clip = clip;
        _voiceSource.Play();
    }
}
