using UnityEngine;

/// <summary>
/// This class has no members, so adding it to an object adds no behaviour.
/// </summary>
public class WebGLFileUploader : MonoBehaviour
{
}
