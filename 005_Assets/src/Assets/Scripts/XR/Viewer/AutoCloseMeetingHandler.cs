using UnityEngine;

/// <summary>
/// Carries the forced end time of a meeting closed in a viewer to the files screen.
/// </summary>
public class AutoCloseMeetingHandler : MonoBehaviour
{
    /// <summary>
    /// Plain data holder; nothing here parses or checks the value.
    /// </summary>
    public string ForcedEndTime;
}
