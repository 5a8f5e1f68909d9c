/*
 * Logs an error naming this GameObject each time the component is disabled.
 */
using UnityEngine;

public class OnDisableHandler : MonoBehaviour
{
    private void OnDisable()
    {
        Debug.LogError("DISABLED, "+gameObject.name, gameObject);
    }
}
